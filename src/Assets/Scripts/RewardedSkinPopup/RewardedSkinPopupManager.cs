using System.Collections.Generic;
using System.Linq;
using AlreNor.Services.ExternalServices.Ads;
using RSG;
using UnityEngine;
using UnityEngine.UI;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Shop;
using UnityEngine.Purchasing.Extension;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.EventListener;
using FeedbackHapticHandler = AlreNor.Services.GameTools.FeedbackHaptic.FeedbackHapticHandler;
using AlreNor.Services.GameTools.FeedbackHaptic;
using TMPro;

public class RewardedSkinPopupManager : Singleton<RewardedSkinPopupManager>
{
    public Animator animator;
    public Image img;
    public Animator danceAnimator;

    Skin toShow;

    public int NbOfGamesToShow = 3;

    public static string NbOfGamesToShowKey = "NbOfGamesToShowRewardedPopup";
    /// <summary>
    /// Picks a random rewarded skin the player does not own yet. Returns without showing anything
    /// if no rewarded ad is ready or every rewarded skin is already owned.
    /// </summary>
    public void ShowRandomRewarded()
    {
        Skin s = null;
        if (!AdsCenter.Instance.IsRewardedReady)
        {
            return;
        }
        // list is the shop's own skins list, not a copy, so the shuffle acts on the list the shop
        // uses.
        List<Skin> list = GameManager.Instance.shopManager.skins;
        list.Shuffle();
        foreach (var item in list)
        {
            if (item.GetType() == SkinType.Rewarded)
            {
                if (!item.product.IsOwned)
                {
                    s = item;
                    break;
                }
            }
        }
        if (s == null)
        {
            return;
        }
        ShowRewardedSkin(s);
    }

    /// <summary>
    /// The popup is shown only on every NbOfGamesToShow-th eligible call. With the default 3, calls
    /// one and two store 1 and 2 and return; call three computes 3, resets the counter to 0 and
    /// shows.
    /// </summary>
    void ShowRewardedSkin(Skin s)
    {
        // These calls return before the counter moves, so they do not count toward
        // NbOfGamesToShow.
        if (!AdsCenter.Instance.IsRewardedReady ||
            GameManager.Instance.adsManager.hasNoAds ||
            GameManager.Instance.uiManager.inGameCanvas.activeInHierarchy)
        {
            return;
        }
        // toShow is set before the counter check, so WatchRewarded targets the last skin
        // considered even when the popup stayed hidden.
        toShow = s;
        if (s.GetType() == SkinType.Rewarded && !s.product.IsOwned)
        {
            int nbGamesplayed = (int)DataCache.GetValue(NbOfGamesToShowKey, 0, false) + 1;
            if (nbGamesplayed < NbOfGamesToShow)
            {
                DataCache.CacheValue(NbOfGamesToShowKey, nbGamesplayed, -1, TIME_UNIT.Milliseconds, false);
                return;
            }
            else
            {
                DataCache.CacheValue(NbOfGamesToShowKey, 0, -1, TIME_UNIT.Milliseconds, false);
                GameManager.Instance.analyticsManager.SendShowRewardedPopup(toShow);
                s.GetImage().Then((UnityEngine.Sprite sprite) => { img.sprite = sprite; });
                danceAnimator.runtimeAnimatorController = s.GetFinishAnimatorController();
                animator.SetTrigger("Show");
            }
        }
    }

    public void Hide()
    {
        animator.SetTrigger("Hide");
    }

    public void WatchRewarded()
    {

        // Passing a callback makes ShopManager tag the ad placement "RewardedPopup:" instead of
        // "Skins:".
        GameManager.Instance.shopManager.WatchRewarded(toShow, (bool b) =>
        {
            Hide();
            if (b)
            {
                var shop = GameManager.Instance.shopManager;
                int page = toShow.GetPageIndex();
                // The page is both stored in JumpOnPage and applied to the scroll view half a
                // second after GoToShop.
                shop.JumpOnPage = page;
                GameManager.Instance.uiManager.GoToShop();
                Sequence.Create()
                .AddDelay(0.5f)
                .AddAction(() =>
                {
                    shop.shopScrollView.ChangePage(page);
                })
                .Run();
            }
        });
    }
}
