/*
 * Tests play the game through the Game helper. Each test begins with Game.Start, Game.InGame or
 * Game.StartWith, then feeds typed command lines. It checks what `show` prints for one name
 * through Game.Shown, or the console lines the sounds and messages printed. Shown gives null when
 * no line starts with the name, so Assert.Null means an element is no longer listed. State carries
 * over from one Game.Run to the next inside a test, so the order of the calls is the order of
 * play.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

/// <summary>One short test for each job of the game, as a user plays it in the player.</summary>
public class JobTests
{
    /// <summary>
    /// The camera position `show` prints once the intro has flown back. Tests compare against it
    /// with StartsWith, or with the background text appended.
    /// </summary>
    private const string GameplayPose = "(0.0, 17.0, -42.0)";

    [Fact]
    public void StartShowsTheMenuAtItsPoseOnADarkBackground()
    {
        Game.Start();
        Assert.Equal("Menu", Game.Shown("Состояние"));
        // A bracketed name is a button. Its shown value is its label and whether it can be
        // pressed.
        Assert.Equal("Играть — нажимается", Game.Shown("[Play]"));
        // SolidColor is PrimordialBackground's: a camera without one clears to the skybox.
        Assert.Equal("(15.0, 30.0, -190.0), фон: SolidColor", Game.Shown("Камера"));
    }

    [Fact]
    public void CreditsOpenAndCloseWithBackOrEscape()
    {
        Game.Start("press Credits");
        Assert.Equal("Credits", Game.Shown("Состояние"));
        Assert.Equal("Назад — нажимается", Game.Shown("[Back]"));
        Assert.Equal("Играть — не нажимается", Game.Shown("[Play]"));
        Game.Run("press Back");
        Assert.Equal("Menu", Game.Shown("Состояние"));
        // Escape closes the credits rather than pausing.
        Game.Run("press Credits", "key escape");
        Assert.Equal("Menu", Game.Shown("Состояние"));
        // A null here means the credits text no longer appears in the `show` list after Escape.
        Assert.Null(Game.Shown("Credits text"));
    }

    [Fact]
    public void IntroPlaysTheVideoTheTourAndTheRulesThenFliesBack()
    {
        // printed collects the console output of the whole tour, so its sound lines can be checked
        // after the loop.
        string printed = Game.Start("press Play", "wait 1");
        Assert.Equal("Opening", Game.Shown("Opening"));
        printed += Game.Run("wait 3.5", "wait 3.5");
        Assert.Equal("Океанический микромир", Game.Shown("Title"));
        foreach (string title in new[] { "Газовый микромир", "Кристаллический микромир", "Плазменный микромир", "Зародыш сингулярности" })
        {
            printed += Game.Run("key space", "wait 3.5");
            Assert.Equal(title, Game.Shown("Title"));
        }
        // The trailing newline pins the whole line: a looping clip at full volume, since Announce
        // appends a volume only below 1.
        Assert.Contains("♪ Liquid (loop)\n", printed);
        Assert.Contains("♪ Plasma (loop)\n", printed);
        Game.Run("key space");
        Assert.Equal("Цель — наполнить зародыш сингулярности плазмой.", Game.Shown("Title"));
        // Space after the rules starts the flight back. After 1 second the state is still Intro,
        // and after 1 + 2.5 = 3.5 seconds it is Game.
        Game.Run("key space", "wait 1");
        Assert.Equal("Intro", Game.Shown("Состояние"));
        Game.Run("wait 2.5");
        Assert.Equal("Game", Game.Shown("Состояние"));
        Assert.Equal(GameplayPose + ", фон: SolidColor", Game.Shown("Камера"));
        Assert.Null(Game.Shown("Title"));
    }

    [Fact]
    public void AFailedVideoGoesStraightToTheTour()
    {
        Game.Start();
        // Single also requires exactly one VideoPlayer, inactive ones included. With no clip, its
        // Update raises errorReceived on the frame after Prepare instead of prepareCompleted.
        SceneManagerRoots().SelectMany(root => root.GetComponentsInChildren<VideoPlayer>(true)).Single().clip = null;
        string printed = Game.Run("press Play", "wait 0.1");
        // Only the start of the message is checked.
        Assert.Contains("Error: Opening video failed:", printed);
        Game.Run("wait 3.5");
        Assert.Equal("Океанический микромир", Game.Shown("Title"));
    }

    [Fact]
    public void AClickOnAWorldShowsItsPanelAndAClickOnSpaceHidesIt()
    {
        string printed = Game.InGame("click Liquid world");
        // EndsWith fixes the order. First comes the hover cue at volume 0.35, then a full-volume
        // line for the click on the world.
        Assert.EndsWith("♪ Liquid (0.35)\n♪ Liquid\n", printed);
        Assert.Equal("Океанический микромир (B)", Game.Shown("World name"));
        Assert.Equal("Запас мира: 12 · Целостный", Game.Shown("World stock"));
        // Either resonance is accepted, so the test does not depend on which one the world shows.
        Assert.Matches("^Резонанс: (Газ \\(G\\)|Структура \\(R\\))$", Game.Shown("Resonance"));
        Game.Run("click 100 200");
        Assert.Null(Game.Shown("World name"));
    }

    [Fact]
    public void ThreeTradesACycleYieldByTheirInputAndTakeFromTheStock()
    {
        Game.InGame("click Liquid world");
        // Which button is the resonance and which is the plain other input depends on this, so the
        // presses below are chosen from it.
        bool gasResonates = Game.Shown("Resonance").Contains("(G)");
        // Another input: 2 B, 1 from the stock; the resonance: 3 B, 2 from the stock; B itself: 1 B.
        string printed = Game.Run(gasResonates ? "press Structure" : "press Gas");
        Assert.Equal("♪ Received\n♪ Click\n", printed);
        Assert.Equal("Цикл 1 · Обмены: 2 / 3", Game.Shown("Cycle"));
        Game.Run(gasResonates ? "press Gas" : "press Structure", "press Liquid");
        // Traced from B 2 G 2 R 2 P 2: B goes 2 + 2 + 3 = 7, and the B trade nets zero. G and R
        // each give one, so 2 − 1 = 1. The stock goes 12 − 1 − 2 = 9.
        Assert.Equal("B 7   G 1   R 1   P 2", Game.Shown("Resources"));
        Assert.Equal("Запас мира: 9 · Целостный", Game.Shown("World stock"));
        Assert.Equal("Цикл 1 · Обмены: 0 / 3", Game.Shown("Cycle"));
        // With no trades left in the cycle, the trade buttons can't be pressed.
        Assert.Equal("Жидкость — не нажимается", Game.Shown("[Liquid]"));
    }

    [Fact]
    public void SynthesisAtThePlasmaWorldMakesPlasmaWithoutATrade()
    {
        Game.InGame("click Plasma world");
        Assert.Equal("Плазменный микромир (P)", Game.Shown("World name"));
        string printed = Game.Run("press Synthesize");
        Assert.Equal("♪ Received\n♪ Click\n", printed);
        // Synthesis turns one each of B, G and R (2 → 1) into one P (2 → 3) and leaves the trade
        // count at 3 / 3.
        Assert.Equal("B 1   G 1   R 1   P 3", Game.Shown("Resources"));
        Assert.Equal("Цикл 1 · Обмены: 3 / 3", Game.Shown("Cycle"));
    }

    [Fact]
    public void DepositsFillTheEmbryoAndWarnBeforeTheLastPlasma()
    {
        Game.InGame("click Embryo");
        Assert.Equal("Зародыш: 0 / 6 P", Game.Shown("World stock"));
        // The forecast is the P left after one more deposit: 2 − 1 = 1.
        Assert.Equal("После вклада: 1 P", Game.Shown("Forecast"));
        Assert.Equal("♪ Inserted\n♪ Click\n", Game.Run("press Deposit"));
        Assert.Equal("Зародыш: 1 / 6 P", Game.Shown("World stock"));
        // The warning is a second, indented line, which Shown would drop, so the whole `show`
        // output is searched.
        Assert.Contains("После вклада: 0 P\n    Нет P на конец цикла.", Game.Run("show"));
        Game.Run("press Deposit");
        Assert.Equal("Нет P для вклада.", Game.Shown("Forecast"));
        Assert.Equal("Вложить P — не нажимается", Game.Shown("[Deposit]"));
        // Two deposits use up both starting P and leave the other resources at 2.
        Assert.Equal("B 2   G 2   R 2   P 0", Game.Shown("Resources"));
    }

    [Fact]
    public void EndingACycleTakesOnePlasmaAndRestoresTheTrades()
    {
        Game.InGame("click Liquid world", "press Liquid");
        Assert.Equal("Цикл 1 · Обмены: 2 / 3", Game.Shown("Cycle"));
        Game.Run("press End cycle");
        Assert.Equal("B 2   G 2   R 2   P 1", Game.Shown("Resources"));
        Assert.Equal("Цикл 2 · Обмены: 3 / 3", Game.Shown("Cycle"));
        // The second ending takes the last P and moves to cycle 3.
        Game.Run("press End cycle");
        // With no P left the cycle can't end.
        Assert.Equal("", Game.Run("press End cycle"));
        Assert.Equal("Цикл 3 · Обмены: 3 / 3", Game.Shown("Cycle"));
        Assert.Equal("B 2   G 2   R 2   P 0", Game.Shown("Resources"));
    }

    [Fact]
    public void RetryingACyclePutsBackItsStart()
    {
        // A trade, a synthesis and a deposit change the resources, the world stock and the embryo.
        // Retry has to put back all three.
        Game.InGame("click Liquid world", "press Gas", "click Plasma world", "press Synthesize", "click Embryo", "press Deposit");
        Assert.Equal("Зародыш: 1 / 6 P", Game.Shown("World stock"));
        Game.Run("press Retry");
        Assert.Equal("B 2   G 2   R 2   P 2", Game.Shown("Resources"));
        Assert.Equal("Цикл 1 · Обмены: 3 / 3", Game.Shown("Cycle"));
        Assert.Equal("Зародыш: 0 / 6 P", Game.Shown("World stock"));
        // The panel is closed and the Liquid world picked again to read its stock.
        Game.Run("click 100 200", "click Liquid world");
        Assert.Equal("Запас мира: 12 · Целостный", Game.Shown("World stock"));
    }

    [Fact]
    public void WinningWhileApproachedFliesBackAndPlaysTheEnding()
    {
        // The World scene is built with plasma set to 7 before the intro runs. Six deposits then
        // leave 7 − 6 = 1 P.
        Game.StartWith(() => Engine.Set(Game.Find<PlayerResources>(), "plasma", 7), Game.Intro);
        Game.Run("click Embryo", "press Deposit", "press Deposit", "press Deposit", "press Deposit", "press Deposit", "press Deposit");
        Assert.Equal("Зародыш: 6 / 6 P", Game.Shown("World stock"));
        Assert.Equal("B 2   G 2   R 2   P 1", Game.Shown("Resources"));
        // The ending waits for the flight back to the overview, then holds on black.
        string printed = Game.Run("press Approach", "wait 7", "press End cycle", "wait 1");
        Assert.DoesNotContain("Темнота", printed);
        // Polls in 0.5 s steps, at most 20 times (10 s), until darkness is printed, so the exact
        // flight length doesn't matter.
        for (int step = 0; step < 20 && !printed.Contains("Темнота"); step++)
            printed += Game.Run("wait 0.5");
        Assert.Equal(GameplayPose + ", фон: SolidColor", Game.Shown("Камера"));
        Assert.DoesNotContain("Вспышка", printed);
        // 2.2 s after the darkness, the final sound, the flash and the new universe lines follow
        // in that order. The skybox then replaces the solid colour, and the resources line is
        // gone.
        printed += Game.Run("wait 2.2");
        Assert.Contains("♪ FinalCompleted\nВспышка\nНовая Вселенная\n", printed);
        Assert.Equal("Зародыш наполнен.", Game.Shown("Victory text"));
        Assert.Equal(GameplayPose + ", фон: Skybox GalaxySkybox", Game.Shown("Камера"));
        Assert.Null(Game.Shown("Resources"));
    }

    [Fact]
    public void TheCameraApproachesZoomsOutOrbitsAndReturnsToTheOverview()
    {
        // Approach flips its label to Отдалить and shows a quoted phrase.
        Game.InGame("click Gas world", "press Approach");
        Assert.Equal("Отдалить — нажимается", Game.Shown("[Approach]"));
        Assert.StartsWith("«", Game.Shown("Phrase"));
        // After 7 s the camera has left the overview pose.
        Game.Run("wait 7");
        Assert.DoesNotContain(GameplayPose, Game.Shown("Камера"));
        Game.Run("press Approach", "wait 7");
        Assert.Equal("Приблизить — нажимается", Game.Shown("[Approach]"));
        Assert.Null(Game.Shown("Phrase"));
        Assert.StartsWith(GameplayPose, Game.Shown("Камера"));
        // A 150-pixel drag followed by 2 s of settling.
        Game.Run("drag 150", "wait 2");
        Vector3 orbited = Game.Find<Camera>().transform.position;
        Assert.True(orbited.x < -5f, "A drag to the right swings the camera around the embryo: " + orbited.x);
        // The orbit keeps the overview distance from the origin: √(0² + 17² + 42²) = √2053 ≈ 45.3,
        // compared to one decimal.
        Assert.Equal(45.3f, orbited.magnitude, 1);
        // Once the drag is over, the pointer over a world plays its hover cue again.
        Transform gas = SceneManagerRoots().Single(root => root.name == "Gas world").transform;
        // The Gas world's centre in screen pixels, used as the pointer position for one frame.
        Vector2 overGas = Game.Find<Camera>().WorldToScreenPoint(gas.position);
        Assert.Equal("♪ Gas (0.35)\n", Game.Run(() => Engine.Frame(overGas, false)));
        // Overview returns the camera to the pose within 8 s and closes the world panel.
        Game.Run("press Overview", "wait 8");
        Assert.StartsWith(GameplayPose, Game.Shown("Камера"));
        Assert.Null(Game.Shown("World name"));
    }

    [Fact]
    public void HelpOpensWithItsButtonAndClosesWithSpace()
    {
        Game.InGame("press Help");
        Assert.Equal("Help", Game.Shown("Состояние"));
        // Help shows the same goal text as the end of the intro.
        Assert.Equal("Цель — наполнить зародыш сингулярности плазмой.", Game.Shown("Title"));
        Assert.Equal("Помощь — не нажимается", Game.Shown("[Help]"));
        Game.Run("key space");
        Assert.Equal("Game", Game.Shown("Состояние"));
        Assert.Null(Game.Shown("Title"));
    }

    [Fact]
    public void PauseResumesRestartsStraightIntoTheGameAndQuits()
    {
        Game.InGame("key escape");
        Assert.Equal("Pause", Game.Shown("Состояние"));
        // Pausing stops game time and disables the cycle button.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Завершить цикл — не нажимается", Game.Shown("[End cycle]"));
        Game.Run("press Resume");
        Assert.Equal("Game", Game.Shown("Состояние"));
        Assert.Equal(1f, Time.timeScale);
        // Restart after a trade restores time, the starting resources and the gameplay pose
        // without replaying the intro.
        Game.Run("click Liquid world", "press Liquid", "key escape", "press Restart");
        Assert.Equal("Game", Game.Shown("Состояние"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("B 2   G 2   R 2   P 2", Game.Shown("Resources"));
        Assert.StartsWith(GameplayPose, Game.Shown("Камера"));
        Game.Run("key escape", "press Quit");
        // Quit ends play mode.
        Assert.False(Application.isPlaying);
    }

    [Fact]
    public void DropdownSampleReportsAMissingPickThenBothValues()
    {
        // Scene 1 is the dropdown sample. Check before any pick reports the error.
        Game.Start("scene 1", "press Check");
        Assert.Equal("Error: Please make a selection", Game.Shown("Text"));
        string printed = Game.Run("pick Dropdown 1", "pick Dropdown with placeholder 2", "press Check", "show");
        // The two values are joined with " - " on an indented line below the label.
        Assert.Contains("Text: Selected values:\n    1 - 2\n", printed);
    }

    /// <summary>
    /// Roots of the active scene, searched by name or by component.
    /// </summary>
    private static GameObject[] SceneManagerRoots() =>
        UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
}
