using GuidedCompanyRadar.Radar;
using HarmonyLib;

namespace GuidedCompanyRadar.Patches
{
    /// <summary>
    /// A new level gets its scan node at the main entrance, and the ship leaving clears the doors,
    /// the scan node and a pulse still on screen.
    /// </summary>
    [HarmonyPatch]
    internal static class RoundLifecyclePatch
    {
        [HarmonyPatch(typeof(RoundManager), "FinishGeneratingLevel")]
        [HarmonyPostfix]
        private static void FinishGeneratingLevelPostfix()
        {
            // Cleared first, so the last level's node is rebuilt rather than moved.
            EntranceManager.Clear();
            EntranceManager.RefreshEntrances();
        }

        [HarmonyPatch(typeof(StartOfRound), "ShipLeave")]
        [HarmonyPostfix]
        private static void ShipLeavePostfix()
        {
            EntranceManager.Clear();
            if (PulseTrailRenderer.Instance != null)
            {
                PulseTrailRenderer.Instance.StopPulse();
            }
        }
    }
}
