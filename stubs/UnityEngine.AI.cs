// Stand-in for the Unity engine's navigation mesh, which cannot be had here. Plain: the host lays flat
// rectangular walkable areas. A point samples to the nearest point of an area within the distance; a
// path within one area is the straight line from start to end, and a path to a point on another area
// is partial, ending where the start's area comes nearest to the target.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete,
        PathPartial,
        PathInvalid
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        private static readonly List<(float minX, float minZ, float maxX, float maxZ, float y)> areas = new List<(float, float, float, float, float)>();

        /// <summary>
        /// Lays a flat walkable rectangle at height y between the two corners (x and z).
        /// </summary>
        public static void AddArea(Vector3 corner, Vector3 oppositeCorner)
        {
            areas.Add((Mathf.Min(corner.x, oppositeCorner.x), Mathf.Min(corner.z, oppositeCorner.z),
                Mathf.Max(corner.x, oppositeCorner.x), Mathf.Max(corner.z, oppositeCorner.z), corner.y));
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (var area in areas)
            {
                Vector3 nearest = Nearest(area, sourcePosition);
                float distance = Vector3.Distance(sourcePosition, nearest);
                if (distance <= maxDistance && distance < best)
                {
                    best = distance;
                    hit.position = nearest;
                }
            }
            return best < float.MaxValue;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new Vector3[0];
            path.status = NavMeshPathStatus.PathInvalid;
            int start = areas.FindIndex(area => Nearest(area, sourcePosition) == sourcePosition);
            if (start < 0)
                return false;

            Vector3 end = Nearest(areas[start], targetPosition);
            path.corners = new[] { sourcePosition, end };
            path.status = end == targetPosition ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial;
            return true;
        }

        private static Vector3 Nearest((float minX, float minZ, float maxX, float maxZ, float y) area, Vector3 point)
        {
            return new Vector3(System.Math.Clamp(point.x, area.minX, area.maxX), area.y, System.Math.Clamp(point.z, area.minZ, area.maxZ));
        }
    }
}
