using GuidedCompanyRadar.Radar;
using HarmonyLib;

namespace GuidedCompanyRadar.Patches
{
    /// <summary>
    /// The scan button starts a pulse. The renderer has no Update of its own, so the HUD's frame
    /// update drives its fade and toast.
    /// </summary>
    [HarmonyPatch(typeof(HUDManager))]
    internal static class HUDScanPatch
    {
        [HarmonyPatch("PingScan_performed")]
        [HarmonyPostfix]
        private static void PingScanPostfix()
        {
            if (Configuration.EnableEntranceRadar.Value)
            {
                PulseTrailRenderer.GetOrCreate().TriggerPulse();
            }
        }

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void UpdatePostfix()
        {
            // The plug-in makes the renderer only while the radar is enabled.
            if (PulseTrailRenderer.Instance != null)
            {
                PulseTrailRenderer.Instance.Tick(GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null);
            }
        }
    }
}
