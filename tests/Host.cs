using System;
using System.IO;
using System.Linq;
using GameNetcodeStuff;
using GuidedCompanyRadar;
using GuidedCompanyRadar.Radar;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// The plug-in's state is static, as in the game, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GuidedCompanyRadar.Tests
{
    /// <summary>
    /// Plays the loader's and the game's part: one field with the player outside, an island that no
    /// path reaches, and the plug-in loaded from a config file of the test's own.
    /// </summary>
    public static class Host
    {
        public static readonly StringWriter Log = new StringWriter();
        public static readonly string ConfigFile;
        public static readonly HUDManager Hud;
        public static readonly RoundManager Round;
        public static readonly PlayerControllerB Player;

        static Host()
        {
            Console.SetOut(Log);
            BepInEx.Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "radar-tests-" + Guid.NewGuid().ToString("N"));
            ConfigFile = Path.Combine(BepInEx.Paths.ConfigPath, Plugin.PLUGIN_GUID + ".cfg");
            NavMesh.AddArea(new Vector3(-40f, 0f, -10f), new Vector3(40f, 0f, 50f));
            NavMesh.AddArea(new Vector3(100f, 0f, 100f), new Vector3(110f, 0f, 110f));

            Player = new GameObject("Player").AddComponent<PlayerControllerB>();
            Player.thisPlayerBody = Player.transform;
            var systems = new GameObject("Systems");
            Hud = systems.AddComponent<HUDManager>();
            Hud.HUDContainer = new GameObject("HUDContainer");
            systems.AddComponent<StartOfRound>();
            systems.AddComponent<GameNetworkManager>().localPlayerController = Player;
            Round = systems.AddComponent<RoundManager>();
        }

        /// <summary>
        /// Ends the last round and starts a game with the given config lines ("Key = Value"), the
        /// player outside at the origin and no doors.
        /// </summary>
        public static void Start(params string[] settings)
        {
            StartOfRound.Instance.ShipLeave();
            foreach (var door in UnityEngine.Object.FindObjectsOfType<EntranceTeleport>())
                UnityEngine.Object.Destroy(door.gameObject);
            Player.transform.position = Vector3.zero;
            Player.isInsideFactory = false;
            Time.time += 1f;
            Log.GetStringBuilder().Clear();

            Directory.CreateDirectory(BepInEx.Paths.ConfigPath);
            File.WriteAllLines(ConfigFile, new[] { "[EntranceRadar]" }.Concat(settings));
            // A new game start: the loader patches afresh, so the last load's patches go first.
            Plugin.HarmonyInstance?.UnpatchAll(Plugin.PLUGIN_GUID);
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        public static void AddDoor(int entranceId, Vector3 position)
        {
            var door = new GameObject("Door" + entranceId).AddComponent<EntranceTeleport>();
            door.transform.position = position;
            door.entranceId = entranceId;
            door.isEntranceToBuilding = true;
        }

        public static void Frames(float seconds)
        {
            for (float passed = 0f; passed < seconds - 0.001f; passed += 0.05f)
            {
                Time.deltaTime = 0.05f;
                Time.time += 0.05f;
                Hud.Update();
            }
        }

        public static int Count(string logText) => Log.ToString().Split(logText).Length - 1;

        public static bool Pulsing => PulseTrailRenderer.Instance.IsPulsing;

        public static LineRenderer MainLine => PulseTrailRenderer.Instance.GetComponent<LineRenderer>();

        public static LineRenderer[] FireExitLines => UnityEngine.Object.FindObjectsOfType<LineRenderer>()
            .Where(line => line.enabled && line.name.StartsWith("GuidedCompany_FireExitLine")).ToArray();

        // The newest, as a renderer made again leaves the beacons and toast of the old one behind.
        public static SpriteRenderer Beacon(string name) => UnityEngine.Object.FindObjectsOfType<SpriteRenderer>().Last(beacon => beacon.name == name);

        public static string Toast => UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Last(text => text.name == "ToastBody").text;
    }
}
