// Stands in for the Unity player: starts the game and runs it from typed commands, one a line, each
// followed by the frames it needs. Sounds and Debug.Log lines print as they come.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    public static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        Start();
        string line;
        while (Application.isPlaying && (line = Console.ReadLine()) != null)
        {
            try
            {
                Commands.Execute(line);
            }
            catch (Exception exception)
            {
                // As the engine does, a script's exception is reported and the game goes on.
                Console.WriteLine("Error: " + exception);
            }
        }
        Application.Quit();
    }

    /// <summary>The static init methods, then the World scene; the dropdown sample is scene 1.</summary>
    public static void Start() => Commands.Start(
        (Scenes.WorldPath, Scenes.BuildWorld),
        (Scenes.DropdownPath, Scenes.BuildDropdown));
}

public static class Commands
{
    private const int DragFrames = 10;
    private static readonly Vector2 ScreenCentre = new Vector2(960f, 540f);
    private static Vector2 mouse;

    /// <summary>Starts the game with the mouse at the bottom left and runs its first frame.</summary>
    public static void Start(params (string path, Action build)[] scenes)
    {
        mouse = new Vector2(0f, 0f);
        Engine.Start(scenes);
        Frame(false);
    }

    public static void Execute(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string argument = words.Length > 1 ? words[1].Trim() : "";
        string[] numbers = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "":
                return;
            case "press" when Find<Button>(argument) is Button button:
                // Clicked as the pointer comes up, then the frame after, where a scene it loads is in place.
                Frame(false, button);
                Frame(false);
                return;
            case "key" when argument == "space" || argument == "escape":
                // Down for one frame, then up, so that the next key is a new press.
                Frame(false, null, argument == "space" ? Key.Space : Key.Escape);
                Frame(false);
                return;
            case "click" when Find<Transform>(argument) is Transform target:
                Click(Object.FindAnyObjectByType<Camera>().WorldToScreenPoint(target.position));
                return;
            case "click" when numbers.Length == 2 && TryParse(numbers[0], out float x) && TryParse(numbers[1], out float y):
                Click(new Vector2(x, y));
                return;
            case "drag" when TryParse(argument, out float distance):
                Drag(distance);
                return;
            case "pick" when numbers.Length > 1 && int.TryParse(numbers[^1], out int option)
                && Find<TMP_Dropdown>(argument.Substring(0, argument.LastIndexOf(' '))) is TMP_Dropdown dropdown:
                dropdown.value = option;
                Frame(false);
                return;
            case "wait" when TryParse(argument, out float seconds):
                for (int frame = 0; frame < Math.Round(seconds * 60f); frame++)
                    Frame(false);
                return;
            case "scene" when int.TryParse(argument, out int buildIndex):
                SceneManager.LoadScene(buildIndex);
                Frame(false);
                return;
            case "show":
                Show();
                return;
            case "quit":
                Application.Quit();
                return;
            default:
                Console.WriteLine("Не команда: " + line.Trim());
                return;
        }
    }

    private static bool TryParse(string text, out float value) =>
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    private static void Frame(bool leftButtonHeld, Button click = null, params Key[] keys) =>
        Engine.Frame(mouse, leftButtonHeld, click, keys);

    private static void Click(Vector2 point)
    {
        mouse = point;
        Frame(true);
        Frame(false);
    }

    private static void Drag(float distance)
    {
        mouse = ScreenCentre;
        Frame(true);
        for (int frame = 1; frame <= DragFrames; frame++)
        {
            mouse = new Vector2(ScreenCentre.x + distance * frame / DragFrames, ScreenCentre.y);
            Frame(true);
        }
        Frame(false);
    }

    /// <summary>An active object of the loaded scene with that name, with a T on it.</summary>
    private static T Find<T>(string name) where T : Component =>
        SceneManager.GetActiveScene().GetRootGameObjects()
            .SelectMany(root => root.GetComponentsInChildren<T>())
            .FirstOrDefault(component => component.gameObject.name == name);

    /// <summary>What a person would see: the state, the texts, the buttons and the camera.</summary>
    private static void Show()
    {
        MainMenu menu = Object.FindAnyObjectByType<MainMenu>();
        if (menu != null)
            Console.WriteLine("Состояние: " + menu.State);
        GameObject[] roots = SceneManager.GetActiveScene().GetRootGameObjects();
        foreach (TMP_Text text in roots.SelectMany(root => root.GetComponentsInChildren<TMP_Text>()))
        {
            // Button labels are shown with their buttons.
            if (!string.IsNullOrEmpty(text.text) && IsVisible(text) && text.GetComponentInParent<Button>() == null)
                Console.WriteLine(text.gameObject.name + ": " + Plain(text.text));
        }
        foreach (RawImage image in roots.SelectMany(root => root.GetComponentsInChildren<RawImage>()))
        {
            if (image.texture != null && IsVisible(image))
                Console.WriteLine(image.gameObject.name + ": " + image.texture.name);
        }
        foreach (Button button in roots.SelectMany(root => root.GetComponentsInChildren<Button>()))
        {
            Console.WriteLine("[" + button.gameObject.name + "] " + Plain(button.GetComponentInChildren<TMP_Text>()?.text)
                + (Engine.TakesClick(button) ? " — нажимается" : " — не нажимается"));
        }
        Camera camera = Object.FindAnyObjectByType<Camera>();
        if (camera != null)
        {
            Vector3 position = camera.transform.position;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Камера: ({0:0.0}, {1:0.0}, {2:0.0}), фон: {3}{4}",
                Round(position.x), Round(position.y), Round(position.z), camera.clearFlags,
                camera.clearFlags == CameraClearFlags.Skybox && RenderSettings.skybox != null ? " " + RenderSettings.skybox.name : ""));
        }
    }

    /// <summary>To a tenth, without a sign on zero.</summary>
    private static double Round(float value) => Math.Round(value, 1) + 0.0;

    private static bool IsVisible(Component element)
    {
        for (Transform current = element.transform; current != null; current = current.parent)
        {
            CanvasGroup group = current.GetComponent<CanvasGroup>();
            if (group != null && group.alpha <= 0f)
                return false;
        }
        return true;
    }

    /// <summary>The text as it reads, without rich-text tags; later lines indented.</summary>
    private static string Plain(string text) =>
        Regex.Replace(text ?? "", "<[^>]+>", "").Replace("\n", "\n    ");
}
