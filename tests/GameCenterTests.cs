using System;
using System.IO;
using System.Linq;
using System.Text;
using AlreNor.Services.DevTools.Cache;
using VoxelBusters.NativePlugins;
using Xunit;

public class GameCenterTests
{
    [Fact]
    public void TheReportedLevelIsReadBackAndShownOnTheBoard()
    {
        var run = new GameRun();
        run.Play("Play");
        // Escape between the two plays, so two levels are finished and level 2 is the one
        // reported.
        run.Do("key Escape", "wait 0.5");
        run.Play("Play");

        GameCenterManager.GameCenterData data = null;
        GameCenterManager.Instance.GetCurrentGCScores().Then(d => { data = d; });
        // The 0.1 s wait lets the score promise resolve before data is read.
        var board = run.Do("wait 0.1", "tap Leaderboards", "tap LeaderboardLevels");

        Assert.Equal(2, data.levels);
        Assert.Contains(GameCenterManager.TotalLevelsLeaderboardName + " (ALL_TIME): " + NPBinding.GameServices.LocalUser.Identifier + " 2", board);
    }

    [Fact]
    public void AnOldSaveIsPatchedAtStartAndOpensTheMenuOnItsLevel()
    {
        // No start yet, so the save file is written before the program first reads it.
        var run = new GameRun(false);
        Directory.CreateDirectory(run.SaveFolder);
        // An old save holding only CurrentLoadedLevel. The start must carry it over and set both
        // patch keys.
        File.WriteAllText(Path.Combine(run.SaveFolder, "DataCache.json"), "{\"CurrentLoadedLevel\": 4}");

        run.Restart();

        Assert.Contains("Level: LEVEL 4", run.Do("show"));
        Assert.True(DataCache.GetValue("PatchCurrentLevelSaveKey", false).AsBool);
        Assert.True(DataCache.GetValue("PatchGCAndMixDataKey", false).AsBool);
    }

    [Fact]
    public void AchievementsAreReportedUpToTheReachedThresholds()
    {
        new GameRun();
        GameCenterManager.Instance.SendLevelFinished(5);
        GameCenterManager.Instance.SendTotalMedals(150);

        string[] reached = null;
        NPBinding.GameServices.LoadAchievements((achievements, error) => { reached = achievements.Select(a => a.GlobalIdentifier).ToArray(); });

        string levels = GameCenterManager.FinishedLevelAchievementNamePrefix, medals = GameCenterManager.MedalsEarnedAchievementNamePrefix;
        // Level 5 reaches the level thresholds 1, 2 and 5. 150 medals reach 20 and 100. Order is
        // ignored.
        Assert.Equal(new[] { levels + 1, levels + 2, levels + 5, medals + 20, medals + 100 }.OrderBy(r => r), reached.OrderBy(r => r));
    }

    [Fact]
    public void BetterGameCenterScoresRestoreTheLevelAndTheMedals()
    {
        new GameRun();
        // These scores are reported before the second start, and keepGameCenter keeps them so that
        // start reads 9 and 40 back.
        NPBinding.GameServices.ReportScoreWithGlobalID(GameCenterManager.TotalLevelsLeaderboardName, 9, null);
        NPBinding.GameServices.ReportScoreWithGlobalID(GameCenterManager.TotalMedalsLeaderboardName, 40, null);

        new GameRun(keepGameCenter: true);

        int medals = 0;
        GameRun.Game.achievementManager.GetNbMedals().Then(m => { medals = m; });
        Assert.Equal(9, GameRun.Mode(LevelsManager.GameMode.Normal).GetCurrentLevel());
        Assert.Equal(40, medals);
    }

    [Fact]
    public void CheaterScoresAreSetBackAtStart()
    {
        var run = new GameRun(false);
        // A matching check value: Base64 of the UTF-8 text of (level + 131) * 7 - 5, here
        // (10000000 + 131) * 7 - 5 = 70000912. So the level is set back for its size, not for a
        // bad check.
        string check = Convert.ToBase64String(Encoding.UTF8.GetBytes(((10000000 + 131) * 7 - 5).ToString()));
        Directory.CreateDirectory(run.SaveFolder);
        File.WriteAllText(Path.Combine(run.SaveFolder, "DataCache.json"), "{\"NormalCurrentLevel\": 10000000, \"NormalCurrentLevelCheck\": \"" + check + "\"}");
        File.WriteAllText(Path.Combine(run.SaveFolder, "GamingCloud.json"), "{\"values\": {\"medals\": 10000000}}");

        run.Restart();

        // medals starts at -1, so 0 shows the promise resolved.
        int medals = -1;
        GameRun.Game.achievementManager.GetNbMedals().Then(m => { medals = m; });
        Assert.Equal(1, GameRun.Mode(LevelsManager.GameMode.Normal).GetCurrentLevel());
        Assert.Equal(0, medals);
    }
}
