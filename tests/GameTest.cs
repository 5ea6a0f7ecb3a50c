using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the README's start does, from the menu, with its own saved preferences, and
/// drives it with the start's commands.
/// </summary>
public abstract class GameTest
{
    private static readonly string _preferences = Path.Combine(Path.GetTempPath(), "WhiteDoorTests-" + Guid.NewGuid() + ".txt");

    protected GameTest()
    {
        Engine.PlayerPrefsPath = _preferences;
        File.Delete(_preferences);
        StartRun();
    }

    protected static GameFlowController Flow => UnityEngine.Object.FindFirstObjectByType<GameFlowController>();
    protected static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>
    /// A new run of the program: everything before it is gone but what was saved.
    /// </summary>
    protected static void StartRun()
    {
        Engine.Reset();
        WhiteDoorScenes.Register();
        SceneManager.LoadScene(WhiteDoorScenes.Menu);
        Engine.Step();
    }

    protected static void Play(params string[] commands) => Array.ForEach(commands, Commands.Run);

    /// <summary>
    /// Opens a room as the editor opens a scene.
    /// </summary>
    protected static void Enter(string scene)
    {
        SceneManager.LoadScene(scene);
        Engine.Step();
    }

    /// <summary>
    /// From the start, up to the button, and presses it.
    /// </summary>
    protected static void PressButton() => Play("hold w 1.2", "press e");

    protected static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    protected static string Text(string name) => Find<TMPro.TextMeshProUGUI>(name).text;

    protected static string Logged(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }

        return log.ToString();
    }
}
