using System.Collections;
using UnityEngine;
using AlreNor.Services.MetaGame.Shop;
using System;
using System.Linq;
using UnityEngine.UI;
using System.Collections.Generic;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.DevTools;
using AlreNor.Services.MetaGame.RemoteConfig;
using RSG;
using Sirenix.OdinInspector;

[System.Serializable]
public class Skin : IComparable<Skin> {
    public string name;
    public ShopProduct product;
    public Sprite img;
    public PlayerCell cell;

    private PlayerSkinScriptable scriptable;
    private bool achievementFetched = false;
    public AchievementThreshold achievement {get; private set;}

    private RuntimeAnimatorController animationController = null;
    private RuntimeAnimatorController finishAnimationController = null;
    private Skin() {}

    public Skin(ShopProduct p) {
        product = p;
        name = p.ProductId;
        Init();
    }

    public void Init() {
        SetScriptable();
        GetImage();
        // achievementFetched turns true on both success and failure, so IsReady does not wait
        // forever on a failed lookup. On failure achievement stays null, and the getters below
        // then treat the skin as having no achievement.
        product.GetAchievementThreshold(false).Then(x => {
            achievementFetched = true;
            achievement = x;
        }).Catch(err => {
            achievementFetched = true;
        });
    }

    public bool IsReady() {
        return product != null && scriptable != null && achievementFetched;
    }

    public PlayerSkinScriptable GetScriptable() {
        return scriptable;
    }

    /// <summary>
    /// Loaded on first request; returns null when no skin scriptable matched the product id.
    /// </summary>
    public RuntimeAnimatorController GetAnimatorController() {
        if(scriptable == null) return null;
        if(animationController == null)
            LoadAnimationController();
        return animationController;
    }

    public RuntimeAnimatorController GetFinishAnimatorController() {
        if(scriptable == null) return null;
        if(finishAnimationController == null)
            LoadFinishAnimationController();
        return finishAnimationController;
    }

    /// <summary>
    /// Resolves only after the shop activation succeeds and Activate has run. Rejects without
    /// activating when no scriptable matched the product id.
    /// </summary>
    public IPromise<bool> Select() {
        Promise<bool> prm = new Promise<bool>();

        WaitForInit(() => {
            if(scriptable == null) {
                prm.Reject(new Exception("Scriptable not ready for " + product.ProductId));
                return;
            }

            ShopController.ActivateProduct(product).Then(p => {
                Activate(() => {
                    GameManager.Instance.shopManager.SetSelected(this);
                    prm.Resolve(true);
                });
            }).Catch(err => {
                Debug.LogError("Skin select error: " + err);
                prm.Reject(err);
            });
        });
        return prm;
    }

    public void Activate(Action a = null) {
        // A skin without a scriptable still runs the callback, but immediately, with no preview
        // and no controller change.
        if(scriptable == null) {
            if(a != null) a();
            return;
        }
        WaitForInit(() => {
            var previouslySelected = GameManager.Instance.shopManager.selected;
            // Only a different previous skin has its controllers unloaded, so reselecting the same
            // skin keeps its loaded controllers.
            if(previouslySelected != null && previouslySelected != this) {                
                Sequence.Create()
                    .AddFrameDelay(1) // idk why but must be delayed
                    .AddAction(() => {
                        previouslySelected.LoadAnimationController(false);
                        previouslySelected.LoadFinishAnimationController(false);
                    }).Run();

            }
            GameManager.Instance.shopManager.endGameAnimator.runtimeAnimatorController = GetFinishAnimatorController(); //<- Could be Wrong Scriptable (used by all cells)
            GameManager.Instance.shopManager.Preview(this);

            //following make a fake preview when user is ingame
            PlayerController controller = UnityEngine.Object.FindObjectOfType<PlayerController>();
            //Not using instance because sometimes returns null
            if(controller != null)
                controller.GetComponent<Animator>().runtimeAnimatorController = GetAnimatorController();
            if(a != null) a();
            GameManager.Instance.shopManager.UpdateShopUI();
        });
    }

    public IPromise<Sprite> GetImage() {
        // The sprite is cached after the first successful fetch. A failed fetch leaves img null,
        // so the next call fetches again.
        if(img != null) return Promise<Sprite>.Resolved(img);

        Promise<Sprite> prm = new Promise<Sprite>();
        Media.GetSprite(product.IconURL).Then(s => {
            img = s;
            prm.Resolve(s);
        }).Catch(err => {
            prm.Reject(err);
        });

        return prm;
    }

    public string GetDescription() {
        if(achievement == null) {
            // Only the "basic" product gets a fixed description when there is no achievement;
            // every other such skin gets an empty string.
            return product.ProductId == "basic" ? "The original" : string.Empty;
        }
        return achievement.Description;
    }

    public int GetThreshold() {
        if(achievement == null) return -1;
        return achievement.ThresholdValue;
    }

    public int GetRemainingThreshold() {
        if(achievement == null) return -1;
        // Example: a threshold of 10 with a user value of 7 gives 3. Both getters return -1 when
        // there is no achievement.
        return achievement.ThresholdValue - achievement.Achievement.UserValue;
    }

    public IPromise<AchievementReward> MarkRewardedWatched() {
        // Skins with no achievement and the "levels" achievement are rejected. Otherwise the user
        // value goes up by one and the reward is claimed.
        if(achievement == null || achievement.Achievement == null || achievement.Achievement.Id == "levels")
            return Promise<AchievementReward>.Rejected(new System.Exception("Not a rewarded skin"));

        // Falls back to the product id when the achievement has no id.
        return AchievementsController.IncrementUserValueAndClaim(achievement.Achievement.Id ?? product.ProductId, 1);
    }

    /*
        Internals
    */

    private void WaitForInit(Action a) {
        GameManager.Instance.StartCoroutine(SubWaitForInit(a));
    }

    /// <summary>
    /// StartCoroutine runs this up to its first yield at once, so when product is already set the
    /// action runs synchronously.
    /// </summary>
    private IEnumerator SubWaitForInit(Action a) {
        while(product == null) {
            yield return null;
        }
        a();
    }

    private void SetScriptable() {
        var man = GameManager.Instance.shopManager;
        foreach(PlayerSkinScriptable t in man.SkinScriptables) {
            // Asset name and product id are compared case-insensitively. The first match wins, and
            // no match leaves scriptable null.
            if(t.name.ToLower() == product.ProductId.ToLower()) {
                scriptable = t;
                break;
            }
        }
    }

    public int CompareTo(Skin other) {
        // Sorts ascending by product.Order; other must not be null.
        return product.Order.CompareTo(other.product.Order);
    }

    /// <summary>
    /// This hides object.GetType() when it is called through a Skin reference. Only the first tag
    /// is read, case-insensitively; no tags or an unknown tag give None.
    /// </summary>
    public SkinType GetType() {
        var tag = product.Tags.Count > 0 ? product.Tags[0] : string.Empty;
        switch (tag.ToLower()) {
            case "levels" : return SkinType.Levels;
            case "rewarded" : return SkinType.Rewarded;
            case "challenges" : return SkinType.Challenges;
            case "race" : return SkinType.Race;
            case "premium" : return SkinType.Premium;
            default : return SkinType.None;
        }
    }

    public int GetPageIndex() {
        // Negative SkinType values are clamped to page 0.
        return Mathf.Max(0, (int)GetType());
    }

    /// <summary>
    /// load = true needs a non-null scriptable. Unloading a controller that is not loaded does
    /// nothing. unloadUnusedAssets = false skips the global Resources.UnloadUnusedAssets sweep.
    /// </summary>
    public void LoadAnimationController(bool load = true, bool unloadUnusedAssets = true) {
        if(load) {
            Debug.Log("Loading Animator Controller for " + name + " !");
            animationController = Resources.Load<RuntimeAnimatorController>(scriptable.animationControllerName);
        }
        else if(animationController != null) {
            Debug.Log("Un-Loading Animator Controller for " + name + " !");

            Resources.UnloadAsset(animationController);
            if(unloadUnusedAssets)
                Resources.UnloadUnusedAssets();
            animationController = null;
        }
    }

    /// <summary>
    /// Same rules as LoadAnimationController, applied to the finish controller.
    /// </summary>
    public void LoadFinishAnimationController(bool load = true, bool unloadUnusedAssets = true) {
        if(load) {
            Debug.Log("Loading Finish Animator Controller for " + name + " !");
            finishAnimationController = Resources.Load<RuntimeAnimatorController>(scriptable.danceAnimationControllerName);
        }
        else if(finishAnimationController != null) {
            Debug.Log("Un-Loading Finish Animator Controller for " + name + " !");

            Resources.UnloadAsset(finishAnimationController);
            if(unloadUnusedAssets)
                Resources.UnloadUnusedAssets();
            finishAnimationController = null;
        }        
    }
}
