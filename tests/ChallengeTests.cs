using Xunit;

public class ChallengeTests
{
    [Fact]
    public void FinishingTheUnlockLevelOpensChallengeWhoseLevelsCountApart()
    {
        var run = new GameRun();
        // Challenge starts locked and names level 3 as the level that opens it.
        Assert.Contains("ChallengeLockedLevel: LEVEL 3", run.Do("tap Challenge", "show"));
        // With Normal set to 3, the next Play finishes the unlock level.
        GameRun.Mode(LevelsManager.GameMode.Normal).SetCurrentLevel(3);

        run.Play("Play");

        var menu = run.Do("wait 1", "show");
        Assert.Contains("[MainMenu]", menu);
        Assert.Contains("ChallengeNew: NEW", menu);
        run.Play("Challenge");
        Assert.Contains("EndText: Level 1 / 4", run.Do("show"));
        // Challenge levels count apart: one challenge level moves Challenge to 2, while Normal
        // stays at 4, the level after 3.
        Assert.Equal(2, GameRun.Mode(LevelsManager.GameMode.Challenge).GetCurrentLevel());
        Assert.Equal(4, GameRun.Mode(LevelsManager.GameMode.Normal).GetCurrentLevel());
    }

    /// <summary>
    /// Challenge level 5 of 4 reads as finished. Level 2 shows neither new, locked nor finished.
    /// </summary>
    [Theory]
    [InlineData(5, "ChallengeFinishedLevel: 4 / 4")]
    [InlineData(2, null)]
    public void TheMenuShowsChallengeFinishedOrOpenPastItsFirstLevel(int challengeLevel, string expected)
    {
        var run = new GameRun();
        GameRun.Mode(LevelsManager.GameMode.Normal).SetCurrentLevel(4);
        GameRun.Mode(LevelsManager.GameMode.Challenge).SetCurrentLevel(challengeLevel);
        // The restart rebuilds the menu from the levels just set.
        run.Restart();

        var menu = run.Do("show");

        Assert.DoesNotContain("ChallengeNew", menu);
        Assert.DoesNotContain("ChallengeLocked", menu);
        if (expected == null) Assert.DoesNotContain("ChallengeFinished", menu);
        else Assert.Contains(expected, menu);
    }
}
