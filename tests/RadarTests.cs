/*
 * Checks the radar plug-in end to end with xUnit. Each test restarts it through Host.Start,
 * optionally passing config lines that replace defaults, and places doors by entrance id. It then
 * fires the game's hooks (level ready, scan, frames, ship leaving) and asserts on the objects,
 * texts and log lines left behind. The first group checks each visible job; the second checks the
 * rules behind them: fallbacks, the rate limit, off-mesh positions and the fire-exit cap.
 * Positions are compared through Vector3.Equals, which uses the tolerant ==, so float noise does
 * not fail a test.
 */
using System.IO;
using System.Linq;
using GuidedCompanyRadar.Radar;
using UnityEngine;
using Xunit;

namespace GuidedCompanyRadar.Tests
{
    public class RadarTests
    {
        private static readonly Vector3 MainDoor = new Vector3(0f, 0f, 30f);
        private static readonly Vector3 FireExit = new Vector3(20f, 0f, 15f);

        /// <summary>
        /// Assert.Single fails when the scene holds no scan node or more than one, so every use
        /// also checks that nodes are not duplicated.
        /// </summary>
        private static ScanNodeProperties ScanNode => Assert.Single(Object.FindObjectsOfType<ScanNodeProperties>());

        // The jobs, one each.

        [Fact]
        public void Load_writes_the_settings_makes_the_renderer_and_logs_enabled()
        {
            // Instance is static and outlives a test, so the old renderer is destroyed first;
            // otherwise NotNull below would pass even if this load made no renderer.
            if (PulseTrailRenderer.Instance != null)
                Object.Destroy(PulseTrailRenderer.Instance.gameObject);
            Host.Start();

            // The defaults are expected in the file in ConfigFile's "Key = Value" form: a 2.5 s
            // pulse, a 0.24 trail width and a 0.25 height offset.
            string config = File.ReadAllText(Host.ConfigFile);
            foreach (string line in new[] { "EnableEntranceRadar = true", "TrailColorHex = #FF6A00", "PulseDuration = 2.5", "TrailWidth = 0.24", "HeightOffset = 0.25" })
                Assert.Contains(line, config);
            Assert.NotNull(PulseTrailRenderer.Instance);
            Assert.Contains("EntranceRadar=ENABLED", Host.Log.ToString());
        }

        [Fact]
        public void Edited_colour_and_duration_take_effect()
        {
            // A duration of 4 keeps the pulse running at 3 s, where the default 2.5 would already
            // have ended it; #00FF00 reads as (0, 1, 0).
            Host.Start("TrailColorHex = #00FF00", "PulseDuration = 4");
            Host.AddDoor(0, MainDoor);
            Host.Hud.PingScan_performed();
            Host.Frames(3f);

            Assert.True(Host.Pulsing);
            Color beacon = Host.Beacon("GuidedCompany_MainBeacon").color;
            Assert.Equal((0f, 1f, 0f), (beacon.r, beacon.g, beacon.b));
        }

        [Fact]
        public void Level_ready_puts_the_scan_node_over_the_main_entrance()
        {
            Host.Start();
            Host.AddDoor(1, FireExit);
            Host.AddDoor(0, MainDoor);
            // The fire exit is added first, so the node landing on the id 0 door shows the choice
            // does not follow the order doors were added in.
            Host.Round.FinishGeneratingLevel();

            Assert.Equal("FACILITY MAIN ENTRANCE", ScanNode.headerText);
            // The node sits 1.5 above the door at (0, 0, 30).
            Assert.Equal(new Vector3(0f, 1.5f, 30f), ScanNode.transform.position);
        }

        [Fact]
        public void Scan_outside_draws_the_routes_icons_and_toast()
        {
            Host.Start();
            Host.AddDoor(0, MainDoor);
            Host.AddDoor(1, FireExit);
            Host.Hud.PingScan_performed();

            LineRenderer main = Host.MainLine;
            Vector3[] mainPoints = Enumerable.Range(0, main.positionCount).Select(main.GetPosition).ToArray();
            // The expected start puts the player at the origin, lifted to 0.28; the route ends at
            // the door lifted by the default HeightOffset 0.25.
            Assert.Equal(new Vector3(0f, 0.28f, 0f), mainPoints.First());
            Assert.Equal(new Vector3(0f, 0.25f, 30f), mainPoints.Last());
            // The branch leaves the main route where the two part, not at the player.
            LineRenderer branch = Assert.Single(Host.FireExitLines);
            // Skip(1) leaves out the player's end of the main route, so the branch must join at a
            // later point.
            Assert.Contains(branch.GetPosition(0), mainPoints.Skip(1));
            Assert.Equal(new Vector3(20f, 0.25f, 15f), branch.GetPosition(branch.positionCount - 1));
            // Door icons float 1.8 above their doors, and index 0 names the first fire exit's
            // icon.
            Assert.Equal(new Vector3(0f, 1.8f, 30f), Host.Beacon("GuidedCompany_MainBeacon").transform.position);
            Assert.Equal(new Vector3(20f, 1.8f, 15f), Host.Beacon("GuidedCompany_FireExitBeacon_0").transform.position);
            // Both figures equal straight-line distances from the origin: 30 and √(20² + 15²) =
            // 25; only the fire-exit part is coloured.
            Assert.Equal("Main: 30m | <color=#FF4444>Fire Exit: 25m</color>", Host.Toast);
        }

        [Fact]
        public void Frames_anchor_the_route_to_the_player_then_fade_and_end_the_pulse()
        {
            Host.Start();
            Host.AddDoor(0, MainDoor);
            Host.Hud.PingScan_performed();

            // Moving the player after the scan checks that frames re-anchor the route: after 1 s
            // it starts at (0, 0.28, 3), the new position with the same 0.28 lift.
            Host.Player.transform.position = new Vector3(0f, 0f, 3f);
            Host.Frames(1f);
            Assert.Equal(new Vector3(0f, 0.28f, 3f), Host.MainLine.GetPosition(0));
            // Icon alpha is expected to be 0.95 after 1 s and 0.475 after 1 + 1.25 = 2.25 s, each
            // within 0.01.
            Assert.Equal(0.95f, Host.Beacon("GuidedCompany_MainBeacon").color.a, 0.01f);

            Host.Frames(1.25f);
            Assert.Equal(0.475f, Host.Beacon("GuidedCompany_MainBeacon").color.a, 0.01f);

            // 1 + 1.25 + 0.3 = 2.55 s in all, past the default 2.5 s PulseDuration, so the pulse
            // has ended and the route is hidden.
            Host.Frames(0.3f);
            Assert.False(Host.Pulsing);
            Assert.False(Host.MainLine.enabled);
            // The toast outlasts the pulse: held for 3.2 s, then faded out.
            CanvasGroup toast = Object.FindObjectsOfType<CanvasGroup>().Last();
            Assert.Equal(1f, toast.alpha);
            // At 2.55 + 1.5 = 4.05 s, past the 3.2 s hold, the toast has faded to 0.
            Host.Frames(1.5f);
            Assert.Equal(0f, toast.alpha);
        }

        [Fact]
        public void Ship_leaving_removes_the_scan_node_and_stops_the_pulse()
        {
            Host.Start();
            Host.AddDoor(0, MainDoor);
            Host.Round.FinishGeneratingLevel();
            Host.Hud.PingScan_performed();
            StartOfRound.Instance.ShipLeave();

            Assert.Empty(Object.FindObjectsOfType<ScanNodeProperties>());
            Assert.False(Host.Pulsing);
        }

        [Fact]
        public void Door_icons_mark_the_main_entrance_with_a_dot_and_fire_exits_with_a_slash()
        {
            Host.Start();
            Texture2D main = Host.Beacon("GuidedCompany_MainBeacon").sprite.texture;
            Texture2D fire = Host.Beacon("GuidedCompany_FireExitBeacon_0").sprite.texture;

            Assert.Equal(Color.white, main.GetPixel(28, 29));
            Assert.NotEqual(Color.white, fire.GetPixel(28, 29));
            Assert.Equal(Color.white, fire.GetPixel(25, 20));
            Assert.NotEqual(Color.white, main.GetPixel(25, 20));
        }

        // The rules the jobs rest on.

        [Fact]
        public void Unreadable_colour_falls_back_to_orange()
        {
            // "orange" has no leading #, so the colour parser rejects it and the trail falls back
            // to orange, expected as exactly (1, 0.42, 0).
            Host.Start("TrailColorHex = orange");
            Host.AddDoor(0, MainDoor);
            Host.Hud.PingScan_performed();
            Host.Frames(0.5f);

            Color beacon = Host.Beacon("GuidedCompany_MainBeacon").color;
            Assert.Equal((1f, 0.42f, 0f), (beacon.r, beacon.g, beacon.b));
        }

        [Fact]
        public void Disabled_radar_ignores_the_scan()
        {
            // With the radar disabled, loading logs DISABLED, and a scan neither pulses nor logs
            // "Radar Pulse Active".
            Host.Start("EnableEntranceRadar = false");
            Host.AddDoor(0, MainDoor);
            Host.Hud.PingScan_performed();

            Assert.Contains("EntranceRadar=DISABLED", Host.Log.ToString());
            Assert.False(Host.Pulsing);
            Assert.Equal(0, Host.Count("Radar Pulse Active"));
        }

        [Fact]
        public void Without_an_id_0_door_the_named_object_then_the_first_fire_exit_is_the_main_entrance()
        {
            Host.Start();
            Host.AddDoor(1, FireExit);
            // A plain object named MainEntrance, with no EntranceTeleport, is the second choice
            // for the main entrance; once it is destroyed, the fire exit with id 1 is used, each
            // time with the node 1.5 above.
            var named = new GameObject("MainEntrance");
            named.transform.position = new Vector3(-10f, 0f, 20f);
            Host.Round.FinishGeneratingLevel();
            Assert.Equal(new Vector3(-10f, 1.5f, 20f), ScanNode.transform.position);

            Object.Destroy(named);
            // This second level-ready call must replace the node rather than add one, since
            // ScanNode demands exactly one.
            Host.Round.FinishGeneratingLevel();
            Assert.Equal(new Vector3(20f, 1.5f, 15f), ScanNode.transform.position);
        }

        [Fact]
        public void Without_doors_a_scan_shows_nothing_and_logs_once()
        {
            Host.Start();
            Host.Hud.PingScan_performed();
            // The 1 s step keeps the second scan clear of the rate limit, so a count of 1 shows
            // the message is logged once rather than the scan being dropped.
            Time.time += 1f;
            Host.Hud.PingScan_performed();

            Assert.False(Host.Pulsing);
            Assert.Equal(1, Host.Count("No valid entrance doors found"));
        }

        [Fact]
        public void Scan_inside_the_facility_cancels_the_pulse()
        {
            Host.Start();
            Host.AddDoor(0, MainDoor);
            Host.Hud.PingScan_performed();
            Assert.True(Host.Pulsing);

            // Once the player is inside, the next scan cancels the running pulse instead of
            // starting one.
            Host.Player.isInsideFactory = true;
            Host.Hud.PingScan_performed();
            Assert.False(Host.Pulsing);
            Assert.False(Host.MainLine.enabled);
        }

        [Fact]
        public void Second_scan_within_the_rate_limit_is_ignored()
        {
            Host.Start();
            Host.AddDoor(0, MainDoor);
            Host.Hud.PingScan_performed();
            Host.Player.transform.position = new Vector3(5f, 0f, 0f);
            // 0.2 s is within the rate limit, so the route still starts at the old (0, 0.28, 0),
            // not at (5, 0.28, 0), and only one pulse is logged.
            Time.time += 0.2f;
            Host.Hud.PingScan_performed();

            Assert.Equal(1, Host.Count("Radar Pulse Active"));
            Assert.Equal(new Vector3(0f, 0.28f, 0f), Host.MainLine.GetPosition(0));
        }

        [Fact]
        public void No_route_from_off_the_walkable_area_or_to_an_unconnected_door()
        {
            Host.Start();
            Host.AddDoor(0, MainDoor);
            Host.AddDoor(1, new Vector3(105f, 0f, 105f));

            // From (0, 0, -20), off the walkable area, no pulse starts at all.
            Host.Player.transform.position = new Vector3(0f, 0f, -20f);
            Host.Hud.PingScan_performed();
            Assert.False(Host.Pulsing);

            Host.Player.transform.position = Vector3.zero;
            // The 1 s step keeps this retry clear of the rate limit.
            Time.time += 1f;
            Host.Hud.PingScan_performed();
            Assert.True(Host.MainLine.enabled);
            // The door at (105, 0, 105) gets no route, and the toast lists only the main entrance.
            Assert.Empty(Host.FireExitLines);
            Assert.Equal("Main: 30m", Host.Toast);
        }

        [Fact]
        public void More_than_four_fire_exits_draw_four()
        {
            Host.Start();
            Host.AddDoor(0, MainDoor);
            // Fire exits with ids 1 to 5 stand at x = -20, -10, 0, 10 and 20 on z = 20; only four
            // of their routes are drawn.
            for (int i = 1; i <= 5; i++)
                Host.AddDoor(i, new Vector3(-30f + 10f * i, 0f, 20f));
            Host.Hud.PingScan_performed();

            Assert.Equal(4, Host.FireExitLines.Length);
        }
    }
}
