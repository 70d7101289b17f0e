// Stand-in for Unity's player loop, time, application, console and scene management, with the host's
// entry (Engine) that the player in stubs/Player and the tests drive: it starts the game, runs one
// frame at a time with that frame's input, and sets serialized fields as a scene file would.
// A frame is 1/60 s of unscaled time; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly SceneData keptScene = new SceneData { isLoaded = true };
        internal static SceneData activeScene;
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static (string path, Action build)[] buildScenes;
        private static int pendingScene = -1;

        /// <summary>
        /// Starts the game anew with these scenes in build order: the [RuntimeInitializeOnLoadMethod]
        /// methods of the game's assembly, then scene 0.
        /// </summary>
        public static void Start(params (string path, Action build)[] scenes)
        {
            foreach (GameObject gameObject in objects.ToArray())
                Destroy(gameObject);
            coroutines.Clear();
            activeScene = null;
            pendingScene = -1;
            buildScenes = scenes;
            Time.Reset();
            RenderSettings.skybox = null;
            Application.isPlaying = true;
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();

            // Only the game's own assembly is searched, whereas Unity also runs such methods when
            // it finds them in other loaded assemblies, such as packages.
            MethodInfo[] initializers = Assembly.Load("Assembly-CSharp").GetTypes()
                .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(method => method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
                .ToArray();
            // Only three load types run here, so a method marked AfterAssembliesLoaded or
            // BeforeSplashScreen, which Unity calls before the first scene, never runs in this
            // stub.
            RunInitializers(initializers, RuntimeInitializeLoadType.SubsystemRegistration);
            RunInitializers(initializers, RuntimeInitializeLoadType.BeforeSceneLoad);
            Load(0);
            RunInitializers(initializers, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>
        /// Runs one frame: a pending scene load, Start, the click on a button (as the event system
        /// would give it), Update, coroutines, then LateUpdate.
        /// </summary>
        public static void Frame(Vector2 mousePosition, bool leftButtonHeld, Button click = null, params Key[] keys)
        {
            Time.Advance();
            // Only Space and Escape can ever be down in this stub, and every other key stays up,
            // whereas Unity reads the real keyboard.
            Keyboard.current.spaceKey.Set(keys.Contains(Key.Space));
            Keyboard.current.escapeKey.Set(keys.Contains(Key.Escape));
            Mouse mouse = Mouse.current;
            Vector2 last = mouse.position.value;
            mouse.delta.value = new Vector2(mousePosition.x - last.x, mousePosition.y - last.y);
            mouse.position.value = mousePosition;
            mouse.leftButton.Set(leftButtonHeld);

            if (pendingScene >= 0)
                Load(pendingScene);
            foreach (Component component in Running())
            {
                if (!component.started && IsRunning(component))
                {
                    component.started = true;
                    Send(component, "Start");
                }
            }
            if (click != null && TakesClick(click))
                click.onClick.Invoke();
            // Neither FixedUpdate nor OnGUI is ever sent in this stub, unlike Unity, which calls
            // them every frame or on its fixed timestep.
            SendToRunning("Update");
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutines.Contains(coroutine) && IsReady(coroutine))
                    Step(coroutine);
            }
            SendToRunning("LateUpdate");
        }

        /// <summary>
        /// An active, interactable button takes a click when every canvas group above it is
        /// interactable and blocks raycasts.
        /// </summary>
        public static bool TakesClick(Button button) =>
            button.gameObject.activeInHierarchy && button.enabled && button.interactable && Reaches(button, true);

        /// <summary>Sets fields by name, private [SerializeField] ones too: name, value, name, value…</summary>
        public static void Set(Component component, params object[] namesAndValues)
        {
            for (int index = 0; index < namesAndValues.Length; index += 2)
            {
                FieldInfo field = null;
                for (Type type = component.GetType(); field == null; type = type.BaseType)
                    field = type.GetField((string)namesAndValues[index], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                field.SetValue(component, namesAndValues[index + 1]);
            }
        }

        /// <summary>Whether raycasts reach a UI element through the canvas groups above it.</summary>
        internal static bool Reaches(Component element, bool needsInteractable)
        {
            for (Transform current = element.transform; current != null; current = current.parent)
            {
                CanvasGroup group = current.GetComponent<CanvasGroup>();
                if (group != null && (!group.blocksRaycasts || (needsInteractable && !group.interactable)))
                    return false;
            }
            return true;
        }

        internal static void RequestLoad(int buildIndex) => pendingScene = buildIndex;

        /// <summary>
        /// Unloads the loaded scene (OnDisable, then OnDestroy, but for the objects kept by
        /// DontDestroyOnLoad), builds the next, wakes its active objects in execution order, then raises
        /// sceneLoaded and activeSceneChanged.
        /// </summary>
        private static void Load(int buildIndex)
        {
            pendingScene = -1;
            SceneData previous = activeScene;
            GameObject[] unloaded = objects.Where(gameObject => previous != null && gameObject.Scene == previous).ToArray();
            foreach (Component component in unloaded.SelectMany(gameObject => gameObject.components).Where(component => component.onEnabled))
            {
                component.onEnabled = false;
                Send(component, "OnDisable");
            }
            foreach (Component component in unloaded.SelectMany(gameObject => gameObject.components).Where(component => component.awoken))
                Send(component, "OnDestroy");
            foreach (GameObject gameObject in unloaded)
                Destroy(gameObject);
            if (previous != null)
                previous.isLoaded = false;

            activeScene = new SceneData { path = buildScenes[buildIndex].path, buildIndex = buildIndex };
            buildScenes[buildIndex].build();
            activeScene.isLoaded = true;
            foreach (Component component in InOrder(objects.Where(gameObject => gameObject.Scene == activeScene)
                .SelectMany(gameObject => gameObject.components)))
            {
                if (!component.awoken && component.gameObject.activeInHierarchy)
                    Awaken(component);
            }
            SceneManager.RaiseLoaded(new Scene(previous), new Scene(activeScene));
        }

        private static void Destroy(GameObject gameObject)
        {
            gameObject.destroyed = true;
            foreach (Component component in gameObject.components)
                component.destroyed = true;
            coroutines.RemoveAll(coroutine => coroutine.owner.gameObject == gameObject);
            objects.Remove(gameObject);
        }

        internal static void Awaken(Component component)
        {
            component.awoken = true;
            Send(component, "Awake");
            if (component.gameObject.activeInHierarchy && !(component is Behaviour { enabled: false }))
            {
                component.onEnabled = true;
                Send(component, "OnEnable");
            }
        }

        /// <summary>
        /// The object under this transform became active or inactive in the hierarchy: its components,
        /// and those of its children that are themselves active, wake or get OnEnable, or get OnDisable
        /// and lose their coroutines.
        /// </summary>
        internal static void ActivationChanged(Transform root, bool nowActive)
        {
            foreach (Component component in root.gameObject.components.ToArray())
            {
                if (!nowActive)
                {
                    coroutines.RemoveAll(coroutine => coroutine.owner == component);
                    if (component.onEnabled)
                    {
                        component.onEnabled = false;
                        Send(component, "OnDisable");
                    }
                }
                else if (root.gameObject.Scene.isLoaded && !component.awoken)
                {
                    Awaken(component);
                }
                else if (component.awoken && !component.onEnabled && !(component is Behaviour { enabled: false }))
                {
                    component.onEnabled = true;
                    Send(component, "OnEnable");
                }
            }
            foreach (Transform child in root.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                    ActivationChanged(child, nowActive);
            }
        }

        internal static void Step(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext())
            {
                coroutines.Remove(coroutine);
                return;
            }
            coroutine.frame = Time.frameCount;
            if (coroutine.routine.Current is WaitForSeconds wait)
                coroutine.resumeAt = Time.time + wait.seconds;
            if (!coroutines.Contains(coroutine))
                coroutines.Add(coroutine);
        }

        /// <summary>Nothing resumes in the frame it yielded in.</summary>
        private static bool IsReady(Coroutine coroutine)
        {
            if (coroutine.frame >= Time.frameCount)
                return false;
            switch (coroutine.routine.Current)
            {
                case WaitForSeconds _:
                    return Time.time >= coroutine.resumeAt - 1e-6;
                case WaitUntil wait:
                    return wait.predicate();
                default:
                    // Any other yielded value, such as null or a nested Coroutine, resumes on the
                    // next frame, whereas Unity waits for a yielded Coroutine to finish first.
                    return true;
            }
        }

        private static bool IsRunning(Component component) =>
            !component.destroyed && component.awoken && component.gameObject.activeInHierarchy
            && !(component is Behaviour { enabled: false });

        private static IEnumerable<Component> Running() =>
            InOrder(objects.SelectMany(gameObject => gameObject.components).Where(IsRunning));

        private static void SendToRunning(string message)
        {
            foreach (Component component in Running())
            {
                // A component that an earlier one deactivated this frame is skipped.
                if (IsRunning(component))
                    Send(component, message);
            }
        }

        private static Component[] InOrder(IEnumerable<Component> components) =>
            components.OrderBy(component => component.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).ToArray();

        private static void Send(Component component, string message)
        {
            Type type = component.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            // An exception thrown by the message is not caught here, so it skips the rest of the
            // frame for every later component, while Unity logs it and goes on with the other
            // scripts.
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        private static void RunInitializers(MethodInfo[] methods, RuntimeInitializeLoadType loadType)
        {
            foreach (MethodInfo method in methods.Where(method => method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == loadType))
                method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        /// <summary>Scaled time since the start, which WaitForSeconds counts in.</summary>
        internal static double time { get; private set; }

        internal static void Reset()
        {
            frameCount = 0;
            time = 0;
            timeScale = 1f;
        }

        internal static void Advance()
        {
            frameCount++;
            // Every frame lasts exactly 1/60 s here, where Unity measures how long the frame
            // really took; with timeScale 0.5, deltaTime comes to 1/120 s.
            unscaledDeltaTime = 1f / 60f;
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
        }
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }

        /// <summary>Ends the run: the host stops once isPlaying turns false.</summary>
        public static void Quit() => isPlaying = false;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        /// <summary>
        /// The context argument is ignored in this stub, whereas Unity's LogError uses it to point
        /// at that object in the Editor.
        /// </summary>
        public static void LogError(object message, Object context) => Console.WriteLine("Error: " + message);
    }

    /// <summary>A 1920 x 1080 screen with nothing cut out.</summary>
    public static class Screen
    {
        internal const int width = 1920;
        internal const int height = 1080;

        public static Rect safeArea => new Rect(0f, 0f, width, height);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single
    }

    internal sealed class SceneData
    {
        internal string path;
        internal int buildIndex;
        internal bool isLoaded;
    }

    public struct Scene
    {
        private readonly SceneData data;

        internal Scene(SceneData data) => this.data = data;

        public bool IsValid() => data != null;
        public bool isLoaded => data != null && data.isLoaded;
        public string path => data?.path;
        public int buildIndex => data?.buildIndex ?? -1;

        public GameObject[] GetRootGameObjects()
        {
            SceneData scene = data;
            return Engine.objects.Where(gameObject => gameObject.transform.parent == null && gameObject.scene == scene).ToArray();
        }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        /// <summary>Replaces the loaded scene at the start of the next frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);

        internal static void RaiseLoaded(Scene previous, Scene next)
        {
            sceneLoaded?.Invoke(next, LoadSceneMode.Single);
            activeSceneChanged?.Invoke(previous, next);
        }
    }
}
