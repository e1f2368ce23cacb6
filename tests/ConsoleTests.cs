using System.Linq;
using AlreNor.Services.DevTools.Cache;
using Xunit;

public class ConsoleTests
{
    [Fact]
    public void SetLevelThenResetDataThroughTheConsole()
    {
        var run = new GameRun();
        run.OpenConsole();

        var game = run.Do("console Data/Set Level mode=Normal level=7", "tap Play", "show");

        Assert.Contains("InGameLevel: LEVEL 7", game);
        Assert.Contains("m(Clone)", GameRun.Game.levelManager.patternManagers[LevelsManager.GameMode.Normal].spawnedPatterns.Select(p => p.name));
        run.Do("key Escape", "tap Home", "console Data/Reset Data", "wait 7");
        Assert.Contains("Level: LEVEL 1", run.Do("show"));
    }

    [Fact]
    public void TheConsoleOpensOnADeveloperBuildAndSetLevelKeepsACheckedLevelOfAtLeastOne()
    {
        var run = new GameRun();

        // "\\n" is a backslash and an n in the printed label, not a line break.
        Assert.Contains("(OpenConsole)\n    OpenConsole: OPEN\\nCONSOLE", run.Do("tap Settings", "show"));
        // Challenge is set to level 0 and must read back as 1.
        run.Do("tap OpenConsole", "console Data/Set Level mode=Challenge level=0", "console Data/Set Level mode=Normal level=12");
        // 99 is written to the cache without a matching check. The checked read must still give 12
        // and put 12 back in the cache.
        DataCache.CacheValue("NormalCurrentLevel", 99);

        Assert.Equal(1, GameRun.Mode(LevelsManager.GameMode.Challenge).GetCurrentLevel(true));
        Assert.Equal(12, GameRun.Mode(LevelsManager.GameMode.Normal).GetCurrentLevel(true));
        Assert.Equal(12, DataCache.GetValue("NormalCurrentLevel", 0).AsInt);
    }
}
