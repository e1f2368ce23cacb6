using RSG;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AlreNor.Services.DevTools.Cache;
using Newtonsoft.Json.Linq;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.DevTools;
using AlreNor.Services.GamingCloud.Store;

public class Patcher : MonoBehaviour
{

    /// <summary>
    /// The four synchronous patches run first. The three promise patches are chained, so each
    /// starts only after the previous one settles, and the result is the last one's bool.
    /// </summary>
    public IPromise<bool> StartPatching()
    {
        PatchShop();
        PatchShopChallenges();
        PatchRewardedSkinsUnlock();
        PatchCurrentLevelSave();

        return PatchGameCenter().Then((b) =>
        {
            return PatchCheaterScore();
        }).Then((b) =>
        {
            return PatchNoAdsSkinsUnlocked();
        });
    }

    void PatchShop()
    {
        // Each patch is guarded by a cached flag so it runs once per install. Renaming the key
        // makes it run again.
        string key = "ShopAchievementLevelPatchKey3";
        if (DataCache.GetValue(key, false).AsBool)
        {
            return;
        }
        int level = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Normal].GetCurrentLevel();

        GameManager.Instance.achievementManager.SendLevelAchievement(level, true).Then((rewards) =>
        {
            if (rewards != null && rewards.Count > 0)
            {
                List<Skin> skins = new List<Skin>();
                foreach (var reward in rewards)
                {
                    var product = reward;
                    reward.AddQuantity(1).Then((i) =>
                    {
                        GameManager.Instance.analyticsManager.SendUnlock(product);
                        GameManager.Instance.shopManager.UpdateShopUI();
                    });
                    skins.Add(GameManager.Instance.shopManager.GetSkinWithId(reward.ProductId));
                }

                SkinPopupManager.Instance.ShowUnlocks(skins);
            }

            // The flag is set on success and on failure, so a failed achievement request is never
            // retried. If the app closes before the promise settles, the patch runs again on the
            // next launch.
            DataCache.CacheValue(key, true);
        }).Catch((err) =>
        {
            DataCache.CacheValue(key, true);
        });
    }
    void PatchShopChallenges()
    {
        string key = "ShopChallengeAchievementLevelPatchKey3";
        if (DataCache.GetValue(key, false).AsBool)
        {
            return;
        }
        int level = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Challenge].GetCurrentLevel();

        GameManager.Instance.achievementManager.SendChallengeAchievement(level, true).Then((rewards) =>
        {
            if (rewards != null && rewards.Count > 0)
            {
                List<Skin> skins = new List<Skin>();
                foreach (var reward in rewards)
                {
                    var product = reward;
                    reward.AddQuantity(1).Then((i) =>
                    {
                        GameManager.Instance.analyticsManager.SendUnlock(product);
                        GameManager.Instance.shopManager.UpdateShopUI();
                    });
                    skins.Add(GameManager.Instance.shopManager.GetSkinWithId(reward.ProductId));
                }

                SkinPopupManager.Instance.ShowUnlocks(skins);
            }

            DataCache.CacheValue(key, true);
        }).Catch((err) =>
        {
            DataCache.CacheValue(key, true);
        });
    }

    private void PatchRewardedSkinsUnlock()
    {
        string key = "PatchRewardedSkinsUnlockKey";
        if (DataCache.GetValue(key, false).AsBool)
        {
            return;
        }

        List<Skin> skins = GameManager.Instance.shopManager.skins;
        if (skins == null)
        {
            return;
        }
        // The flag is cached before the loop, so the unlock analytics are replayed at most once,
        // even if the loop throws partway.
        DataCache.CacheValue(key, true);
        foreach (var skin in skins)
        {
            if (skin.GetType() == SkinType.Rewarded)
            {
                if (skin.product.IsOwned)
                {
                    GameManager.Instance.analyticsManager.SendUnlock(skin.product);
                }
            }
        }
    }

    private void PatchCurrentLevelSave()
    {
        string key = "PatchCurrentLevelSaveKey";
        if (DataCache.GetValue(key, false).AsBool)
        {
            return;
        }
        string oldKey = "CurrentLoadedLevel";
        // For example, GameMode.Normal gives the key "NormalCurrentLevel".
        string newKey = LevelsManager.GameMode.Normal.ToString() + "CurrentLevel";
        // When the old key is absent, 0 is copied to the new key.
        var val = DataCache.GetValue(oldKey, 0);
        DataCache.CacheValue(newKey, val);
        Debug.Log("Patching: old (" + oldKey + ": " + (string)val + ") to new (" + newKey + ": " + (string)val + ")");
        DataCache.CacheValue(key, true);
    }

    IPromise<bool> PatchGameCenter()
    {
        string key = "PatchGCAndMixDataKey";
        if (DataCache.GetValue(key, false).AsBool)
        {
            return Promise<bool>.Resolved(true);
        }
        GameCenterManager GC = GameCenterManager.Instance;

        var prm = new Promise<bool>();

        // Nothing happens until the login is answered, and the whole StartPatching chain waits on
        // this. Fetch and medal errors resolve false instead of rejecting, so the later patches
        // still run.
        this.Wait(() => GC.GCLoginAnswered, () =>
        {
            Debug.Log("GameCenter: Login Answered !");
            GC.GetCurrentGCScores().Then((data) =>
            {
                Log.Debug("GameCenter: Fetched scores: Level " + data.levels + ", Medals: " + data.medals);

                GameManager.Instance.achievementManager.GetNbMedals().Then((medals) =>
                {
                    int level = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Normal].GetCurrentLevel();
                    int med = medals;

                    // Cloud stats only ever raise local ones, never lower them. For example, cloud
                    // level 40 and local 25 sets 40, and each value takes its own maximum.
                    if (data.levels > level || data.medals > med)
                    {
                        Action<List<ShopProduct>> OnRewards = (rewards) =>
                        {
                            if (rewards != null && rewards.Count > 0)
                            {
                                foreach (var reward in rewards)
                                {
                                    var product = reward;

                                    reward.AddQuantity(1).Then((i) =>
                                    {
                                        GameManager.Instance.analyticsManager.SendUnlock(product);
                                        GameManager.Instance.shopManager.UpdateShopUI();
                                    });
                                }
                            }
                        };

                        Log.Debug("Better stats on GC !");

                        level = Mathf.Max(data.levels, level);
                        GameManager.Instance.levelManager.SetLevel(LevelsManager.GameMode.Normal, level);
                        GameManager.Instance.achievementManager.SendLevelAchievement(level, true).Then(OnRewards);

                        med = Mathf.Max(data.medals, med);
                        GameManager.Instance.levelManager.SetMedals(med);
                        GameManager.Instance.achievementManager.SendMedalsAchievement(med, true).Then(OnRewards);
                    }

                    // The local values, raised or not, are always pushed back to Game Center.
                    GC.SendLevelFinished(level);
                    GC.SendTotalMedals(med);
                    GC.SendUnlockedSkinAchievement();

                    Log.Debug("GameCenter Resolving...");

                    prm.Resolve(true);
                }).Catch((err) =>
                {
                    Log.Error("GameCenter Medals error: " + err);
                    prm.Resolve(false);
                });

                // The flag is set once the score fetch succeeds, before the medal lookup finishes.
                // A fetch error leaves it unset, so the patch retries on the next launch.
                DataCache.CacheValue(key, true);
            }).Catch((err) =>
            {
                Log.Error("GameCenter Data error: " + err);
                prm.Resolve(false);
            });
        });
        return prm;
    }


    //fix cheater scores
    public IPromise<bool> PatchCheaterScore()
    {
        string key = "PatchOldCheaterScores";
        if (DataCache.GetValue(key, false).AsBool)
        {
            return Promise<bool>.Resolved(true);
        }
        Dictionary<LevelsManager.GameMode, ModeEnabler> modeEnabler = GameManager.Instance.modeManager.unlockModes;
        // Any level at or above 10,000,000 is reset to 1.
        if (modeEnabler[LevelsManager.GameMode.Normal].GetCurrentLevel() >= 10000000)
        {
            modeEnabler[LevelsManager.GameMode.Normal].SetCurrentLevel(1);
        }
        var prm = new Promise<bool>();

        GameManager.Instance.achievementManager.GetNbMedals().Then((medals) =>
        {
            // A medal count at or above the same threshold is reset to 0 through the achievement
            // call.
            if (medals >= 10000000)
            {
                GameManager.Instance.achievementManager.SendMedalsAchievement(0, false).Then((a) =>
                {
                    prm.Resolve(true);
                }).Catch(e => prm.Resolve(false));
            }
            else
            {
                prm.Resolve(true);
            }

        }).Catch(prm.Reject);
        DataCache.CacheValue(key, true);
        return prm;
    }

    //if the premium skins are unlocked without no ads, lock them again
    public IPromise<bool> PatchNoAdsSkinsUnlocked()
    {
        string key = "PatchNoAdsSkinsUnlocked";
        if (DataCache.GetValue(key, false).AsBool)
        {
            return Promise<bool>.Resolved(true);
        }
        // The flag is set up front. Only a catalogue failure clears it again, so that case retries
        // on a later launch.
        DataCache.CacheValue(key, true);

        if (GameManager.Instance.adsManager.hasNoAds)
        {
            return Promise<bool>.Resolved(true);
        }

        var prm = new Promise<bool>();

        var skins = GameManager.Instance.shopManager.skins;
        var premiumSkins = skins.Where(x => x.GetType() == SkinType.Premium).ToList();

        // The counter resolves the promise once every premium skin has reported, whether its
        // quantity update succeeded, failed or was not needed.
        int nbDone = 0;
        System.Action skinDone = () =>
        {
            nbDone++;
            if (nbDone == premiumSkins.Count)
            {
                // A premium skin that is still selected is swapped for the "basic" skin before
                // resolving.
                if (GameManager.Instance.shopManager.selected.GetType() == SkinType.Premium)
                {
                    GameManager.Instance.shopManager.skins.Where(s => s.product.ProductId == "basic").ToList().First().Select().Then((b) =>
                    {
                        GameManager.Instance.shopManager.UpdateShopUI();
                        prm.Resolve(true);
                    });
                }
                else
                {
                    GameManager.Instance.shopManager.UpdateShopUI();
                    prm.Resolve(true);
                }
            }
        };

        ShopController.GetCatalogue().Then((catalogue) =>
        {
            foreach (var s in premiumSkins)
            {
                var skin = s;
                if (skin.product.IsOwned)
                {
                    ShopProductRef prod = skin.product.GetProductRef();
                    // Setting the quantity to 0 removes ownership of the skin.
                    prod.Quantity = 0;
                    catalogue.SetProductQuantity(prod, false).Then((i) =>
                    {
                        skinDone();
                    }).Catch((e) =>
                    {
                        skinDone();
                    });
                }
                else
                {
                    skinDone();
                }
            }
        }).Catch(e => { DataCache.CacheValue(key, false); prm.Resolve(false); });
        return prm;
    }


    public void PatchAntiCheatData()
    {
        string key = "ldfuglsdigwfoz";
        // Runs once and reloads each mode's current level from its cached key, with 1 as the
        // default.
        if (DataCache.GetValue(key, false).AsBool)
        {
            return;
        }
        Dictionary<LevelsManager.GameMode, ModeEnabler> modeEnabler = GameManager.Instance.modeManager.unlockModes;
        foreach (var mode in modeEnabler.Keys)
        {
            modeEnabler[mode].SetCurrentLevel((int)DataCache.GetValue(modeEnabler[mode].currentLevelKey, 1));
        }

        DataCache.CacheValue(key, true);
    }
}
