/*
 * Plugin entry point: on Awake it stores the logger, loads configuration, applies two Harmony
 * patch classes and, when the radar setting is on, creates the pulse trail renderer. Every step
 * that can throw is caught and logged, so a failed patch or renderer still lets the load message
 * print.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using System;

namespace GuidedCompanyRadar
{
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PLUGIN_GUID    = "com.veltabex.guidedcompanyradar";
        public const string PLUGIN_NAME    = "GuidedCompanyRadar";
        public const string PLUGIN_VERSION = "1.0.0";

        public static Plugin Instance { get; private set; }
        public static ManualLogSource Log { get; private set; }
        public static Harmony HarmonyInstance { get; private set; }

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            // Config must be bound before the EnableEntranceRadar reads below, which would
            // otherwise hit a null entry.
            Configuration.Init(Config);

            HarmonyInstance = new Harmony(PLUGIN_GUID);

            // Apply our two patches
            PatchType(typeof(Patches.HUDScanPatch));
            PatchType(typeof(Patches.RoundLifecyclePatch));

            // Initialize the pulse trail renderer early.
            try
            {
                if (Configuration.EnableEntranceRadar.Value)
                {
                    Radar.PulseTrailRenderer.GetOrCreate();
                }
            }
            catch (Exception ex)
            {
                Log.LogError($"[EntranceRadar] Failed to initialize PulseTrailRenderer: {ex}");
            }

            Log.LogInfo($"{PLUGIN_NAME} v{PLUGIN_VERSION} loaded (EntranceRadar={(Configuration.EnableEntranceRadar.Value ? "ENABLED" : "DISABLED")}).");
        }

        /// <summary>
        /// Patches one class at a time, so an exception in one class is logged without stopping the
        /// other from being applied.
        /// </summary>
        private void PatchType(Type t)
        {
            try
            {
                HarmonyInstance.CreateClassProcessor(t).Patch();
            }
            catch (Exception ex)
            {
                Log.LogError($"Failed to patch {t.Name}: {ex}");
            }
        }
    }
}
