using UnityEngine;
using Xunit;

public class NormalLevelTests
{
    [Fact]
    public void LevelOnePlayedToItsEndScreenIsKeptForTheNextStart()
    {
        var run = new GameRun();

        // Play must close the main menu.
        Assert.Contains("close menu MainMenu", run.Play("Play"));

        Assert.Contains("EndText: Level 1 / 5", run.Do("show"));
        var home = run.Do("key Escape", "show");
        Assert.Contains("close menu EndGame", home);
        Assert.Contains("[MainMenu]", home);
        // The restart proves that reaching the end screen saved level 2.
        run.Restart();
        Assert.Contains("Level: LEVEL 2", run.Do("show"));
    }

    [Fact]
    public void AFallIsADeathThatRespawnsAndShowsTheSkipButtonThatEndsTheLevelAfterEnoughDeaths()
    {
        var run = new GameRun();
        run.Do("tap Play");
        var player = PlayerController.player;

        while (player.deathCount == 0) run.Do("wait 0.02");

        // Read right after the first death, the player must be back at startingPos.
        Assert.Equal((Vector3)player.startingPos, player.transform.position);
        Assert.DoesNotContain("Skip animator: Show on", run.Do("show"));
        while (player.deathCount < player.nbOfDeathBeforeSkip) run.Do("wait 0.5");
        Assert.Contains("Skip animator: Show on", run.Do("wait 0.1", "show"));
        Assert.Contains("EndText: Level 1 / 5", run.Do("tap Skip", "show"));
    }

    [Fact]
    public void EscapePausesAndResumesALevel()
    {
        var run = new GameRun();
        run.Do("tap Play", "wait 0.3", "key Escape");
        // Position at the moment of pausing: 1 s paused must leave it unchanged, and 0.1 s after
        // resuming must move it.
        var position = PlayerController.player.transform.position;

        Assert.Contains("Paused: PAUSED", run.Do("wait 1", "show"));
        Assert.Equal(position, PlayerController.player.transform.position);
        run.Do("key Escape", "wait 0.1");
        Assert.NotEqual(position, PlayerController.player.transform.position);
    }
}
