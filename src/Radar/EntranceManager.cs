/*
 * Scans the scene for building-side EntranceTeleport objects, picks one main door and collects the
 * rest as fire exits, and publishes the main door's positions and teleport through static
 * properties. On success it keeps a single scan-node GameObject 1.5 m above the main entrance,
 * creating it once and moving it on later calls. Clear resets that state and destroys the node,
 * and the next GetDoors call rebuilds it. It also draws the door icon sprites in code and caches
 * them for reuse, and Clear leaves them in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace GuidedCompanyRadar.Radar
{
    /// <summary>
    /// EntranceManager - Detects and manages all facility entrance doors.
    /// Creates scanable node at main entrance for quicker discovery.
    /// </summary>
    public static class EntranceManager
    {
        /// <summary>
        /// The one scan node this class owns. It is reused across GetDoors calls and destroyed only
        /// by Clear.
        /// </summary>
        private static GameObject scanNodeObject;
        /// <summary>
        /// Created lazily on first request. Clear does not reset these, so they stay for the life
        /// of the class.
        /// </summary>
        private static Sprite mainDoorSprite;
        private static Sprite fireExitSprite;

        /// <summary>
        /// These stay at zero until a GetDoors call succeeds. A later failed call leaves the last
        /// found values in place and only sets HasValidEntrance to false.
        /// </summary>
        public static Vector3 MainEntrancePosition { get; private set; } = Vector3.zero;
        public static Vector3 MainEntranceNavPosition { get; private set; } = Vector3.zero;
        public static bool HasValidEntrance { get; private set; } = false;
        public static ScanNodeProperties ActiveScanNode { get; private set; }

        // Exposed for HUD and pulse to use best known target
        public static EntranceTeleport BestEntrance { get; private set; }

        /// <summary>
        /// Also rearms the one-time "no doors" log, so it can print once more after each Clear.
        /// </summary>
        public static void Clear()
        {
            HasValidEntrance = false;
            hasLoggedNoEntrance = false;
            MainEntrancePosition = Vector3.zero;
            MainEntranceNavPosition = Vector3.zero;
            BestEntrance = null;

            if (scanNodeObject != null)
            {
                UnityEngine.Object.Destroy(scanNodeObject);
                scanNodeObject = null;
                ActiveScanNode = null;
            }
        }

        /// <summary>
        /// Makes sure the "no doors" message is logged once between Clears, not on every failed
        /// call.
        /// </summary>
        private static bool hasLoggedNoEntrance = false;

        /// <summary>
        /// Picks the main door in this order: first id-0 teleport found, then the RoundManager or
        /// name-based fallback, then the first fire exit. Example: teleports with ids 2 and 1 and
        /// no fallback hit make id 2 the main door and leave id 1 as the only fire exit.
        /// </summary>
        public static bool GetDoors(out DoorInfo mainDoor, out List<DoorInfo> fireExits)
        {
            mainDoor = null;
            fireExits = new List<DoorInfo>();

            var allEntrances = UnityEngine.Object.FindObjectsOfType<EntranceTeleport>();

            if (allEntrances != null)
            {
                foreach (var ent in allEntrances)
                {
                    // Only the outside halves (isEntranceToBuilding) are kept, so each door counts
                    // once.
                    if (ent == null || !ent.isEntranceToBuilding)
                        continue;

                    // Prefers the teleport's entrancePoint, where the player arrives, over the
                    // object's own origin.
                    Vector3 worldPos = ent.entrancePoint != null ? ent.entrancePoint.position : ent.transform.position;

                    int entranceId = ent.entranceId;
                    bool isFireExit = entranceId != 0;

                    var info = BuildDoorInfo(ent, worldPos, entranceId, isFireExit, ent.name);

                    // Only the first id-0 door becomes main. Any further id-0 door goes into
                    // fireExits with IsFireExit false.
                    if (entranceId == 0 && mainDoor == null)
                    {
                        mainDoor = info;
                    }
                    else
                    {
                        fireExits.Add(info);
                    }
                }
            }

            // Fallback: find main entrance if no entranceId == 0 was found
            if (mainDoor == null)
            {
                mainDoor = TryFindFallbackMainDoor();
            }

            // Last resort: the first fire exit is promoted to main door, and its IsFireExit flag
            // stays true.
            if (mainDoor == null && fireExits.Count > 0)
            {
                mainDoor = fireExits[0];
                fireExits.RemoveAt(0);
            }

            // Success updates the published statics before EnsureScanNode, which checks
            // HasValidEntrance and places the node at MainEntrancePosition.
            if (mainDoor != null)
            {
                MainEntrancePosition = mainDoor.WorldPosition;
                MainEntranceNavPosition = mainDoor.NavPosition;
                BestEntrance = mainDoor.Teleport;
                HasValidEntrance = true;

                EnsureScanNode();
                return true;
            }

            if (!hasLoggedNoEntrance)
            {
                hasLoggedNoEntrance = true;
                Plugin.Log?.LogInfo("[EntranceRadar] No valid entrance doors found in current area.");
            }
            HasValidEntrance = false;
            return false;
        }

        /// <summary>
        /// Public compatibility method. Finds doors and updates scan node.
        /// </summary>
        public static bool RefreshEntrances()
        {
            // Used only for its side effects on the statics and the scan node; the door lists are
            // discarded.
            return GetDoors(out _, out _);
        }

        private static DoorInfo TryFindFallbackMainDoor()
        {
            // RoundManager fallback
            if (RoundManager.Instance != null)
            {
                try
                {
                    // A zero vector is treated as "not found". Exceptions are swallowed so the
                    // search goes on to the name lookup.
                    Vector3 pos = RoundManager.FindMainEntrancePosition(getTeleportPosition: true, getOutsidePosition: true);
                    if (pos != Vector3.zero)
                    {
                        // With no teleport here, BestEntrance becomes null even though a position
                        // is known.
                        return BuildDoorInfo(null, pos, 0, false, "RoundManager_MainEntrance");
                    }
                }
                catch { }
            }

            // Common names
            GameObject tele = GameObject.Find("EntranceTeleportA") ?? GameObject.Find("EntranceTeleportB") ?? GameObject.Find("MainEntrance");
            // Takes the first object found by the three fixed names, in that order.
            if (tele != null)
            {
                // GetComponent can return null here. The position is the object's transform, not
                // an entrancePoint.
                return BuildDoorInfo(tele.GetComponent<EntranceTeleport>(), tele.transform.position, 0, false, tele.name);
            }

            return null;
        }

        private static DoorInfo BuildDoorInfo(EntranceTeleport teleport, Vector3 worldPos, int entranceId, bool isFireExit, string doorName)
        {
            // Snaps to the nearest navmesh point within 15 m. Example: a door at height 0.8 over
            // navmesh at 0 gives a NavPosition at about height 0. With no navmesh in range,
            // NavPosition equals WorldPosition.
            Vector3 nav = worldPos;
            if (NavMesh.SamplePosition(worldPos, out NavMeshHit hit, 15f, NavMesh.AllAreas))
            {
                nav = hit.position;
            }

            return new DoorInfo
            {
                Teleport = teleport,
                WorldPosition = worldPos,
                NavPosition = nav,
                EntranceId = entranceId,
                IsFireExit = isFireExit,
                IsEntranceToBuilding = true,
                DoorName = doorName
            };
        }

        private static void EnsureScanNode()
        {
            // An existing node is only moved. This branch does not check HasValidEntrance.
            if (scanNodeObject != null)
            {
                scanNodeObject.transform.position = MainEntrancePosition + Vector3.up * 1.5f;
                return;
            }

            if (!HasValidEntrance) return;

            try
            {
                scanNodeObject = new GameObject("GuidedCompany_EntranceScanNode");
                scanNodeObject.transform.position = MainEntrancePosition + Vector3.up * 1.5f;

                // NameToLayer returns -1 for an undefined layer, and then the node stays on the
                // default layer.
                int scanLayer = LayerMask.NameToLayer("ScanNode");
                if (scanLayer != -1)
                {
                    scanNodeObject.layer = scanLayer;
                }

                // An 8 m trigger cube gives the scanner a large target without blocking physics.
                var col = scanNodeObject.AddComponent<BoxCollider>();
                col.isTrigger = true;
                col.size = new Vector3(8f, 8f, 8f);

                ActiveScanNode = scanNodeObject.AddComponent<ScanNodeProperties>();
                ActiveScanNode.headerText = "FACILITY MAIN ENTRANCE";
                ActiveScanNode.subText = "Entry Door";
                ActiveScanNode.nodeType = 0;
                ActiveScanNode.minRange = 0;
                ActiveScanNode.maxRange = 250;
                // With line of sight not required, the node can be picked up through walls
                // anywhere from 0 to 250 m.
                ActiveScanNode.requiresLineOfSight = false;

                Plugin.Log?.LogInfo($"[EntranceRadar] Scan node created at {scanNodeObject.transform.position}");
            }
            catch (Exception e)
            {
                // If the exception comes after the GameObject was made, scanNodeObject stays set,
                // so later calls take the move-only branch.
                Plugin.Log?.LogWarning($"[EntranceRadar] Could not create scan node: {e.Message}");
            }
        }

        /// <summary>
        /// Built once on first call, then the cached sprite is returned.
        /// </summary>
        public static Sprite GetEntranceIconSprite()
        {
            if (mainDoorSprite != null) return mainDoorSprite;

            mainDoorSprite = CreateDoorSprite(
                ringColor: new Color(1f, 0.45f, 0.05f, 0.95f),
                haloColor: new Color(1f, 0.65f, 0.2f, 0.35f),
                fillColor: new Color(1f, 0.5f, 0.1f, 0.25f),
                drawFireExitSlash: false);

            return mainDoorSprite;
        }

        public static Sprite GetFireExitIconSprite()
        {
            if (fireExitSprite != null) return fireExitSprite;

            fireExitSprite = CreateDoorSprite(
                ringColor: new Color(0.85f, 0.08f, 0.12f, 0.95f),
                haloColor: new Color(0.65f, 0.02f, 0.05f, 0.4f),
                fillColor: new Color(0.6f, 0.05f, 0.08f, 0.35f),
                drawFireExitSlash: true);

            return fireExitSprite;
        }

        /// <summary>
        /// Draws a 64×64 icon in layers, each overwriting the last: a transparent clear, a halo and
        /// ring, a door rectangle, then a white slash or dot.
        /// </summary>
        private static Sprite CreateDoorSprite(Color ringColor, Color haloColor, Color fillColor, bool drawFireExitSlash)
        {
            int size = 64;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, mipChain: false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;

            var transparent = new Color(0, 0, 0, 0);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    tex.SetPixel(x, y, transparent);
                }
            }

            // Centre at 31.5 lies between the two middle pixels, so the rings are symmetric.
            var center = new Vector2(size / 2f - 0.5f, size / 2f - 0.5f);

            // outer glow halo ring (for visibility in normal lighting)
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), center);

                    if (dist >= 21f && dist <= 26f)   // main ring around glow border
                    {
                        // Fades over about 1 px at each edge. Example: dist 21.5 gives t = 0.5,
                        // and dist 23.5 gives min(2.5, 2.5) clamped to 1, full ring colour.
                        float t = Mathf.Clamp01(Mathf.Min(dist - 21f, 26f - dist));
                        tex.SetPixel(x, y, Color.Lerp(transparent, ringColor, t));
                    }
                    else if (dist >= 18.5f && dist <= 28.5f)   // soft outer halo
                    {
                        // Flat halo bands at 18.5–21 and 26–28.5 pixels from the centre, on either
                        // side of the ring.
                        tex.SetPixel(x, y, haloColor);
                    }
                }
            }

            // Rectangular door frame
            for (int py = 16; py <= 45; py++)
            {
                // Covers x 23–39 and y 16–45. Frame pixels are the 3 side columns each way, the
                // top 3 rows and the bottom 2 rows; the rest gets fillColor.
                for (int px = 23; px <= 39; px++)
                {
                    bool isFrame = px <= 25 || px >= 37 || py >= 43 || (py <= 17 && px > 23);
                    tex.SetPixel(px, py, isFrame ? ringColor : fillColor);
                }
            }

            if (drawFireExitSlash)
            {
                // White slash through lower-left to upper-right for fire exits
                for (int t = 0; t < 16; t++)
                {
                    // Integer steps from (25, 20) at t = 0 to (36, 40) at t = 15. Each point also
                    // fills the pixel to its right, giving a 2-pixel-wide line.
                    int lx = 25 + t * 11 / 15;
                    int ly = 20 + t * 20 / 15;
                    if (lx >= 24 && lx <= 38 && ly >= 18 && ly <= 43)
                    {
                        tex.SetPixel(lx, ly, Color.white);
                        tex.SetPixel(lx + 1, ly, Color.white);
                    }
                }
            }
            else
            {
                // Small white dot for normal door
                for (int oy = -1; oy <= 1; oy++)
                {
                    for (int ox = -1; ox <= 1; ox++)
                    {
                        // A 3×3 white dot centred on (28, 29), inside the door on the left.
                        tex.SetPixel(28 + ox, 29 + oy, Color.white);
                    }
                }
            }

            // Apply uploads the SetPixel changes. Without it the sprite would not show the drawn
            // pixels.
            tex.Apply();

            var rect = new Rect(0, 0, size, size);
            // The pivot is in the centre, and 64 pixels per unit makes the sprite one world unit
            // square.
            return Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), 64f);
        }
    }
}
