/*
 * Drives the radar plug-in through one round without the game. Main places the scene objects and
 * adds the plug-in component. It then fires the game's hooks in order: the level finishing, a
 * scan, eighty frames of HUD updates and the ship leaving. After each hook it prints what the
 * plug-in left in the scene. Results are read back by searching the scene by type or by name, so
 * the helpers rely on the names the plug-in gives its objects, such as GuidedCompany_MainBeacon.
 * Game time is the static Time.time and Time.deltaTime, and only Main moves them forward.
 */
using System;
using System.Linq;
using GameNetcodeStuff;
using GuidedCompanyRadar;
using GuidedCompanyRadar.Radar;
using TMPro;
using UnityEngine;
using UnityEngine.AI;

namespace Example
{
    /// <summary>
    /// Does the mod loader's and the game's part: lays out a small level, loads the plug-in as the
    /// loader does, then plays one round outside the facility and prints what a player would see.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Seconds per simulated frame: 0.05 s gives 20 frames a second, so the 80-frame walk below
        /// covers 4 s.
        /// </summary>
        private const float FrameTime = 0.05f;

        public static void Main()
        {
            // The level: one flat walkable field, a main entrance and two fire exits leading into
            // the building, and the local player outside with a camera.
            NavMesh.AddArea(new Vector3(-40f, 0f, -10f), new Vector3(40f, 0f, 50f));
            // Entrance id 0 marks the main entrance; with the player at the origin it lies 30 m
            // straight ahead along z.
            AddDoor("MainEntrance", 0, new Vector3(0f, 0f, 30f));
            // From the origin this fire exit is √(20² + 15²) = 25 m away, and FireExit2 is √(18² +
            // 24²) = 30 m away.
            AddDoor("FireExit1", 1, new Vector3(20f, 0f, 15f));
            AddDoor("FireExit2", 2, new Vector3(-18f, 0f, 24f));

            var player = new GameObject("Player").AddComponent<PlayerControllerB>();
            // The body is the player's own transform, so moving player.transform below also moves
            // the body.
            player.thisPlayerBody = player.transform;
            player.gameplayCamera = new GameObject("PlayerCamera").AddComponent<Camera>();

            var systems = new GameObject("Systems");
            var hud = systems.AddComponent<HUDManager>();
            hud.HUDContainer = new GameObject("HUDContainer");
            // The active camera and the local player are set on the systems before the plug-in is
            // added, so both are already in place when it loads.
            systems.AddComponent<StartOfRound>().activeCamera = player.gameplayCamera;
            systems.AddComponent<GameNetworkManager>().localPlayerController = player;
            var round = systems.AddComponent<RoundManager>();

            // The loader: the plug-in on its manager object, its config in BepInEx/config.
            Console.WriteLine($"Loading the plug-in; its settings are in {BepInEx.Paths.ConfigPath}");
            // Adding the component runs the BaseUnityPlugin constructor, which opens or creates
            // <ConfigPath>/<GUID>.cfg and the plug-in's log before any game hook fires.
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();

            Console.WriteLine();
            Console.WriteLine("== The level is ready");
            // This is the level-ready hook; the scan nodes printed next are the ones it placed.
            round.FinishGeneratingLevel();
            foreach (var node in UnityEngine.Object.FindObjectsOfType<ScanNodeProperties>())
            {
                Console.WriteLine($"Scan node: \"{node.headerText}\" / \"{node.subText}\" at {node.transform.position}");
            }

            Console.WriteLine();
            Console.WriteLine($"== The player scans (right mouse button) at {player.transform.position}");
            // The scan happens at 10 s of game time, and the frame loop continues the clock from
            // there, so every later time is measured from this scan.
            Time.time = 10f;
            hud.PingScan_performed();
            foreach (var line in UnityEngine.Object.FindObjectsOfType<LineRenderer>().Where(l => l.enabled))
            {
                // Prints the first and last point of each visible route and the second key of its
                // colour gradient.
                Console.WriteLine($"{line.name}: {line.positionCount} points from {line.GetPosition(0)} to {line.GetPosition(line.positionCount - 1)}, colour {line.colorGradient.colorKeys[1].color}");
            }
            // Inactive icons are skipped, so only the doors the plug-in is currently showing are
            // listed.
            foreach (var beacon in UnityEngine.Object.FindObjectsOfType<SpriteRenderer>().Where(s => s.gameObject.activeSelf))
            {
                Console.WriteLine($"{beacon.name}: door icon at {beacon.transform.position}, colour {beacon.color}");
            }
            PrintToast();

            Console.WriteLine();
            Console.WriteLine("== Frames pass while the player walks towards the main entrance at 2 m/s");
            // Frames to report, at frame × 0.05 s: 0.10, 1.00, 2.25, 3.00 and 4.00 s after the
            // scan.
            int[] reportAt = { 2, 20, 45, 60, 80 };
            for (int frame = 1; frame <= 80; frame++)
            {
                // Both clocks must be set before hud.Update, since nothing else moves them; frame
                // 45, for example, gives Time.time = 10 + 45 × 0.05 = 12.25.
                Time.deltaTime = FrameTime;
                Time.time = 10f + frame * FrameTime;
                // 2 m/s × 0.05 s = 0.1 m a frame along z, so after 80 frames the player stands at
                // z = 8, still 22 m short of the main entrance.
                player.transform.position += new Vector3(0f, 0f, 2f * FrameTime);
                // This call is the whole frame loop: no engine calls Update here.
                hud.Update();
                if (reportAt.Contains(frame))
                {
                    PrintFrame(frame * FrameTime);
                }
            }

            Console.WriteLine();
            Console.WriteLine("== The ship leaves");
            StartOfRound.Instance.ShipLeave();
            // A count of 0 shows the scan nodes were removed when the ship left.
            Console.WriteLine($"Scan nodes left: {UnityEngine.Object.FindObjectsOfType<ScanNodeProperties>().Length}");
        }

        /// <summary>
        /// Each door is an EntranceTeleport at ground level marked as leading into the building;
        /// its entranceId separates the main entrance (0) from the fire exits.
        /// </summary>
        private static void AddDoor(string name, int entranceId, Vector3 position)
        {
            var door = new GameObject(name).AddComponent<EntranceTeleport>();
            door.transform.position = position;
            door.entranceId = entranceId;
            door.isEntranceToBuilding = true;
        }

        private static void PrintToast()
        {
            // Every TextMeshPro text in the scene is printed, because the toast is not looked up
            // by name.
            var texts = UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>();
            if (texts.Length == 0)
            {
                Console.WriteLine("No toast.");
                return;
            }
            foreach (var text in texts)
            {
                Console.WriteLine($"{text.name}: {text.text}");
            }
        }

        private static void PrintFrame(float seconds)
        {
            // These name lookups give null when the plug-in never made the object; the ?. and the
            // null checks then print "hidden" or 0 instead of throwing.
            var beacon = GameObject.Find("GuidedCompany_MainBeacon");
            var line = GameObject.Find("GuidedCompany_PulseTrailRenderer")?.GetComponent<LineRenderer>();
            // The first CanvasGroup found is read as the toast's.
            var toast = UnityEngine.Object.FindObjectOfType<CanvasGroup>();
            // Instance is null until the plug-in has made its renderer, so that case counts as not
            // pulsing.
            bool pulsing = PulseTrailRenderer.Instance != null && PulseTrailRenderer.Instance.IsPulsing;
            string lineStart = line != null && line.enabled ? line.GetPosition(0).ToString() : "hidden";
            string beaconAlpha = beacon != null && beacon.activeSelf ? beacon.GetComponent<SpriteRenderer>().color.a.ToString("F2") : "hidden";
            Console.WriteLine($"t = {seconds:F2} s: pulsing {pulsing}, route start {lineStart}, main icon alpha {beaconAlpha}, toast alpha {(toast != null ? toast.alpha : 0f):F2}");
        }
    }
}
