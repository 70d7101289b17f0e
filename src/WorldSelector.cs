/*
 * Drives the main camera and world selection. A left-drag orbits the camera about the universe
 * embryo, or about the approached world. A left-click raycasts to select a world and open its
 * panel, and a toggle flies the camera to a fitted view of that world and back. Each frame, Update
 * turns mouse input into an orbit or a selection, then MoveCamera eases the transform toward a
 * smoothed orbit angle or a target pose. LateUpdate then refits the halo and refreshes hover. Most
 * actions wait until the camera is within 0.05 units and 0.5 degrees of its target.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Handles left-click world selection and isolates the selected world's resource interface.
/// </summary>
public class WorldSelector : MonoBehaviour
{
    /// <summary>
    /// Screen-pixel distance the pointer must travel from the press before the press counts as a
    /// drag instead of a click.
    /// </summary>
    [SerializeField] private float dragThreshold = 5f;
    /// <summary>
    /// Degrees of orbit per unit of horizontal mouse delta; at 0.2, a 50-pixel sweep adds 10
    /// degrees to the orbit target.
    /// </summary>
    [SerializeField] private float orbitSensitivity = 0.2f;
    /// <summary>
    /// Lower bound on the approach distance; larger worlds push the camera farther out so their
    /// bounds fit the view.
    /// </summary>
    [SerializeField, Min(1f)] private float approachDistance = 14f;
    [SerializeField] private float moveSpeed = 10f;
    [SerializeField, Min(0.01f)] private float moveSmoothTime = 0.35f;
    [SerializeField, Min(0.01f)] private float rotationSpeed = 5f;
    [SerializeField] private WorldPanel worldPanel;
    [SerializeField] private GameObject plasmaWorld;
    [SerializeField] private GameObject universeEmbryo;
    [SerializeField] private GameCycle gameCycle;

    /// <summary>
    /// True while MoveCamera follows the orbit angle; it stays set after a drag ends until
    /// selection, approach, zoom-out or deselect clears it.
    /// </summary>
    private bool isOrbiting;
    private Vector3 orbitCenter;
    /// <summary>
    /// Offset from the orbit center and camera rotation captured when the orbit began; each orbit
    /// frame spins both about the world up axis.
    /// </summary>
    private Vector3 orbitOffset;
    private Quaternion orbitStartRotation;
    private float orbitAngle;
    private float targetOrbitAngle;
    private float orbitAngleVelocity;
    private Vector2 mouseDownPosition;
    private bool isDragging;
    /// <summary>
    /// Set on press only when the pointer is not over UI, so gestures starting on the interface
    /// never orbit or select.
    /// </summary>
    private bool isCameraGesture;
    private Transform hoveredWorld;
    private Transform selectedWorld;
    private Renderer[] selectedWorldRenderers;
    private LineRenderer selectionHalo;
    /// <summary>
    /// Once approached, positionBeforeApproach and rotationBeforeApproach hold the pose that
    /// ZoomOut returns to.
    /// </summary>
    private bool isApproached;
    private Vector3 targetCameraPosition;
    private Quaternion targetCameraRotation;
    private Vector3 cameraVelocity;
    private Vector3 overviewPosition;
    private Quaternion overviewRotation;
    private Vector3 positionBeforeApproach;
    private Quaternion rotationBeforeApproach;

    /// <summary>The world at which the main camera is directed, if the camera is close enough to use it.</summary>
    public Transform FocusedWorld => isApproached ? selectedWorld : null;

    /// <summary>Returns how strongly the camera is focused on its aimed world, from zero to one.</summary>
    public float FocusProximity =>
        FocusedWorld == null ?
            0f :
            Mathf.Clamp01(1f - Vector3.Distance(transform.position, selectedWorld.position) / Mathf.Max(0.1f, Vector3.Distance(overviewPosition, selectedWorld.position)));

    /// <summary>Returns the debris type that dominates a world's atmosphere.</summary>
    public bool TryGetAmbientType(Transform world, out ResourceType type)
    {
        // A WorldResources component wins; otherwise the plasma world maps to Plasma, and anything
        // else, null included, reports Liquid with false.
        WorldResources resources = world != null ? world.GetComponent<WorldResources>() : null;
        if (resources != null)
        {
            type = resources.OutputType;
            return true;
        }

        if (world != null && plasmaWorld != null && world == plasmaWorld.transform)
        {
            type = ResourceType.Plasma;
            return true;
        }

        type = ResourceType.Liquid;
        return false;
    }

    /// <summary>Indicates whether the camera has returned to its startup viewpoint.</summary>
    public bool IsAtOverview =>
        Vector3.Distance(transform.position, overviewPosition) < 0.05f &&
        Quaternion.Angle(transform.rotation, overviewRotation) < 0.5f;

    /// <summary>
    /// Always false during an orbit, so dragging does not block the input that checks it.
    /// </summary>
    private bool IsCameraTransitioning =>
        !isOrbiting &&
        (Vector3.Distance(transform.position, targetCameraPosition) >= 0.05f ||
         Quaternion.Angle(transform.rotation, targetCameraRotation) >= 0.5f);

    /// <summary>
    /// The startup pose becomes both the overview and the initial target, so MoveCamera holds still
    /// until the target changes.
    /// </summary>
    private void Awake()
    {
        overviewPosition = transform.position;
        overviewRotation = transform.rotation;
        targetCameraPosition = overviewPosition;
        targetCameraRotation = overviewRotation;
    }

    /// <summary>Makes smooth camera targets continue from an external transform change.</summary>
    public void SynchronizeCameraPose()
    {
        // Adopting the current pose as the target, with zeroed velocities and angles, stops
        // MoveCamera pulling back toward a stale target after an outside move.
        targetCameraPosition = transform.position;
        targetCameraRotation = transform.rotation;
        cameraVelocity = Vector3.zero;
        orbitAngle = 0f;
        targetOrbitAngle = 0f;
        orbitAngleVelocity = 0f;
        isDragging = false;
        Deselect();
    }

    private void Update()
    {
        if (!gameCycle.IsGameplayActive)
        {
            isCameraGesture = false;
            isDragging = false;
            hoveredWorld = null;
            return;
        }
        // After a win or during a transition, input is ignored but the camera keeps easing toward
        // its target.
        if (gameCycle.HasWon || IsCameraTransitioning)
        {
            isCameraGesture = false;
            hoveredWorld = null;
            MoveCamera(Time.deltaTime);
            return;
        }

        var mouse = UnityEngine.InputSystem.Mouse.current;
        if (mouse != null && mouse.leftButton.wasPressedThisFrame)
        {
            mouseDownPosition = mouse.position.ReadValue();
            isDragging = false;
            isCameraGesture = EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject();
        }

        // The release frame is included so the last delta is still applied before the gesture flag
        // is cleared below.
        if (mouse != null && (mouse.leftButton.isPressed || mouse.leftButton.wasReleasedThisFrame) && isCameraGesture)
        {
            Vector2 screenPosition = mouse.position.ReadValue();

            // Once past the threshold the press stays a drag even if the pointer returns, which
            // later blocks the click branch.
            if (Vector2.Distance(mouseDownPosition, screenPosition) >= dragThreshold)
                isDragging = true;

            // Use relative movement so pointer warping at the edge does not
            // teleport or abruptly reorient the camera.
            if (isDragging)
            {
                Vector2 mouseDelta = mouse.delta.ReadValue();
                Vector3 orbitTarget = universeEmbryo.transform.position;
                if (isApproached && selectedWorld != null)
                    orbitTarget = selectedWorld.position;

                OrbitCamera(orbitTarget, mouseDelta.x * orbitSensitivity);
            }
        }

        // A click is a release that never became a drag and is not over UI; isCameraGesture also
        // requires the press to have started off the UI.
        if (mouse != null && mouse.leftButton.wasReleasedThisFrame
            && !isDragging
            && (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject()))
        {
            if (isCameraGesture)
            {
                Ray ray = GetComponent<Camera>().ScreenPointToRay(mouse.position.ReadValue());

                if (Physics.Raycast(ray, out RaycastHit hit))
                {
                    // Resolves the hit to a selectable body: a WorldResources ancestor first, then
                    // children of the plasma world or the universe embryo.
                    WorldResources clickedWorld = hit.collider.GetComponentInParent<WorldResources>();

                    // Clicking a world selects it.
                    if (clickedWorld != null)
                        SelectWorld(clickedWorld.transform);
                    else if (hit.collider.transform.IsChildOf(plasmaWorld.transform))
                        SelectWorld(plasmaWorld.transform);
                    else if (hit.collider.transform.IsChildOf(universeEmbryo.transform))
                        SelectWorld(universeEmbryo.transform);
                }
                else if (!isApproached
                    && Vector3.Distance(transform.position, targetCameraPosition) < 0.05f
                    && Quaternion.Angle(transform.rotation, targetCameraRotation) < 0.5f)
                {
                    // Empty space clears the selection only when not approached and the camera has
                    // settled on its target.
                    Deselect();
                }
            }
        }

        // Cleared after the click check, which still reads the flag on the release frame.
        if (mouse != null && mouse.leftButton.wasReleasedThisFrame)
            isCameraGesture = false;

        MoveCamera(Time.deltaTime);
    }

    /// <summary>Tracks the body under the cursor and plays a hover cue when it changes.</summary>
    private void UpdateHover(UnityEngine.InputSystem.Mouse mouse)
    {
        // Stays null over UI, on a miss or on an unselectable collider, so leaving a body also
        // counts as a change.
        Transform hoveredBody = null;
        // isDragging outlives the drag until the next press, so only a held drag hides the hover.
        if (mouse != null && !(isDragging && mouse.leftButton.isPressed)
            && (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject()))
        {
            Ray ray = GetComponent<Camera>().ScreenPointToRay(mouse.position.ReadValue());
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                WorldResources world = hit.collider.GetComponentInParent<WorldResources>();
                if (world != null)
                    hoveredBody = world.transform;
                else if (hit.collider.transform.IsChildOf(plasmaWorld.transform))
                    hoveredBody = plasmaWorld.transform;
                else if (hit.collider.transform.IsChildOf(universeEmbryo.transform))
                    hoveredBody = universeEmbryo.transform;
            }
        }

        // Only a change of hovered body plays a cue; bodies without WorldResources, the embryo
        // included, use the Plasma cue.
        if (hoveredBody == hoveredWorld) return;
        hoveredWorld = hoveredBody;
        if (hoveredWorld != null)
        {
            WorldResources resources = hoveredWorld.GetComponent<WorldResources>();
            PrimalmatterAudio.Hover(resources != null ? resources.OutputType : ResourceType.Plasma);
        }
    }

    /// <summary>Selects a world and shows its panel.</summary>
    public void SelectWorld(Transform world)
    {
        // Rejects inactive or already selected worlds, inactive or won games, and any call while
        // the camera is still moving.
        if (world == null || !world.gameObject.activeInHierarchy
            || !gameCycle.IsGameplayActive
            || world == selectedWorld
            || gameCycle.HasWon
            || Vector3.Distance(transform.position, targetCameraPosition) >= 0.05f
            || Quaternion.Angle(transform.rotation, targetCameraRotation) >= 0.5f)
            return;

        WorldResources resources = world.GetComponent<WorldResources>();
        bool isFixedWorld = world.gameObject == plasmaWorld || world.gameObject == universeEmbryo;

        // Only worlds with resources and the configured fixed worlds are selectable.
        if (resources == null && !isFixedWorld) return;

        selectedWorld = world;
        PrimalmatterAudio.Select(resources != null ? resources.OutputType : ResourceType.Plasma);
        isOrbiting = false;
        // Cached for the halo; renderers added after selection are not included, and destroyed
        // ones are skipped there.
        selectedWorldRenderers = world.GetComponentsInChildren<Renderer>();
        UpdateSelectionHalo();

        // Selection does not change the viewpoint. The camera remains where it is
        // until the user presses the world's camera icon to approach it.
        // Capture any pose that became active since the previous transition
        // began, so returning restores the current focus.
        targetCameraPosition = transform.position;
        targetCameraRotation = transform.rotation;
        cameraVelocity = Vector3.zero;

        if (resources != null)
            worldPanel.Show(resources);
        else if (world.gameObject == plasmaWorld)
            worldPanel.ShowPlasma();
        else
            worldPanel.ShowEmbryo();

        // If already approached, the camera flies straight to the new world; since isApproached
        // stays true, the saved pre-approach pose is kept and zooming out returns to where the
        // first approach began.
        if (isApproached)
            ApproachSelectedWorld();
        else
            worldPanel.SetZoomed(false);
    }

    /// <summary>Toggles the main camera between the current viewpoint and the selected world.</summary>
    public void ToggleApproach()
    {
        // Refused during a transition, so a second click cannot interrupt a flight halfway.
        if (!gameCycle.IsGameplayActive || selectedWorld == null || gameCycle.HasWon
            || IsCameraTransitioning) return;
        PrimalmatterAudio.Click();

        if (isApproached)
            ZoomOut();
        else
            ApproachSelectedWorld();
    }

    /// <summary>Moves the main camera to the fitted overview of the selected world.</summary>
    public void ApproachSelectedWorld()
    {
        if (!gameCycle.IsGameplayActive || selectedWorld == null || gameCycle.HasWon) return;
        // Saved only on the first approach, so switching worlds while approached never overwrites
        // the way back.
        if (!isApproached)
        {
            positionBeforeApproach = transform.position;
            rotationBeforeApproach = transform.rotation;
        }

        // Build an auto-fitted world-space bound from every renderer
        // belonging to the selected world, including spawned debris.
        isOrbiting = false;
        // The zero-size box at the world's pivot keeps the pivot enclosed even when there are no
        // renderers.
        var bounds = new Bounds(selectedWorld.position, Vector3.zero);
        foreach (Renderer renderer in selectedWorld.GetComponentsInChildren<Renderer>())
            bounds.Encapsulate(renderer.bounds);

        Camera cam = GetComponent<Camera>();
        float verticalAngle = cam.fieldOfView * Mathf.Deg2Rad * 0.5f;
        float horizontalAngle = Mathf.Atan(Mathf.Tan(verticalAngle) * cam.aspect);
        float visibleAngle = Mathf.Min(verticalAngle, horizontalAngle);
        // Fits a sphere 1.2 times the bounds' half-diagonal into the narrower half-angle of view.
        // At a 60 degree field and 16:9 aspect, 30 degrees beats 45.7; a half-diagonal of 5 gives
        // 6 / 0.5 + 0.3 near clip = 12.3, so the default 14 wins.
        float distance = Mathf.Max(approachDistance,
            (bounds.extents.magnitude * 1.2f) / Mathf.Sin(visibleAngle) + cam.nearClipPlane);

        // Aim before measuring the current direction, then approach from
        // the user's current viewing side rather than a fixed world axis.
        Vector3 toTarget = bounds.center - transform.position;
        // Skips LookRotation when the camera sits at the bounds center, keeping the previous
        // target rotation.
        if (toTarget.sqrMagnitude > 0.0001f)
            targetCameraRotation = Quaternion.LookRotation(toTarget);

        targetCameraPosition =
            bounds.center - targetCameraRotation * Vector3.forward * distance;
        isApproached = true;
        worldPanel.SetZoomed(true);
        worldPanel.ShowRandomPhrase();
    }

    /// <summary>Moves the main camera to the original full-solar-system viewpoint.</summary>
    public void ReturnToOverview()
    {
        if (!gameCycle.IsGameplayActive) return;
        // The click cue plays only when something changes: a world is selected or the target is
        // not yet the overview.
        if (!gameCycle.HasWon && (selectedWorld != null
            || targetCameraPosition != overviewPosition
            || targetCameraRotation != overviewRotation))
            PrimalmatterAudio.Click();
        targetCameraPosition = overviewPosition;
        targetCameraRotation = overviewRotation;
        Deselect();
    }

    private void ZoomOut()
    {
        // Unlike Deselect, this keeps the selection and its panel open.
        targetCameraPosition = positionBeforeApproach;
        targetCameraRotation = rotationBeforeApproach;
        isOrbiting = false;
        isApproached = false;
        isCameraGesture = false;
        worldPanel.SetZoomed(false);
    }

    private void Deselect()
    {
        // Leaves the target pose alone, so the camera keeps easing to wherever it was heading.
        isOrbiting = false;
        isApproached = false;
        isCameraGesture = false;
        worldPanel.SetZoomed(false);
        selectedWorld = null;
        if (selectionHalo != null) selectionHalo.gameObject.SetActive(false);
        worldPanel.Hide();
    }

    private void LateUpdate()
    {
        // After Update has moved the camera, the halo uses this frame's final rotation; hover is
        // probed only once the camera has settled.
        UpdateSelectionHalo();
        if (gameCycle.IsGameplayActive && !gameCycle.HasWon && !IsCameraTransitioning)
            UpdateHover(UnityEngine.InputSystem.Mouse.current);
        else
            hoveredWorld = null;
    }

    private void OnDisable()
    {
        if (selectionHalo != null)
            selectionHalo.gameObject.SetActive(false);
    }

    /// <summary>Draws and fits a silhouette halo to the enclosing bounds beyond the selected world's surface.</summary>
    private void UpdateSelectionHalo()
    {
        if (selectedWorld == null)
        {
            if (selectionHalo != null) selectionHalo.gameObject.SetActive(false);
            return;
        }

        // Built once as a 64-point closed unit circle in its local XY plane, parented to the
        // camera; later calls only move and scale it.
        if (selectionHalo == null)
        {
            var haloObject = new GameObject("World selection halo");
            haloObject.transform.SetParent(transform, false);
            selectionHalo = haloObject.AddComponent<LineRenderer>();
            selectionHalo.sharedMaterial =
                UnityEngine.Resources.Load<Material>("WorldSelectionHalo");
            selectionHalo.useWorldSpace = false;
            selectionHalo.loop = true;
            selectionHalo.positionCount = 64;
            selectionHalo.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            selectionHalo.receiveShadows = false;

            for (int i = 0; i < selectionHalo.positionCount; i++)
            {
                float angle = i * Mathf.PI * 2f / selectionHalo.positionCount;
                selectionHalo.SetPosition(i,
                    new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f));
            }
        }

        var bounds = new Bounds(selectedWorld.position, Vector3.zero);
        foreach (Renderer renderer in selectedWorldRenderers)
        {
            if (renderer != null) bounds.Encapsulate(renderer.bounds);
        }

        // The circle has unit sphere-projected radius, then scales just past
        // the enclosing world so magnification cannot detach or hide the
        // dynamically emitted refinery debris.
        float radius = Mathf.Max(bounds.extents.magnitude * 1.08f, 1f);
        // The camera's rotation turns the circle to face it. A half-diagonal of 5 gives radius 5.4
        // and width 1.08; small worlds are floored at radius 1.
        selectionHalo.transform.SetPositionAndRotation(bounds.center, transform.rotation);
        selectionHalo.transform.localScale = Vector3.one * radius;
        selectionHalo.widthMultiplier = radius * 0.2f;
        selectionHalo.gameObject.SetActive(true);
    }

    private void MoveCamera(float deltaTime)
    {
        if (isOrbiting)
        {
            // Rebuilds the pose from the captured offset, so the distance to the orbit center
            // stays fixed while the angle eases.
            orbitAngle = Mathf.SmoothDamp(orbitAngle, targetOrbitAngle,
                ref orbitAngleVelocity, moveSmoothTime, Mathf.Infinity, deltaTime);
            Quaternion spin = Quaternion.AngleAxis(orbitAngle, Vector3.up);
            transform.position = orbitCenter + spin * orbitOffset;
            transform.rotation = spin * orbitStartRotation;
        }
        else
        {
            transform.position = Vector3.SmoothDamp(transform.position,
                targetCameraPosition, ref cameraVelocity, moveSmoothTime, moveSpeed, deltaTime);
            // The factor 1 - exp(-rotationSpeed * dt) is frame-rate independent; at 5 and 60
            // frames per second it closes about 8 percent of the remaining angle each frame.
            transform.rotation = Quaternion.Slerp(transform.rotation,
                targetCameraRotation, 1f - Mathf.Exp(-rotationSpeed * deltaTime));
        }
    }

    private void OrbitCamera(Vector3 center, float angle)
    {
        // Center and start pose are captured only when orbiting begins; later drags reuse them
        // until isOrbiting is cleared.
        if (!isOrbiting)
        {
            // Continue from the current camera state if a prior move is in progress.
            cameraVelocity = Vector3.zero;
            orbitCenter = center;
            orbitOffset = transform.position - center;
            orbitStartRotation = transform.rotation;
            orbitAngle = 0f;
            targetOrbitAngle = 0f;
            orbitAngleVelocity = 0f;
            isOrbiting = true;
        }

        // Relative drag deltas accumulate directly, with no rendered boundary.
        targetOrbitAngle += angle;
        // Mirroring the orbit goal into the target pose means that once orbiting stops, MoveCamera
        // and the settle checks use the same spot.
        Quaternion targetSpin = Quaternion.AngleAxis(targetOrbitAngle, Vector3.up);
        targetCameraPosition = orbitCenter + targetSpin * orbitOffset;
        targetCameraRotation = targetSpin * orbitStartRotation;
    }
}
