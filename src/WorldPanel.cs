/*
 * Shows a screen-space info panel next to whatever is selected: an ordinary world, the plasma
 * world or the embryo core. Each of these has its own Show method, which resets the mode flags,
 * binds the anchor renderers, sets which texts and buttons are visible, sets the panel height and
 * then calls Refresh and UpdateAnchor. LateUpdate runs UpdateAnchor every frame. UpdateAnchor uses
 * TryProjectWorld to project the bound renderers to screen pixels, then places the panel to the
 * right of, left of, above or below them, inside the camera view and the safe area. The action
 * buttons call Convert, SynthesizePlasma or DepositPlasma, and each success refreshes both the HUD
 * and this panel. Hide clears the selection and sets anchorRenderers to null, which stops
 * per-frame placement until the next Show.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WorldPanel : MonoBehaviour
{
    /// <summary>
    /// Reused buffer that CalculateFrustumPlanes fills on every projection, so TryProjectWorld does
    /// not create a new six-plane array each frame.
    /// </summary>
    private readonly Plane[] frustumPlanes = new Plane[6];
    /// <summary>
    /// Side the panel last sat on: 1 for right, -1 for left. UpdateAnchor uses it as hysteresis,
    /// keeping a left-placed panel on the left until the right side has 24 scaled pixels of spare
    /// room.
    /// </summary>
    private int anchorSide = 1;

    [SerializeField]
    private GameObject panelRoot;

    [SerializeField]
    private Camera viewCamera;

    [SerializeField]
    private TMP_Text worldNameText;

    [SerializeField]
    private TMP_Text worldStockText;

    [SerializeField]
    private TMP_Text forecastText;

    [SerializeField]
    private TMP_Text resonanceText;

    [SerializeField]
    private PlayerResources playerResources;

    [SerializeField]
    private ResourcesHud resourcesHud;

    [SerializeField]
    private GameCycle gameCycle;

    [SerializeField]
    private Button gasButton;

    [SerializeField]
    private Button liquidButton;

    [SerializeField]
    private Button structureButton;

    [SerializeField]
    private Button synthesizeButton;

    [SerializeField]
    private PlasmaCore plasmaCore;

    [SerializeField]
    private GameObject plasmaWorld;

    [SerializeField]
    private Button depositButton;

    [SerializeField]
    private Button approachButton;

    [SerializeField]
    private TMP_Text worldPhraseText;

    /// <summary>
    /// At most one of these three describes the current selection. The Show methods set all three
    /// together and Hide clears them.
    /// </summary>
    private WorldResources selectedWorld;
    private bool plasmaSelected;
    private bool embryoSelected;
    /// <summary>
    /// Null means nothing is bound, and UpdateAnchor then returns without touching panelRoot.
    /// </summary>
    private Renderer[] anchorRenderers;
    private RectTransform panelRect;
    private Canvas panelCanvas;

    private void BindAnchor(Transform world)
    {
        // Includes inactive children because TryProjectWorld rechecks enabled and active state
        // each frame. anchorSide resets to right for the new target, and the canvas is cached for
        // its scaleFactor and render mode.
        anchorRenderers = world.GetComponentsInChildren<Renderer>(true);
        anchorSide = 1;
        panelRect = (RectTransform)panelRoot.transform;
        panelCanvas = panelRect.GetComponentInParent<Canvas>();
    }

    private void LateUpdate()
    {
        UpdateAnchor();
    }

    private void UpdateAnchor()
    {
        // Nothing is bound, either before any Show or after Hide, so the panel keeps the hidden
        // state Hide gave it.
        if (anchorRenderers == null)
        {
            return;
        }

        // The panel hides when gameplay is inactive, the game is won, there is no camera, or the
        // target has no usable projection on screen.
        if (!gameCycle.IsGameplayActive || gameCycle.HasWon || viewCamera == null || !TryProjectWorld(out Rect bounds))
        {
            panelRoot.SetActive(false);
            return;
        }

        // The canvas scaleFactor turns canvas units into screen pixels; for example, at scale 2
        // the 16-unit margin becomes 32 px.
        float scale = panelCanvas.scaleFactor;
        float margin = 16f * scale;
        Rect view = viewCamera.pixelRect;
        Rect safe = Screen.safeArea;
        // The usable area is the intersection of the camera's pixel rect and the device safe area,
        // shrunk by the margin on all four sides.
        Rect area = Rect.MinMaxRect(
            Mathf.Max(view.xMin, safe.xMin) + margin,
            Mathf.Max(view.yMin, safe.yMin) + margin,
            Mathf.Min(view.xMax, safe.xMax) - margin,
            Mathf.Min(view.yMax, safe.yMax) - margin);
        // The margins have used up the whole area, as in a tiny viewport, so there is nowhere to
        // put the panel.
        if (area.width <= 0f || area.height <= 0f)
        {
            panelRoot.SetActive(false);
            return;
        }

        Vector2 panelSize = panelRect.rect.size * scale;
        // Shrinks the panel uniformly until it fits the area but never enlarges it. For example, a
        // 420-unit panel at scale 1 in a 300 px tall area gets displayScale 300/420 ≈ 0.71, and
        // panelSize then holds the shrunk pixel size.
        float displayScale = Mathf.Min(1f, area.width / panelSize.x, area.height / panelSize.y);
        panelRect.localScale = Vector3.one * displayScale;
        panelSize *= displayScale;

        // Two candidate x positions: just past the target's right edge, or far enough left that
        // the panel's right edge ends a margin before the target's left edge.
        float rightX = bounds.xMax + margin;
        float leftX = bounds.xMin - margin - panelSize.x;
        bool fitsRight = rightX + panelSize.x <= area.xMax;
        bool fitsLeft = leftX >= area.xMin;
        // A panel already on the left moves back right only if the right side also has 24 scaled
        // pixels of slack. For example, with area.xMax 1000, rightX 700 and a 290 px panel, 990
        // fits, but 1014 does not, so the panel stays left.
        bool pushedRight = anchorSide == -1 && fitsLeft && rightX + panelSize.x + 24f * scale > area.xMax;
        // position is the panel's bottom-left corner in screen pixels with y pointing up. By
        // default the panel is centred vertically on the target's bounds.
        Vector2 position = new Vector2(rightX, bounds.center.y - panelSize.y * 0.5f);

        if (fitsRight && !pushedRight)
        {
            anchorSide = 1;
        }
        else if (fitsLeft)
        {
            anchorSide = -1;
            position.x = leftX;
        }
        else
        {
            // Neither side fits, so the panel is centred horizontally over the target and placed
            // above it if it fits there, otherwise below.
            position.x = bounds.center.x - panelSize.x * 0.5f;
            if (bounds.yMax + margin + panelSize.y <= area.yMax)
            {
                position.y = bounds.yMax + margin;
            }
            else if (bounds.yMin - margin - panelSize.y >= area.yMin)
            {
                position.y = bounds.yMin - margin - panelSize.y;
            }
            else
            {
                // There is no vertical room either, so the panel takes the side with more
                // horizontal space, and the clamp below pushes it back inside the area, possibly
                // over the target.
                position.x = area.xMax - bounds.xMax >= bounds.xMin - area.xMin ? rightX : leftX;
            }
        }

        // Keeps the whole panel inside the area. Because displayScale made the panel no larger
        // than the area, the upper clamp bound is not below the lower one.
        position.x = Mathf.Clamp(position.x, area.xMin, area.xMax - panelSize.x);
        position.y = Mathf.Clamp(position.y, area.yMin, area.yMax - panelSize.y);

        RectTransform parent = (RectTransform)panelRect.parent;
        // Overlay canvases need a null camera for the screen-to-local conversion, while camera and
        // world-space canvases use their assigned worldCamera.
        Camera uiCamera = panelCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : panelCanvas.worldCamera;
        // Converts the pivot's screen point (bottom-left corner plus size times pivot) into the
        // parent's local space, so a panel with any pivot lands with its bottom-left corner at
        // position.
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
            parent,
            position + Vector2.Scale(panelSize, panelRect.pivot),
            uiCamera,
            out Vector2 localPoint))
        {
            panelRoot.SetActive(false);
            return;
        }

        panelRect.position = parent.TransformPoint(localPoint);
        panelRoot.SetActive(true);
    }

    /// <summary>
    /// Builds the screen rectangle around every eligible renderer by projecting all eight corners
    /// of each world-space bounding box. It returns false if no renderer contributes, if any corner
    /// of an accepted box is at or nearer than the near clip plane or is non-finite, or if the
    /// result misses the viewport.
    /// </summary>
    private bool TryProjectWorld(out Rect screenBounds)
    {
        screenBounds = default;
        GeometryUtility.CalculateFrustumPlanes(viewCamera, frustumPlanes);
        Vector2 min = Vector2.one * float.PositiveInfinity;
        Vector2 max = Vector2.one * float.NegativeInfinity;

        foreach (Renderer renderer in anchorRenderers)
        {
            if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy)
            {
                continue;
            }
            // Only mesh and skinned mesh renderers count, and not those on UI objects or on layers
            // the camera does not render, so other renderers in the hierarchy do not widen the
            // rectangle.
            if (!(renderer is MeshRenderer || renderer is SkinnedMeshRenderer) ||
                renderer.GetComponent<RectTransform>() != null ||
                (viewCamera.cullingMask & (1 << renderer.gameObject.layer)) == 0)
            {
                continue;
            }

            Bounds box = renderer.bounds;
            // Boxes entirely outside the frustum are skipped, so off-screen parts do not stretch
            // the rectangle.
            if (!GeometryUtility.TestPlanesAABB(frustumPlanes, box))
            {
                continue;
            }

            // Bits 0, 1 and 2 of index choose min or max on x, y and z; for example, index 5
            // (binary 101) gives (max.x, min.y, max.z).
            for (int index = 0; index < 8; index++)
            {
                Vector3 point = viewCamera.WorldToScreenPoint(new Vector3(
                    (index & 1) == 0 ? box.min.x : box.max.x,
                    (index & 2) == 0 ? box.min.y : box.max.y,
                    (index & 4) == 0 ? box.min.z : box.max.z));
                // A single corner at or nearer than the near clip plane rejects the whole
                // projection, which hides the panel instead of placing it from a partial box.
                if (point.z <= viewCamera.nearClipPlane || !float.IsFinite(point.x) || !float.IsFinite(point.y) || !float.IsFinite(point.z))
                {
                    return false;
                }

                min = Vector2.Min(min, point);
                max = Vector2.Max(max, point);
            }
        }

        // min is still infinite when no renderer got past the filters, which means nothing is
        // visible.
        if (!float.IsFinite(min.x) || !float.IsFinite(min.y))
        {
            return false;
        }

        screenBounds = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        // A rectangle that lies entirely outside the camera's pixel rect counts as not visible.
        return screenBounds.Overlaps(viewCamera.pixelRect);
    }

    private void Start()
    {
        // The panel starts hidden and appears only after one of the Show methods.
        Hide();
    }

    /// <summary>
    /// World mode shows the stock text, the resonance text and the three exchange buttons, hides
    /// synthesize and deposit, and restores the base height and approach-button position. Refresh
    /// fills the texts before UpdateAnchor places the panel.
    /// </summary>
    public void Show(WorldResources world)
    {
        if (!gameCycle.IsGameplayActive || gameCycle.HasWon)
        {
            Hide();
            return;
        }

        plasmaSelected = false;
        embryoSelected = false;
        selectedWorld = world;
        BindAnchor(world.transform);
        worldStockText.gameObject.SetActive(true);
        resonanceText.gameObject.SetActive(true);
        SetExchangeButtonsActive(true);
        synthesizeButton.gameObject.SetActive(false);
        depositButton.gameObject.SetActive(false);
        SetPanelHeight(420f);
        ((RectTransform)approachButton.transform).anchoredPosition = new Vector2(16f, -346f);
        worldPhraseText.gameObject.SetActive(false);
        Refresh();
        UpdateAnchor();
    }

    /// <summary>
    /// Plasma-world mode anchors on plasmaWorld and clears selectedWorld, so Convert does nothing.
    /// Only the synthesize button is shown.
    /// </summary>
    public void ShowPlasma()
    {
        if (!gameCycle.IsGameplayActive || gameCycle.HasWon)
        {
            Hide();
            return;
        }

        plasmaSelected = true;
        embryoSelected = false;
        selectedWorld = null;
        BindAnchor(plasmaWorld.transform);
        worldStockText.gameObject.SetActive(false);
        resonanceText.gameObject.SetActive(false);
        SetExchangeButtonsActive(false);
        synthesizeButton.gameObject.SetActive(true);
        depositButton.gameObject.SetActive(false);
        SetPanelHeight(420f);
        ((RectTransform)approachButton.transform).anchoredPosition = new Vector2(16f, -346f);
        worldPhraseText.gameObject.SetActive(false);
        Refresh();
        UpdateAnchor();
    }

    /// <summary>
    /// Embryo mode anchors on plasmaCore and keeps the stock text to show the fill level but hides
    /// resonance. The deposit button sits above the approach button.
    /// </summary>
    public void ShowEmbryo()
    {
        if (!gameCycle.IsGameplayActive || gameCycle.HasWon)
        {
            Hide();
            return;
        }

        plasmaSelected = false;
        embryoSelected = true;
        selectedWorld = null;
        BindAnchor(plasmaCore.transform);
        worldStockText.gameObject.SetActive(true);
        resonanceText.gameObject.SetActive(false);
        SetExchangeButtonsActive(false);
        synthesizeButton.gameObject.SetActive(false);
        depositButton.gameObject.SetActive(true);
        ((RectTransform)depositButton.transform).anchoredPosition = new Vector2(16f, -288f);
        SetPanelHeight(420f);
        ((RectTransform)approachButton.transform).anchoredPosition = new Vector2(16f, -346f);
        worldPhraseText.gameObject.SetActive(false);
        Refresh();
        UpdateAnchor();
    }

    public void ShowRandomPhrase()
    {
        // Returns early without a selection. Plasma and embryo both use the Plasma row, and a
        // world uses the row of its output type, indexed by the enum's integer value.
        if (gameCycle.HasWon || (!plasmaSelected && !embryoSelected && selectedWorld == null))
        {
            return;
        }

        ResourceType phraseType = plasmaSelected || embryoSelected ? ResourceType.Plasma : selectedWorld.OutputType;
        string[] phrases = worldPhrases[(int)phraseType];
        // The integer form of Random.Range excludes its upper bound, so the index runs from 0 to
        // Length - 1.
        worldPhraseText.text = "«" + phrases[Random.Range(0, phrases.Length)] + "»";
        ((RectTransform)worldPhraseText.transform).anchoredPosition = new Vector2(16f, -404f);
        worldPhraseText.gameObject.SetActive(true);
        // The phrase sits below the approach button, so the panel grows from 420 to 488 to hold
        // it.
        SetPanelHeight(488f);
        UpdateAnchor();
    }

    public void SetZoomed(bool zoomed)
    {
        // Zooming out also removes the phrase and restores the base height, which undoes
        // ShowRandomPhrase.
        approachButton.GetComponentInChildren<TMP_Text>(true).text = zoomed ? "Отдалить" : "Приблизить";
        if (!zoomed)
        {
            worldPhraseText.gameObject.SetActive(false);
            SetPanelHeight(420f);
        }
        UpdateAnchor();
    }

    /// <summary>
    /// Four rows of three phrases. Their order must match ResourceType's integer values because
    /// ShowRandomPhrase indexes rows with (int)ResourceType.
    /// </summary>
    private static readonly string[][] worldPhrases =
    {
        new[] { "Я помню каждую волну.", "Всё течёт. Даже время.", "Тишина глубже, чем кажется." },
        new[] { "Мне тесно в одной форме.", "Я здесь, между пустотами.", "Позволь мне рассеяться." },
        new[] { "Форма хранит мою память.", "Каждая грань — часть меня.", "Я держу то, что распадается." },
        new[] { "Мы ещё станем чем-то большим.", "Сохранить существование.", "Всё начинается с искры." }
    };

    /// <summary>
    /// Rebuilds texts and button states for the current mode. Plasma mode returns early, and embryo
    /// texts apply only when no world is selected.
    /// </summary>
    public void Refresh()
    {
        if (gameCycle.HasWon)
        {
            Hide();
            return;
        }

        if (plasmaSelected)
        {
            // Needs at least one each of gas, liquid and structure, matching the 1 + 1 + 1 cost in
            // the text.
            bool canSynthesize = playerResources.Gas > 0 &&
                playerResources.Liquid > 0 &&
                playerResources.Structure > 0;
            worldNameText.text = "Плазменный микромир (" + GetResourceLabel(ResourceType.Plasma) + ")";
            forecastText.text = canSynthesize
                ? "Стоимость: 1 R + 1 G + 1 B\nНе расходует действия цикла."
                : "Стоимость: 1 R + 1 G + 1 B\nНе хватает G/B/R для синтеза.";
            synthesizeButton.interactable = canSynthesize;
            return;
        }

        if (selectedWorld == null)
        {
            if (embryoSelected)
            {
                worldNameText.text = "Зародыш сингулярности";
                worldStockText.text = "Зародыш: " + plasmaCore.StoredPlasma + " / " + plasmaCore.Goal + " P";
                forecastText.text = GetDepositPreview();
                // Deposit stays enabled while the player holds plasma and the core is below its
                // goal.
                depositButton.interactable = playerResources.Plasma > 0 && plasmaCore.StoredPlasma < plasmaCore.Goal;
            }
            return;
        }

        worldNameText.text = selectedWorld.DisplayName + " (" + GetResourceLabel(selectedWorld.OutputType) + ")";
        worldStockText.text = "Запас мира: " + selectedWorld.Stock + " · " + GetWorldStateName(selectedWorld.GetState());
        resonanceText.text = "Резонанс: " + GetResourceName(selectedWorld.ResonanceType) + " (" + GetResourceLabel(selectedWorld.ResonanceType) + ")";
        forecastText.text = "Расход: 1 ресурс.";
        // Only exchange checks ActionsRemaining here. Synthesis and deposit availability do not
        // depend on it.
        bool canConvert = gameCycle.ActionsRemaining > 0;
        gasButton.interactable = canConvert && playerResources.GetAmount(ResourceType.Gas) > 0;
        liquidButton.interactable = canConvert && playerResources.GetAmount(ResourceType.Liquid) > 0;
        structureButton.interactable = canConvert && playerResources.GetAmount(ResourceType.Structure) > 0;
    }

    public void ConvertGas()
    {
        Convert(ResourceType.Gas);
    }

    public void ConvertLiquid()
    {
        Convert(ResourceType.Liquid);
    }

    public void ConvertStructure()
    {
        Convert(ResourceType.Structure);
    }

    public void SynthesizePlasma()
    {
        // Runs only during active play in plasma mode. On success, refreshing the HUD and this
        // panel disables the button once any input runs out.
        if (!gameCycle.IsGameplayActive || gameCycle.HasWon || !plasmaSelected || !playerResources.TrySynthesizePlasma())
        {
            return;
        }

        PrimalmatterAudio.Click();
        resourcesHud.Refresh();
        Refresh();
    }

    /// <summary>
    /// Returns a colour-tagged one-letter rich-text label for each resource and throws for values
    /// outside the four known types.
    /// </summary>
    internal static string GetResourceLabel(ResourceType resourceType)
    {
        switch (resourceType)
        {
            case ResourceType.Gas:
                return "<color=#71EB80>G</color>";
            case ResourceType.Liquid:
                return "<color=#73CAFF>B</color>";
            case ResourceType.Structure:
                return "<color=#FF8B78>R</color>";
            case ResourceType.Plasma:
                return "<color=#D6A1FF>P</color>";
            default:
                throw new System.ArgumentOutOfRangeException(nameof(resourceType));
        }
    }

    private void SetExchangeButtonsActive(bool active)
    {
        gasButton.gameObject.SetActive(active);
        liquidButton.gameObject.SetActive(active);
        structureButton.gameObject.SetActive(active);
    }

    public void DepositPlasma()
    {
        // Runs only in embryo mode during active play. plasmaCore.TryDeposit decides whether it
        // succeeds, and only success refreshes anything.
        if (!gameCycle.IsGameplayActive || gameCycle.HasWon || !embryoSelected || !plasmaCore.TryDeposit(playerResources))
        {
            return;
        }

        PrimalmatterAudio.Click();
        resourcesHud.Refresh();
        Refresh();
    }

    /// <summary>
    /// Previews the player's plasma after a one-unit deposit. For example, 3 P reads 2 P, and
    /// exactly 1 P adds a warning line because none will remain.
    /// </summary>
    private string GetDepositPreview()
    {
        if (plasmaCore.StoredPlasma >= plasmaCore.Goal)
        {
            return "Зародыш заполнен.";
        }
        if (playerResources.Plasma < 1)
        {
            return "Нет P для вклада.";
        }

        string resultText = "После вклада: " + (playerResources.Plasma - 1) + " P";
        if (playerResources.Plasma == 1)
        {
            resultText += "\n<color=#FF8B78>Нет P на конец цикла.</color>";
        }
        return resultText;
    }

    private static string GetWorldStateName(WorldState state)
    {
        switch (state)
        {
            case WorldState.Whole:
                return "Целостный";
            case WorldState.Fading:
                return "Угасающий";
            case WorldState.Depleting:
                return "Истощающийся";
            case WorldState.Depleted:
                return "Истощённый";
            default:
                throw new System.ArgumentOutOfRangeException(nameof(state));
        }
    }

    private static string GetResourceName(ResourceType resourceType)
    {
        switch (resourceType)
        {
            case ResourceType.Gas:
                return "Газ";
            case ResourceType.Liquid:
                return "Жидкость";
            case ResourceType.Structure:
                return "Структура";
            case ResourceType.Plasma:
                return "Плазма";
            default:
                throw new System.ArgumentOutOfRangeException(nameof(resourceType));
        }
    }

    public void Hide()
    {
        // Clearing anchorRenderers stops LateUpdate from placing or re-showing the panel.
        anchorRenderers = null;
        plasmaSelected = false;
        embryoSelected = false;
        selectedWorld = null;
        worldPhraseText.gameObject.SetActive(false);
        panelRoot.SetActive(false);
    }

    /// <summary>
    /// Changes only the vertical size and keeps the anchors. UpdateAnchor reads the new rect size
    /// afterwards.
    /// </summary>
    private void SetPanelHeight(float height)
    {
        ((RectTransform)panelRoot.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    private void Convert(ResourceType inputType)
    {
        // Works only in world mode. gameCycle.TryConvert decides success, and a failure refreshes
        // nothing.
        if (selectedWorld == null || !gameCycle.TryConvert(selectedWorld, playerResources, inputType))
        {
            return;
        }

        PrimalmatterAudio.Click();
        resourcesHud.Refresh();
        Refresh();
    }
}
