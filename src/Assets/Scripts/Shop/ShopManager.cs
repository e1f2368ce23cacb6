using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Data;
using AlreNor.Services.MetaGame.Shop;
using RSG;
using UnityEngine;
using AlreNor.Services.DevTools;
using AlreNor.Services.GameTools.FeedbackHaptic;
using UnityEngine.UI;
using TMPro;
using System;
using UnityEngine.UI.Extensions;

public class ShopManager : SerializedMonoBehaviour
{
    [Header("Refs")]
    public Animator shopAnimator;
    public Animator endGameAnimator;
    public PlayerCell playerCellPrefab;

    public Dictionary<SkinType, Transform> playerCellHolder;
    public TextMeshProUGUI nbUnlockedText;

    public HorizontalScrollSnap shopScrollView;

    [Header("Title")]
    public Text titleText;
    public string[] titleTextValues;

    [Header("MISC")]
    public TextMeshProUGUI descriptionText;
    public GameObject watchAdButton;
    public LevelNumberTextInit levelText;

    public Skin selected { get; private set; }
    public Skin previewSkin { get; private set; }

    public ShopCatalogue catalogue { get; private set; }
    public ShopCategory category { get; private set; }

    [ShowInInspector] public List<Skin> skins { get; private set; }

    public List<PlayerSkinScriptable> SkinScriptables;

    [HideInInspector]
    public bool filled = false;

    public int JumpOnPage { get; set; }

    int _nbUnlocked = 0;
    /// <summary>
    /// The count is cached, but 0 means "not computed", so with no owned skins it is recounted on
    /// every read. UpdateShopUI refreshes the cache.
    /// </summary>
    public int nbUnlocked
    {
        get
        {
            if (_nbUnlocked == 0)
            {
                _nbUnlocked = 0;
                foreach (var s in skins)
                {
                    if (s.product.IsOwned)
                    {
                        _nbUnlocked++;
                    }
                }
            }
            return _nbUnlocked;
        }
    }
    /// <summary>
    /// a runs after skins is replaced and the selection has been started, not after it finishes. If
    /// GetCategory rejects, skins stays unset and a is never called.
    /// </summary>
    public void Init(Action a = null)
    {
        JumpOnPage = -1;
        selected = null;
        previewSkin = null;
        ShopController.GetCategory("skins")
        .Then((shopCategory) =>
         {
             category = shopCategory;
             UpdateSkins(a);
         });
    }

    /// <summary>
    /// Linear search by ProductId. Returns null when nothing matches. skins must already be set.
    /// </summary>
    public Skin GetSkinWithId(string id)
    {
        foreach (var s in skins)
        {
            if (s.product.ProductId == id)
            {
                return s;
            }
        }
        return null;
    }

    public IPromise<bool> SelectSkinWithId(string str)
    {
        var s = GetSkinWithId(str);
        if (s != null)
        {
            return SelectSkin(s);
        }
        return Promise<bool>.Resolved(false);
    }

    public IPromise<bool> SelectSkin(ShopProduct p)
    {
        var s = GetSkinWithId(p.ProductId);
        if (s != null)
        {
            return SelectSkin(s);
        }
        return Promise<bool>.Resolved(false);
    }

    public IPromise<bool> SelectSkin(Skin s)
    {
        return s.Select();
    }

    /// <summary>
    /// Null is ignored. Selecting the same ProductId again neither sends analytics nor replaces the
    /// instance.
    /// </summary>
    public void SetSelected(Skin s)
    {
        if (s != null)
        {
            if (selected == null || s.product.ProductId != selected.product.ProductId)
            {
                GameManager.Instance.analyticsManager.SendSelect(s.product);
                selected = s;
            }
        }
    }

    /// <summary>
    /// Runs only once per manager. skins is sorted in place, so cells are created in that order.
    /// </summary>
    public void FillShop()
    {
        if (filled)
        {
            return;
        }
        skins.Sort();
        foreach (var s in skins)
        {
            var type = s.GetType();
            // None skins get no cell. Every other type needs an entry in playerCellHolder, or the
            // dictionary lookup throws.
            if (type == SkinType.None)
            {
                continue;
            }
            Transform holder = playerCellHolder[type];
            var cell = Instantiate(playerCellPrefab, Vector3.zero, Quaternion.identity, holder);
            // An index past the end places the cell last among its siblings.
            cell.transform.SetSiblingIndex(999);
            cell.name = s.product.ProductId;
            cell.skin = s;
            s.cell = cell;
            cell.UpdateUI();
        }
        filled = true;
    }

    public void UpdateShopUI()
    {
        _nbUnlocked = 0;
        foreach (var s in skins)
        {
            if (s.product.IsOwned)
            {
                _nbUnlocked++;
            }
            if (s == null || s.cell == null)
            {
                continue;
            }
            s.cell.UpdateUI();
        }
        // For example, 4 owned of 12 skins shows "4/12".
        nbUnlockedText.text = _nbUnlocked + "/" + skins.Count;
    }

    public bool IsReady()
    {
        // Not ready while skins are unset or empty, or nothing is selected.
        if (skins == null || skins.Count <= 0 || selected == null)
        {
            return false;
        }
        foreach (var s in skins)
        {
            if (!s.IsReady())
            {
                return false;
            }
        }
        return true;
    }

    private void UpdateSkins(Action a = null)
    {
        // skins is replaced in both branches, so a failed activated-product request still installs
        // the new list and falls back to the default skin.
        List<Skin> updatedSkins = new List<Skin>();
        foreach (var s in category.Products.Values)
        {
            updatedSkins.Add(new Skin(s));
        }

        ShopController.GetCategoryActivated("skins")
        .Then((product) =>
         {
             skins = updatedSkins;
             if (product == null)
             {
                 SelectDefault();
             }
             else
             {
                 SelectSkin(product);
             }
             if (a != null)
             {
                 a();
             }
         })
         .Catch((err) =>
         {
             skins = updatedSkins;
             SelectDefault();
             if (a != null)
             {
                 a();
             }
         });
    }

    IEnumerator InitSkins(List<Skin> l)
    {
        for (int i = 0; i < l.Count; i++)
        {
            l[i].Init();
            yield return null;
        }
    }

    public void Preview(Skin s)
    {
        // Skins without a scriptable cannot be previewed, and previewSkin stays unchanged.
        if (s.GetScriptable() == null)
        {
            return;
        }
        GameManager.Instance.shopManager.descriptionText.text = s.GetDescription();
        GameManager.Instance.shopManager.shopAnimator.runtimeAnimatorController = s.GetFinishAnimatorController();
        previewSkin = s;
    }

    /// <summary>
    /// Only locked rewarded skins proceed. The placement is "Skins:" or "RewardedPopup:" plus the
    /// ProductId, e.g. "RewardedPopup:ninja". The callback gets true only when the skin unlocked
    /// and its selection resolved.
    /// </summary>
    public void WatchRewarded(Skin s, Action<bool> a = null)
    {
        if (s == null || s.product.IsOwned || s.GetType() != SkinType.Rewarded)
        {
            return;
        }
        string placement = (a == null ? "Skins:" : "RewardedPopup:") + s.product.ProductId;
        GameManager.Instance.adsManager.StartRewarded(placement).Then(b =>
        {
            // The time scale is put back to 1 after every ad, whatever its result.
            Extensions.SetTimeScale(1f);
            if (!b)
            {
                FeedbackHapticHandler.Trigger(FeedbackHapticType.Failure);
            }
            else
            {
                s.MarkRewardedWatched()
                .Then((r) =>
                 {
                     // The reward is handled one frame later.
                     Sequence.Create()
                     .AddFrameDelay(1)
                     .AddAction(() =>
                      {
                          if (r != null && r.Products != null && r.Products.Count > 0)
                          {
                              GameManager.Instance.analyticsManager.SendUnlock(r.Products[0]);
                              SelectSkin(r.Products[0])
                              .Then((ok) =>
                            {
                                UpdateShopUI();
                                if (a != null)
                                {
                                    a(true);
                                }
                            })
                            .Catch((err) =>
                           {
                               UpdateShopUI();
                               if (a != null)
                               {
                                   a(false);
                               }
                           });
                          }
                          else
                          {
                              // An empty reward means the ad counted but the threshold is not
                              // reached yet, so only the remaining count updates. Relies on
                              // s.cell, which FillShop sets.
                              s.cell.adUnlockText.text = s.GetRemainingThreshold().ToString();
                              if (a != null)
                              {
                                  a(false);
                              }
                          }
                      }).Run();
                 })
                 .Catch((err) =>
                  {
                      s.cell.adUnlockText.text = s.GetRemainingThreshold().ToString();
                      FeedbackHapticHandler.Trigger(FeedbackHapticType.Failure);
                      if (a != null)
                      {
                          a(false);
                      }
                  });
            }
        })
        .Catch((err) =>
         {
             FeedbackHapticHandler.Trigger(FeedbackHapticType.Failure);
             if (a != null)
             {
                 a(false);
             }
         });
    }

    /// <summary>
    /// "basic" is unlocked before it is selected, so the fallback selection can succeed on a fresh
    /// profile.
    /// </summary>
    void SelectDefault()
    {
        ShopController.UnlockShopProduct("skins", "basic")
        .Then(product =>
        {
            SelectSkinWithId("basic");
        })
        .Catch(Debug.LogError);
    }

    public void OnPageChange(int page)
    {
        // Pages past the end reuse the last title. With 3 titles, page 5 uses index 2.
        titleText.text = titleTextValues[Mathf.Min(titleTextValues.Length - 1, page)];
        levelText.OnEnable();
    }
}
