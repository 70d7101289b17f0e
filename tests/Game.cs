using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide player loop, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the player with a user's typed lines and returns what it printed.</summary>
internal static class Game
{
    /// <summary>Play, the video skipped, the five worlds of the tour, the rules and the flight back.</summary>
    public static readonly string[] Intro =
    {
        "press Play", "key space", "wait 3.5", "key space", "wait 3.5", "key space", "wait 3.5",
        "key space", "wait 3.5", "key space", "wait 3.5", "key space", "key space", "wait 3.5"
    };

    public static string Start(params string[] lines)
    {
        Run(Program.Start);
        return Run(lines);
    }

    /// <summary>The World scene with a change to it, as a scene file with other values would hold.</summary>
    public static string StartWith(Action change, params string[] lines)
    {
        Run(() => Commands.Start((Scenes.WorldPath, () =>
        {
            Scenes.BuildWorld();
            change();
        })));
        return Run(lines);
    }

    /// <summary>Starts the game and plays the intro through to the game.</summary>
    public static string InGame(params string[] lines) => Start(Intro) + Run(lines);

    public static string Run(params string[] lines) => Run(() =>
    {
        foreach (string line in lines)
            Commands.Execute(line);
    });

    public static string Run(Action action)
    {
        var output = new StringWriter();
        TextWriter previous = Console.Out;
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(previous);
        }
        return output.ToString();
    }

    /// <summary>What `show` prints for one name, such as "Resources" or "[Deposit]".</summary>
    public static string Shown(string name) =>
        Run("show").Split('\n').LastOrDefault(line => line.StartsWith(name))?.Substring(name.Length).Trim(':', ' ', '\r');

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>();
}
