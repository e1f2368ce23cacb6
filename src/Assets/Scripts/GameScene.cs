using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.GameTools.PatternSpawner;
using Com.LuisPedroFonseca.ProCamera2D;
using Newtonsoft.Json.Linq;
using NitroDrift;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// The game's scene, as Unity would load it: every object and component, the values the inspector holds
/// and the onClick of each button. The levels come from Resources/Levels.json, the ghosts from Resources/GhostSaver.json.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Key under which Register hands Build to SceneManager.
    /// </summary>
    public const string Name = "Game";

    /// <summary>
    /// BuildShop makes one PlayerSkinScriptable per id, in this order, named after the id. There
    /// are twelve ids, which equals the top skins-unlocked achievement threshold below.
    /// </summary>
    public static readonly string[] SkinIds = { "basic", "ninja", "pirate", "robot", "zombie", "alien", "knight", "wizard", "viking", "samurai", "king", "queen" };

    /// <summary>
    /// Unity calls this static method by itself at startup, so no object in any scene is needed to
    /// register the scene.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Register()
    {
        SceneManager.AddScene(Name, Build);
    }

    /// <summary>
    /// Order matters. BuildPlayer must run before BuildUI, which turns playerController.ForceFinish
    /// into a listener, and that throws if playerController is still null. BuildLevels needs the
    /// camera boundaries built first.
    /// </summary>
    static void Build()
    {
        var managers = new GameObject("GameManager");
        var game = managers.AddComponent<GameManager>();
        game.modeManager = managers.AddComponent<ModeManager>();
        game.levelManager = managers.AddComponent<LevelsManager>();
        game.colorChanger = managers.AddComponent<ColorChanger>();
        game.uiManager = managers.AddComponent<UIManager>();
        game.shopManager = managers.AddComponent<ShopManager>();
        game.adsManager = managers.AddComponent<AdsManager>();
        game.achievementManager = managers.AddComponent<AchievementManager>();
        game.analyticsManager = managers.AddComponent<AnalyticsManager>();
        game.patcher = managers.AddComponent<Patcher>();
        var race = managers.AddComponent<RaceGhostsManager>();
        var gameCenter = managers.AddComponent<GameCenterManager>();

        var cameraObject = new GameObject("Main Camera");
        cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<ProCamera2D>();
        cameraObject.AddComponent<ProCamera2DForwardFocus>();
        var boundaries = cameraObject.AddComponent<CameraBoundariesSetter>();
        // The numeric boundaries sit on the camera object itself. LevelsManager calls the setter
        // after each level spawns.
        boundaries.bounds = cameraObject.AddComponent<ProCamera2DNumericBoundaries>();

        BuildLevels(game.modeManager, game.levelManager, boundaries);
        // Loaded once and shared by the player's ghost controller and the race manager.
        // Resources.Load returns null when the asset is missing, and both would then hold null.
        var ghostSaver = Resources.Load<GhostSaver>("GhostSaver");
        game.levelManager.playerController = BuildPlayer(ghostSaver);

        game.colorChanger.NbLevelsToChange = 5;
        game.colorChanger.colors = new[] { new Color(0.36f, 0.72f, 0.93f), new Color(0.95f, 0.55f, 0.36f), new Color(0.55f, 0.85f, 0.45f), new Color(0.75f, 0.5f, 0.9f) };
        game.colorChanger.background = Node("Background", null).AddComponent<Image>();

        race.saver = ghostSaver;
        // The podium in BuildEndGame has three ranks: the player plus these two opponents.
        // medalsEarned also has three entries, so change them together.
        race.nbOpponents = 2;
        race.medalsEarned = new[] { 10, 5, 2 };
        race.difficultiesWeightThreshold = 20;
        // One row of weights per entry, each over all four difficulties. Every row sums to 10,
        // e.g. 6+3+1+0 and 0+1+3+6.
        race.difficultiesWeightList = new List<Dictionary<GhostDifficulty, int>>
        {
            Weights(6, 3, 1, 0),
            Weights(2, 4, 3, 1),
            Weights(1, 2, 4, 3),
            Weights(0, 1, 3, 6),
        };
        race.rewardedMultipliers = new List<int> { 2, 3, 4, 5 };

        // All three threshold lists are ascending.
        gameCenter.levelsAchievementThresholds = new[] { 1, 2, 5, 10, 25, 50 };
        // The top value, 12, equals SkinIds.Length.
        gameCenter.skinsUnlockedAchievementsThresholds = new[] { 3, 6, 12 };
        gameCenter.medalsEarnedAchievementsThresholds = new[] { 20, 100, 500 };

        var ads = game.adsManager;
        ads.minDelayBetweenInterstials = 10;
        ads.maxDelayBetweenInterstials = 30;
        ads.nbGamesBetweenInterstitials = 1;
        ads.displays = new[] { DisplayType.NoAds, DisplayType.PopupRate, DisplayType.Interstitial, DisplayType.Interstitial };

        // The four ad-unit fields are private, so Inspector sets them by reflection. The strings
        // must match the field names exactly, or GetField finds nothing and SetValue throws. Only
        // the Android sets are active.
        var mopub = new GameObject("MoPub").AddComponent<MoPubProvider>();
        Inspector(mopub, "androidPhone", AdUnits(true, "phone"));
        Inspector(mopub, "androidTablet", AdUnits(true, "tablet"));
        Inspector(mopub, "iPhone", AdUnits(false, "iphone"));
        Inspector(mopub, "iPad", AdUnits(false, "ipad"));

        // The UI comes last because it reads the managers, the player and the race and game center
        // components set up above.
        BuildUI(game, race, gameCenter);
    }

    /// <summary>
    /// Every difficulty gets a key, zero weights included, so a lookup by any GhostDifficulty finds
    /// an entry.
    /// </summary>
    static Dictionary<GhostDifficulty, int> Weights(int beginner, int amateur, int good, int pro)
    {
        return new Dictionary<GhostDifficulty, int>
        {
            { GhostDifficulty.Beginner, beginner }, { GhostDifficulty.Amateur, amateur }, { GhostDifficulty.Good, good }, { GhostDifficulty.Pro, pro },
        };
    }

    /// <summary>
    /// One id per ad kind. MoPubProvider reads only index 0 of each array, and it also uses
    /// interstitialIds[0] as the SDK's init ad unit.
    /// </summary>
    static MoPubPlateformIds AdUnits(bool active, string device)
    {
        return new MoPubPlateformIds
        {
            isActive = active,
            bannerIds = new[] { "grap1-banner-" + device },
            interstitialIds = new[] { "grap1-interstitial-" + device },
            rewardedIds = new[] { "grap1-rewarded-" + device },
        };
    }

    /// <summary>
    /// The pattern prefabs and each mode's spawner with its level definitions.
    /// </summary>
    static void BuildLevels(ModeManager modes, LevelsManager levels, CameraBoundariesSetter boundaries)
    {
        // Levels.json holds "patterns" (name to element list) and one array per GameMode name.
        // Each of those is a list of levels, and each level is a list of pattern names.
        var data = JObject.Parse(Resources.Load<TextAsset>("Levels").text);
        var prefabs = new Dictionary<string, PatternController>();
        // Patterns are built first because the levels refer to them by name.
        foreach (var pattern in (JObject)data["patterns"])
        {
            // One prefab per pattern name, shared by every level that lists it.
            prefabs[pattern.Key] = Host.AsPrefab(BuildPattern(pattern.Key, (JArray)pattern.Value));
        }

        levels.cameraBoundariesSetter = boundaries;
        // One spawner per enum member, so a new GameMode needs its own array in Levels.json.
        foreach (LevelsManager.GameMode mode in System.Enum.GetValues(typeof(LevelsManager.GameMode)))
        {
            var spawner = new GameObject(mode + "Levels").AddComponent<PatternSpawnerManager>();
            spawner.settings = ScriptableObject.CreateInstance<PatternSpawnerSettings>();
            // A mode with no key in the file casts to null here, and the foreach throws.
            foreach (JArray level in (JArray)data[mode.ToString()])
            {
                var definition = new LevelDefinition();
                // A pattern name missing from "patterns" throws KeyNotFoundException.
                definition.Patterns.AddRange(level.Select(p => prefabs[(string)p]));
                spawner.settings.LevelDefinitions.Add(definition);
            }
            levels.patternManagers[mode] = spawner;
            modes.unlockModes[mode] = new ModeEnabler { mode = mode, inMode = LevelsManager.GameMode.Normal, patternSpawner = spawner };
        }
        // Normal keeps the default levelToUnlock; only these two modes are set.
        modes.unlockModes[LevelsManager.GameMode.Challenge].levelToUnlock = 3;
        modes.unlockModes[LevelsManager.GameMode.Race].levelToUnlock = 5;
        // Read after the loop, once the challenge spawner holds every challenge level.
        levels.nbChallengeLevels = levels.patternManagers[LevelsManager.GameMode.Challenge].settings.LevelDefinitions.Count;
    }

    /// <summary>
    /// A pattern from its elements: [kind, x, y] (a Target may add the x, y of each further point of its path).
    /// </summary>
    static PatternController BuildPattern(string name, JArray elements)
    {
        var root = new GameObject(name);
        var pattern = root.AddComponent<PatternBehavior>();
        foreach (JArray element in elements)
        {
            string kind = (string)element[0];
            // Each child is named after its kind. LevelsManager finds spawn points by the name
            // "SpawnPoint", so this spelling must match spawnPointName. Kinds outside the switch
            // still become an empty child at that position.
            var item = new GameObject(kind);
            item.transform.SetParent(root.transform, false);
            item.transform.localPosition = new Vector3((float)element[1], (float)element[2]);
            switch (kind)
            {
                case "End":
                    pattern.EndObject = item.transform;
                    break;
                case "Finish":
                    item.AddComponent<SpriteRenderer>().size = new Vector2(2, 10);
                    item.AddComponent<FinishScript>();
                    break;
                case "SpawnPoint":
                    // LevelsManager looks up "Countdown" and then "Count" by these names, both to
                    // start a race and to hide the countdowns.
                    var countdown = Node("Countdown", item.transform);
                    countdown.AddComponent<Canvas>();
                    Label("Count", countdown.transform);
                    break;
                case "Target":
                    BuildTarget(item, element);
                    break;
            }
        }
        return pattern;
    }

    /// <summary>
    /// A three-entry element is a still target. Longer ones get a mover whose path starts at the
    /// target's own position and adds one point per x, y pair from index 3. An odd last value is
    /// dropped, e.g. [Target,0,0,2,3,4] gives (0,0),(2,3).
    /// </summary>
    static void BuildTarget(GameObject item, JArray element)
    {
        item.AddComponent<SpriteRenderer>();
        item.AddComponent<Animator>();
        var halo = new GameObject("Halo");
        halo.transform.SetParent(item.transform, false);
        halo.AddComponent<SpriteRenderer>();
        halo.AddComponent<HaloAppearManager>();
        // The halo starts hidden.
        halo.SetActive(false);
        item.AddComponent<Target>().halo = halo;
        if (element.Count <= 3) { return; }

        // Kinematic, so gravity and collisions don't move it; only the mover does.
        item.AddComponent<Rigidbody2D>().isKinematic = true;
        var mover = item.AddComponent<TargetMover>();
        mover.waitForHook = true;
        mover.speed = 1.5f;
        mover.pathsPositions.Add(PathPoint(item, item.transform.localPosition));
        for (int i = 3; i + 1 < element.Count; i += 2)
        {
            mover.pathsPositions.Add(PathPoint(item, new Vector3((float)element[i], (float)element[i + 1])));
        }
    }

    /// <summary>
    /// Path points are siblings of the target under the pattern root, so they stay put while the
    /// target moves. The name uses the root's child count before adding, e.g. "Path4" and then
    /// "Path5".
    /// </summary>
    static Transform PathPoint(GameObject target, Vector3 localPosition)
    {
        var point = new GameObject("Path" + target.transform.parent.childCount);
        point.transform.SetParent(target.transform.parent, false);
        point.transform.localPosition = localPosition;
        return point.transform;
    }

    static PlayerController BuildPlayer(GhostSaver ghostSaver)
    {
        var playerObject = new GameObject("Player");
        // Deactivated before any component is added. Unity defers Awake and OnEnable on an
        // inactive object, so they run only after the fields below are set.
        playerObject.SetActive(false);
        playerObject.AddComponent<Rigidbody2D>();
        var renderer = playerObject.AddComponent<SpriteRenderer>();
        var animator = playerObject.AddComponent<Animator>();
        var ghostable = playerObject.AddComponent<Ghostable2D>();
        var player = playerObject.AddComponent<PlayerController>();
        var animation = playerObject.AddComponent<PlayerAnimationController>();
        animation.animator = animator;
        animation.renderer = renderer;
        var ghost = playerObject.AddComponent<PlayerGhostController>();
        ghost.controller = player;
        ghost.ghostSaver = ghostSaver;
        // White at half alpha.
        ghost.GhostColor = new Color(1, 1, 1, 0.5f);
        // Only the player's own Ghostable2D is recorded.
        ghost.objectsToGhost = new[] { ghostable };
        return player;
    }

    static void BuildUI(GameManager game, RaceGhostsManager race, GameCenterManager gameCenter)
    {
        var ui = game.uiManager;
        var shop = game.shopManager;
        var ads = game.adsManager;

        // The splash gets its SplashManager at the very end, once the main menu exists.
        var splash = MakeCanvas("Splash");
        Label("SplashText", splash.transform, "STICKMAN HOOK");

        var menu = MakeCanvas("MainMenu");
        ui.mainMenuCanvas = menu;
        menu.AddComponent<MenuViewer>().MenuName = "MainMenu";
        menu.AddComponent<MainMenuEnabler>();
        var title = Node("TitleImage", menu.transform);
        title.AddComponent<Image>();
        title.AddComponent<ImageShadow>().offsetY = -0.1f;
        Label("Title", menu.transform, "STICKMAN HOOK");
        Label("Level", menu.transform).gameObject.AddComponent<LevelNumberTextInit>();
        Tap("Play", menu.transform, () => ui.StartGame(LevelsManager.GameMode.Normal));

        var challenge = Tap("Challenge", menu.transform, () => ui.StartGame(LevelsManager.GameMode.Challenge)).gameObject;
        ui.ChallengeModeUnlockAnimator = challenge.AddComponent<Animator>();
        ui.ChallengeModeLocked = Tap("ChallengeLocked", challenge.transform, null, false).gameObject;
        ui.ChallengeLockedLevelText = Label("ChallengeLockedLevel", ui.ChallengeModeLocked.transform);
        ui.ChallengeModeNewImg = Label("ChallengeNew", challenge.transform, "NEW").gameObject;
        ui.ChallengeModeNewImg.SetActive(false);
        ui.ChallengeModeFinished = Node("ChallengeFinished", challenge.transform, false);
        ui.ChallengeFinishedLevelText = Label("ChallengeFinishedLevel", ui.ChallengeModeFinished.transform);

        var raceButton = Tap("Race", menu.transform, () => ui.StartGame(LevelsManager.GameMode.Race)).gameObject;
        ui.RaceModeUnlockAnimator = raceButton.AddComponent<Animator>();
        ui.RaceModeLocked = Tap("RaceLocked", raceButton.transform, null, false).gameObject;
        ui.RaceLockedLevelText = Label("RaceLockedLevel", ui.RaceModeLocked.transform);
        ui.RaceModeNewImg = Label("RaceNew", raceButton.transform, "NEW").gameObject;
        ui.RaceModeNewImg.SetActive(false);

        var shopButton = Tap("Shop", menu.transform, ui.GoToShop);
        shop.nbUnlockedText = TmpLabel("ShopSkins", shopButton.transform);
        // Kept for ads.noAdsButtons below.
        var noAds = Tap("NoAds", menu.transform, ads.buyNoAdsNoPromise).gameObject;
        Tap("Leaderboards", menu.transform, gameCenter.ShowLeaderBoards);
        Tap("Settings", menu.transform, ui.ToggleSettingsButtons);
        var restore = Tap("Restore", menu.transform, ads.RestorePurchasesNoPromise, false).gameObject;
        Platforms(restore, true, true);
        // Clicking opens the console, and ConsoleDisplayerText's activation event calls back into
        // its own Activate.
        var openConsole = Tap("OpenConsole", menu.transform, null, false);
        openConsole.gameObject.AddComponent<TextMeshProUGUI>();
        var console = openConsole.gameObject.AddComponent<ConsoleDisplayerText>();
        openConsole.onClick.AddListener(console.OpenConsole);
        console.OnActivateConsoleEvent.AddListener(console.Activate);
        // All four were created inactive.
        ui.SettingsButtons = new[]
        {
            restore,
            Tap("Rate", menu.transform, () => ads.ShowRatePopup(null, true), false).gameObject,
            Tap("GDPR", menu.transform, ads.ShowGDPRPopup, false).gameObject,
            openConsole.gameObject,
        };
        // Tablets only, while Restore above shows on both.
        Platforms(Label("TabletBadge", menu.transform, "TABLET EDITION").gameObject, true, false);

        var inGame = MakeCanvas("InGame");
        ui.inGameCanvas = inGame;
        Label("InGameLevel", inGame.transform).gameObject.AddComponent<LevelNumberTextInit>();
        ui.progressBar = Node("ProgressBar", inGame.transform).AddComponent<Image>();
        ui.progressBar.fillAmount = 0f;
        ui.leftArrowImg = Node("LeftArrow", inGame.transform).AddComponent<Image>();
        ui.rightArrowImg = Node("RightArrow", inGame.transform).AddComponent<Image>();
        ui.pauseButton = Node("PauseButton", inGame.transform);
        ui.pauseButton.AddComponent<Image>();
        // Reads the player built in Build, so BuildPlayer must have run.
        var skip = Tap("Skip", inGame.transform, game.levelManager.playerController.ForceFinish, false).gameObject;
        ui.skipButtonAnimator = skip.AddComponent<Animator>();
        ui.RacePlayerFinishedText = TmpLabel("RaceFinishers", inGame.transform);
        ui.RacePlayerFinishedText.gameObject.SetActive(false);
        ui.pauseCanvas = Node("Pause", inGame.transform);
        ui.pauseCanvas.AddComponent<Canvas>();
        Label("Paused", ui.pauseCanvas.transform, "PAUSED");
        Tap("Home", ui.pauseCanvas.transform, ui.GoToHome);

        BuildEndGame(game, race);
        BuildShop(game);

        ui.LoadingInAppCanvas = MakeCanvas("Loading", false);
        TmpLabel("LoadingText", ui.LoadingInAppCanvas.transform, "LOADING").gameObject.AddComponent<TextLoadingAnimation>();

        ads.AdsTimePopup = MakeCanvas("AdsTime", false);
        Label("AdsTimeText", ads.AdsTimePopup.transform, "AN AD IS COMING");
        Tap("AdsTimeSkip", ads.AdsTimePopup.transform, ads.OnAdsTimeButtonClicked);
        ads.noAdsButtons = new[] { noAds };

        BuildPopups(game, gameCenter);

        splash.AddComponent<SplashManager>().mainMenu = menu;
    }

    static void BuildEndGame(GameManager game, RaceGhostsManager race)
    {
        var ui = game.uiManager;
        var endGame = MakeCanvas("EndGame");
        ui.endGameCanvas = endGame;
        endGame.AddComponent<MenuViewer>().MenuName = "EndGame";
        ui.levelClearedText = TmpLabel("LevelCleared", endGame.transform, "LEVEL CLEARED");
        ui.standardEndGameHolder = Node("Standard", endGame.transform);
        ui.endText = TmpLabel("EndText", ui.standardEndGameHolder.transform);
        game.shopManager.endGameAnimator = Node("SkinDance", ui.standardEndGameHolder.transform).AddComponent<Animator>();

        ui.raceEndGameHolder = Node("Podium", endGame.transform, false);
        var podium = ui.raceEndGameHolder.transform;
        // Three ranks. Index i fills the same rank in all four arrays.
        ui.RaceEndGameRankNames = new TextMeshProUGUI[3];
        ui.RaceEndGameRankNbMedalsTexts = new TextMeshProUGUI[3];
        ui.RaceEndGameRankNbMedalsImages = new Image[3];
        ui.RaceEndGameFinishDances = new Animator[3];
        for (int i = 0; i < 3; i++)
        {
            var rank = Node("Rank" + (i + 1), podium);
            rank.AddComponent<Animator>();
            Node("BGBorder", rank.transform, false).AddComponent<Image>().color = new Color(1f, 0.8f, 0.2f);
            ui.RaceEndGameRankNames[i] = TmpLabel("Name" + (i + 1), rank.transform);
            ui.RaceEndGameRankNbMedalsTexts[i] = TmpLabel("Medals" + (i + 1), rank.transform);
            ui.RaceEndGameRankNbMedalsImages[i] = Node("MedalIcon" + (i + 1), rank.transform).AddComponent<Image>();
            ui.RaceEndGameFinishDances[i] = Node("Dance" + (i + 1), rank.transform).AddComponent<Animator>();
        }
        // One delay per podium rank, 0.5 apart.
        ui.delayBetweenLinesAnimations = new[] { 0.5f, 1f, 1.5f };
        ui.nbMedalsText = TmpLabel("TotalMedals", podium);
        ui.nbMedalsImage = Node("TotalMedalsIcon", podium).AddComponent<Image>();
        ui.collectedMoneyAnimator = Node("Coins", podium).AddComponent<CollectedMoneyAnimator>();
        ui.collectedMoneyAnimator.coinPrefab = Host.AsPrefab(Node("Coin", null).AddComponent<Image>());
        // Declared first so the lambda captures the variable and reads the assigned button when
        // clicked.
        Button x2Medals = null;
        x2Medals = Tap("X2Medals", podium, () => race.x2Medals(x2Medals.transform));
        ui.x2MedalsButton = x2Medals.gameObject;
        RewardedLoader(x2Medals);

        ui.crossPromoObj = Node("CrossPromo", endGame.transform);
        ui.crossPromoVideoObj = Node("CrossPromoVideo", ui.crossPromoObj.transform, false);
        // Reads gameMode when clicked, not when built, so Next starts whatever mode was last set.
        // Both Next buttons share this action.
        UnityAction next = () => ui.StartGame(game.levelManager.gameMode);
        ui.middlePlayButton = Tap("Next", endGame.transform, next).gameObject;
        ui.rightPlayButton = Tap("Next", endGame.transform, next).gameObject;
        ui.shopButton = Tap("Shop", endGame.transform, ui.GoToShop).gameObject;
        ui.shopButtonNoCrossPromo = Tap("Shop", endGame.transform, ui.GoToShop).gameObject;
        Tap("Home", endGame.transform, ui.GoToHome);
    }

    static void BuildShop(GameManager game)
    {
        var ui = game.uiManager;
        var shop = game.shopManager;
        var shopCanvas = MakeCanvas("Shop", false);
        ui.shopCanvas = shopCanvas;
        shopCanvas.AddComponent<MenuViewer>().MenuName = "Shop";
        shop.titleText = Label("ShopTitle", shopCanvas.transform);
        shop.titleTextValues = new[] { "LEVELS", "REWARDED", "CHALLENGES", "RACE", "PREMIUM" };
        TmpLabel("SkinsCount", shopCanvas.transform).gameObject.AddComponent<NbSkinsDisplayer>();
        shop.levelText = Label("ShopLevel", shopCanvas.transform).gameObject.AddComponent<LevelNumberTextInit>();
        shop.descriptionText = TmpLabel("Description", shopCanvas.transform);
        shop.shopAnimator = Node("Preview", shopCanvas.transform).AddComponent<Animator>();

        var scroll = Node("Pages", shopCanvas.transform).AddComponent<HorizontalScrollSnap>();
        // Five pages, one per title. Each page index is cast to SkinType, so SkinType's first five
        // values must follow the title order and include Premium, or the Premium lookup below
        // throws KeyNotFoundException.
        scroll._screens = shop.titleTextValues.Length;
        scroll.OnSelectionPageChangedEvent.AddListener(shop.OnPageChange);
        shop.shopScrollView = scroll;
        shop.playerCellHolder = new Dictionary<SkinType, Transform>();
        for (int page = 0; page < scroll._screens; page++)
        {
            var type = (SkinType)page;
            shop.playerCellHolder[type] = Node(type + "Page", scroll.transform).transform;
            // A C# for loop shares one variable across iterations. Without this copy, every page
            // button would call ChangePage(5).
            int index = page;
            Tap("ShopPage" + page, shopCanvas.transform, () => scroll.ChangePage(index));
        }
        var price = Label("NoAdsPrice", shop.playerCellHolder[SkinType.Premium]).gameObject.AddComponent<InAppPurchasePriceTextSetter>();
        price.inAppBundle = AdsManager.noAdsBundle;
        Tap("Home", shopCanvas.transform, ui.GoToHome);
        ui.shopScrollViewBlockerButton = Node("ScrollBlocker", shopCanvas.transform, false);
        ui.shopScrollViewBlockerButton.AddComponent<Image>();

        shop.playerCellPrefab = Host.AsPrefab(BuildCell());
        // One scriptable per SkinIds entry, in the same order.
        shop.SkinScriptables = SkinIds.Select(id =>
        {
            var skin = ScriptableObject.CreateInstance<PlayerSkinScriptable>();
            skin.name = id;
            return skin;
        }).ToList();
    }

    static PlayerCell BuildCell()
    {
        var root = Node("Cell", null);
        var cell = root.AddComponent<PlayerCell>();
        root.AddComponent<Button>().onClick.AddListener(cell.Select);
        var t = root.transform;
        cell.playerImg = Node("PlayerImage", t).AddComponent<Image>();
        cell.levelLockedObj = Node("LevelLocked", t, false);
        cell.levelUnlockText = Label("LevelUnlock", cell.levelLockedObj.transform);
        cell.adLockedObj = Node("AdLocked", t, false);
        cell.adBgImg = cell.adLockedObj.AddComponent<Image>();
        cell.adUnlockText = TmpLabel("AdsToWatch", cell.adLockedObj.transform);
        cell.noRewardedReadyColor = new Color(0.5f, 0.5f, 0.5f);
        cell.loader = Label("AdLoading", t, "AD LOADING").gameObject;
        cell.loader.SetActive(false);
        cell.challengeLockedObj = Node("ChallengeLocked", t, false);
        cell.challengeUnlockText = Label("ChallengeUnlock", cell.challengeLockedObj.transform);
        cell.raceLockedObj = Node("RaceLocked", t, false);
        cell.raceUnlockText = Label("MedalsToEarn", cell.raceLockedObj.transform);
        cell.premiumLockedObj = Label("Premium", t, "NO ADS").gameObject;
        cell.unlockedObj = Label("Unlocked", t, "OWNED").gameObject;
        cell.selectedObj = Label("Selected", t, "SELECTED").gameObject;
        cell.premiumLockedObj.SetActive(false);
        cell.unlockedObj.SetActive(false);
        cell.selectedObj.SetActive(false);
        return cell;
    }

    static void BuildPopups(GameManager game, GameCenterManager gameCenter)
    {
        var skinPopup = Popup<SkinPopupManager>("SkinPopup");
        Label("SkinPopupTitle", skinPopup.transform, "NEW SKIN UNLOCKED");
        skinPopup.img = Node("SkinImage", skinPopup.transform).AddComponent<Image>();
        Tap("SkinPopupShop", skinPopup.transform, skinPopup.GoToShop);
        Tap("SkinPopupNext", skinPopup.transform, skinPopup.KeepShowing);
        Tap("SkinPopupClose", skinPopup.transform, skinPopup.Hide);

        var rewardedPopup = Popup<RewardedSkinPopupManager>("RewardedPopup");
        Label("RewardedPopupTitle", rewardedPopup.transform, "WATCH ADS TO UNLOCK THIS SKIN");
        rewardedPopup.img = Node("SkinImage", rewardedPopup.transform).AddComponent<Image>();
        rewardedPopup.danceAnimator = Node("Dance", rewardedPopup.transform).AddComponent<Animator>();
        rewardedPopup.NbOfGamesToShow = 3;
        RewardedLoader(Tap("RewardedPopupWatch", rewardedPopup.transform, rewardedPopup.WatchRewarded));
        Tap("RewardedPopupClose", rewardedPopup.transform, rewardedPopup.Hide);

        var noAdsPopup = Popup<NoAdsPopupManager>("NoAdsPopup");
        Label("NoAdsPopupTitle", noAdsPopup.transform, "REMOVE ADS AND GET THE PREMIUM SKINS");
        Tap("NoAdsPopupBuy", noAdsPopup.transform, noAdsPopup.BuyNoAds);
        Tap("NoAdsPopupClose", noAdsPopup.transform, noAdsPopup.Hide);

        var gameCenterPopup = Popup<GameCenterPopupManager>("GameCenterPopup");
        gameCenterPopup.levelsScore = TmpLabel("LevelsScore", gameCenterPopup.transform, "LEVELS");
        gameCenterPopup.medalsScore = TmpLabel("MedalsScore", gameCenterPopup.transform, "MEDALS");
        Tap("LeaderboardLevels", gameCenterPopup.transform, () => gameCenter.ShowLeaderboard(true));
        Tap("LeaderboardMedals", gameCenterPopup.transform, () => gameCenter.ShowLeaderboard(false));
        Tap("Achievements", gameCenterPopup.transform, gameCenter.ShowAchievements);
        Tap("GameCenterClose", gameCenterPopup.transform, gameCenterPopup.Hide);
    }

    /// <summary>
    /// T must declare a public instance field named "animator", or GetField returns null and
    /// SetValue throws. The canvas is active, so T's Awake has already run before the field is set.
    /// </summary>
    static T Popup<T>(string name) where T : MonoBehaviour
    {
        var popup = MakeCanvas(name);
        var animator = popup.AddComponent<Animator>();
        var manager = popup.AddComponent<T>();
        typeof(T).GetField("animator").SetValue(manager, animator);
        return manager;
    }

    /// <summary>
    /// The button's interactable state follows the rewarded ad's ready and not-ready events.
    /// </summary>
    static void RewardedLoader(Button button)
    {
        var loader = button.gameObject.AddComponent<RewardedLoaderBehaviour>();
        loader.RewardedReady.AddListener(() => button.interactable = true);
        loader.RewardedNotReady.AddListener(() => button.interactable = false);
    }

    static void Platforms(GameObject target, bool tablets, bool phones)
    {
        var hidder = target.AddComponent<PlatformHidder>();
        hidder.showOnIOS = hidder.showOnAndroid = true;
        hidder.showOnTablets = tablets;
        hidder.showOnPhones = phones;
    }

    static GameObject Node(string name, Transform parent, bool active = true)
    {
        var node = new GameObject(name);
        // Adding a RectTransform to a fresh object replaces its Transform. Children are parented
        // without keeping world position, and the active state is set last.
        node.AddComponent<RectTransform>();
        if (parent != null)
        {
            node.transform.SetParent(parent, false);
        }
        node.SetActive(active);
        return node;
    }

    /// <summary>
    /// Canvases are roots. On an active object, each added component's Awake runs inside
    /// AddComponent, so fields assigned afterwards are not visible in Awake.
    /// </summary>
    static GameObject MakeCanvas(string name, bool active = true)
    {
        var canvas = Node(name, null, active);
        canvas.AddComponent<Canvas>();
        return canvas;
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        var label = Node(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static TextMeshProUGUI TmpLabel(string name, Transform parent, string text = "")
    {
        var label = Node(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// With a null onClick, the button gets no listener.
    /// </summary>
    static Button Tap(string name, Transform parent, UnityAction onClick, bool active = true)
    {
        var button = Node(name, parent, active).AddComponent<Button>();
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    /// <summary>
    /// An inspector value of a private [SerializeField] field.
    /// </summary>
    static void Inspector(object target, string field, object value)
    {
        // NonPublic lookup finds only fields declared on the target's own type, not private ones
        // of a base class. A miss returns null, and SetValue then throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
