using System.Reflection;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.ExternalServices.IAP;
using RSG;
using Xunit;

public class AdsTests
{
    /// <summary>
    /// Starts a level, forces its finish and leaves the end screen with Escape. Only what is
    /// printed while leaving is returned, so each result covers one game.
    /// </summary>
    static string FinishAndLeave(GameRun run)
    {
        run.Do("tap Play");
        PlayerController.player.ForceFinish();
        return run.Do("key Escape", "wait 0.6", "show");
    }

    [Fact]
    public void LeavingEndScreensShowsNothingThenTheRatePromptThenInterstitials()
    {
        var run = new GameRun();
        GameRun.Mode(LevelsManager.GameMode.Normal).SetCurrentLevel(6);
        run.Do("wait 5");

        // The four leavings are read in order: nothing on the first, the rating prompt on the
        // second, no interstitial on the third, then the ads-time screen with an interstitial on
        // the fourth.
        var first = FinishAndLeave(run);
        var second = FinishAndLeave(run);
        var third = run.Do("wait 2") + FinishAndLeave(run);
        var fourth = FinishAndLeave(run);

        Assert.Contains("[MainMenu]", first);
        Assert.DoesNotContain("AdsCenter] game", first);
        Assert.Contains("[RatingPopUp] Like Stickman Hook?", second);
        Assert.Contains("no interstitial, first game", third);
        Assert.Contains("[AdsTime]", fourth);
        Assert.Contains("showing the interstitial", fourth);
        // Skipping the ads-time screen must lead back to the main menu.
        Assert.Contains("[MainMenu]", run.Do("tap AdsTimeSkip", "show"));
    }

    [Fact]
    public void ARewardedAdCompletesThroughTheMoPubProvider()
    {
        var run = new GameRun();
        bool watched = false;

        // watched is set only when the promise resolves during the waits below. The loading
        // overlay must be up at once and gone after 1.5 s.
        GameRun.Game.adsManager.StartRewarded("test").Then(b => { watched = b; });
        var loading = run.Do("show");
        var log = run.Do("wait 1.5", "show");

        Assert.Contains("[Loading]", loading);
        Assert.Contains("onRewardedVideoReceivedRewardEvent", log);
        Assert.Contains("onRewardedVideoClosedEvent", log);
        Assert.DoesNotContain("[Loading]", log);
        Assert.True(watched);
    }

    [Fact]
    public void AnInactivePlatformRejectsLoadingAds()
    {
        new GameRun();
        var provider = UnityEngine.Object.FindObjectOfType<MoPubProvider>();
        foreach (var device in new[] { "androidPhone", "androidTablet" })
            ((MoPubPlateformIds)typeof(MoPubProvider).GetField(device, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(provider)).isActive = false;
        // Init runs after both platform ids are made inactive, so it starts with neither active.
        provider.Init(null, null);

        Assert.Equal(PromiseState.Rejected, provider.LoadInterstitial().CurState);
        Assert.Equal(PromiseState.Rejected, provider.LoadRewarded().CurState);
    }

    [Fact]
    public void TheStoreRefusesTheNoAdsPurchaseAndRestoresNothing()
    {
        var run = new GameRun();
        // restored starts true, so the last assert passes only when the promise really resolved
        // with false.
        bool restored = true;

        var buying = run.Do("tap NoAds", "show");
        var after = run.Do("wait 1.5", "show");
        GameRun.Game.adsManager.RestorePurchases().Then(b => { restored = b; });
        run.Do("wait 1.5");

        Assert.Contains("[Loading]", buying);
        Assert.Contains("(NoAds) not interactable", buying);
        Assert.Contains("(NoAds)\n", after);
        Assert.False(GameRun.Game.adsManager.hasNoAds);
        Assert.False(GameRun.Game.shopManager.GetSkinWithId("king").product.IsOwned);
        Assert.False(restored);
    }

    [Fact]
    public void APaidNoAdsRemovesItsButtonsUnlocksThePremiumSkinsAndStopsInterstitials()
    {
        var run = new GameRun();
        // Every Restart sets AnswerPaid back to false, so the paid answer covers only the purchase
        // before the restart below.
        IAPManager.AnswerPaid = true;

        var shop = run.Do("tap NoAds", "wait 2", "show");
        run.Restart();
        // shown starts true, so only a resolved false passes the last assert. hasNoAds must
        // survive the restart.
        bool shown = true;
        GameRun.Game.adsManager.ShowEndGameDisplay().Then(b => { shown = b; });

        Assert.Contains("ShopTitle: PREMIUM", shop);
        Assert.Contains("(queen)\n          Unlocked: OWNED", shop);
        Assert.DoesNotContain("(NoAds)", run.Do("show"));
        Assert.True(GameRun.Game.adsManager.hasNoAds);
        Assert.False(shown);
    }

    [Fact]
    public void AnInterstitialNeedsEnoughGamesAndTheMinDelayOrElseTheMaxDelay()
    {
        var run = new GameRun();
        // Each game end waits 1.5 s, so time passes between calls. The expected pattern depends on
        // these waits as well as on the Init arguments.
        AdsCenter.Init(10, 30, 3, false, "", "");
        System.Func<bool> gameEnd = () =>
        {
            bool shown = false;
            AdsCenter.Instance.DisplayEndGameInterstitial().Then(b => { shown = b; });
            run.Do("wait 1.5");
            return shown;
        };

        Assert.False(gameEnd());
        Assert.False(gameEnd());
        Assert.False(gameEnd());
        run.Do("wait 2");
        Assert.True(gameEnd());
        Assert.False(gameEnd());
        run.Do("wait 30");
        Assert.True(gameEnd());
    }
}
