using RSG;
using UnityEngine;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Libs.JSON;
using System.Collections.Generic;

public class AchievementManager : MonoBehaviour
{
    AchievementsCatalogue catalogue;

    /// <summary>
    /// isReady stays false until GetAll resolves. A failure leaves it false.
    /// </summary>
    public void Init()
    {
        AchievementsController.GetAll()
        .Then(c =>
        {
            catalogue = c;
        });
    }

    public bool isReady()
    {
        return catalogue != null;
    }
    /// <summary>
    /// Resolves true as soon as the claim resolves, without waiting for the quantity updates. Each
    /// product then sends its unlock and refreshes the shop UI on its own.
    /// </summary>
    public IPromise<bool> SendPremiumAchievement()
    {
        return AchievementsController.SetUserValueAndClaim("premium", 1)
        .Then((reward) =>
         {
             var products = reward.Products;
             if (products != null)
             {
                 if (products.Count > 0)
                 {
                     foreach (var p in products)
                     {
                         // Keeps a per-iteration reference for the callback.
                         var product = p;
                         p.SetQuantity(1).Then((i) =>
                        {
                            GameManager.Instance.analyticsManager.SendUnlock(product);
                            GameManager.Instance.shopManager.UpdateShopUI();
                        });
                     }
                 }
             }
             return true;
         });
    }

    public IPromise<List<ShopProduct>> SendLevelAchievement(int level, bool claimFromScratch = false)
    {
        // Game Center is told before the claim, whatever the claim's outcome.
        GameCenterManager.Instance.SendLevelFinished(level);
        return AchievementsController.SetUserValueAndClaim("levels", level, claimFromScratch)
        .Then((reward) =>
         {
             return Promise<List<ShopProduct>>.Resolved(reward.Products);
         });
    }

    public IPromise<List<ShopProduct>> SendChallengeAchievement(int level, bool claimFromScratch = false)
    {
        return AchievementsController.SetUserValueAndClaim("challenges", level, claimFromScratch)
        .Then((reward) =>
         {
             return Promise<List<ShopProduct>>.Resolved(reward.Products);
         });
    }

    public IPromise<List<ShopProduct>> SendMedalsAchievement(int medals, bool claimFromScratch = false)
    {
        GameCenterManager.Instance.SendTotalMedals(medals);

        return AchievementsController.SetUserValueAndClaim("medals", medals, claimFromScratch)
        .Then((reward) =>
         {
             // The cache is updated only after a successful claim.
             lastSavedMedals = medals;
             return Promise<List<ShopProduct>>.Resolved(reward.Products);
         });
    }

    int lastSavedMedals;
    public IPromise<int> GetNbMedals()
    {
        return AchievementsController.GetOne("medals")
        .Then((a) =>
         {
             lastSavedMedals = a.UserValue;
             return Promise<int>.Resolved(a.UserValue);
         }).Catch(e => Promise<int>.Rejected(e));
    }

    /// <summary>
    /// Returns the cached count, which stays 0 until GetNbMedals or SendMedalsAchievement resolves.
    /// </summary>
    public int GetNbMedalsNoPromise()
    {
        return lastSavedMedals;
    }
}
