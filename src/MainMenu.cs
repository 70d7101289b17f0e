/*
 * Owns the game state that the other scripts read: Menu, Credits, Intro (handed to IntroTutorial),
 * Game, Help and Pause. It switches canvases, the camera pose and the time scale as the state
 * changes. The camera pose found at Awake is kept as the gameplay pose, and the camera sits at a
 * menu pose until play starts. A static flag survives a scene reload, so RestartScene reopens
 * directly into gameplay and skips the menu and intro.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
 
/// <summary>
/// Order -100 runs this ahead of default-order scripts, so State and the gameplay pose are set
/// before they are read.
/// </summary>
[DefaultExecutionOrder(-100)]
public class MainMenu : MonoBehaviour
{
    public enum GameState
    {
        Menu,
        Transition,
        Game,
        Pause,
        Credits,
        Intro,
        Help
    }
 
    [SerializeField] private Camera viewCamera;
    [SerializeField] private CanvasGroup menuCanvas;
    [SerializeField] private CanvasGroup gameplayCanvas;
    [SerializeField] private CanvasGroup pauseCanvas;
    [SerializeField] private IntroTutorial introTutorial;
    [SerializeField] private Button playButton;
    [SerializeField] private GameObject creditsPanel;
    [SerializeField] private Button creditsButton;
    [SerializeField] private Button creditsBackButton;
    [SerializeField] private Vector3 menuCameraPosition = new Vector3(15f, 30f, -190f);
    [SerializeField] private Vector3 menuCameraRotation = new Vector3(24.6f, -26.1f, 0f);
    private Vector3 gameplayCameraPosition;
    private Quaternion gameplayCameraRotation;
    private float timeScaleBeforePause;
    /// <summary>
    /// Static so it persists across SceneManager.LoadScene; it is reset at subsystem registration
    /// so that a new play session without a domain reload does not start in game.
    /// </summary>
    private static bool startInGame;
 
    public GameState State { get; private set; }
 
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStartup()
    {
        startInGame = false;
    }
 
    private void Awake()
    {
        // Captured before Start moves the camera, so the pose placed in the scene becomes the
        // gameplay pose.
        gameplayCameraPosition = viewCamera.transform.position;
        gameplayCameraRotation = viewCamera.transform.rotation;
        gameplayCanvas.alpha = 0f;
        gameplayCanvas.interactable = false;
        gameplayCanvas.blocksRaycasts = false;
        menuCanvas.gameObject.SetActive(true);
        menuCanvas.alpha = 1f;
        menuCanvas.interactable = true;
        menuCanvas.blocksRaycasts = true;
        playButton.interactable = true;
        pauseCanvas.gameObject.SetActive(false);
        creditsPanel.SetActive(false);
 
        // After RestartScene, gameplay opens at once; Start then sees State Game and leaves the
        // camera at the gameplay pose.
        if (startInGame)
        {
            startInGame = false;
            ShowGameplay();
        }
    }
 
    private void Start()
    {
        if (State != GameState.Menu)
            return;
        viewCamera.transform.SetPositionAndRotation(
            menuCameraPosition,
            Quaternion.Euler(menuCameraRotation));
    }
 
    public void Play()
    {
        // The isPlaying check stops this button handler from acting outside play mode.
        if (!Application.isPlaying || State != GameState.Menu)
            return;
 
        PrimalmatterAudio.Click();
        State = GameState.Intro;
        playButton.interactable = false;
        menuCanvas.interactable = false;
        menuCanvas.alpha = 0f;
        menuCanvas.blocksRaycasts = false;
        menuCanvas.gameObject.SetActive(false);
        introTutorial.Begin(gameplayCameraPosition, gameplayCameraRotation);
 
        if (EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(null);
    }
    private void Update()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard == null || !keyboard.escapeKey.wasPressedThisFrame)
            return;

        // TogglePause ignores states other than Game and Pause, so Escape does nothing in the
        // menu, intro or help.
        if (State == GameState.Credits)
            CloseCredits();
        else
            TogglePause();
    }
 
    public void ShowCredits()
    {
        if (State != GameState.Menu)
            return;
 
        PrimalmatterAudio.Click();
        State = GameState.Credits;
        menuCanvas.interactable = false;
        creditsPanel.SetActive(true);
 
        if (EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(creditsBackButton.gameObject);
    }
 
    public void CloseCredits()
    {
        if (State != GameState.Credits)
            return;
 
        PrimalmatterAudio.Click();
        creditsPanel.SetActive(false);
        menuCanvas.interactable = true;
        State = GameState.Menu;
 
        if (EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(creditsButton.gameObject);
    }

    public void ToggleHelp()
    {
        if (State != GameState.Game && State != GameState.Help)
            return;
        bool opening = State == GameState.Game;
        State = opening ? GameState.Help : GameState.Game;
        // Only interactable is toggled, so the gameplay canvas stays visible behind the help
        // dialog.
        gameplayCanvas.interactable = !opening;
        introTutorial.SetHelpVisible(opening);
        PrimalmatterAudio.Click();
        if (EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(null);
    }
 
    public void TogglePause()
    {
        if (State == GameState.Game)
        {
            // The previous scale is saved so that resuming restores it instead of assuming 1.
            timeScaleBeforePause = Time.timeScale;
            Time.timeScale = 0f;
            State = GameState.Pause;
            gameplayCanvas.interactable = false;
            gameplayCanvas.blocksRaycasts = false;
            pauseCanvas.gameObject.SetActive(true);
        }
        else if (State == GameState.Pause)
        {
            Time.timeScale = timeScaleBeforePause;
            State = GameState.Game;
            pauseCanvas.gameObject.SetActive(false);
            gameplayCanvas.interactable = true;
            gameplayCanvas.blocksRaycasts = true;
        }
        else
        {
            return;
        }
 
        PrimalmatterAudio.Click();
        if (EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(null);
    }
 
    public void RestartGame()
    {
        if (State != GameState.Pause)
            return;
 
        PrimalmatterAudio.Click();
        // Time.timeScale is global, so it is restored before reloading; otherwise the new scene
        // would start at zero.
        Time.timeScale = timeScaleBeforePause;
        RestartScene();
    }
 
    public static void RestartScene()
    {
        startInGame = true;
        // Reloads by build index, so the active scene must be in the build settings.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
 
    public void Quit()
    {
        if (State != GameState.Menu && State != GameState.Pause)
            return;
 
        PrimalmatterAudio.Click();
        Application.Quit();
    }
 
    private void OnDestroy()
    {
        // Restores time if this object is destroyed while paused, for example when the scene
        // unloads.
        if (State == GameState.Pause)
            Time.timeScale = timeScaleBeforePause;
    }
    public void CompleteIntro()
    {
        // Ignored outside Intro, so a late call cannot pull the game out of pause or help.
        if (State == GameState.Intro)
            ShowGameplay();
    }

    private void ShowGameplay()
    {
        viewCamera.transform.SetPositionAndRotation(
            gameplayCameraPosition,
            gameplayCameraRotation);
        menuCanvas.alpha = 0f;
        menuCanvas.blocksRaycasts = false;
        menuCanvas.gameObject.SetActive(false);
        gameplayCanvas.alpha = 1f;
        gameplayCanvas.interactable = true;
        gameplayCanvas.blocksRaycasts = true;
        State = GameState.Game;
    } 
}
