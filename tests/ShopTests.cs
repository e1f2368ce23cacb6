using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Shop;
using Xunit;

public class ShopTests
{
    [Fact]
    public void WatchingTheAdsOfARewardedSkinUnlocksAndSelectsItForGood()
    {
        var run = new GameRun();

        var shop = run.Do("tap Shop", "show");
        // Each ad takes 1.5 s. Three ads unlock zombie and select it.
        for (int ad = 0; ad < 3; ad++) run.Do("tap zombie", "wait 1.5");

        Assert.Contains("SkinsCount: 1/12", shop);
        // Read before any ad was watched, so 3 remain.
        Assert.Contains("(zombie)\n            AdsToWatch: 3", shop);
        Assert.Contains("(zombie)\n          Selected: SELECTED", run.Do("show"));
        run.Restart();
        // The restart proves the selection was saved.
        Assert.Equal("zombie", GameRun.Game.shopManager.selected.product.ProductId);
    }

    [Fact]
    public void EachCellShowsItsModeAndATapPreviewsSelectsPlaysOrOffersNoAds()
    {
        var run = new GameRun();
        var shop = run.Do("tap Shop", "show");
        // ninja is given after the shop was read, so the shop still shows its level lock. The taps
        // below find it owned.
        GameRun.Game.shopManager.GetSkinWithId("ninja").product.AddQuantity(1);

        Assert.Contains("(ninja)\n            LevelUnlock: LEVEL 2", shop);
        // "\\n" is a literal backslash and n in the label.
        Assert.Contains("(knight)\n            ChallengeUnlock: CHALLENGE\\n2", shop);
        Assert.Contains("(viking)\n            MedalsToEarn: 20", shop);
        Assert.Contains("(king)\n          Premium: NO ADS", shop);
        Assert.Contains("Description: Reach level 4", run.Do("tap pirate", "show"));
        Assert.Contains("NoAdsPopup animator: Show", run.Do("tap queen", "show"));
        // Tapping owned ninja selects it, so basic shows only as owned.
        Assert.Contains("(basic)\n          Unlocked: OWNED", run.Do("tap ninja", "wait 0.1", "show"));
        Assert.Contains("(ninja)\n          Selected: SELECTED", run.Do("show"));
        // Tapping the selected skin again starts a game.
        Assert.Contains("[InGame]", run.Do("tap ninja", "show"));
    }

    [Fact]
    public void ALevelSkinUnlockedAtTheEndScreenPopsUpAndOpensItsShopPage()
    {
        var run = new GameRun();
        // Finishing level 2 unlocks ninja at the end screen.
        GameRun.Mode(LevelsManager.GameMode.Normal).SetCurrentLevel(2);

        run.Play("Play");

        Assert.Contains("SkinPopup animator: Show", run.Do("show"));
        var shop = run.Do("tap SkinPopupShop", "wait 1", "show");
        Assert.Contains("ShopTitle: LEVELS", shop);
        Assert.Contains("(ninja)\n          Selected: SELECTED", shop);
        // Page 0 is the levels page that holds ninja.
        Assert.Equal(0, GameRun.Game.shopManager.shopScrollView.CurrentPage);
    }

    /// <summary>
    /// Returns null when the claim's promise does not resolve during Then.
    /// </summary>
    static List<string> Claim(string id, int value, bool fromScratch)
    {
        List<string> products = null;
        AchievementsController.SetUserValueAndClaim(id, value, fromScratch).Then(r => { products = r.Products.Select(p => p.ProductId).ToList(); });
        return products;
    }

    [Fact]
    public void ThresholdsAreRewardedOnceWhenReachedOrFromScratchWhenNeverClaimed()
    {
        // No start here, so the path variable is set by hand for the controllers to read this
        // stored cloud data.
        var run = new GameRun(false);
        Directory.CreateDirectory(run.SaveFolder);
        File.WriteAllText(Path.Combine(run.SaveFolder, "GamingCloud.json"), "{\"values\": {\"levels\": 5, \"medals\": 30}}");
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", run.SaveFolder);
        bool robotOwned = false;

        // Stored levels 5: claiming 5 again gives nothing. From scratch, 6 gives every
        // never-claimed level reward (ninja, pirate) once. Without it, 9 gives only what lies past
        // the stored value. Medals 30 to 40 gives nothing, and 50 gives samurai.
        Assert.Empty(Claim("levels", 5, false));
        Assert.Equal(new[] { "ninja", "pirate" }, Claim("levels", 6, true));
        Assert.Empty(Claim("levels", 6, true));
        Assert.Equal(new[] { "robot" }, Claim("levels", 9, false));
        Assert.Empty(Claim("medals", 40, false));
        Assert.Equal(new[] { "samurai" }, Claim("medals", 50, false));
        ShopController.GetCategory("skins").Then(c => { robotOwned = c.Products["robot"].IsOwned; });
        Assert.True(robotOwned);
    }
}
