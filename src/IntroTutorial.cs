/*
 * Runs the intro. Begin stores the gameplay camera pose and prepares the opening video, which
 * plays once prepared and, when it ends or fails, starts a camera tour over the configured worlds.
 * Space advances StageIndex through the tour, the teaching dialog and a final flight back to the
 * gameplay pose, which calls MainMenu.CompleteIntro. The teaching dialog is reused as in-game
 * help.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;

public class IntroTutorial : MonoBehaviour
{
    [SerializeField] private MainMenu mainMenu;
    [SerializeField] private Camera viewCamera;
    [SerializeField] private WorldSelector worldSelector;
    [SerializeField] private GameObject placeholderRoot;
    [SerializeField] private GameObject dialogRoot;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text bodyText;
    [SerializeField] private TMP_Text hintText;
    [SerializeField] private VideoPlayer openingVideo;
    [SerializeField] private RawImage openingImage;
    [SerializeField] private WorldStep[] worlds;
 
    [SerializeField]
    private string teachingTitle = "Цель — наполнить зародыш сингулярности плазмой.";
    [SerializeField, TextArea(2, 5)]
    private string teachingText =
        "1. Нажмите на микромир, чтобы открыть действия.\n" +
        "2. Обменивайте ресурсы. На цикл — 3 обмена.\n" +
        "3. В плазменном микромире соединяйте газ, жидкость и твёрдое вещество в плазму P.\n" +
        "4. Передавайте P зародышу, оставляя 1 P на конец цикла.\n" +
        "5. Нажмите «Завершить цикл». Спишется 1 P.\n" +
        "Синтез и взносы не тратят обмены. Запасы миров конечны.";
    [SerializeField, Min(0.1f)] private float flightDuration = 3.2f;
    [SerializeField] private AnimationCurve flightCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
 
    public Transform FocusedWorld { get; private set; }
    public int StageIndex { get; private set; }
    public bool IsFlying { get; private set; }
 
    private Vector3 gameplayPosition;
    private Quaternion gameplayRotation;
    /// <summary>
    /// Frame on which a dialog or flight last finished; Update ignores Space on or before it, so
    /// one press cannot advance two stages.
    /// </summary>
    private int readyFrame;
 
    private void Awake()
    {
        placeholderRoot.SetActive(false);
        dialogRoot.SetActive(false);
        openingImage.color = Color.black;
        // Video events are wired once here and removed in OnDestroy; the handlers check state and
        // stage, so events arriving after the tour has started do nothing.
        openingVideo.prepareCompleted += PlayOpening;
        openingVideo.loopPointReached += StartWorldTour;
        openingVideo.errorReceived += OpeningFailed;
    }
 
    public void Begin(Vector3 position, Quaternion rotation)
    {
        if (mainMenu.State != MainMenu.GameState.Intro)
            return;
        gameplayPosition = position;
        gameplayRotation = rotation;
        FocusedWorld = null;
        StageIndex = 0;
        PrimalmatterAudio.StopIntroWorld();
        placeholderRoot.SetActive(true);
        dialogRoot.SetActive(false);
        readyFrame = Time.frameCount;
        openingVideo.Prepare();
    }

    private void PlayOpening(VideoPlayer player)
    {
        // Guards against preparation finishing after Space has already skipped the video, when
        // StageIndex is 1 or more.
        if (mainMenu.State != MainMenu.GameState.Intro || StageIndex != 0) return;
        openingImage.texture = player.texture;
        openingImage.color = Color.white;
        player.Play();
    }

    private void StartWorldTour(VideoPlayer player)
    {
        // Reached from video end, video error and a Space skip; the StageIndex check lets only the
        // first of these start the tour.
        if (mainMenu.State != MainMenu.GameState.Intro || StageIndex != 0) return;
        StageIndex = 1;
        player.Stop();
        openingImage.texture = null;
        placeholderRoot.SetActive(false);
        WorldStep step = worlds[0];
        GetWorldPose(step, out Vector3 position, out Quaternion rotation);
        StartCoroutine(Fly(position, rotation, step));
    }

    private void OpeningFailed(VideoPlayer player, string message)
    {
        Debug.LogError("Opening video failed: " + message, this);
        StartWorldTour(player);
    }

    private void OnDestroy()
    {
        openingVideo.prepareCompleted -= PlayOpening;
        openingVideo.loopPointReached -= StartWorldTour;
        openingVideo.errorReceived -= OpeningFailed;
    }
 
    private void Update()
    {
        Keyboard keyboard = Keyboard.current;
        // Space counts only in Intro or Help, never during a flight, and only on a frame after
        // readyFrame.
        if ((mainMenu.State != MainMenu.GameState.Intro
                && mainMenu.State != MainMenu.GameState.Help)
            || IsFlying
            || Time.frameCount <= readyFrame
            || keyboard == null
            || !keyboard.spaceKey.wasPressedThisFrame)
            return;

        // In Help, Space only closes help through MainMenu, which hides the dialog again via
        // SetHelpVisible.
        if (mainMenu.State == MainMenu.GameState.Help)
        {
            mainMenu.ToggleHelp();
            return;
        }
 
        PrimalmatterAudio.Click();
        if (StageIndex == 0)
        {
            StartWorldTour(openingVideo);
            return;
        }
 
        // With three worlds, stages 1 to 3 fly to worlds[0] to worlds[2]; Space at stage 1 sets 2
        // and flies to worlds[1].
        if (StageIndex < worlds.Length)
        {
            StageIndex++;
            WorldStep step = worlds[StageIndex - 1];
            GetWorldPose(step, out Vector3 position, out Quaternion rotation);
            StartCoroutine(Fly(position, rotation, step));
            return;
        }
 
        // After the last world, stage worlds.Length + 1 shows the teaching dialog without moving
        // the camera.
        if (StageIndex == worlds.Length)
        {
            StageIndex++;
            PrimalmatterAudio.StopIntroWorld();
            ShowDialog(teachingTitle, teachingText);
            return;
        }
 
        // The next press flies back to the stored gameplay pose; StageIndex becomes worlds.Length
        // + 2, so later presses match no branch.
        if (StageIndex == worlds.Length + 1)
        {
            StageIndex++;
            StartCoroutine(Fly(gameplayPosition, gameplayRotation, null));
        }
    }

    public void SetHelpVisible(bool visible)
    {
        if (visible)
            ShowDialog(teachingTitle, teachingText);
        else
            dialogRoot.SetActive(false);
    }
 
    private void ShowDialog(string title, string text)
    {
        titleText.text = title;
        bodyText.text = text;
        hintText.text = "чтобы продолжить нажмите пробел";
        dialogRoot.SetActive(true);
        readyFrame = Time.frameCount;
    }
 
    /// <summary>
    /// The yaw points from the camera, or from the gameplay position for the last world, toward the
    /// bounds centre and is offset by azimuth. The pitch is elevation clamped to 10–80 degrees.
    /// </summary>
    private void GetWorldPose(WorldStep step, out Vector3 position, out Quaternion rotation)
    {
        Bounds bounds = GetBounds(step.world);
        Vector3 origin = step == worlds[worlds.Length - 1]
            ? gameplayPosition
            : viewCamera.transform.position;
        Vector3 toWorld = bounds.center - origin;
        float yaw = Mathf.Atan2(toWorld.x, toWorld.z) * Mathf.Rad2Deg + step.azimuth;
        rotation = Quaternion.Euler(Mathf.Clamp(step.elevation, 10f, 80f), yaw, 0f);

        // A pitch of 10–80 degrees tilts forward downward, so the backward direction has a
        // positive y and the camera ends up above the centre.
        Vector3 direction = -(rotation * Vector3.forward);
        float vertical = viewCamera.fieldOfView * Mathf.Deg2Rad * 0.5f;
        float horizontal = Mathf.Atan(Mathf.Tan(vertical) * viewCamera.aspect);
        // Distance at which a sphere of radius extents.magnitude, scaled by framing (at least
        // 1.05), fits the narrower half field of view, plus the near plane. For example, radius 5,
        // framing 1.3 and a 30-degree half angle give 6.5 / 0.5 = 13.
        float fit = bounds.extents.magnitude * Mathf.Max(1.05f, step.framing)
            / Mathf.Sin(Mathf.Min(vertical, horizontal)) + viewCamera.nearClipPlane;
        // Keeps the camera at least near clip plus 2 units above the highest top of all tour
        // worlds. The height gap is divided by direction.y to turn it into a distance along the
        // view line.
        float floor = bounds.max.y;
        foreach (WorldStep other in worlds)
            floor = Mathf.Max(floor, GetBounds(other.world).max.y);
        fit = Mathf.Max(fit, (floor + viewCamera.nearClipPlane + 2f - bounds.center.y) / direction.y);
        // step.distance acts as a minimum; fit wins when the world would not fit or the camera
        // would sit below that height floor.
        position = bounds.center + direction * Mathf.Max(step.distance, fit);
    }

    private static Bounds GetBounds(Transform world)
    {
        Renderer[] renderers = world.GetComponentsInChildren<Renderer>();
        // Union of all child renderer bounds; a world with no renderers gets a unit box at its
        // position.
        Bounds bounds = renderers.Length > 0
            ? renderers[0].bounds
            : new Bounds(world.position, Vector3.one);
        for (int index = 1; index < renderers.Length; index++)
            bounds.Encapsulate(renderers[index].bounds);
        return bounds;
    }
 
    private IEnumerator Fly(Vector3 position, Quaternion rotation, WorldStep step)
    {
        PrimalmatterAudio.StopIntroWorld();
        FocusedWorld = step?.world;
        IsFlying = true;
        if (step != null)
            dialogRoot.SetActive(false);
        else
            hintText.text = "";
        Vector3 start = viewCamera.transform.position;
        Quaternion startRotation = viewCamera.transform.rotation;
        float duration = Mathf.Max(0.1f, flightDuration);
 
        for (float elapsed = 0f; elapsed < duration; elapsed += Time.unscaledDeltaTime)
        {
            float curve = Mathf.Clamp01(flightCurve.Evaluate(elapsed / duration));
            Vector3 nextPosition = Vector3.Lerp(start, position, curve);
            // On world flights the camera keeps aiming at the target centre while it moves,
            // blending into that aim over the first quarter of the flight. On the return flight it
            // blends toward the fixed rotation along the curve.
            Quaternion nextRotation = step == null
                ? rotation
                : Quaternion.LookRotation(GetBounds(step.world).center - nextPosition);
            float orientation = step == null ? curve : Mathf.SmoothStep(0f, 1f, elapsed / (duration * 0.25f));
            viewCamera.transform.SetPositionAndRotation(nextPosition, Quaternion.Slerp(startRotation, nextRotation, orientation));
            yield return null;
        }
 
        // Snaps to the exact end pose, since the loop can stop before the curve reaches 1 and the
        // look-at rotation can differ from the computed one.
        viewCamera.transform.SetPositionAndRotation(position, rotation);
        IsFlying = false;
        readyFrame = Time.frameCount;
        if (step != null)
        {
            PrimalmatterAudio.StartIntroWorld(step.world);
            ShowDialog(step.title, step.text);
        }
        else
        {
            PrimalmatterAudio.StopIntroWorld();
            worldSelector.SynchronizeCameraPose();
            dialogRoot.SetActive(false);
            mainMenu.CompleteIntro();
        }
    }
 
    [System.Serializable]
    private class WorldStep
    {
        public Transform world;
        public string title;
        [TextArea(2, 5)] public string text;
        [Tooltip("Угол относительно направления подъезда к миру.")]
        public float azimuth;
        [Min(1f)] public float distance = 18f;
        [Min(1.05f)] public float framing = 1.30f;
        [Range(10f, 80f)] public float elevation = 30f;
    }
}
