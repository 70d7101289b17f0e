/*
 * Adds a PrimordialBackground to each WorldSelector that carries a Camera in the World scene,
 * whenever that scene loads or becomes active. Handlers are removed at subsystem registration and
 * again just before they are added, so entering play mode without a domain reload still leaves one
 * handler per event.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

internal static class GalaxySkybox
{
    private const string WorldScene = "Assets/Primalmatter/Scenes/World.unity";

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetSubscriptions()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void InitializeRuntime()
    {
        ResetSubscriptions();
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Apply(scene);
    }

    private static void OnActiveSceneChanged(Scene previous, Scene next)
    {
        Apply(next);
    }

    private static void Apply(Scene scene)
    {
        // Both events can fire for the same scene; the existing-component check below stops the
        // second pass from adding a duplicate.
        if (!scene.IsValid() || !scene.isLoaded || scene.path != WorldScene)
            return;

        foreach (GameObject root in scene.GetRootGameObjects())
        {
            foreach (WorldSelector selector in root.GetComponentsInChildren<WorldSelector>(true))
            {
                if (selector.GetComponent<Camera>() != null
                    && selector.GetComponent<PrimordialBackground>() == null)
                {
                    PrimordialBackground background = selector.gameObject.AddComponent<PrimordialBackground>();
                    // DontSaveInEditor keeps this runtime-added component out of saved scene data.
                    background.hideFlags = HideFlags.DontSaveInEditor;
                }
            }
        }
    }
}
