// Stand-in for the game's own classes, which cannot be had here. Plain: the fields the plug-in reads,
// Instance set in Awake, and the methods the plug-in patches, with plain bodies that are never
// inlined, so that no caller skips a patch. The host sets the fields and calls the methods, as the
// game would.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public class EntranceTeleport : MonoBehaviour
{
    public bool isEntranceToBuilding;
    public Transform entrancePoint;
    public int entranceId;
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText;
    public string subText;
    public int nodeType;
    public int minRange;
    public int maxRange;
    public bool requiresLineOfSight;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }

    public PlayerControllerB localPlayerController;

    private void Awake()
    {
        Instance = this;
    }
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance { get; private set; }

    public Camera activeCamera;

    private void Awake()
    {
        Instance = this;
    }

    // The ship takes off and the round ends.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShipLeave()
    {
    }
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance { get; private set; }

    public GameObject HUDContainer;

    private void Awake()
    {
        Instance = this;
    }

    // The player pressed the scan button.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PingScan_performed()
    {
    }

    // Runs once a frame.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
    }
}

public class RoundManager : MonoBehaviour
{
    public static RoundManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    // The level's layout is built and its doors are placed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FinishGeneratingLevel()
    {
    }

    /// <summary>
    /// The id-0 door on the wanted side (outside: the door that leads into the building), at its
    /// entrance point when getTeleportPosition asks for it; Vector3.zero when there is none.
    /// </summary>
    public static Vector3 FindMainEntrancePosition(bool getTeleportPosition = false, bool getOutsidePosition = false)
    {
        foreach (var door in Object.FindObjectsOfType<EntranceTeleport>())
        {
            if (door.entranceId == 0 && door.isEntranceToBuilding == getOutsidePosition)
            {
                return getTeleportPosition && door.entrancePoint != null ? door.entrancePoint.position : door.transform.position;
            }
        }
        return Vector3.zero;
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public bool isPlayerDead;
        public bool isInsideFactory;
        public Transform thisPlayerBody;
        public Camera gameplayCamera;
    }
}
