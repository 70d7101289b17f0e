/*
 * Drives the game through Game's text commands and setup callbacks, then checks both the shown
 * text and the components behind it. Private fields are forced with Engine.Set, either inside a
 * StartWith callback or mid-test, to reach edge cases that normal play takes long to reach. The
 * tests cover trade limits, world-state thresholds, refusals that leave state unchanged, the
 * core's capacity, the cycle fee and win, guards on the ending, resonance rolls, input timing,
 * pause and the camera background.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules, edges and error paths that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void ATradeTakesOnlyWhatTheStockHoldsAndRefusesPlasma()
    {
        // A stock of 1 lets one trade drain it, so the second trade shows the empty-stock case.
        Game.StartWith(() => Engine.Set(Game.Find<WorldResources>(), "stock", 1), Game.Intro);
        Game.Run("click Liquid world");
        // Resonance is rolled, so the resonant input is picked from the text: "(G)" means Gas
        // resonates, otherwise Structure does.
        bool gasResonates = Game.Shown("Resonance").Contains("(G)");
        // The resonance input would give 3, but the stock holds 1 extra.
        Game.Run(gasResonates ? "press Gas" : "press Structure");
        // B starts at 2; the guaranteed unit plus the 1 left in the stock gives 2 + 1 + 1 = 4.
        Assert.StartsWith("B 4 ", Game.Shown("Resources"));
        Assert.Equal("Запас мира: 0 · Истощённый", Game.Shown("World stock"));
        // An empty stock still gives the guaranteed unit.
        Game.Run(gasResonates ? "press Structure" : "press Gas");
        // The second trade adds only the guaranteed unit (4 → 5), and each trade spent one of its
        // input, taking G and R from 2 to 1.
        Assert.Equal("B 5   G 1   R 1   P 2", Game.Shown("Resources"));

        GameCycle cycle = Game.Find<GameCycle>();
        PlayerResources player = Game.Find<PlayerResources>();
        // Plasma is not a trade target and throws instead of returning false; the checks below
        // show the throw spent neither plasma nor an action (3 − 2 trades = 1).
        Assert.Throws<ArgumentOutOfRangeException>(() => cycle.TryConvert(Game.Find<WorldResources>(), player, ResourceType.Plasma));
        Assert.Equal(2, player.Plasma);
        Assert.Equal(1, cycle.ActionsRemaining);
    }

    [Fact]
    public void WorldStatesChangeAtTheirEdges()
    {
        Game.InGame();
        WorldResources world = Game.Find<WorldResources>();
        // Pairs sit on both sides of each threshold: 9/8, 4/3 and 1/0, so a shifted boundary
        // changes one expected label.
        foreach ((int stock, string state) in new[]
        {
            (9, "Целостный"), (8, "Угасающий"), (4, "Угасающий"), (3, "Истощающийся"), (1, "Истощающийся"), (0, "Истощённый")
        })
        {
            Engine.Set(world, "stock", stock);
            // Clicking a point and then the world again makes the panel show the stock that was
            // just set directly.
            Game.Run("click 100 200", "click Liquid world");
            Assert.Equal("Запас мира: " + stock + " · " + state, Game.Shown("World stock"));
        }
    }

    [Fact]
    public void FailedSpendsSynthesesAndTradesChangeNothing()
    {
        // With no gas the plasma recipe of 1 R + 1 G + 1 B cannot be paid.
        Game.StartWith(() => Engine.Set(Game.Find<PlayerResources>(), "gas", 0), Game.Intro);
        Game.Run("click Plasma world");
        Assert.Equal("Стоимость: 1 R + 1 G + 1 B", Game.Shown("Forecast"));
        Assert.Contains("Не хватает G/B/R для синтеза.", Game.Run("show"));
        Assert.Equal("Синтез P — не нажимается", Game.Shown("[Synthesize]"));

        PlayerResources player = Game.Find<PlayerResources>();
        GameCycle cycle = Game.Find<GameCycle>();
        WorldResources world = Game.Find<WorldResources>();
        Assert.False(player.TrySpend(ResourceType.Gas));
        Assert.False(player.TrySynthesizePlasma());
        // A refused trade costs no action and leaves the stock.
        Assert.False(cycle.TryConvert(world, player, ResourceType.Gas));
        Assert.Equal(3, cycle.ActionsRemaining);
        Assert.Equal(12, world.Stock);
        // Add rejects zero as well as negative amounts.
        Assert.Throws<ArgumentOutOfRangeException>(() => player.Add(ResourceType.Liquid, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => player.Add(ResourceType.Liquid, -1));
        // Order is Liquid, Gas, Structure, Plasma; all four match the setup, so no failed call
        // took anything.
        Assert.Equal(new[] { 2, 0, 2, 2 }, new[] { player.Liquid, player.Gas, player.Structure, player.Plasma });
    }

    [Fact]
    public void AFullCoreRefusesAndKeepsThePlayersPlasma()
    {
        // Six stored units are treated as full here.
        Game.StartWith(() => Engine.Set(Game.Find<PlasmaCore>(), "storedPlasma", 6), Game.Intro);
        Game.Run("click Embryo");
        Assert.Equal("Зародыш заполнен.", Game.Shown("Forecast"));
        Assert.Equal("Вложить P — не нажимается", Game.Shown("[Deposit]"));
        Assert.False(Game.Find<PlasmaCore>().TryDeposit(Game.Find<PlayerResources>()));
        Assert.Equal(6, Game.Find<PlasmaCore>().StoredPlasma);
        Assert.Equal(2, Game.Find<PlayerResources>().Plasma);
    }

    [Fact]
    public void TheFeeComesBeforeTheWinAndNothingActsAfterIt()
    {
        // A full core with an empty player isolates the one-plasma fee.
        Game.StartWith(() =>
        {
            Engine.Set(Game.Find<PlasmaCore>(), "storedPlasma", 6);
            Engine.Set(Game.Find<PlayerResources>(), "plasma", 0);
        }, Game.Intro);
        GameCycle cycle = Game.Find<GameCycle>();
        PlayerResources player = Game.Find<PlayerResources>();
        // Without plasma the end of the cycle prints nothing and does not win.
        Assert.Equal("", Game.Run("press End cycle"));
        Assert.False(cycle.HasWon);

        // With exactly 1 plasma the fee is paid (1 → 0) and the win comes in the same cycle, which
        // stays at 1.
        Engine.Set(player, "plasma", 1);
        string printed = Game.Run("press End cycle");
        Assert.True(cycle.HasWon);
        Assert.Equal(0, player.Plasma);
        Assert.Equal(1, cycle.CycleNumber);
        // No selection, hover, trade, retry or second ending.
        Assert.DoesNotContain("♪", Game.Run("click Liquid world"));
        Assert.Null(Game.Shown("World name"));
        Assert.False(cycle.TryConvert(Game.Find<WorldResources>(), player, ResourceType.Liquid));
        Assert.False(cycle.TryRetryCycle());
        // A second Play after the win must not repeat the ending, so only one "Темнота" line may
        // be printed.
        Game.Find<EndingSequence>().Play();
        printed += Game.Run("wait 3");
        Assert.Single(printed.Split('\n'), line => line == "Темнота");
        Assert.Equal("Зародыш наполнен.", Game.Shown("Victory text"));
    }

    [Fact]
    public void TheEndingIgnoresACallBeforeAWin()
    {
        Game.InGame();
        // Before a win Play does nothing: no dark line, no victory text, resources untouched.
        Game.Find<EndingSequence>().Play();
        Assert.DoesNotContain("Темнота", Game.Run("wait 3"));
        Assert.Equal("B 2   G 2   R 2   P 2", Game.Shown("Resources"));
        Assert.Null(Game.Shown("Victory text"));
    }

    [Fact]
    public void ResonanceIsAlwaysOneOfTheOtherTwoResources()
    {
        Game.Start();
        foreach (WorldResources world in Roots().SelectMany(root => root.GetComponentsInChildren<WorldResources>()))
        {
            // Sixty rolls per world must land on exactly the two types other than the world's
            // output.
            var rolled = Enumerable.Range(0, 60).Select(_ =>
            {
                world.RollResonance();
                return world.ResonanceType;
            }).Distinct().ToArray();
            Assert.DoesNotContain(world.OutputType, rolled);
            Assert.Equal(2, rolled.Length);
        }
    }

    [Fact]
    public void SpaceOnTheFrameTheHelpIsShownDoesNotCloseIt()
    {
        Game.InGame();
        Button help = Roots().SelectMany(root => root.GetComponentsInChildren<Button>()).Single(button => button.gameObject.name == "Help");
        // The Help button and Space come in the same frame; the help view must stay open.
        Engine.Frame(new Vector2(0f, 0f), false, help, Key.Space);
        Assert.Equal("Help", Game.Shown("Состояние"));
    }

    [Fact]
    public void PauseRestoresTheTimeScaleItFound()
    {
        Game.InGame();
        // A scale other than 1 tells restoring what was found apart from resetting to 1.
        Time.timeScale = 0.5f;
        Game.Run("key escape");
        Assert.Equal(0f, Time.timeScale);
        Game.Run("press Resume");
        Assert.Equal(0.5f, Time.timeScale);
        Game.Run("key escape", "press Restart");
        Assert.Equal(0.5f, Time.timeScale);
        // Unloaded while paused, the scene leaves time running.
        Game.Run("key escape", "scene 1");
        Assert.Equal(0.5f, Time.timeScale);
    }

    [Fact]
    public void OnlyTheWorldSceneGetsOneBackground()
    {
        // A scene at another path, built by the same builder, gets no background.
        Commands.Start(("Assets/Primalmatter/Scenes/Other.unity", Scenes.BuildWorld));
        Assert.Null(Game.Find<PrimordialBackground>());
        Game.Start("scene 0");
        // The true argument counts inactive children too, so a hidden duplicate would fail this.
        Assert.Single(Game.Find<Camera>().GetComponentsInChildren<PrimordialBackground>(true));
        Assert.Equal("(15.0, 30.0, -190.0), фон: SolidColor", Game.Shown("Камера"));
    }

    /// <summary>
    /// Root objects of the active scene, searched by the tests that need components not reachable
    /// through Game.Find.
    /// </summary>
    private static GameObject[] Roots() => SceneManager.GetActiveScene().GetRootGameObjects();
}
