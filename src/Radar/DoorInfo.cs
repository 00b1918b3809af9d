/*
 * Plain data for one door: its teleport, which may be null, raw and navmesh-snapped positions, id,
 * flags and name.
 */
using UnityEngine;

namespace GuidedCompanyRadar.Radar
{
    public class DoorInfo
    {
        public EntranceTeleport Teleport;
        public Vector3 WorldPosition;
        public Vector3 NavPosition;
        public int EntranceId;
        public bool IsFireExit;
        public bool IsEntranceToBuilding;
        public string DoorName;
    }
}
