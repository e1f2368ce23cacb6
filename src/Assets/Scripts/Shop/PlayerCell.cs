using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.GameTools.FeedbackHaptic;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using FeedbackHapticHandler = AlreNor.Services.GameTools.FeedbackHaptic.FeedbackHapticHandler;
using TMPro;

/// <summary>
/// One shop cell per skin. At most one state overlay (selected, unlocked or a locked kind) is
/// active at a time.
/// </summary>
public class PlayerCell : MonoBehaviour
{
    enum Mode
    {
        LockedLevel,
        LockedRewarded,
        Unlocked,
        Selected,
        LockedChallenge,
        LockedRace,
        LockedPremium,
    }

    [Header("Levels")]
    public Text levelUnlockText;
    public GameObject levelLockedObj;

    [Header("Rewarded")]
    public TMPro.TextMeshProUGUI adUnlockText;
    public GameObject adLockedObj;
    public Image adBgImg;
    public Color noRewardedReadyColor;
    public GameObject loader;

    [Header("Challenge")]
    public Text challengeUnlockText;
    public GameObject challengeLockedObj;

    [Header("Race")]
    public GameObject raceLockedObj;
    public Text raceUnlockText;

    [Header("Premium")]
    public GameObject premiumLockedObj;

    [Header("General")]
    public GameObject unlockedObj;
    public GameObject selectedObj;
    public Image playerImg;

    bool imageSet;
    public Skin skin;

    public void Start()
    {
        // Cleared so the first UpdateUI loads the skin sprite.
        imageSet = false;
        UpdateUI();
        if (skin.GetType() == SkinType.Rewarded)
        {
            // Ad readiness only matters for rewarded skins that are still locked. Both
            // subscriptions end when this GameObject is destroyed.
            if (!skin.product.IsOwned)
            {
                EventListenerCenter.Default.SubscribeUntilDestroy<bool>(AdsCenter.Notif_Rewarded_Loaded, gameObject, (result) =>
                {
                    SetRewardedReady(true);
                });
                EventListenerCenter.Default.SubscribeUntilDestroy<bool>(AdsCenter.Notif_Rewarded_Started, gameObject, (result) =>
                {
                    SetRewardedReady(false);
                });
                // Sets the starting state from the current ad status, since the loaded
                // notification may have fired before this subscription.
                SetRewardedReady(AdsCenter.Instance.IsRewardedReady);
            }
        }
    }

    /// <summary>
    /// Priority is selected, then owned, then the lock kind for the skin type. Selection is matched
    /// by ProductId, not by reference.
    /// </summary>
    public void UpdateUI()
    {
        if (GameManager.Instance.shopManager.selected != null && GameManager.Instance.shopManager.selected.product.ProductId == skin.product.ProductId)
        {
            SetMode(Mode.Selected);
        }
        else if (skin.product.IsOwned)
        {
            SetMode(Mode.Unlocked);
        }
        else
        {
            switch (skin.GetType())
            {
                case SkinType.Race:
                    SetMode(Mode.LockedRace);
                    break;
                case SkinType.Challenges:
                    SetMode(Mode.LockedChallenge);
                    break;
                case SkinType.Rewarded:
                    SetMode(Mode.LockedRewarded);
                    break;
                case SkinType.Levels:
                    SetMode(Mode.LockedLevel);
                    break;
                case SkinType.Premium:
                    SetMode(Mode.LockedPremium);
                    break;
                // A skin type with no cell layout unlinks the skin and destroys this cell. The
                // return skips the sprite load.
                default:
                    {
                        if (skin != null)
                        {
                            skin.cell = null;
                        }
                        Destroy(gameObject);
                        return;
                    }
            }
        }

        // The sprite is loaded once per cell. imageSet becomes true only when the promise
        // resolves, so calls made before that each start a new load.
        if (imageSet)
        {
            return;
        }
        skin.GetImage().Then((s) =>
        {
            playerImg.sprite = s;
            imageSet = true;
        });
    }

    /// <summary>
    /// Tapping the selected skin starts a game unless another skin is being previewed, in which
    /// case it previews this one. A locked rewarded skin plays an ad, a premium skin opens the
    /// no-ads popup, and other locked skins give failure feedback and a preview. An owned skin is
    /// selected.
    /// </summary>
    public void Select()
    {
        // Expects shopManager.selected to be set; it is not null-checked here.
        if (GameManager.Instance.shopManager.selected.product.ProductId == skin.product.ProductId)
        {
            if (GameManager.Instance.shopManager.previewSkin == null || GameManager.Instance.shopManager.previewSkin == skin)
            {
                GameManager.Instance.uiManager.StartGame(GameManager.Instance.levelManager.gameMode);
            }
            else
            {
                if (GameManager.Instance.shopManager.selected != GameManager.Instance.shopManager.previewSkin)
                {
                    GameManager.Instance.shopManager.previewSkin.LoadFinishAnimationController();
                }
                GameManager.Instance.shopManager.Preview(skin);
            }
        }
        else if (!skin.product.IsOwned)
        {
            if (skin.GetType() == SkinType.Rewarded)
            {
                GameManager.Instance.shopManager.WatchRewarded(skin);
            }
            else if (skin.GetType() == SkinType.Premium)
            {
                NoAdsPopupManager.Instance.ForceShowNoAds();
            }
            else
            {
                FeedbackHapticHandler.Trigger(FeedbackHapticType.Failure);
                if (GameManager.Instance.shopManager.previewSkin != null && GameManager.Instance.shopManager.selected != GameManager.Instance.shopManager.previewSkin)
                {
                    GameManager.Instance.shopManager.previewSkin.LoadFinishAnimationController();
                }
                GameManager.Instance.shopManager.Preview(skin);
            }
        }
        else
        {
            skin.Select().Then((b) =>
            {
                FeedbackHapticHandler.Trigger(b ? FeedbackHapticType.Success : FeedbackHapticType.Failure);
            }).Catch((err) =>
            {
                Debug.LogError(err);
                FeedbackHapticHandler.Trigger(FeedbackHapticType.Failure);
            });
        }
    }

    /// <summary>
    /// Each object is toggled only when its state differs from the wanted one.
    /// </summary>
    void SetMode(Mode m)
    {
        bool b = m == Mode.Selected;
        if (selectedObj.activeSelf != b)
        {
            selectedObj.SetActive(b);
        }

        b = m == Mode.Unlocked;
        if (unlockedObj.activeSelf != b)
        {
            unlockedObj.SetActive(b);
        }
        // An owned rewarded skin gets the normal, non-greyed look and no loader.
        if (b && skin.GetType() == SkinType.Rewarded)
        {
            SetRewardedReady(true);
        }

        b = m == Mode.LockedLevel;
        if (levelLockedObj.activeSelf != b)
        {
            levelLockedObj.SetActive(b);
        }

        b = m == Mode.LockedRewarded;
        if (adLockedObj.activeSelf != b)
        {
            adLockedObj.SetActive(b);
        }

        b = m == Mode.LockedChallenge;
        if (challengeLockedObj.activeSelf != b)
        {
            challengeLockedObj.SetActive(b);
        }

        b = m == Mode.LockedRace;
        if (raceLockedObj.activeSelf != b)
        {
            raceLockedObj.SetActive(b);
        }

        b = m == Mode.LockedPremium;
        if (premiumLockedObj.activeSelf != b)
        {
            premiumLockedObj.SetActive(b);
        }

        // The label filled in follows whichever lock overlay is now active. A remaining count
        // below 1 shows empty text, so 2 shows "2" and 0 shows nothing.
        if (adLockedObj.activeSelf)
        {
            int remaining = skin.GetRemainingThreshold();
            adUnlockText.text = remaining < 1 ? string.Empty : remaining.ToString();
        }
        else if (levelLockedObj.activeSelf)
        {
            // A threshold of 5 shows "LEVEL 5".
            levelUnlockText.text = "LEVEL " + skin.GetThreshold();
        }
        else if (challengeLockedObj.activeSelf)
        {
            challengeUnlockText.text = "CHALLENGE\n" + skin.GetThreshold();
        }
        else if (raceLockedObj.activeSelf)
        {
            raceUnlockText.text = skin.GetThreshold().ToString();
        }
    }

    [Sirenix.OdinInspector.Button]
    private void SetRewardedReady(bool ready)
    {
        // If player has the skin already, the rewarded button is locked anyway but we need to put it back to a normal UI.
        if (skin.product.IsOwned)
        {
            ready = true;
        }
        playerImg.color = ready ? Color.white : noRewardedReadyColor;
        adBgImg.color = ready ? Color.white : noRewardedReadyColor;
        loader.SetActive(!ready);
    }
}
