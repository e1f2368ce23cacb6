using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.MetaGame.IAPs;
using UnityEngine;

public class NoAdsPopupManager : Singleton<NoAdsPopupManager>
{
    public Animator animator;

    public void ShowNoAds()
    {
        SubShowNoAds();
    }

    [Sirenix.OdinInspector.Button]
    public void ForceShowNoAds()
    {
        SubShowNoAds(true);
    }

    private void SubShowNoAds(bool force = false)
    {
        // Force skips the no-ads check, the in-game check and the game counter, and leaves the
        // counter untouched.
        if (!force)
        {
            bool adsRemoved = GameManager.Instance.adsManager.hasNoAds;
            bool gameIsRunning = GameManager.Instance.uiManager.inGameCanvas.activeInHierarchy;

            if (adsRemoved || gameIsRunning)
            {
                return;
            }

            // This counter is shared with RewardedSkinPopupManager. With NbOfGamesToShow 3, the
            // stored value goes 0 to 1 to 2, then the third call shows the popup and resets it to
            // 0.
            int nbOfGame = (int) DataCache.GetValue(RewardedSkinPopupManager.NbOfGamesToShowKey, 0) + 1;
            if (nbOfGame < RewardedSkinPopupManager.Instance.NbOfGamesToShow)
            {
                DataCache.CacheValue(RewardedSkinPopupManager.NbOfGamesToShowKey, nbOfGame);
                return;
            }
            else
            {
                DataCache.CacheValue(RewardedSkinPopupManager.NbOfGamesToShowKey, 0);
            }
        }

        GameManager.Instance.analyticsManager.SendShowNoAdsPopup();
        animator.SetTrigger("Show");
    }

    public void Hide()
    {
        animator.SetTrigger("Hide");
    }

    public void BuyNoAds()
    {
        GameManager.Instance.adsManager.buyNoAds().Then((b) =>
        {
            // The popup is hidden whether or not the purchase succeeded.
            Hide();
            if (!b)
            {
                return;
            }


            var manager = GameManager.Instance.shopManager;
            // Targets the last shop page. JumpOnPage is set before GoToShop, and ChangePage runs
            // again half a second later.
            int page = manager.shopScrollView._screens - 1;
            manager.JumpOnPage = page;
            GameManager.Instance.uiManager.GoToShop();
            Sequence.Create()
                .AddDelay(0.5f)
                .AddAction(() =>
                {
                    manager.shopScrollView.ChangePage(page);
                })
                .Run();
        }).Catch(Debug.LogError);
    }
}
