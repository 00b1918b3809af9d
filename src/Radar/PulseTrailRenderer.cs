/*
 * Draws a timed navigation pulse from the local player, while outside, to the main door and up to
 * four fire exits. Each door gets a line renderer plus a floating sprite beacon with a point
 * light, and a small HUD toast lists the door distances. TriggerPulse gathers door data, computes
 * NavMesh routes with TryCalculateSafePath, trims each fire-exit route with SliceBranchPath so it
 * starts where it leaves the main route, and enables the matching visuals. Tick must then be
 * called repeatedly: it fades the toast and, during a pulse, re-anchors the main line, bobs and
 * turns the beacons, and scales every visual by one shared fade alpha.
 */
using System.Collections.Generic;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace GuidedCompanyRadar.Radar
{
    // Handles the spatial waypoint pulse.
    // Completely parked and hidden when player is inside the building.
    // Visualizes navigation to main entrance (yellowish), plus up to 4 unique routes to Fire Exits (dark red).
    // Fire exit paths branch off the main entrance route where the two routes diverge.
    // Shows a single bottom-right toast notification with the door distances.
    public class PulseTrailRenderer : MonoBehaviour
    {
        /// <summary>
        /// Caps both the number of fire-exit slots built up front in SetupComponents and the number
        /// of routes TriggerPulse draws in one pulse.
        /// </summary>
        private const int MaxFireExits = 4;

        /// <summary>
        /// These four lists are parallel: slot i of each belongs to the same fire exit, because
        /// CreateFireExitBranch appends to all of them together. Loops that index one list by
        /// another list's count rely on that.
        /// </summary>
        private readonly List<LineRenderer> fireExitLines = new List<LineRenderer>();
        private readonly List<GameObject> fireExitBeacons = new List<GameObject>();
        private readonly List<SpriteRenderer> fireExitRenderers = new List<SpriteRenderer>();
        private readonly List<Light> fireExitLights = new List<Light>();

        /// <summary>
        /// Lives on this host object itself; fire-exit lines sit on child objects, while every
        /// beacon is a separate root object kept alive with DontDestroyOnLoad.
        /// </summary>
        private LineRenderer mainLineRenderer;
        private Material iconMaterial;
        private Material fireExitIconMaterial;
        private GameObject mainBeacon;
        private SpriteRenderer mainBeaconSpriteRenderer;
        private Light mainLight;

        /// <summary>
        /// Reused across triggers for the main route; SliceBranchPath reads it to find where each
        /// fire-exit route diverges, so it must be filled before the fire-exit loop runs.
        /// </summary>
        private readonly List<Vector3> mainWaypoints = new List<Vector3>(128);
        private readonly List<List<Vector3>> fireExitWaypointsList = new List<List<Vector3>>();
        /// <summary>
        /// Seconds the toast holds at, or fades toward, full opacity after each
        /// ShowBottomRightToast call before it starts fading out.
        /// </summary>
        private readonly float toastDuration = 3.2f;

        // Dark red luxury gradient colors
        private static readonly Color DarkRedColor = new Color(0.72f, 0.05f, 0.08f, 0.95f);
        private static readonly Color DarkRedGlow = new Color(0.95f, 0.15f, 0.18f, 1f);

        private GameObject toastPanelObj;
        private CanvasGroup toastCanvasGroup;
        private TextMeshProUGUI toastHeaderText;
        private TextMeshProUGUI toastBodyText;

        /// <summary>
        /// Counts down from toastDuration in UpdateToastTimer; a positive value means the toast is
        /// fading in or holding.
        /// </summary>
        private float toastTimer;
        /// <summary>
        /// Starts at -1 so the first trigger always passes the 0.35 s rate limit, since Time.time
        /// is never negative.
        /// </summary>
        private float lastTriggerTime = -1f;
        /// <summary>
        /// Time.time of the last successful trigger; UpdatePulseVisuals subtracts it to get the
        /// pulse age used for fading and expiry.
        /// </summary>
        private float pulseStartTime;
        private bool isPulsing;

        /// <summary>
        /// Unbobbed beacon anchors 1.8 m above each door. UpdateBeaconTransform adds the bob to
        /// these each frame rather than to the current position, so the motion never drifts. Fire
        /// entries line up with the beacon slot of the same index.
        /// </summary>
        private Vector3 currentMainBasePos = Vector3.zero;
        private readonly List<Vector3> currentFireBasePositions = new List<Vector3>();

        public static PulseTrailRenderer Instance { get; private set; }

        /// <summary>
        /// True from a successful trigger until StopPulse runs.
        /// </summary>
        public bool IsPulsing => this.isPulsing;

        /// <summary>
        /// Returns the existing instance or builds a hidden, scene-persistent host. AddComponent
        /// runs Awake at once, so Instance and all visuals are already set up before the assignment
        /// below.
        /// </summary>
        public static PulseTrailRenderer GetOrCreate()
        {
            if (Instance != null)
                return Instance;

            var go = new GameObject("GuidedCompany_PulseTrailRenderer");
            Object.DontDestroyOnLoad(go);
            go.hideFlags = HideFlags.HideAndDontSave;
            Instance = go.AddComponent<PulseTrailRenderer>();
            return Instance;
        }

        private void Awake()
        {
            // Any extra component destroys its own object and leaves the registered singleton in
            // place.
            if (Instance != null && Instance != this)
            {
                Destroy(this.gameObject);
                return;
            }

            Instance = this;
            Object.DontDestroyOnLoad(this.gameObject);
            // HideAndDontSave keeps the host out of the hierarchy and out of saved scenes; with
            // DontDestroyOnLoad it survives scene changes.
            this.gameObject.hideFlags = HideFlags.HideAndDontSave;
            this.SetupComponents();
            Plugin.Log?.LogInfo("[EntranceRadar] PulseTrailRenderer (Multi-Door Navigation + Dark Red Fire Exit Branches) initialized.");
        }

        private void OnDestroy()
        {
            // Clears the static reference only when this is the registered instance, so destroying
            // a rejected duplicate does not orphan the real one.
            if (Instance == this)
                Instance = null;
        }

        private void SetupComponents()
        {
            this.gameObject.layer = LayerMask.NameToLayer("Default");

            // Reuses a LineRenderer already attached, so a repeated setup does not add a second
            // component.
            this.mainLineRenderer = this.gameObject.GetComponent<LineRenderer>() ?? this.gameObject.AddComponent<LineRenderer>();
            this.ConfigureLineRenderer(this.mainLineRenderer, Configuration.TrailColor, false);

            this.CreateMainBeacon();

            // Prebuilds all MaxFireExits slots so TriggerPulse normally just reuses them; it can
            // still grow the lists if a slot is missing.
            for (int i = 0; i < MaxFireExits; i++)
            {
                this.CreateFireExitBranch(i);
            }
        }

        /// <summary>
        /// Applies shared line settings; isFireExit only picks a slightly thinner width profile and
        /// the red gradient. Lines start disabled and are enabled only by TriggerPulse.
        /// </summary>
        private void ConfigureLineRenderer(LineRenderer lr, Color baseCol, bool isFireExit)
        {
            lr.useWorldSpace = true;
            lr.numCornerVertices = 6;
            lr.numCapVertices = 6;
            lr.alignment = LineAlignment.View;
            lr.textureMode = LineTextureMode.Stretch;

            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;

            // Width tapers at both ends and peaks mid-way. The curve is scaled by widthMultiplier,
            // so with the 0.24 fallback the main line's widest point is 0.28 × 0.24 ≈ 0.067 world
            // units.
            lr.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0.08f),
                new Keyframe(0.15f, isFireExit ? 0.20f : 0.25f),
                new Keyframe(0.50f, isFireExit ? 0.24f : 0.28f),
                new Keyframe(0.85f, isFireExit ? 0.18f : 0.22f),
                new Keyframe(1f, 0.10f)
            );

            lr.widthMultiplier = Configuration.TrailWidth != null ? Configuration.TrailWidth.Value : 0.24f;

            // Keeps the first shader found; if none exists the renderer keeps its default
            // material. Queue 3100 draws the line after ordinary transparent geometry at 3000, and
            // each line gets its own material instance.
            var lineShader = Shader.Find("Sprites/Default") ?? Shader.Find("Particles/Standard Unlit") ?? Shader.Find("Unlit/Transparent");
            if (lineShader != null)
            {
                lr.material = new Material(lineShader) { renderQueue = 3100 };
            }

            lr.colorGradient = this.BuildGradient(baseCol, 1f, isFireExit);
            lr.enabled = false;
        }

        /// <summary>
        /// Builds a fresh gradient whose alpha keys are scaled by alpha, with zero opacity at both
        /// ends so the line fades in at the player and out at the door. At alpha 1 the main line
        /// peaks at 0.75 opacity mid-way and a fire-exit line at 0.9; SetAlpha calls this every
        /// frame of a pulse.
        /// </summary>
        private Gradient BuildGradient(Color baseCol, float alpha, bool isFireExit)
        {
            var grad = new Gradient();
            if (isFireExit)
            {
                grad.SetKeys(
                    new GradientColorKey[]
                    {
                        new GradientColorKey(new Color(1.0f, 0.35f, 0.35f), 0f),
                        new GradientColorKey(DarkRedGlow, 0.25f),
                        new GradientColorKey(DarkRedColor, 0.65f),
                        new GradientColorKey(new Color(0.55f, 0.02f, 0.05f), 1f)
                    },
                    new GradientAlphaKey[]
                    {
                        new GradientAlphaKey(0f, 0f),
                        new GradientAlphaKey(0.7f * alpha, 0.2f),
                        new GradientAlphaKey(0.9f * alpha, 0.5f),
                        new GradientAlphaKey(0.7f * alpha, 0.8f),
                        new GradientAlphaKey(0f, 1f)
                    }
                );
            }
            else
            {
                // Main colors run from a pale warm tint through the configured trail color and an
                // orange band back to the trail color at the door end.
                grad.SetKeys(
                    new GradientColorKey[]
                    {
                        new GradientColorKey(new Color(1f, 0.85f, 0.5f), 0f),
                        new GradientColorKey(baseCol, 0.35f),
                        new GradientColorKey(new Color(1.0f, 0.35f, 0f), 0.75f),
                        new GradientColorKey(baseCol, 1f)
                    },
                    new GradientAlphaKey[]
                    {
                        new GradientAlphaKey(0f, 0f),
                        new GradientAlphaKey(0.55f * alpha, 0.2f),
                        new GradientAlphaKey(0.75f * alpha, 0.5f),
                        new GradientAlphaKey(0.55f * alpha, 0.8f),
                        new GradientAlphaKey(0f, 1f)
                    }
                );
            }
            return grad;
        }

        /// <summary>
        /// Returns null when neither shader is found, and callers then leave the sprite's default
        /// material. Queue 3150 draws beacons after the lines at 3100.
        /// </summary>
        private static Material CreateBeaconMaterial()
        {
            var shader = Shader.Find("Sprites/Default") ?? Shader.Find("Unlit/Transparent");
            if (shader == null)
                return null;
            return new Material(shader) { renderQueue = 3150 };
        }

        private void CreateMainBeacon()
        {
            // A beacon that already exists is kept, so its sprite, light and material are never
            // created twice.
            if (this.mainBeacon != null)
                return;

            this.mainBeacon = new GameObject("GuidedCompany_MainBeacon");
            Object.DontDestroyOnLoad(this.mainBeacon);
            this.mainBeacon.hideFlags = HideFlags.HideAndDontSave;

            this.mainBeaconSpriteRenderer = this.mainBeacon.AddComponent<SpriteRenderer>();
            this.mainBeaconSpriteRenderer.sprite = EntranceManager.GetEntranceIconSprite();
            this.mainBeaconSpriteRenderer.sortingOrder = 3000;

            this.iconMaterial = CreateBeaconMaterial();
            if (this.iconMaterial != null)
            {
                this.mainBeaconSpriteRenderer.material = this.iconMaterial;
            }

            Color baseCol = Configuration.TrailColor;
            this.mainBeaconSpriteRenderer.color = new Color(baseCol.r, baseCol.g, baseCol.b, 0.95f);
            // Drawn at 1.5× scale, a bit larger than the 1.35× fire-exit beacons; SetAlpha later
            // scales its light from the 1.8 intensity set below.
            this.mainBeacon.transform.localScale = Vector3.one * 1.5f;

            this.mainLight = this.mainBeacon.AddComponent<Light>();
            this.mainLight.type = LightType.Point;
            this.mainLight.range = 8f;
            this.mainLight.intensity = 1.8f;
            this.mainLight.color = new Color(1.0f, 0.55f, 0.1f);
            this.mainLight.shadows = LightShadows.None;

            // Starts hidden; TriggerPulse activates it only when a main route was found.
            this.mainBeacon.SetActive(false);
        }

        private void CreateFireExitBranch(int index)
        {
            // 1. Create Line Renderer branch
            var lineGo = new GameObject($"GuidedCompany_FireExitLine_{index}");
            // Parenting ties the line's lifetime to the host; the beacon created below stays a
            // separate root object.
            lineGo.transform.SetParent(this.transform, false);
            Object.DontDestroyOnLoad(lineGo);
            lineGo.hideFlags = HideFlags.HideAndDontSave;

            var lr = lineGo.AddComponent<LineRenderer>();
            this.ConfigureLineRenderer(lr, DarkRedColor, true);
            this.fireExitLines.Add(lr);

            // 2. Create beacon branch
            var beaconGo = new GameObject($"GuidedCompany_FireExitBeacon_{index}");
            Object.DontDestroyOnLoad(beaconGo);
            beaconGo.hideFlags = HideFlags.HideAndDontSave;

            var sr = beaconGo.AddComponent<SpriteRenderer>();
            sr.sprite = EntranceManager.GetFireExitIconSprite();
            sr.sortingOrder = 3000;

            // All fire-exit sprites share one material, created on the first slot that needs it.
            if (this.fireExitIconMaterial == null)
            {
                this.fireExitIconMaterial = CreateBeaconMaterial();
            }
            if (this.fireExitIconMaterial != null)
            {
                sr.material = this.fireExitIconMaterial;
            }
            sr.color = DarkRedColor;
            beaconGo.transform.localScale = Vector3.one * 1.35f;

            var light = beaconGo.AddComponent<Light>();
            light.type = LightType.Point;
            light.range = 6.5f;
            light.intensity = 1.6f;
            light.color = new Color(0.85f, 0.08f, 0.12f); // Dark red point light
            light.shadows = LightShadows.None;

            beaconGo.SetActive(false);

            // Appended last and together so the four per-slot lists keep equal counts and matching
            // indices.
            this.fireExitBeacons.Add(beaconGo);
            this.fireExitRenderers.Add(sr);
            this.fireExitLights.Add(light);
        }

        /// <summary>
        /// Triggers navigation path calculation to all known entrances (Main Door & Fire Exits).
        /// Does nothing and hides active visuals when player is inside.
        /// </summary>
        public void TriggerPulse()
        {
            // These early returns hide nothing already shown; an active pulse keeps running until
            // UpdatePulseVisuals ends it.
            if (!Configuration.EnableEntranceRadar.Value)
                return;

            var localPlayer = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            if (localPlayer == null || localPlayer.isPlayerDead)
                return;

            // StopPulse defaults hideToast to true, so entering also removes the toast at once.
            if (localPlayer.isInsideFactory)
            {
                this.StopPulse();
                return;
            }

            // Rate limit triggers to prevent spam navigation recalculation
            if (Time.time - this.lastTriggerTime < 0.35f)
                return;
            // Stamped before the door lookup and path search, so even a trigger that finds no
            // doors or routes blocks others for 0.35 s. Example: triggers at 10.0 and 10.2 s drop
            // the second; one at 10.4 s passes.
            this.lastTriggerTime = Time.time;

            // Without door data nothing changes: lines, beacons and toast from an earlier pulse
            // stay as they are.
            if (!EntranceManager.GetDoors(out DoorInfo mainDoor, out List<DoorInfo> fireExits))
                return;

            // Measures routes and distances from the body transform when present, otherwise from
            // the controller's own position.
            Vector3 pathOrigin = localPlayer.thisPlayerBody != null
                ? localPlayer.thisPlayerBody.position
                : localPlayer.transform.position;

            // 1. Calculate main door path
            this.mainWaypoints.Clear();
            // With no main door the path is never computed and mainWaypoints stays empty, which
            // makes SliceBranchPath return each fire-exit route whole.
            bool hasMainPath = mainDoor != null && TryCalculateSafePath(pathOrigin, mainDoor.NavPosition, mainDoor.WorldPosition, this.mainWaypoints);

            // 2. Calculate up to 4 fire exit unique paths and branch them naturally off the main door path
            this.fireExitWaypointsList.Clear();
            this.currentFireBasePositions.Clear();

            // feCount is both the number of routes drawn and the next free visual slot;
            // shortestFeDist tracks the nearest exit.
            int feCount = 0;
            float shortestFeDist = float.MaxValue;

            // Walks exits in list order and stops after four drawn routes, so later exits are
            // ignored even if closer.
            for (int i = 0; i < fireExits.Count && feCount < MaxFireExits; i++)
            {
                DoorInfo fe = fireExits[i];
                if (fe == null)
                    continue;

                List<Vector3> fePath = new List<Vector3>(64);
                if (TryCalculateSafePath(pathOrigin, fe.NavPosition, fe.WorldPosition, fePath))
                {
                    // The toast distance is a straight line to the door, not the walked route
                    // length, and it counts any exit with a complete path even if its branch is
                    // discarded just below.
                    float distOutside = Vector3.Distance(pathOrigin, fe.WorldPosition);
                    if (distOutside < shortestFeDist)
                        shortestFeDist = distOutside;

                    // Branch fire exit path directly from entrance corridor path segment, preventing overlaps
                    var slicedBranch = SliceBranchPath(this.mainWaypoints, fePath);
                    // A branch under two points cannot be drawn; the exit then takes no slot and
                    // the next exit can use it.
                    if (slicedBranch == null || slicedBranch.Count < 2)
                        continue;

                    // Grows the parallel slot lists when fewer slots exist than needed; with the
                    // prebuilt slots and the four-route cap this loop normally does nothing.
                    while (feCount >= this.fireExitLines.Count)
                    {
                        this.CreateFireExitBranch(this.fireExitLines.Count);
                    }

                    var feLine = this.fireExitLines[feCount];
                    feLine.positionCount = slicedBranch.Count;
                    feLine.SetPositions(slicedBranch.ToArray());
                    feLine.enabled = true;

                    var feBeacon = this.fireExitBeacons[feCount];
                    // Anchor floats 1.8 m above the door and is stored for per-frame bobbing.
                    Vector3 baseFePos = fe.WorldPosition + Vector3.up * 1.8f;
                    feBeacon.transform.position = baseFePos;
                    feBeacon.SetActive(true);

                    this.currentFireBasePositions.Add(baseFePos);
                    this.fireExitWaypointsList.Add(slicedBranch);

                    feCount++;
                }
            }

            // Disable unused fire exit elements
            for (int i = feCount; i < this.fireExitLines.Count; i++)
            {
                // Clears slots left over from an earlier pulse that drew more exits than this one.
                if (this.fireExitLines[i] != null)
                    this.fireExitLines[i].enabled = false;
                if (this.fireExitBeacons[i] != null)
                    this.fireExitBeacons[i].SetActive(false);
            }

            // If no routes are found, show nothing
            if (!hasMainPath && feCount == 0)
            {
                // With no route at all the pulse and toast are hidden instead of showing an empty
                // trail.
                this.StopPulse();
                return;
            }

            // 3. Apply Main Door visual vectors
            if (hasMainPath && this.mainWaypoints.Count >= 2)
            {
                // Copies the waypoints into the renderer; only point 0 is moved later, in
                // UpdatePulseVisuals, to follow the player.
                this.mainLineRenderer.positionCount = this.mainWaypoints.Count;
                this.mainLineRenderer.SetPositions(this.mainWaypoints.ToArray());
                this.mainLineRenderer.enabled = true;

                this.currentMainBasePos = mainDoor.WorldPosition + Vector3.up * 1.8f;
                if (this.mainBeacon != null)
                {
                    this.mainBeacon.transform.position = this.currentMainBasePos;
                    this.mainBeacon.SetActive(true);
                }
            }
            else
            {
                // Only fire-exit routes were found, so the main line and beacon stay hidden while
                // the pulse still runs for the exits.
                this.mainLineRenderer.enabled = false;
                if (this.mainBeacon != null)
                    this.mainBeacon.SetActive(false);
            }

            // Restarting the clock means a retrigger during an active pulse begins the fade-in
            // again from zero.
            this.pulseStartTime = Time.time;
            this.isPulsing = true;

            // Depends only on the door existing, not on hasMainPath, so the toast can list a main
            // distance with no drawn route; -1 tells the toast to omit that entry.
            float mainDist = mainDoor != null ? Vector3.Distance(pathOrigin, mainDoor.WorldPosition) : -1f;
            this.ShowBottomRightToast(mainDist, feCount > 0 ? shortestFeDist : -1f, feCount);

            Plugin.Log?.LogInfo($"[EntranceRadar] Safe Radar Pulse Active (Outside) | Main Door: {hasMainPath} ({mainDist:F0}m) | Reachable Fire Exits: {feCount}");
        }

        public void StopPulse(bool hideToast = true)
        {
            // Each point light lives on its beacon object, so deactivating the beacon also turns
            // its light off.
            this.isPulsing = false;
            if (this.mainLineRenderer != null) this.mainLineRenderer.enabled = false;
            if (this.mainBeacon != null) this.mainBeacon.SetActive(false);

            // Iterates by the line count and indexes the beacons with the same i, relying on the
            // parallel lists.
            for (int i = 0; i < this.fireExitLines.Count; i++)
            {
                if (this.fireExitLines[i] != null) this.fireExitLines[i].enabled = false;
                if (this.fireExitBeacons[i] != null) this.fireExitBeacons[i].SetActive(false);
            }

            // Hiding sets the toast alpha to 0 at once, without its fade-out, even if its 3.2 s
            // timer has time left.
            if (hideToast)
                this.HideBottomRightToast();
        }

        /// <summary>
        /// Path walker over the NavMesh.
        /// Generates waypoints along connected walkable NavMesh surfaces, subdividing each corner segment.
        /// A waypoint deviating more than 2.0m vertically from the previous one keeps the previous height.
        /// </summary>
        private static bool TryCalculateSafePath(Vector3 startPos, Vector3 targetNav, Vector3 finalDoor, List<Vector3> outWaypoints)
        {
            // Cleared first, so on any false return the caller's list is left empty.
            outWaypoints.Clear();

            // Snaps the start to the NavMesh within 5 m; farther than that from any walkable
            // surface, no path is tried.
            if (!NavMesh.SamplePosition(startPos, out NavMeshHit startHit, 5f, NavMesh.AllAreas))
                return false;

            var navPath = new NavMeshPath();
            // Only complete paths count; a partial path ending short of the target is rejected
            // rather than drawn.
            if (!NavMesh.CalculatePath(startHit.position, targetNav, NavMesh.AllAreas, navPath)
                || navPath.status != NavMeshPathStatus.PathComplete
                || navPath.corners == null
                || navPath.corners.Length < 2)
                return false;

            float heightOffset = Configuration.HeightOffset != null ? Configuration.HeightOffset.Value : 0.25f;
            // The first waypoint is the raw start, not the snapped one, raised 0.28 m, the same
            // lift UpdatePulseVisuals uses when it re-anchors point 0.
            outWaypoints.Add(startPos + Vector3.up * 0.28f);

            Vector3[] corners = navPath.corners;
            for (int i = 0; i < corners.Length - 1; i++)
            {
                Vector3 from = corners[i];
                Vector3 to = corners[i + 1];
                float segmentLength = Vector3.Distance(from, to);
                // Splits each corner-to-corner segment into pieces of at most 1.5 m. Example: a 4
                // m segment gives ceil(4 / 1.5) = 3 steps at 1/3, 2/3 and its end; a zero-length
                // segment still gives one step. Step 0 is skipped because the previous segment
                // already added that corner.
                int steps = Mathf.Max(1, Mathf.CeilToInt(segmentLength / 1.5f));

                for (int step = 1; step <= steps; step++)
                {
                    Vector3 point = Vector3.Lerp(from, to, (float)step / steps);
                    // Each interpolated point is re-snapped within 1.2 m so it follows the
                    // surface; if sampling fails the straight-line point is kept.
                    if (NavMesh.SamplePosition(point, out NavMeshHit hit, 1.2f, NavMesh.AllAreas))
                        point = hit.position;

                    if (outWaypoints.Count > 0)
                    {
                        // Compares against the previous stored waypoint, which already includes
                        // its lift. Example: stored y 10.25 and a new point at 13 differ by 2.75,
                        // so the new point takes y 10.25 before its own lift is added.
                        float previousY = outWaypoints[outWaypoints.Count - 1].y;
                        if (Mathf.Abs(point.y - previousY) > 2f)
                            point.y = previousY;
                    }

                    outWaypoints.Add(point + Vector3.up * heightOffset);
                }
            }

            // The line ends at finalDoor rather than at the last nav corner. The start, at least
            // one step and this point are present here, so the check below is true whenever it is
            // reached.
            outWaypoints.Add(finalDoor + Vector3.up * heightOffset);
            return outWaypoints.Count >= 2;
        }

        /// <summary>
        /// Extracts the divergence sub-path of a fire exit route starting directly from its natural
        /// junction with the main door route, preventing overlapping walls with the entrance corridor.
        /// </summary>
        private static List<Vector3> SliceBranchPath(List<Vector3> mainPath, List<Vector3> fePath)
        {
            if (fePath == null || fePath.Count < 2)
                return null;

            if (mainPath == null || mainPath.Count < 2)
                return fePath;

            // Compares both routes index by index, not by nearest point, stopping at the first
            // pair more than 2 m apart. Since TriggerPulse builds both from the same origin, index
            // 0 matches and never ends the loop.
            int divergeIndex = 0;
            int sharedCount = Mathf.Min(mainPath.Count, fePath.Count);
            for (int i = 0; i < sharedCount; i++)
            {
                divergeIndex = i;
                if (Vector3.Distance(mainPath[i], fePath[i]) > 2f)
                    break;
            }

            // Backs up one index to the last shared point. Example: indices 0–2 within 2 m and
            // index 3 not gives divergeIndex 3, junction 2, so the branch is mainPath[2] then
            // fePath[2] onward. If no pair splits, a 10-point main route and 6-point exit route
            // give mainPath[4], fePath[4], fePath[5].
            int junctionIndex = Mathf.Max(0, divergeIndex - 1);
            var branch = new List<Vector3>(fePath.Count - junctionIndex + 1);
            // Starting on the main route's point joins the two lines visually; since junctionIndex
            // is below sharedCount, this condition always holds.
            if (junctionIndex < mainPath.Count)
                branch.Add(mainPath[junctionIndex]);

            for (int i = junctionIndex; i < fePath.Count; i++)
            {
                branch.Add(fePath[i]);
            }

            if (branch.Count < 2)
                return fePath;

            return branch;
        }

        /// <summary>
        /// Fills the toast text and restarts its hold timer; the fade itself happens in
        /// UpdateToastTimer. A negative distance leaves that entry out. Example: mainDist 42.6 and
        /// fireDist 17.2 with one exit give "Main: 43m | Fire Exit: 17m", the fire part tinted red
        /// by TextMeshPro rich text.
        /// </summary>
        private void ShowBottomRightToast(float mainDist, float fireDist, int fireCount)
        {
            this.EnsureToastUI();
            // If the HUD was not ready the toast could not be built, and the call does nothing.
            if (this.toastCanvasGroup == null)
                return;

            if (this.toastHeaderText != null)
                this.toastHeaderText.text = "[!] FACILITY ENTRANCES";

            if (this.toastBodyText != null)
            {
                string body = string.Empty;
                if (mainDist >= 0f)
                    body += $"Main: {Mathf.RoundToInt(mainDist)}m";

                if (fireDist >= 0f && fireCount > 0)
                {
                    if (body.Length > 0) body += " | ";
                    body += $"<color=#FF4444>Fire Exit: {Mathf.RoundToInt(fireDist)}m</color>";
                }

                // Falls back to a fixed message when neither entry was added.
                this.toastBodyText.text = string.IsNullOrEmpty(body) ? "No route found." : body;
            }

            this.toastTimer = this.toastDuration;
        }

        private void HideBottomRightToast()
        {
            this.toastTimer = 0f;
            if (this.toastCanvasGroup != null)
                this.toastCanvasGroup.alpha = 0f;
        }

        /// <summary>
        /// Runs on every Tick, even with no pulse, so the toast keeps fading after a pulse ends.
        /// While time is left alpha rises at 6 per second, 0 to 1 in about 0.17 s; afterwards it
        /// falls at 3 per second, about 0.33 s to vanish.
        /// </summary>
        private void UpdateToastTimer()
        {
            if (this.toastCanvasGroup == null)
                return;

            if (this.toastTimer > 0f)
            {
                this.toastTimer -= Time.deltaTime;
                this.toastCanvasGroup.alpha = Mathf.MoveTowards(this.toastCanvasGroup.alpha, 1f, Time.deltaTime * 6f);
            }
            else
            {
                this.toastCanvasGroup.alpha = Mathf.MoveTowards(this.toastCanvasGroup.alpha, 0f, Time.deltaTime * 3f);
            }
        }

        /// <summary>
        /// Per-frame entry point: the toast is always updated, pulse visuals only during a pulse.
        /// Nothing animates unless this is called.
        /// </summary>
        public void Tick(PlayerControllerB localPlayer)
        {
            this.UpdateToastTimer();
            if (this.isPulsing)
            {
                this.UpdatePulseVisuals(localPlayer);
            }
        }

        private void UpdatePulseVisuals(PlayerControllerB localPlayer)
        {
            if (!this.isPulsing)
                return;

            // Ends the pulse, hiding the toast too, as soon as the player is missing, dead or
            // inside.
            if (localPlayer == null || localPlayer.isPlayerDead || localPlayer.isInsideFactory)
            {
                this.StopPulse();
                return;
            }

            // Pulse age drives both expiry and fading; with the 2.5 s fallback the pulse ends 2.5
            // s after the last trigger.
            float pulseDuration = Configuration.PulseDuration != null ? Configuration.PulseDuration.Value : 2.5f;
            float t = Time.time - this.pulseStartTime;
            if (t >= pulseDuration)
            {
                // The pulse ran its course, so the toast keeps its own hold and fade.
                this.StopPulse(false);
                return;
            }

            // Anchor the main line start to the player
            Vector3 playerPos = localPlayer.thisPlayerBody != null ? localPlayer.thisPlayerBody.position : localPlayer.transform.position;
            // Only the first point follows the player; the rest of the route stays as computed at
            // trigger time, and fire-exit branches are not re-anchored.
            if (this.mainLineRenderer != null && this.mainLineRenderer.enabled && this.mainLineRenderer.positionCount > 0 && this.mainWaypoints.Count > 0)
            {
                this.mainLineRenderer.SetPosition(0, playerPos + Vector3.up * 0.28f);
            }

            // Prefers the round's active camera and falls back to the player's gameplay camera for
            // turning the beacons.
            Camera cam = StartOfRound.Instance != null && StartOfRound.Instance.activeCamera != null ? StartOfRound.Instance.activeCamera : localPlayer.gameplayCamera;
            UpdateBeaconTransform(this.mainBeacon, this.currentMainBasePos, cam, 0f);

            // Each fire beacon gets a 0.5 rad phase step so neighbouring beacons do not bob in
            // sync; the main beacon uses phase 0.
            for (int i = 0; i < this.currentFireBasePositions.Count && i < this.fireExitBeacons.Count; i++)
            {
                UpdateBeaconTransform(this.fireExitBeacons[i], this.currentFireBasePositions[i], cam, i * 0.5f);
            }

            // Alpha ramps up over the first 0.25 s and, after 2 s, down over the rest of the
            // duration, dividing by at least 0.5. Example with duration 2.5: t = 0.1 gives 0.4 × 1
            // = 0.4; t = 2.25 gives 1 × (1 − 0.25 / 0.5) = 0.5.
            float alphaFadeIn = Mathf.Clamp01(t / 0.25f);
            float alphaFadeOut = t < 2.0f ? 1f : Mathf.Clamp01(1f - (t - 2.0f) / Mathf.Max(0.5f, pulseDuration - 2.0f));
            float finalAlpha = alphaFadeIn * alphaFadeOut;

            this.SetAlpha(finalAlpha);
        }

        /// <summary>
        /// Skips hidden beacons, so empty slots do no work. The bob is ±0.07 m with a period of
        /// about 2.6 s (2π / 2.4).
        /// </summary>
        private static void UpdateBeaconTransform(GameObject beacon, Vector3 basePos, Camera cam, float phaseOffset)
        {
            if (beacon == null || !beacon.activeSelf)
                return;

            float floatingY = Mathf.Sin(Time.time * 2.4f + phaseOffset) * 0.07f;
            beacon.transform.position = basePos + (Vector3.up * floatingY);

            if (cam != null)
            {
                // Points the forward axis from the camera to the beacon so the sprite's face turns
                // toward the viewer; the length check avoids a zero look direction when the camera
                // sits on the beacon.
                Vector3 dirToCam = beacon.transform.position - cam.transform.position;
                if (dirToCam.sqrMagnitude > 0.001f)
                {
                    beacon.transform.rotation = Quaternion.LookRotation(dirToCam.normalized, Vector3.up);
                }
            }
        }

        /// <summary>
        /// Rebuilds each visible line's gradient with the new alpha and scales sprite opacity from
        /// 0.95 and light intensity from 1.8 (main) or 1.6 (fire exits). Sprites and lights in
        /// hidden slots are set too, with no visible effect while their objects are inactive.
        /// </summary>
        private void SetAlpha(float alpha)
        {
            // Re-read on each call, so the current configured color is used for every frame of the
            // pulse.
            Color baseCol = Configuration.TrailColor;

            if (this.mainLineRenderer != null && this.mainLineRenderer.enabled)
            {
                this.mainLineRenderer.colorGradient = this.BuildGradient(baseCol, alpha, false);
            }

            if (this.mainBeaconSpriteRenderer != null)
            {
                this.mainBeaconSpriteRenderer.color = new Color(baseCol.r, baseCol.g, baseCol.b, 0.95f * alpha);
            }

            if (this.mainLight != null)
            {
                this.mainLight.intensity = 1.8f * alpha;
            }

            for (int i = 0; i < this.fireExitLines.Count; i++)
            {
                if (this.fireExitLines[i] != null && this.fireExitLines[i].enabled)
                {
                    this.fireExitLines[i].colorGradient = this.BuildGradient(DarkRedColor, alpha, true);
                }

                if (i < this.fireExitRenderers.Count && this.fireExitRenderers[i] != null)
                {
                    this.fireExitRenderers[i].color = new Color(DarkRedColor.r, DarkRedColor.g, DarkRedColor.b, 0.95f * alpha);
                }

                if (i < this.fireExitLights.Count && this.fireExitLights[i] != null)
                {
                    this.fireExitLights[i].intensity = 1.6f * alpha;
                }
            }
        }

        /// <summary>
        /// Builds the toast once, on first use, and only after the HUD exists; until then each call
        /// returns early and the canvas group stays null. It parents under the HUD container, or
        /// else under the first Canvas found.
        /// </summary>
        private void EnsureToastUI()
        {
            if (this.toastPanelObj != null || HUDManager.Instance == null)
                return;

            var parent = HUDManager.Instance.HUDContainer != null ? HUDManager.Instance.HUDContainer.transform : null;
            if (parent == null)
            {
                var canvas = Object.FindObjectOfType<Canvas>();
                if (canvas != null)
                    parent = canvas.transform;
            }
            if (parent == null)
                return;

            try
            {
                this.toastPanelObj = new GameObject("GuidedCompany_BottomRightToast");
                this.toastPanelObj.transform.SetParent(parent, false);

                RectTransform rt = this.toastPanelObj.AddComponent<RectTransform>();
                // Anchored and pivoted at the bottom-right corner, inset 14 units from both edges,
                // 185 × 38 in size.
                rt.anchorMin = new Vector2(1f, 0f);
                rt.anchorMax = new Vector2(1f, 0f);
                rt.pivot = new Vector2(1f, 0f);
                rt.anchoredPosition = new Vector2(-14f, 14f);
                rt.sizeDelta = new Vector2(185f, 38f);

                var img = this.toastPanelObj.AddComponent<Image>();
                img.color = new Color(0.02f, 0.03f, 0.04f, 0.78f);

                this.toastCanvasGroup = this.toastPanelObj.AddComponent<CanvasGroup>();
                // Starts invisible; UpdateToastTimer fades it in once a timer is set.
                this.toastCanvasGroup.alpha = 0f;

                var headerGo = new GameObject("ToastHeader");
                headerGo.transform.SetParent(this.toastPanelObj.transform, false);
                var hrt = headerGo.AddComponent<RectTransform>();
                // The header fills the top half and the body below fills the bottom half, each
                // with 8-unit side padding.
                hrt.anchorMin = new Vector2(0f, 0.5f);
                hrt.anchorMax = new Vector2(1f, 1f);
                hrt.offsetMin = new Vector2(8f, 0f);
                hrt.offsetMax = new Vector2(-8f, -2f);

                this.toastHeaderText = headerGo.AddComponent<TextMeshProUGUI>();
                // Placeholder only; ShowBottomRightToast overwrites header and body on every show.
                this.toastHeaderText.text = "[!] RADAR EXITS";
                this.toastHeaderText.fontSize = 10;
                this.toastHeaderText.fontStyle = FontStyles.Bold;
                this.toastHeaderText.color = new Color(1f, 0.55f, 0.1f, 1f);
                this.toastHeaderText.alignment = TextAlignmentOptions.Left;

                var bodyGo = new GameObject("ToastBody");
                bodyGo.transform.SetParent(this.toastPanelObj.transform, false);
                var brt = bodyGo.AddComponent<RectTransform>();
                brt.anchorMin = new Vector2(0f, 0f);
                brt.anchorMax = new Vector2(1f, 0.5f);
                brt.offsetMin = new Vector2(8f, 2f);
                brt.offsetMax = new Vector2(-8f, 0f);

                this.toastBodyText = bodyGo.AddComponent<TextMeshProUGUI>();
                this.toastBodyText.text = "Tracking...";
                this.toastBodyText.fontSize = 9.5f;
                this.toastBodyText.color = new Color(0.92f, 0.92f, 0.95f, 0.95f);
                this.toastBodyText.alignment = TextAlignmentOptions.Left;
            }
            catch (System.Exception e)
            {
                // A failure is logged and the pulse itself goes on unaffected.
                Plugin.Log?.LogWarning("[EntranceRadar] Could not create bottom-right toast UI: " + e.Message);
            }
        }
    }
}
