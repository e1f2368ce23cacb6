using Xunit;

public class StartTests
{
    [Fact]
    public void TheStartRunsTheSplashAndShowsTheMainMenu()
    {
        var run = new GameRun();

        var screen = run.Do("show");

        // The six-second start leaves the splash behind and lands on the menu, with Challenge and
        // Race locked and only the starting skin owned.
        Assert.Contains("[MainMenu]", screen);
        Assert.DoesNotContain("[Splash]", screen);
        Assert.Contains("(Play)", screen);
        Assert.Contains("ChallengeLockedLevel: LEVEL 3", screen);
        Assert.Contains("RaceLockedLevel: LEVEL 5", screen);
        Assert.Contains("ShopSkins: 1/12", screen);
        Assert.True(GameRun.Game.shopManager.filled);
    }
}
