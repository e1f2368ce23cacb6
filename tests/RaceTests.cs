using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Unity;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

public class RaceTests
{
    static int medals;

    /// <summary>
    /// Returns the value only when the promise resolves during Then. Otherwise the last stored
    /// value is returned.
    /// </summary>
    static int Medals()
    {
        GameRun.Game.achievementManager.GetNbMedals().Then(m => { medals = m; });
        return medals;
    }

    [Fact]
    public void TheGhostsRaceToThePodiumAndTheMedalsAreKeptAndDoubledByAnAd()
    {
        var run = new GameRun();
        Assert.Contains("RaceLockedLevel: LEVEL 5", run.Do("tap Race", "show"));
        // Race opens at level 5. Level 6 and a restart rebuild the menu with Race open.
        GameRun.Mode(LevelsManager.GameMode.Normal).SetCurrentLevel(6);
        run.Restart();

        Assert.Contains("Count: 3", run.Do("tap Race", "show"));
        Assert.Contains("Count: GO", run.Do("wait 1.5", "show"));
        var screen = run.Do("wait 12", "show");

        // Third place is worth 2 medals, and X2Medals doubles them to 4 after the rewarded ad. The
        // total must survive a restart.
        Assert.Contains("LevelCleared: 3rd", screen);
        Assert.Contains("Rank3 animator: Show", screen);
        Assert.Contains("Medals3: 2", screen);
        Assert.Contains("TotalMedals: 2", screen);
        run.Do("tap X2Medals", "wait 4");
        Assert.Equal(4, Medals());
        run.Restart();
        Assert.Equal(4, Medals());
    }

    [Fact]
    public void ARaceMissingAnOpponentsSaveStartsAndEndsWithTheOthers()
    {
        var run = new GameRun();
        GameRun.Mode(LevelsManager.GameMode.Normal).SetCurrentLevel(6);
        run.Restart();
        // Dropping every save for spawn point 2 leaves one opponent fewer. The race must still
        // start, and the player finishes 2nd.
        foreach (var saves in RaceGhostsManager.Instance.saver.saves.Values.SelectMany(d => d.Values))
            saves.RemoveAll(s => s.spawnPoint == 2);

        Assert.Contains("Count: GO", run.Do("tap Race", "wait 1.5", "show"));
        Assert.Contains("LevelCleared: 2nd", run.Do("wait 12", "show"));
    }

    [Fact]
    public void GoingHomeFromARaceOrAChallengeLevelLeavesNothingSpawnedAndNothingEndsItLater()
    {
        var run = new GameRun();
        run.OpenConsole();
        run.Do("console Data/Set Level mode=Normal level=6");

        // Race and Challenge are left from home in turn within one run. Leaving must not finish a
        // Normal level, so Normal stays at 6.
        foreach (var mode in new[] { "Race", "Challenge" })
        {
            Assert.Contains("[InGame]", run.Do("tap " + mode, "wait 2", "show"));
            run.Do("key Escape", "tap Home", "wait 8");
            Assert.Empty(Object.FindObjectsOfType<Target>());
            Assert.DoesNotContain("[EndGame]", run.Do("show"));
        }
        Assert.Equal(6, GameRun.Mode(LevelsManager.GameMode.Normal).GetCurrentLevel());
    }

    [Fact]
    public void EachOpponentRacesFromAnotherSpawnPointOfTheLevelAndEverySaveIsRecorded()
    {
        new GameRun();
        var race = RaceGhostsManager.Instance;
        var opponents = typeof(RaceGhostsManager).GetField("opponentsSaves", BindingFlags.Instance | BindingFlags.NonPublic);

        for (int i = 0; i < 10; i++)
        {
            // The argument alternates between 0 and 1. The player's spawn point lies in
            // 0..nbOpponents, and each opponent takes a distinct other point.
            int spawnPoint = race.Init(i % 2);
            var saves = (List<GhostSave>)opponents.GetValue(race);
            Assert.InRange(spawnPoint, 0, race.nbOpponents);
            Assert.Equal(race.nbOpponents, saves.Count);
            Assert.DoesNotContain(saves, s => s.spawnPoint == spawnPoint);
            Assert.Equal(race.nbOpponents, saves.Select(s => s.spawnPoint).Distinct().Count());
        }
        // Private method and field reached by name. A rename makes GetMethod or GetField return
        // null and the call throw.
        typeof(RaceGhostsManager).GetMethod("CheckIfValidGhostsRecorded", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(race, null);
        Assert.Equal("Valid !", typeof(RaceGhostsManager).GetField("notValidGhostsRecordedText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(race));
    }

    /// <summary>
    /// Weights for Beginner and Pro: 0 medals give 6 and 0, 45 give 1 and 3, 1000 give 0 and 6.
    /// </summary>
    [Theory]
    [InlineData(0, 6, 0)]
    [InlineData(45, 1, 3)]
    [InlineData(1000, 0, 6)]
    public void OpponentDifficultyWeightsFollowTheMedals(int medals, int beginner, int pro)
    {
        new GameRun();
        GameRun.Game.achievementManager.SendMedalsAchievement(medals);

        var weights = RaceGhostsManager.Instance.GetWeightFromMedals();

        Assert.Equal(beginner, weights[GhostDifficulty.Beginner]);
        Assert.Equal(pro, weights[GhostDifficulty.Pro]);
    }

    [Fact]
    public void TheRewardedMultiplierGrowsWithEachRaceUpToItsLastValueUntilWatched()
    {
        new GameRun();
        var race = RaceGhostsManager.Instance;
        var seen = new List<int> { race.GetRewardedMultiplier() };

        for (int i = 0; i < 5; i++)
        {
            race.IncrementRewardedMultiplier();
            seen.Add(race.GetRewardedMultiplier());
        }
        race.ResetRewardedMultiplier();

        // The multiplier starts at 2, holds at 2 after the first race, rises to 5, stays there,
        // and the reset brings back 2.
        Assert.Equal(new[] { 2, 2, 3, 4, 5, 5 }, seen);
        Assert.Equal(2, race.GetRewardedMultiplier());
    }

    [Fact]
    public void ARecordedRunIsSavedAsAGhostAndReadBack()
    {
        var run = new GameRun();
        GameRun.Mode(LevelsManager.GameMode.Normal).SetCurrentLevel(6);
        run.Restart();
        var saver = RaceGhostsManager.Instance.saver;
        // Records the next run as a Pro ghost for level 0 from spawn point 1.
        saver.saveReplay = true;
        saver.levelToSave = 0;
        saver.difficultyToSave = GhostDifficulty.Pro;
        saver.spawnPointToSave = 1;
        int before = saver.saves[0][GhostDifficulty.Pro].Count;

        run.Play("Race");
        saver.SaveLastReplay();

        var save = saver.saves[0][GhostDifficulty.Pro].Last();
        Assert.Equal(before + 1, saver.saves[0][GhostDifficulty.Pro].Count);
        Assert.Equal(1, save.spawnPoint);
        // One PlayLevel run must record between 2 and 5 seconds.
        Assert.InRange(save.duration, 2f, 5f);
        byte[] data = null;
        save.GetData().Then(d => { data = d; });
        Assert.Equal(GhostTool2D.instance.shareReplay(saver.nameToSave), data);
        // The recording is written under streaming assets, so it is deleted before other tests
        // read the ghosts.
        File.Delete(Path.Combine(Application.streamingAssetsPath, save.path));
    }

    [Fact]
    public void AnOldSingleFileRecordingMovesIntoItsLevelFile()
    {
        new GameRun();
        var recording = new byte[] { 1, 2, 3, 4, 5 };
        var oldPath = "Ghosts/7/Pro/OldSave.ghost";
        Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "Ghosts/7/Pro"));
        File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, oldPath), recording);
        // An old save: only a name and the path of a single .ghost file.
        var save = JsonConvert.DeserializeObject<GhostSave>("{\"name\": \"OldSave\", \"path\": \"" + oldPath + "\"}", Resources.Settings);

        // Converting for level 7 points path at Ghosts/7.json, keeps the old path in oldPath and
        // must leave the bytes unchanged.
        save.ConvertToNewFormat(7);

        byte[] data = null;
        save.GetData().Then(d => { data = d; });
        Assert.Equal("Ghosts/7.json", save.path);
        Assert.Equal(oldPath, save.oldPath);
        Assert.Equal(recording, data);
        Directory.Delete(Path.Combine(Application.streamingAssetsPath, "Ghosts/7"), true);
        File.Delete(Path.Combine(Application.streamingAssetsPath, "Ghosts/7.json"));
    }
}
