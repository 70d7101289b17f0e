// Stands in for the game's scene files, which are not in the project: builds each scene in code and
// sets the scripts' [SerializeField] fields as the scene file would.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Scenes
{
    public const string WorldPath = "Assets/Primalmatter/Scenes/World.unity";
    public const string DropdownPath = "Assets/Scenes/DropdownSample.unity";

    /// <summary>
    /// The five bodies around the embryo, the camera at the gameplay pose looking at the embryo, the
    /// game's scripts and their canvases.
    /// </summary>
    public static void BuildWorld()
    {
        GameObject liquid = Body("Liquid world", new Vector3(-38f, 10f, 13f), 3.5f);
        GameObject gas = Body("Gas world", new Vector3(31f, 10f, 13f), 3.5f);
        GameObject structure = Body("Structure world", new Vector3(-20f, -6f, -11f), 3f);
        GameObject plasma = Body("Plasma world", new Vector3(19.5f, -6f, -11f), 3f);
        GameObject embryo = Body("Embryo", Vector3.zero, 4f);
        WorldResources[] worlds =
        {
            World(liquid, "Океанический микромир", ResourceType.Liquid),
            World(gas, "Газовый микромир", ResourceType.Gas),
            World(structure, "Кристаллический микромир", ResourceType.Structure)
        };
        PlasmaCore core = embryo.AddComponent<PlasmaCore>();

        var cameraObject = new GameObject("Main Camera");
        var cameraPosition = new Vector3(0f, 17f, -42f);
        cameraObject.transform.SetPositionAndRotation(cameraPosition, Quaternion.LookRotation(-cameraPosition));
        Camera camera = cameraObject.AddComponent<Camera>();
        WorldSelector selector = cameraObject.AddComponent<WorldSelector>();
        // The EventSystem gets no input module, so Unity would deliver no clicks to this UI; here,
        // Engine.Frame hands button clicks over directly.
        new GameObject("EventSystem", typeof(EventSystem));

        var game = new GameObject("Game");
        PlayerResources player = game.AddComponent<PlayerResources>();
        GameCycle cycle = game.AddComponent<GameCycle>();
        MainMenu menu = game.AddComponent<MainMenu>();
        IntroTutorial intro = game.AddComponent<IntroTutorial>();
        EndingSequence ending = game.AddComponent<EndingSequence>();

        RectTransform menuCanvas = Canvas("Menu", true);
        Button play = Button(menuCanvas, "Play", "Играть", 810, 440, 300, 64, menu.Play);
        Button credits = Button(menuCanvas, "Credits", "Авторы", 810, 520, 300, 64, menu.ShowCredits);
        Button(menuCanvas, "Quit", "Выход", 810, 600, 300, 64, menu.Quit);

        RectTransform creditsPanel = Ui("Credits panel", Canvas("Credits", false), 560, 240, 800, 560, typeof(Image));
        Text(creditsPanel, "Credits text", 40, 40, 720, 360, "Идея, код, графика и звук — команда проекта.\nСпасибо, что играете!");
        Button creditsBack = Button(creditsPanel, "Back", "Назад", 250, 460, 300, 64, menu.CloseCredits);

        RectTransform gameplay = Canvas("Gameplay", true);
        WorldPanel panel = gameplay.gameObject.AddComponent<WorldPanel>();
        ResourcesHud hud = gameplay.gameObject.AddComponent<ResourcesHud>();
        TMP_Text resourcesText = Text(gameplay, "Resources", 24, 20, 700, 44);
        TMP_Text cycleText = Text(gameplay, "Cycle", 24, 66, 700, 44);
        Button(gameplay, "Help", "Помощь", 24, 1000, 180, 56, menu.ToggleHelp);
        Button(gameplay, "Overview", "Обзор", 220, 1000, 220, 56, selector.ReturnToOverview);
        Button(gameplay, "Retry", "Повторить цикл", 1440, 1000, 220, 56, hud.RetryCycle);
        Button(gameplay, "End cycle", "Завершить цикл", 1676, 1000, 220, 56, hud.EndCycle);

        RectTransform panelRoot = Ui("World panel", gameplay, 0, 0, 360, 420, typeof(Image));
        Engine.Set(panel,
            "panelRoot", panelRoot.gameObject,
            "viewCamera", camera,
            "worldNameText", Text(panelRoot, "World name", 16, 16, 328, 40),
            "worldStockText", Text(panelRoot, "World stock", 16, 60, 328, 36),
            "resonanceText", Text(panelRoot, "Resonance", 16, 100, 328, 36),
            "forecastText", Text(panelRoot, "Forecast", 16, 140, 328, 80),
            "gasButton", Button(panelRoot, "Gas", "Газ", 16, 230, 104, 48, panel.ConvertGas),
            "liquidButton", Button(panelRoot, "Liquid", "Жидкость", 128, 230, 104, 48, panel.ConvertLiquid),
            "structureButton", Button(panelRoot, "Structure", "Структура", 240, 230, 104, 48, panel.ConvertStructure),
            "synthesizeButton", Button(panelRoot, "Synthesize", "Синтез P", 16, 230, 328, 48, panel.SynthesizePlasma),
            "depositButton", Button(panelRoot, "Deposit", "Вложить P", 16, 288, 328, 48, panel.DepositPlasma),
            "approachButton", Button(panelRoot, "Approach", "Приблизить", 16, 346, 328, 48, selector.ToggleApproach),
            "worldPhraseText", Text(panelRoot, "Phrase", 16, 404, 328, 60),
            "playerResources", player,
            "resourcesHud", hud,
            "gameCycle", cycle,
            "plasmaCore", core,
            "plasmaWorld", plasma);

        RectTransform pause = Canvas("Pause", true);
        Text(pause, "Pause title", 810, 340, 300, 60, "Пауза");
        Button(pause, "Resume", "Продолжить", 810, 440, 300, 64, menu.TogglePause);
        Button(pause, "Restart", "Заново", 810, 520, 300, 64, menu.RestartGame);
        Button(pause, "Quit", "Выход", 810, 600, 300, 64, menu.Quit);

        RectTransform introCanvas = Canvas("Intro", false);
        RectTransform opening = Ui("Opening", introCanvas, 0, 0, 1920, 1080, typeof(RawImage), typeof(VideoPlayer));
        // The clip is made in code with its length set directly, whereas Unity's VideoClip is an
        // imported asset whose length is read-only.
        opening.GetComponent<VideoPlayer>().clip = new VideoClip { name = "Opening", length = 4 };
        RectTransform dialog = Ui("Dialog", introCanvas, 400, 680, 1120, 360, typeof(Image));

        RectTransform endingCanvas = Canvas("Ending", false);
        RectTransform overlay = Ui("Overlay", endingCanvas, 0, 0, 1920, 1080, typeof(Image));
        RectTransform victory = Ui("Victory", endingCanvas, 560, 340, 800, 400, typeof(Image));
        Text(victory, "Victory text", 40, 40, 720, 320, "Зародыш наполнен.\nРождается новая Вселенная.");
        overlay.gameObject.SetActive(false);
        victory.gameObject.SetActive(false);

        Engine.Set(selector, "worldPanel", panel, "plasmaWorld", plasma, "universeEmbryo", embryo, "gameCycle", cycle);
        Engine.Set(cycle, "mainMenu", menu, "playerResources", player, "plasmaCore", core, "worlds", worlds);
        Engine.Set(menu,
            "viewCamera", camera,
            "menuCanvas", menuCanvas.GetComponent<CanvasGroup>(),
            "gameplayCanvas", gameplay.GetComponent<CanvasGroup>(),
            "pauseCanvas", pause.GetComponent<CanvasGroup>(),
            "introTutorial", intro,
            "playButton", play,
            "creditsPanel", creditsPanel.gameObject,
            "creditsButton", credits,
            "creditsBackButton", creditsBack);
        Engine.Set(intro,
            "mainMenu", menu,
            "viewCamera", camera,
            "worldSelector", selector,
            "placeholderRoot", opening.gameObject,
            "dialogRoot", dialog.gameObject,
            "titleText", Text(dialog, "Title", 24, 16, 1072, 60),
            "bodyText", Text(dialog, "Body", 24, 80, 1072, 220),
            "hintText", Text(dialog, "Hint", 24, 310, 1072, 40),
            "openingVideo", opening.GetComponent<VideoPlayer>(),
            "openingImage", opening.GetComponent<RawImage>(),
            "worlds", Steps(
                (liquid, "Океанический микромир", "Здесь рождается жидкость B. Её запас конечен."),
                (gas, "Газовый микромир", "Здесь рождается газ G. Резонанс мира даёт больше за обмен."),
                (structure, "Кристаллический микромир", "Здесь рождается структура R — твёрдое вещество."),
                (plasma, "Плазменный микромир", "Здесь газ, жидкость и структура сплавляются в плазму P."),
                (embryo, "Зародыш сингулярности", "Наполните его шестью P, и родится новая Вселенная.")));
        Engine.Set(ending,
            "worldSelector", selector,
            "endingOverlay", overlay.GetComponent<Image>(),
            "victoryPanel", victory.gameObject,
            "worlds", new[] { liquid, gas, structure, plasma, embryo },
            "gameplayElements", new[] { gameplay.gameObject });
        Engine.Set(hud,
            "playerResources", player,
            "gameCycle", cycle,
            "worldPanel", panel,
            "worldSelector", selector,
            "endingSequence", ending,
            "resourcesText", resourcesText,
            "cycleText", cycleText);
    }

    /// <summary>TextMesh Pro's dropdown sample: two dropdowns, one with a placeholder, and a button.</summary>
    public static void BuildDropdown()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        RectTransform canvas = Canvas("Canvas", false);
        DropdownSample sample = canvas.gameObject.AddComponent<DropdownSample>();
        RectTransform withPlaceholder = Ui("Dropdown with placeholder", canvas, 760, 400, 400, 60, typeof(TMP_Dropdown));
        withPlaceholder.GetComponent<TMP_Dropdown>().value = -1;
        Engine.Set(sample,
            "text", Text(canvas, "Text", 660, 200, 600, 120),
            "dropdownWithoutPlaceholder", Ui("Dropdown", canvas, 760, 320, 400, 60, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>(),
            "dropdownWithPlaceholder", withPlaceholder.GetComponent<TMP_Dropdown>());
        Button(canvas, "Check", "Проверить", 810, 500, 300, 64, sample.OnButtonClick);
    }

    private static GameObject Body(string name, Vector3 position, float size)
    {
        var body = new GameObject(name);
        body.transform.position = position;
        body.transform.localScale = Vector3.one * size;
        body.AddComponent<MeshRenderer>();
        body.AddComponent<SphereCollider>();
        return body;
    }

    private static WorldResources World(GameObject body, string displayName, ResourceType outputType)
    {
        WorldResources world = body.AddComponent<WorldResources>();
        Engine.Set(world, "displayName", displayName, "outputType", outputType);
        return world;
    }

    /// <summary>IntroTutorial's private WorldStep entries, as the scene file holds them.</summary>
    private static Array Steps(params (GameObject world, string title, string text)[] steps)
    {
        Type stepType = typeof(IntroTutorial).GetNestedType("WorldStep", System.Reflection.BindingFlags.NonPublic);
        Array entries = Array.CreateInstance(stepType, steps.Length);
        for (int index = 0; index < steps.Length; index++)
        {
            object entry = Activator.CreateInstance(stepType, true);
            stepType.GetField("world").SetValue(entry, steps[index].world.transform);
            stepType.GetField("title").SetValue(entry, steps[index].title);
            stepType.GetField("text").SetValue(entry, steps[index].text);
            entries.SetValue(entry, index);
        }
        return entries;
    }

    /// <summary>An overlay canvas over the whole screen, its pivot at the top left like every element here.</summary>
    private static RectTransform Canvas(string name, bool withGroup)
    {
        var types = withGroup ? new[] { typeof(Canvas), typeof(CanvasGroup) } : new[] { typeof(Canvas) };
        RectTransform canvas = Ui(name, null, 0, -1080, 1920, 1080, types);
        return canvas;
    }

    /// <summary>A UI element at x, y from its parent's top left, in pixels, y downwards.</summary>
    private static RectTransform Ui(string name, Transform parent, float x, float y, float width, float height, params Type[] components)
    {
        var element = (RectTransform)new GameObject(name, components.Append(typeof(RectTransform)).ToArray()).transform;
        element.SetParent(parent, false);
        element.pivot = new Vector2(0f, 1f);
        element.sizeDelta = new Vector2(width, height);
        element.anchoredPosition = new Vector2(x, -y);
        return element;
    }

    private static TMP_Text Text(Transform parent, string name, float x, float y, float width, float height, string text = "")
    {
        TMP_Text element = Ui(name, parent, x, y, width, height, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        element.text = text;
        return element;
    }

    private static Button Button(Transform parent, string name, string label, float x, float y, float width, float height, Action onClick)
    {
        Button button = Ui(name, parent, x, y, width, height, typeof(Image), typeof(Button)).GetComponent<Button>();
        Text(button.transform, "Label", 0, 0, width, height, label);
        button.onClick.AddListener(onClick);
        return button;
    }
}
