/*
 * Binds five entrance-radar settings under the "EntranceRadar" section of the BepInEx config file
 * and turns the hex colour setting into a Unity Color once, during Init. The ConfigEntry
 * properties stay null until Init runs, so Init has to come before any read of them.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace GuidedCompanyRadar
{
    public static class Configuration
    {
        public static ConfigEntry<bool>   EnableEntranceRadar { get; private set; }
        public static ConfigEntry<string> TrailColorHex { get; private set; }
        public static ConfigEntry<float>  PulseDuration { get; private set; }
        public static ConfigEntry<float>  TrailWidth { get; private set; }
        public static ConfigEntry<float>  HeightOffset { get; private set; }

        /// <summary>
        /// Holds the orange fallback until Init runs. After that only Init sets it, so later edits
        /// to TrailColorHex are not re-parsed here.
        /// </summary>
        public static Color TrailColor { get; private set; } = new Color(1f, 0.42f, 0f, 1f);

        public static void Init(ConfigFile cfg)
        {
            EnableEntranceRadar = cfg.Bind(
                "EntranceRadar",
                "EnableEntranceRadar",
                true,
                "Enables RMB scanner facility radar trail, camera-facing floating billboard icons, and bottom-right visor distance HUD.");

            TrailColorHex = cfg.Bind(
                "EntranceRadar",
                "TrailColorHex",
                "#FF6A00",
                "Hex color code for the main entrance pulse trail and beacon.");

            PulseDuration = cfg.Bind(
                "EntranceRadar",
                "PulseDuration",
                2.5f,
                "Duration of the pulse animation in seconds.");

            TrailWidth = cfg.Bind(
                "EntranceRadar",
                "TrailWidth",
                0.24f,
                "Width of the pulse trail in meters.");

            HeightOffset = cfg.Bind(
                "EntranceRadar",
                "HeightOffset",
                0.25f,
                "Vertical offset in meters above terrain.");

            // TryParseHtmlString accepts forms such as "#FF6A00", which gives about (1, 0.42, 0,
            // 1). An unparsable string falls back to the same orange.
            if (ColorUtility.TryParseHtmlString(TrailColorHex.Value, out var c))
                TrailColor = c;
            else
                TrailColor = new Color(1f, 0.42f, 0f, 1f);
        }
    }
}
