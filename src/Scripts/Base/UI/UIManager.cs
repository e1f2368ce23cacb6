using System;
using System.Collections.Generic;
using TMPro;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using VoxelBusters.Utility;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GameTools.Easings;
using AlreNor.Services.MetaGame.Shop;

[Serializable]
public class ModeEnabler
{
    public LevelsManager.GameMode mode;
    public int levelToUnlock;
    public LevelsManager.GameMode inMode;
    public AlreNor.Services.GameTools.PatternSpawner.PatternSpawnerManager patternSpawner;

    [Header("Private vars")]
    [ShowInInspector]
    [ReadOnly]
    private int currentLevel = -1;
    [ShowInInspector]
    [ReadOnly]
    bool unlocked { get { return isUnlocked(); } }
    [ShowInInspector]
    [ReadOnly]
    bool finished { get { return isFinished(); } }

    public string saveKey { get { return mode.ToString() + "ModeUnlockKey"; } }
    public string currentLevelKey { get { return mode.ToString() + "CurrentLevel"; } }

    string currentLevelCheckKey { get { return mode.ToString() + "CurrentLevelCheck"; } }
    
    public void Init()
    {
        GetCurrentLevel(true);
    }

    public int GetCurrentLevel(bool force = false)
    {
        // DataCache is read only when no level is cached yet (below 1) or when force is set. A
        // missing key reads as 1. The result is then compared with its check value, and anything
        // below 1 is reset to 1.
        if (currentLevel < 1 || force)
        {
            currentLevel = DataCache.GetValue(currentLevelKey, 1).AsInt;
        }

        CheckSavedData();


        if (currentLevel < 1)
        {
            SetCurrentLevel(1);
        }

        return currentLevel;
    }

    public void IncrementCurrentLevel()
    {
        int level = GetCurrentLevel();
        SetCurrentLevel(level + 1);
    }

    public void SetCurrentLevel(int i)
    {
        // Levels below 1 are ignored. The check value is written together with the level, so the
        // two keys hold the same number.
        if (i < 1) { return; }
        DataCache.CacheValue(currentLevelCheckKey, GetEncryptedKeyFromInt(i));
        DataCache.CacheValue(currentLevelKey, i);
        currentLevel = i;
    }

    public bool isUnlocked()
    {
        var mode = GameManager.Instance.modeManager.unlockModes[inMode];
        if (mode == null) { return false; }

        // Current level minus one is the number of completed levels in inMode. Example: a
        // levelToUnlock of 10 unlocks once inMode's current level reaches 11. inMode must be a key
        // in unlockModes.
        return mode.GetCurrentLevel() - 1 >= levelToUnlock;
    }

    public bool isFinished()
    {
        if (patternSpawner != null && patternSpawner.settings != null)
        {
            // Finished once the current level is past the last level definition: with 20
            // definitions, level 21 is finished. Without a spawner or settings, the mode is never
            // finished.
            return GetCurrentLevel(false) > patternSpawner.settings.LevelDefinitions.Count;
        }
        return false;
    }

    private string GetEncryptedKeyFromInt(int i)
    {
        // Example: level 3 gives (3 + 131) * 7 - 5 = 933, stored as the Base64 of "933".
        // DecryptEncryptedData reverses this: (933 + 5) / 7 - 131 = 3.
        return (((i + 131) * 7) - 5).ToString().ToBase64();
    }

    private int DecryptEncryptedData()
    {
        string encryptedData = DataCache.GetValue(currentLevelCheckKey, string.Empty).AsString;
        int result = -1;
        // A missing or unparsable check value gives -1.
        bool success = int.TryParse(encryptedData.FromBase64(), out result);
        if (!success) { return -1; }

        return (result + 5) / 7 - 131;
    }

    private void CheckSavedData()
    {
        int liveLevelValue = DataCache.GetValue(currentLevelKey, 1).AsInt;
        int decryptedLevelValue = DecryptEncryptedData();
        // When the stored level and its check value disagree, the level is rewritten from the
        // check value. A -1 result is dropped by SetCurrentLevel's guard, so a missing check key
        // leaves the level unchanged.
        if (decryptedLevelValue != liveLevelValue)
        {
            SetCurrentLevel(decryptedLevelValue);
        }
    }
}

public class ModeManager : SerializedMonoBehaviour
{

    /// <summary>
    /// Every mode looked up through this dictionary needs an entry, since the indexer throws on a
    /// missing key.
    /// </summary>
    public Dictionary<LevelsManager.GameMode, ModeEnabler> unlockModes = new Dictionary<LevelsManager.GameMode, ModeEnabler>();

    public void Init()
    {
        foreach (var key in unlockModes.Keys)
        {
            unlockModes[key].Init();
        }
    }

    public ModeEnabler GetCurrentMode()
    {
        return unlockModes[GameManager.Instance.levelManager.gameMode];
    }
}

public class UIManager : MonoBehaviour
{
    [Header("Canvases")]
    public GameObject mainMenuCanvas = null;
    public GameObject inGameCanvas = null;
    public GameObject pauseCanvas = null;
    public GameObject endGameCanvas = null;
    public GameObject shopCanvas = null;
    public GameObject LoadingInAppCanvas = null;

    [Header("EndGame Holders")]
    public GameObject standardEndGameHolder = null;
    public GameObject raceEndGameHolder = null;

    [Header("Texts")]
    public TextMeshProUGUI endText = null;
    public TextMeshProUGUI levelClearedText = null;

    [Header("UI elements")]
    public Image rightArrowImg = null;
    public Image leftArrowImg = null;
    public Image progressBar = null;
    public GameObject pauseButton = null;

    [Header("Settings buttons")]
    public GameObject[] SettingsButtons = null;

    [Header("Challenge Mode Unlock")]
    public GameObject ChallengeModeLocked = null;
    public Animator ChallengeModeUnlockAnimator = null;
    public GameObject ChallengeModeFinished = null;
    public GameObject ChallengeModeNewImg = null;
    public Text ChallengeLockedLevelText = null;
    public Text ChallengeFinishedLevelText = null;

    [Header("Race Mode Unlock")]
    public GameObject RaceModeLocked = null;
    public Animator RaceModeUnlockAnimator = null;
    public GameObject RaceModeNewImg = null;
    public Text RaceLockedLevelText = null;

    [Header("Race")]
    public TextMeshProUGUI RacePlayerFinishedText = null;
    public TextMeshProUGUI[] RaceEndGameRankNames = null;
    public TextMeshProUGUI[] RaceEndGameRankNbMedalsTexts = null;
    public Image[] RaceEndGameRankNbMedalsImages = null;
    public Animator[] RaceEndGameFinishDances = null;
    public TextMeshProUGUI nbMedalsText = null;
    public Image nbMedalsImage = null;
    public CollectedMoneyAnimator collectedMoneyAnimator = null;
    public float[] delayBetweenLinesAnimations = null;
    public GameObject x2MedalsButton = null;

    [Header("Misc")]
    public Animator skipButtonAnimator = null;
    public GameObject shopScrollViewBlockerButton = null;

    [Header("Cross Promo")]
    public GameObject crossPromoObj = null;
    public GameObject crossPromoVideoObj = null;
    public GameObject middlePlayButton = null;
    public GameObject rightPlayButton = null;
    public GameObject shopButton = null;
    public GameObject shopButtonNoCrossPromo = null;

    [HideInInspector]
    public bool updateProgressBar = false;
    private Transform playerTransform = null;
    private Transform finishTransform = null;
    private float finishRendSizeX = 0f;
    private Vector2 spawnPos = Vector2.zero;
    private float posDiff = 0f;

    private string skipButtonShowKey = "Show";

    /// <summary>
    /// All canvases start hidden; the screen methods below turn on the ones they need.
    /// </summary>
    private void Awake()
    {
        mainMenuCanvas.SetActive(false);
        inGameCanvas.SetActive(false);
        pauseCanvas.SetActive(false);
        endGameCanvas.SetActive(false);
    }

    public void ShowEndGame()
    {
        GhostTool2D.instance.StopAllReplays();

        // The level is incremented first, so every nbLevels - 1 below is the level just completed.
        GameManager.Instance.modeManager.GetCurrentMode().IncrementCurrentLevel();

        mainMenuCanvas.SetActive(false);
        inGameCanvas.SetActive(false);
        pauseCanvas.SetActive(false);
        endGameCanvas.SetActive(true);

        LevelsManager.GameMode currentMode = GameManager.Instance.levelManager.gameMode;
        int nbLevels = GameManager.Instance.modeManager.GetCurrentMode().GetCurrentLevel();
        // Normal mode shows the next multiple of NbLevelsToChange as its target. Example: nbLevels
        // 8 and NbLevelsToChange 5 give 7 - 2 + 5 = 10, so the text reads "Level 7 / 10".
        // Completing level 10 gives "Level 10 / 15". Other modes show nbChallengeLevels.
        int nbLevelsToSet = currentMode == LevelsManager.GameMode.Normal ? (nbLevels - 1) - ((nbLevels - 1) % GameManager.Instance.colorChanger.NbLevelsToChange) + GameManager.Instance.colorChanger.NbLevelsToChange : GameManager.Instance.levelManager.nbChallengeLevels;
        endText.text = "Level " + (nbLevels - 1) + " / " + nbLevelsToSet;

        PlayerController.camera.orthographicSize = PlayerController.initialCameraZoom;
        // The zoom resets at once, while the vertical boundaries ease back over 0.5 s and stay
        // symmetric around 0.
        Extensions.CountTo(GameManager.Instance.levelManager.cameraBoundariesSetter.topBoundary, PlayerController.initialBoundary, 0.5f, (float val) =>
        {
            GameManager.Instance.levelManager.cameraBoundariesSetter.topBoundary = val;
            GameManager.Instance.levelManager.cameraBoundariesSetter.botBoundary = -val;
        });

        ProCamera2D.Instance.MoveCameraInstantlyToPosition(Vector2.zero);

        GameManager.Instance.levelManager.UnloadLevel();

        // With no-ads, or when the cross-promo video object is inactive, the centered play button
        // and the standalone shop button are used instead of the cross-promo layout.
        crossPromoObj.SetActive(!GameManager.Instance.adsManager.hasNoAds);
        {
            bool noCrossPromo = GameManager.Instance.adsManager.hasNoAds || !crossPromoVideoObj.activeSelf;

            middlePlayButton.SetActive(noCrossPromo);
            rightPlayButton.SetActive(!noCrossPromo);
            shopButton.SetActive(!noCrossPromo);
            shopButtonNoCrossPromo.SetActive(noCrossPromo);
        }

        // The race results are not shown while the race is being saved as a replay.
        bool isRaceEndGame = GameManager.Instance.levelManager.gameMode == LevelsManager.GameMode.Race && !RaceGhostsManager.Instance.saver.saveReplay;
        standardEndGameHolder.SetActive(!isRaceEndGame);
        raceEndGameHolder.SetActive(isRaceEndGame);
        if (isRaceEndGame)
        {
            RaceGhostsManager.Instance.StopRace();

            List<Skin> skins = RaceGhostsManager.Instance.podium;
            for (int i = 0; i < skins.Count && i < RaceEndGameRankNames.Length; i++)
            {
                bool isMe = i == RaceGhostsManager.Instance.myRank - 1;
                // Ranks past the end of medalsEarned get its last entry. Only the player's own row
                // is doubled with no-ads.
                int rankMedals = RaceGhostsManager.Instance.medalsEarned[Mathf.Min(i, RaceGhostsManager.Instance.medalsEarned.Length - 1)];
                bool multiply = isMe && GameManager.Instance.adsManager.hasNoAds;
                if (multiply)
                {
                    rankMedals *= 2;
                }

                GameObject bg = RaceEndGameRankNames[i].transform.parent.FindChildWithName("BGBorder").gameObject;
                bg.SetActive(isMe);
                RaceEndGameRankNbMedalsTexts[i].text = rankMedals.ToString();
                // Doubled medal counts take the colour of the row's highlight border.
                RaceEndGameRankNbMedalsTexts[i].color = multiply ? bg.GetComponent<Image>().color : Color.white;
                RaceEndGameRankNames[i].text = skins[i].name;

                var anim = RaceEndGameRankNames[i].transform.parent.GetComponent<Animator>();
                // Rows without an Animator skip both the staggered show and the finish dance.
                if(anim == null) { continue; }
                Sequence.Create()
                    .AddDelay(delayBetweenLinesAnimations[i])
                    .AddAction(() =>
                    {
                        anim.SetTrigger("Show");
                    })
                    .Run();

                // Only the first three places get a finish dance.
                if (i < 3)
                {
                    RaceEndGameFinishDances[i].runtimeAnimatorController = skins[i].GetFinishAnimatorController();
                }
            }
        }
        // The lambdas capture this variable, so an unlock below that turns it false still applies
        // when the achievement callbacks run later.
        bool canShowCustomPopup = true;
        // Each reward is granted one unit and shown in the unlock popup. With no rewards, a random
        // popup appears only if no mode was unlocked.
        Action<List<ShopProduct>> sendAchievementThen = (List<ShopProduct> rewards) =>
        {
            if(rewards != null && rewards.Count > 0)
            {
                List<Skin> skins = new List<Skin>();
                foreach (ShopProduct product in rewards)
                {
                    product.AddQuantity(1).Then(
                        (i) =>
                        {
                            GameManager.Instance.analyticsManager.SendUnlock(product);
                            GameManager.Instance.shopManager.UpdateShopUI();
                        }
                    );
                    // The popup list is built right away, without waiting for AddQuantity to
                    // finish.
                    skins.Add(GameManager.Instance.shopManager.GetSkinWithId(product.ProductId));
                }
                SkinPopupManager.Instance.ShowUnlocks(skins);
            }
            else if (canShowCustomPopup)
            {
                ShowRandomPopup();
            }
        };


        if (currentMode == LevelsManager.GameMode.Normal)
        {
            int challengeModeUnlockLevel = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Challenge].levelToUnlock;
            // The check is an equality, so the unlock runs only on the exact level, never on later
            // ones.
            bool challengeModeUnlocked = nbLevels - 1 == challengeModeUnlockLevel;
            if (challengeModeUnlocked)
            {
                canShowCustomPopup = false;
                MarkChallengeUnlocked();
                middlePlayButton.SetActive(false);
                rightPlayButton.SetActive(false);
                shopButton.SetActive(false);
                shopButtonNoCrossPromo.SetActive(false);

                // All end-screen buttons were hidden above, so the screen goes home by itself
                // after one second.
                Sequence.Create()
                    .AddDelay(1f)
                    .AddAction(GameManager.Instance.uiManager.GoToHome)
                    .Run();
            }
            int raceModeUnlockLevel = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Race].levelToUnlock;
            bool raceModeUnlocked = nbLevels - 1 == raceModeUnlockLevel;
            if (raceModeUnlocked)
            {
                canShowCustomPopup = false;
                MarkRaceUnlocked();
                middlePlayButton.SetActive(false);
                rightPlayButton.SetActive(false);
                shopButton.SetActive(false);
                shopButtonNoCrossPromo.SetActive(false);

                Sequence.Create()
                    .AddDelay(1f)
                    .AddAction(GameManager.Instance.uiManager.GoToHome)
                    .Run();
            }
            GameManager.Instance.achievementManager.SendLevelAchievement(nbLevels - 1, true)
                .Then(sendAchievementThen)
                .Catch(err =>
                {
                    Debug.LogWarning("Achievement: " + err);
                    if (canShowCustomPopup)
                    {
                        ShowRandomPopup();
                    }
                });
        }
        else if (currentMode == LevelsManager.GameMode.Challenge)
        {
            GameManager.Instance.achievementManager.SendChallengeAchievement(nbLevels - 1, true)
                .Then(sendAchievementThen)
                .Catch(err =>
                {
                    Debug.LogWarning("Challenge Achievement: " + err);
                    if (canShowCustomPopup)
                    {
                        ShowRandomPopup();
                    }
                });
        }
        else if (currentMode == LevelsManager.GameMode.Race)
        {
            x2MedalsButton.SetActive(true);
            // Zero-based, to match podium row indexes.
            int myRank = RaceGhostsManager.Instance.myRank - 1;
            GameManager.Instance.achievementManager.GetNbMedals()
                .Then(medals =>
                {
                    nbMedalsText.text = medals.ToString();
                    int earnedMedals = RaceGhostsManager.Instance.medalsEarned[Mathf.Min(myRank, RaceGhostsManager.Instance.medalsEarned.Length - 1)];
                    if (GameManager.Instance.adsManager.hasNoAds)
                    {
                        earnedMedals *= 2;
                    }

                    // Set 0.2 s after the count-up ends. The achievement callbacks wait on it, so
                    // reward or random popups appear only after the medal animation.
                    bool animationDone = false;

                    // Timeline: 2.5 s delay, the flying medals, a 1 s delay, a 0.5 s count-up,
                    // then 0.2 s.
                    Sequence.Create()
                        .AddDelay(2.5f)
                        .AddAction(() =>
                        {
                            collectedMoneyAnimator.Animate(RaceEndGameRankNbMedalsImages[myRank].rectTransform, nbMedalsImage.rectTransform, earnedMedals);
                        })
                        .AddDelay(1f)
                        .AddAction(() =>
                        {
                            Extensions.CountTo(medals, medals + earnedMedals, 0.5f, val =>
                            {
                                nbMedalsText.text = val.ToString();
                            }, () =>
                            {
                                Sequence.Create()
                                    .AddDelay(0.2f)
                                    .AddAction(() =>
                                    {
                                        animationDone = true;
                                    })
                                    .Run();
                            });
                        })
                        .Run();
                    // The new total is sent at once; only the popups that follow wait for the
                    // animation.
                    GameManager.Instance.achievementManager.SendMedalsAchievement(medals + earnedMedals, true)
                        .Then(l =>
                        {
                            this.Wait(() => animationDone, () => sendAchievementThen.Invoke(l));
                        })
                        .Catch(err =>
                        {
                            this.Wait(() => animationDone, () =>
                            {
                                Debug.LogWarning("Challenge Achievement: " + err);
                                if (canShowCustomPopup)
                                {
                                    ShowRandomPopup();
                                }
                            });
                        });
                })
                .Catch(err =>
                {
                    Debug.LogWarning("Race Medals: " + err);
                    if (canShowCustomPopup)
                    {
                        ShowRandomPopup();
                    }
                })
            ;
        }
    }

    public void GoToShop()
    {
        shopCanvas.SetActive(true);
        inGameCanvas.SetActive(false);
        endGameCanvas.SetActive(false);
        mainMenuCanvas.SetActive(false);
    }

    public void GoToHome()
    {
        shopCanvas.SetActive(false);
        inGameCanvas.SetActive(false);
        endGameCanvas.SetActive(false);
        mainMenuCanvas.SetActive(true);
        GameManager.Instance.GoHome();
    }

    public void ResetProgressBar(bool resetVars = false)
    {
        progressBar.fillAmount = 0f;
        if (!resetVars) { return; }
        playerTransform = PlayerController.player.transform;
        GameObject finish = GameObject.Find("Finish");
        if (finish == null)
        {
            finish = GameObject.Find("ForceFinish");
        }
        finishTransform = finish.transform;
        // Progress ends at the finish sprite's left edge: half its width is taken off its centre
        // x.
        finishRendSizeX = finishTransform.GetComponent<SpriteRenderer>().size.x / 2;
        spawnPos = playerTransform.GetComponent<PlayerController>().startingPos;
        // Example: a finish at x 100 with width 4 and a spawn at x 10 give posDiff 88.
        posDiff = (finishTransform.position.x - finishRendSizeX) - spawnPos.x;
    }

    public float GetPercentageOfProgressBar()
    {
        float diff = playerTransform.position.x - spawnPos.x;
        // Clamped to 0..1. With the example above, a player at x 54 gives 0.5.
        return Mathf.Max(0f, Mathf.Min(1f, diff / posDiff));
    }

    public void StartGame(LevelsManager.GameMode mode = LevelsManager.GameMode.Normal)
    {
        GameManager.Instance.levelManager.SetMode(mode);
        inGameCanvas.SetActive(true);
        endGameCanvas.SetActive(false);
        pauseCanvas.SetActive(false);
        mainMenuCanvas.SetActive(false);
        shopCanvas.SetActive(false);

        GameManager.Instance.levelManager.SubLoadLevel(mode);
    }

    private void Update()
    {
        if (updateProgressBar && inGameCanvas.activeInHierarchy && playerTransform != null && finishTransform != null)
        {
            float percentage = GetPercentageOfProgressBar();
            // Max keeps the bar from going back when the player moves left; only ResetProgressBar
            // sets it back to 0.
            progressBar.fillAmount = Mathf.Max(progressBar.fillAmount, percentage);
        }

        // Escape acts as back: it toggles pause in game, leaves the end screen after the end-game
        // display, leaves the shop, and otherwise quits.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (inGameCanvas.activeInHierarchy)
            {
                if (!pauseCanvas.activeInHierarchy)
                {
                    GameManager.Instance.Pause();
                    pauseCanvas.SetActive(true);
                    pauseButton.SetActive(false);
                }
                else
                {
                    GameManager.Instance.UnPause();
                    pauseCanvas.SetActive(false);
                    pauseButton.SetActive(true);
                }
            }
            else if (endGameCanvas.activeInHierarchy)
            {
                Action OnDisplayCompleted = () =>
                {
                    inGameCanvas.SetActive(false);
                    pauseCanvas.SetActive(false);
                    endGameCanvas.SetActive(false);
                    mainMenuCanvas.SetActive(true);
                    shopCanvas.SetActive(false);
                };

                // Both outcomes of the display continue to the main menu, so a failed display
                // still lets the player leave.
                GameManager.Instance.adsManager.ShowEndGameDisplay()
                    .Then(b => { OnDisplayCompleted(); })
                    .Catch(err => { OnDisplayCompleted(); });
            }
            else if (shopCanvas.activeInHierarchy)
            {
                inGameCanvas.SetActive(false);
                pauseCanvas.SetActive(false);
                endGameCanvas.SetActive(false);
                mainMenuCanvas.SetActive(true);
                shopCanvas.SetActive(false);
            }
            else
            {
                Application.Quit();
            }
        }
    }

    public void ShowSkipButton()
    {
        if (skipButtonAnimator != null)
        {
            skipButtonAnimator.SetBool(skipButtonShowKey, true);
        }
    }

    public void HideSkipButton()
    {
        if (skipButtonAnimator != null)
        {
            skipButtonAnimator.SetBool(skipButtonShowKey, false);
        }
    }

    public void RestoreSkipButton()
    {
        if (skipButtonAnimator == null || skipButtonAnimator.gameObject.IsDestroyed()) { return; }

        var playerController = GameObject.FindObjectOfType<PlayerController>();
        if (playerController == null) { return; }
        // The skip button shows only once the player has died at least nbOfDeathBeforeSkip times.
        bool showSkipButton = playerController.deathCount >= playerController.nbOfDeathBeforeSkip;
        skipButtonAnimator.gameObject.SetActive(true);

        if (showSkipButton)
        {
            Sequence.Create()
                .AddFrameDelay(1)
                .AddAction(ShowSkipButton)
                .Run();
        }
    }

    public void ToggleSettingsButtons()
    {
        foreach (var settingsButton in SettingsButtons)
        {
            if (settingsButton == null || settingsButton.IsDestroyed())
                continue;
            // Each button flips on its own state, so buttons that start in different states stay
            // opposite.
            settingsButton.SetActive(!settingsButton.activeSelf);
        }
    }

    public void UpdateChallengeUI()
    {
        var targetMode = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Challenge];

        // The checks run in this order: locked takes priority over finished, and finished over
        // new.
        if (!targetMode.isUnlocked())
        {
            SetChallengeLocked();
        }
        else if (targetMode.isFinished())
        {
            SetChallengeFinished();
        }
        else
        {
            MarkChallengeNew();
        }
    }

    private void SetChallengeLocked(bool locked = true)
    {
        if (ChallengeModeUnlockAnimator != null)
        {
            ChallengeModeUnlockAnimator.enabled = false;
        }
        if (locked)
        {
            ChallengeModeNewImg.SetActive(false);
        }
        ChallengeModeLocked.SetActive(locked);
        ChallengeModeFinished.SetActive(false);
        ChallengeLockedLevelText.text = "LEVEL " + GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Challenge].levelToUnlock;
    }

    public void MarkChallengeUnlocked()
    {
        if (ChallengeModeUnlockAnimator != null)
        {
            ChallengeModeUnlockAnimator.enabled = true;
        }
    }

    private void MarkChallengeNew()
    {
        // The New badge shows only while the mode is on its first level, and in that case the lock
        // is also cleared.
        bool onFirstLevel = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Challenge].GetCurrentLevel() <= 1;
        ChallengeModeNewImg.SetActive(onFirstLevel);
        if (onFirstLevel)
        {
            SetChallengeLocked(false);
        }
    }

    private void SetChallengeFinished()
    {
        if (ChallengeModeUnlockAnimator != null)
        {
            ChallengeModeUnlockAnimator.enabled = false;
        }
        ChallengeModeNewImg.SetActive(false);
        ChallengeModeLocked.SetActive(false);

        ChallengeModeFinished.SetActive(true);
        // Shown as "20 / 20" for 20 challenge level definitions.
        int nbLevel = GameManager.Instance.levelManager.patternManagers[LevelsManager.GameMode.Challenge].settings.LevelDefinitions.Count;
        ChallengeFinishedLevelText.text = nbLevel + " / " + nbLevel;
    }

    public void UpdateRaceUI()
    {
        var targetMode = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Race];

        if (!targetMode.isUnlocked())
        {
            SetRaceLocked();
        }
        else
        {
            MarkRaceNew();
        }
    }

    private void SetRaceLocked(bool locked = true)
    {
        if (RaceModeUnlockAnimator != null)
        {
            RaceModeUnlockAnimator.enabled = false;
        }
        if (locked)
        {
            RaceModeNewImg.SetActive(false);
        }
        RaceModeLocked.SetActive(locked);
        RaceLockedLevelText.text = "LEVEL " + GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Race].levelToUnlock;
    }

    public void MarkRaceUnlocked()
    {
        if (RaceModeUnlockAnimator != null)
        {
            RaceModeUnlockAnimator.enabled = true;
        }
    }

    private void MarkRaceNew()
    {
        bool onFirstLevel = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Race].GetCurrentLevel() <= 1;
        RaceModeNewImg.SetActive(onFirstLevel);
        if (onFirstLevel)
        {
            SetRaceLocked(false);
        }
    }

    private void ShowRandomPopup()
    {
        // The integer Range excludes 999, so 500 of the 999 values are even. The rewarded popup is
        // therefore picked slightly more often than the no-ads popup.
        int rand = UnityEngine.Random.Range(0, 999);
        if (rand % 2 == 0)
        {
            RewardedSkinPopupManager.Instance.ShowRandomRewarded();
        }
        else
        {
            NoAdsPopupManager.Instance.ShowNoAds();
        }
    }
}
