using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's sound cues. Clips load once from Resources/Audio; the two sources, one for one-shots
/// and one for the looping world sound of the intro tour, sit on one object that outlives scene
/// reloads, since MainMenu.RestartScene reloads the scene.
/// </summary>
public static class PrimalmatterAudio
{
    private const float HoverVolume = 0.35f;

    private static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    private static AudioSource effectsSource;
    private static AudioSource worldSource;

    public static void Click() => PlayOneShot("Click", 1f);

    public static void Received() => PlayOneShot("Received", 1f);

    public static void Inserted() => PlayOneShot("Inserted", 1f);

    public static void FinalCompleted() => PlayOneShot("FinalCompleted", 1f);

    /// <summary>The resource's own clip, quieter than a selection.</summary>
    public static void Hover(ResourceType resourceType) => PlayOneShot(resourceType.ToString(), HoverVolume);

    public static void Select(ResourceType resourceType) => PlayOneShot(resourceType.ToString(), 1f);

    /// <summary>
    /// Loops the clip of the world's type, as the scene's WorldSelector tells it; a body it does not
    /// know plays nothing.
    /// </summary>
    public static void StartIntroWorld(Transform world)
    {
        WorldSelector selector = Object.FindAnyObjectByType<WorldSelector>();
        if (selector == null || !selector.TryGetAmbientType(world, out ResourceType worldType))
            return;

        EnsureSources();
        worldSource.clip = LoadClip(worldType.ToString());
        worldSource.loop = true;
        worldSource.Play();
    }

    public static void StopIntroWorld()
    {
        if (worldSource != null && worldSource.isPlaying)
            worldSource.Stop();
    }

    private static void PlayOneShot(string clipName, float volume)
    {
        EnsureSources();
        effectsSource.PlayOneShot(LoadClip(clipName), volume);
    }

    private static AudioClip LoadClip(string clipName)
    {
        // A missing clip is cached as null too, so it is looked up only once.
        if (!clips.TryGetValue(clipName, out AudioClip clip))
        {
            clip = Resources.Load<AudioClip>("Audio/" + clipName);
            clips[clipName] = clip;
        }
        return clip;
    }

    private static void EnsureSources()
    {
        if (effectsSource != null)
            return;

        var sources = new GameObject("Primalmatter Audio");
        Object.DontDestroyOnLoad(sources);
        effectsSource = sources.AddComponent<AudioSource>();
        worldSource = sources.AddComponent<AudioSource>();
    }
}
