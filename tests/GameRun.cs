using System;
using System.Collections;
using System.IO;
using System.Linq;
using AlreNor.Services.ExternalServices.IAP;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the player program does, on a save folder of its own, and plays typed commands.
/// </summary>
public class GameRun
{
    /// <summary>
    /// About 5.9 s of play: four 0.5 s holds, a 0.8 s lead, 0.7 s gaps and a final 1 s. Tests rely
    /// on this to finish a level.
    /// </summary>
    public static readonly string[] PlayLevel =
    {
        "wait 0.8", "hold", "wait 0.5", "release", "wait 0.7", "hold", "wait 0.5", "release", "wait 0.7",
        "hold", "wait 0.5", "release", "wait 0.7", "hold", "wait 0.5", "release", "wait 1",
    };

    /// <summary>
    /// A new folder per GameRun keeps saves apart between tests. Restart reuses it.
    /// </summary>
    public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    /// <summary>
    /// One writer spans all restarts of a run, so Do slices it by length.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    /// <summary>A first start: no save, and (unless kept) a Game Center that knows nothing yet.</summary>
    public GameRun(bool start = true, bool keepGameCenter = false)
    {
        // The Game Center store is static, so scores from earlier tests would otherwise carry
        // over.
        if (!keepGameCenter) ClearGameCenter();
        if (start) Restart();
    }

    static void ClearGameCenter()
    {
        var store = typeof(NPBinding).Assembly.GetType("VoxelBusters.NativePlugins.Internal.GameServicesStore");
        // Clears the non-public static dictionaries scores and progress by name through
        // reflection.
        foreach (var field in new[] { "scores", "progress" }) ((IDictionary)store.GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear();
    }

    /// <summary>A new start of the program on the same save, up to its main menu.</summary>
    public void Restart()
    {
        // Set before Boot, so each start works on this run's save folder.
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", SaveFolder);
        Console.SetOut(output);
        // Purchases answer unpaid after every start unless a test sets AnswerPaid again.
        IAPManager.AnswerPaid = false;
        Host.Reset();
        // A fixed seed makes random choices the same on every start.
        UnityEngine.Random.InitState(3);
        Host.Boot();
        // Six seconds take the start past the splash to the main menu.
        Do("wait 6");
    }

    /// <summary>Plays the commands; returns what the program printed meanwhile.</summary>
    public string Do(params string[] commands)
    {
        // The output only grows, so the length before the commands marks where this call's text
        // begins.
        int start = output.GetStringBuilder().Length;
        foreach (var command in commands) HostPlayer.Execute(command);
        return output.ToString().Substring(start);
    }

    public string Play(string button) { return Do(new[] { "tap " + button }.Concat(PlayLevel).ToArray()); }

    public string OpenConsole() { return Do("tap Settings", "tap OpenConsole"); }

    public static GameManager Game { get { return GameManager.Instance; } }

    public static ModeEnabler Mode(LevelsManager.GameMode mode) { return Game.modeManager.unlockModes[mode]; }
}
