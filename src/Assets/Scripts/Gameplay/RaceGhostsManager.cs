using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using RSG;
using TMPro;
using Sirenix.OdinInspector;
using AlreNor.Services.MetaGame.Shop;

public partial class RaceGhostsManager : SerializedSingleton<RaceGhostsManager>
{
	public GhostSaver saver;
	public int myRank { get; private set; }
	public List<Skin> podium { get; private set; }
	public int nbOpponents = 1;
	[Header("Medals earned")]
	public int[] medalsEarned;
	[Header("Difficulties' Weight")]
	public int difficultiesWeightThreshold = 200;
	public List<Dictionary<GhostDifficulty, int>> difficultiesWeightList;
	[Header("Rewarded Multiplier")]
	public List<int> rewardedMultipliers;
	private static string CurrentRewardedMultiplierKey = "CurrentRewardedMultiplierKey";
	[InfoBox("$notValidGhostsRecordedText", InfoMessageType.Info, "CheckIfValidGhostsRecorded")]
	[InfoBox("$notValidGhostsRecordedText", InfoMessageType.Error, "CheckIfValidGhostsRecordedFalse")]
	[PropertySpace(64)]
	public bool CheckIfValidGhost = false;

	private int level;
	private int playerSpawnPoint = 0;
	[ShowInInspector][ReadOnly]
	private List<GhostSave> opponentsSaves;
	private List<string> opponentsIds;
	private bool loadedReplays;
	private bool racing = false;
	private int finished = 0;
	private string notValidGhostsRecordedText;

	private string currentRaceKey;

	/// <summary>
	/// Returns the player's spawn point. In replay-recording mode it returns the fixed recording
	/// spawn point and loads no opponents.
	/// </summary>
	public int Init(int level)
	{
		if (saver.saveReplay)
			return saver.spawnPointToSave;

		GhostTool2D.instance.clearAllReplayingCache2D();
		loadedReplays = false;

		this.level = level;
		// Integer Random.Range excludes its upper bound, so the player takes one of nbOpponents+1
		// slots. With 3 opponents the range is 0 to 3.
		playerSpawnPoint = UnityEngine.Random.Range(0, nbOpponents + 1);
		getOpponents();

		return playerSpawnPoint;
	}

	private Text countText;

	/// <summary>
	/// Checks once per frame until every replay has loaded, then runs the countdown. The callback a
	/// runs at "GO".
	/// </summary>
	public void StartRace(Action a)
	{
		if (saver.saveReplay)
		{
			a();
			return;
		}

		if (!loadedReplays)
		{
			Sequence.Create().AddFrameDelay(1).AddAction(() => StartRace(a)).Run();
			return;
		}

		AnimateStartingUI(() => {
			podium = new List<Skin>();
			// Each race gets a fresh key. The delayed finish callbacks compare against it, so
			// timers left from an earlier race do nothing.
			currentRaceKey = Time.time.ToString();
			myRank = -1;
			opponentsIds = new List<string>();
			for (int i = 0; i < opponentsSaves.Count; ++i)
				opponentsIds.Add(GhostTool2D.instance.loadReplay(opponentsSaves[i].name));

			for (int i = 0; i < opponentsIds.Count; ++i)
			{
				var raceKey = currentRaceKey;
				var _id = opponentsIds[i];
				// Each ghost is reported as finished once its recorded duration has elapsed after
				// the replay starts.
				float duration = opponentsSaves[i].duration;
				Sequence.Create().AddDelay(duration).AddAction(() => { if (currentRaceKey != raceKey) return; OnFinish(_id); }).Run();

				GhostTool2D.instance.startReplaying(opponentsIds[i]);

				// The podium starts in sorted save order, and PlayerFinished later inserts the
				// player at its rank.
				podium.Add(GameManager.Instance.shopManager.GetSkinWithId(opponentsSaves[i].skin.name.ToLower()));
			}
			finished = 0;
			GameManager.Instance.uiManager.RacePlayerFinishedText.text = string.Empty;
			GameManager.Instance.uiManager.RacePlayerFinishedText.gameObject.SetActive(true);
			racing = true;

			a();
		});
	}

	public void PlayerFinished()
	{
		if (GameManager.Instance.levelManager.gameMode != LevelsManager.GameMode.Race
			|| saver.saveReplay)
			return;

		var text = GameManager.Instance.uiManager.RacePlayerFinishedText;
		// finished counts both ghosts and the player, so the player's rank is one more than the
		// number of ghosts already in.
		text.text += $"Me: {++finished}\n";

		myRank = finished;
		// The index finished-1 never exceeds the podium count, because the podium already holds
		// every opponent.
		podium.Insert(finished - 1, GameManager.Instance.shopManager.selected);

		var finishedText = finished.ToString();
		finishedText += finished == 1 ? "st" : finished == 2 ? "nd" : finished == 3 ? "rd" : "th";
		GameManager.Instance.uiManager.levelClearedText.text = finishedText;

	}

	public void StopRace()
	{
		GameManager.Instance.uiManager.RacePlayerFinishedText.text = string.Empty;
		GameManager.Instance.uiManager.RacePlayerFinishedText.gameObject.SetActive(false);
		racing = false;
		GhostTool2D.instance.StopAllReplays();
		// No race key is ever ".", so every pending finish timer is ignored from now on.
		currentRaceKey = ".";
		opponentsSaves = new List<GhostSave>();
	}

	public void SetupStartingUI(Vector2 playerPos, Text count)
	{
		if (saver.saveReplay) return;

		countText = count;

		count.text = "3";

		return;
	}


	public Dictionary<GhostDifficulty, int> GetWeightFromMedals()
	{
		var medals = GameManager.Instance.achievementManager.GetNbMedalsNoPromise();

		// Picks one weight table per threshold step of medals, clamped to the list. With a
		// threshold of 200, 0-199 medals use entry 0 and 450 uses entry 2. The list must hold at
		// least one entry.
		Dictionary<GhostDifficulty, int> weights = difficultiesWeightList[Mathf.Max(0,Mathf.Min(difficultiesWeightList.Count-1 ,medals / difficultiesWeightThreshold))];
		return weights;
	}

	int GetRewardedMultiplierIndex()
	{
		// -1 means no multiplier step has been taken yet.
		return (int)DataCache.GetValue(CurrentRewardedMultiplierKey, -1);
	}

	public int GetRewardedMultiplier()
	{
		int rewardedMultiplierIndex = GetRewardedMultiplierIndex();
		// The index is clamped. With {2,3,5}, an index of -1 gives 2 and an index of 7 gives 5.
		return rewardedMultipliers[Mathf.Clamp(rewardedMultiplierIndex, 0, rewardedMultipliers.Count - 1)];
	}

	public void IncrementRewardedMultiplier()
	{
		int rewardedMultiplierIndex = GetRewardedMultiplierIndex();
		DataCache.CacheValue(CurrentRewardedMultiplierKey, rewardedMultiplierIndex + 1);
	}

	public void ResetRewardedMultiplier()
	{
		DataCache.CacheValue(CurrentRewardedMultiplierKey, -1);
	}


	public void x2Medals(Transform t)
	{
		Action onSuccess = () => {
			GameManager.Instance.achievementManager.GetNbMedals().Then((medals) => {
				// This is the extra on top of the rank reward: base times (multiplier - 1). For
				// example, a base of 30 with multiplier 3 adds 60. Ranks past the array use its
				// last entry.
				var earned = medalsEarned [Mathf.Min (medalsEarned.Length-1, myRank - 1)] * (GetRewardedMultiplier () - 1);
				if (GameManager.Instance.adsManager.hasNoAds)
				{
					earned *= 2;
				}
				// The reset happens as soon as the reward is computed, so the next reward starts
				// again from the first multiplier.
				ResetRewardedMultiplier();

				// The unlock popups wait for this flag so they appear only after the counter and
				// button animations.
				bool animationDone = false;
				GameManager.Instance.uiManager.collectedMoneyAnimator.Animate (t, GameManager.Instance.uiManager.nbMedalsImage.rectTransform, earned);
				Sequence.Create()
					.AddDelay(1f)
					.AddAction(() => {
						var nbMedalsText = GameManager.Instance.uiManager.nbMedalsText;
						Extensions.CountTo(medals, medals + earned, .5f, (val) => { nbMedalsText.text = (val+""); }, () => {

								Sequence.Create().AddDelay(0.2f)
									.AddAction(() => {
										animationDone = true;

										var button = GameManager.Instance.uiManager.x2MedalsButton.GetComponent<RectTransform>();
										Extensions.CountTo(1f, 0f, 1f, (val) => { button.localScale = new Vector3(val, val, val); },
											() => {
												button.gameObject.SetActive(false);
												button.localScale = Vector3.one;
											}, AlreNor.Services.GameTools.Easings.EasingFunctions.BackEaseIn);
									}).Run();
							}, AlreNor.Services.GameTools.Easings.EasingFunctions.Linear);
					}).Run();
				

				GameManager.Instance.achievementManager.SendMedalsAchievement (medals + earned, false).Then((rewards) => { // always send update in case update has been missed in levelmanager.onmedalchanged
					Extensions.Wait(this, () => animationDone, () => {
						if (rewards != null && rewards.Count > 0)
						{
							var skins = new List<Skin>();
							foreach (ShopProduct r in rewards)
							{
								var product = r;
								r.AddQuantity(1, false).Then((i) => {
									GameManager.Instance.analyticsManager.SendUnlock(product);
									GameManager.Instance.shopManager.UpdateShopUI();
								});
								skins.Add(GameManager.Instance.shopManager.GetSkinWithId(r.ProductId));
							}
							SkinPopupManager.Instance.ShowUnlocks(skins);
						}
					});
				});
			});
		};

		// Nothing happens unless a rewarded ad is ready. Medals are granted only when the ad
		// reports success.
		if (!AlreNor.Services.ExternalServices.Ads.AdsCenter.Instance.IsRewardedReady) return;

		GameManager.Instance.adsManager.StartRewarded("X2_MEDALS").Then((b) => {
			if (b)
				onSuccess();
		});
	}

	void getOpponents()
	{
		opponentsSaves = new List<GhostSave>();

		// Walks every spawn slot except the player's. A slot with no save is logged and left
		// empty, so there can be fewer opponents than nbOpponents.
		for (int i = 0; i < nbOpponents + 1; ++i)
		{
			if (i == playerSpawnPoint)
			{
				continue;
			}

			var save = saver.GetRandomSaveForRace(level, i, GhostDifficulty.Any);
			if (save == null)
			{
				Debug.LogError("Could not load save for level " + level + " at spawnpoint " + i);
				continue;
			}
			opponentsSaves.Add(save);
		}

		opponentsSaves.Sort((a, b) => a.CompareTo(b));

		loadOpponentsReplays();
	}


	private void loadOpponentsReplays()
	{
		int nbLoaded = 0;
		var saves = opponentsSaves;

		// This iterates over a copy because the error handler removes failed saves from the list.
		foreach (var save in saves.ToList())
		{
			save.GetData().Then((data) => {
				GhostTool2D.instance.receiveReplay(save.name, data);
				++nbLoaded;
			}).Catch(e => { Debug.LogError(e); saves.Remove(save); });
		}

		// Checks once per frame until the loaded count reaches the list size, then sets
		// loadedReplays, which StartRace waits on. saves is opponentsSaves itself, so a failed
		// load lowers the target.
		Action waitAction = null, loopAction = () =>
		{
			Sequence.Create().AddFrameDelay(1).AddAction(waitAction).Run();
		};
		waitAction = () =>
		{
			if (nbLoaded >= saves.Count)
			{
				loadedReplays = true;
			}
			else
				loopAction();
		};

		loopAction();
	}

	private void OnFinish(string id)
	{
		// Timers that fire after StopRace are ignored.
		if (!racing) return;

		var save = GetSaveFromId(id);
		if (save == null)
			return;

		var text = GameManager.Instance.uiManager.RacePlayerFinishedText;
		text.text += $"{save.skin.name}: {++finished}\n";

		if (finished == opponentsSaves.Count)
			PlayerController.player.ForceFinish();
	}

	private GhostSave GetSaveFromId(string id)
	{
		// opponentsIds and opponentsSaves share indexes because the ids were loaded in save order.
		for (int i = 0; i < opponentsIds.Count; i++)
		{
			if (opponentsIds[i] == id)
				return opponentsSaves[i];
		}
		return null;
	}

	void AnimateStartingUI(Action a)
	{
		if (countText.IsDestroyed()) return;

		var playerSpawn = countText.transform.parent.parent;
		var s = Sequence.Create();
		// SetupStartingUI shows "3". This shows 2 and 1 half a second apart, then "GO" where the
		// race callback runs, and hides the spawn points half a second later.
		for (int i = 0; i < 2; ++i)
		{
			var index = i;
			s.AddDelay(0.5f)
				.AddAction(() => {
					if (countText.IsDestroyed()) return;
					BouncePlayerSpawn (playerSpawn);
					countText.text = "" + (2 - index);
				});
		}

		s.AddDelay(0.5f)
			.AddAction(() => {
				if (countText.IsDestroyed()) return;
				
				BouncePlayerSpawn (playerSpawn);
				countText.text = "GO";

				a();
			})
			.AddDelay(0.5f)
			.AddAction(() => {
				GameManager.Instance.levelManager.HideSpawnPoints();
			})
			.Run();
	}

	void OnValidate()
	{

		// Every weight table keeps all difficulties except Any; missing or negative weights become
		// 1. Casting the index assumes GhostDifficulty values run from 0 without gaps.
		var difficultiesCount = System.Enum.GetNames(typeof(GhostDifficulty)).Length;

		if (difficultiesWeightList == null)
			difficultiesWeightList = new List<Dictionary<GhostDifficulty, int>>();

		for (int j = 0; j < difficultiesWeightList.Count; j++)
		{
			for (int i = 0; i < difficultiesCount; ++i)
			{
				GhostDifficulty diff = (GhostDifficulty)i;

				if (diff == GhostDifficulty.Any)
				{
					difficultiesWeightList[j].Remove(diff);
				}
				else if (!difficultiesWeightList[j].ContainsKey(diff) || difficultiesWeightList[j][diff] < 0)
				{
					difficultiesWeightList[j][diff] = 1;
				}
			}
		}
	}
	private bool CheckIfValidGhostsRecordedFalse () { return !CheckIfValidGhostsRecorded (); }
	private bool CheckIfValidGhostsRecorded()
	{

		if (!CheckIfValidGhost) CheckIfValidGhost = true;


		bool valid = true;
		notValidGhostsRecordedText = string.Empty;

		var levelsCount = GetComponent<ModeManager>().unlockModes[LevelsManager.GameMode.Race].patternSpawner.settings.LevelDefinitions.Count;
		var difficulties = new List<GhostDifficulty>()
		{
			GhostDifficulty.Beginner,
			GhostDifficulty.Amateur,
			GhostDifficulty.Good,
			GhostDifficulty.Pro
		};

		// Lists, per level, missing levels, missing difficulties and spawn points without a save.
		// The text feeds the inspector info boxes.
		for (int l = 0; l < levelsCount; ++l)
		{
			if (!saver.saves.ContainsKey (l)) {
				notValidGhostsRecordedText += "Level " + l + ": Missing\n";
				valid = false;
				continue;
			}

			bool printedLvl = false;
			foreach (var d in difficulties)
			{
				if (!saver.saves[l].ContainsKey (d))
				{
					if (!printedLvl) {
						notValidGhostsRecordedText += "Level " + l + ":\n";
						printedLvl = true;
					}
					notValidGhostsRecordedText += "|-->" + d + ": Missing\n";
					valid = false;
					continue;
				}

				bool printedDiff = false;
				// <= covers nbOpponents+1 spawn points, the same range Init picks from.
				for (int si = 0; si <= nbOpponents; ++si)
				{
					if (saver.GetRandomSaveForRace(l, si, d) == null)
					{
						if (!printedLvl) {
							notValidGhostsRecordedText += "Level " + l + ":\n";
							printedLvl = true;
						}
						if (!printedDiff)
						{
							notValidGhostsRecordedText += "|--> " + d + ":\n";
							printedDiff = true;
						}
						notValidGhostsRecordedText += "       |---> Spawn Point" + si + ": Missing\n";
						valid = false;
					}
				}
			}
		}

		if (valid) notValidGhostsRecordedText = "Valid !";

		return valid;
	}
}
