// Stand-in for the studio's ads service (AlreNor.Services.ExternalServices.Ads): AdsCenter drives the scene's IAdsProvider with its delay and games rules, and GDPR.
using System;
using System.Collections;
using System.Linq;
using AlreNor.Services.DevTools;
using AlreNor.Tools.Unity;
using RSG;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Ads
{
	public interface IAdsProvider
	{
		bool IsInterstitialReady { get; }
		bool IsRewardedReady { get; }
		bool IsSDKInitialized();
		void Init(string appleId, string androidId);
		IPromise<bool> LoadInterstitial();
		IPromise<bool> LoadRewarded();
		IPromise<bool> DisplayInterstitial();
		IPromise<string> DisplayRewarded();
		IPromise<bool> ShowGDPRPopUp(bool force = false);
		bool CanShowPopUp();
	}

	public class ActionToken
	{
		public readonly string id;

		public ActionToken(string id) { this.id = id; }
	}

	public class InactivePlatformException : Exception { }

	public static class GDPREvents
	{
		public enum CONSENT_TYPE { UNKNOWN, ACCEPTED, DENIED }
	}

	public class GDPRPopup : MonoBehaviour { }

	public class AdsCenter
	{
		public enum ADS_TYPE { Interstitial, Rewarded, Banner }

		public const string Notif_Interstitial_Loaded = "InterLoaded", Notif_Interstitial_LoadFailed = "InterLoadFailed", Notif_Interstitial_Started = "InterStarted",
			Notif_Interstitial_Clicked = "InterClicked", Notif_Interstitial_Closed = "InterClosed", Notif_Rewarded_Loaded = "RewardedLoaded",
			Notif_Rewarded_LoadFailed = "RewardedLoadFailed", Notif_Rewarded_Started = "RewardedStarted", Notif_Rewarded_Clicked = "RewardedClicked",
			Notif_Rewarded_Error = "RewardedError", Notif_Rewarded_Reward = "RewardedReward", Notif_Rewarded_Closed = "RewardedClosed";

		public const float RetryDelay = 10f;

		static readonly AdsCenter instance = new AdsCenter();

		IAdsProvider provider;
		float minDelay, maxDelay, lastInterstitial;
		int gamesBetween, games, gamesSince;
		bool adOnFirstGame;
		IPromise<bool> interLoad, rewardedLoad;

		public static AdsCenter Instance { get { return instance; } }

		/// <summary>Init found a provider, still alive.</summary>
		public static bool IsInitialized { get { return instance.provider != null && (UnityEngine.Object)instance.provider != null; } }

		public bool IsInterstitialReady { get { return IsInitialized && provider.IsInterstitialReady; } }

		public bool IsRewardedReady { get { return IsInitialized && provider.IsRewardedReady; } }

		public static void Init(float minDelay, float maxDelay, int nbGamesBetweenInterstitials, bool adOnFirstGame, string appleId, string androidId)
		{
			var c = instance;
			c.minDelay = minDelay;
			c.maxDelay = maxDelay;
			c.gamesBetween = nbGamesBetweenInterstitials;
			c.adOnFirstGame = adOnFirstGame;
			if (IsInitialized) return;
			c.provider = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().OfType<IAdsProvider>().FirstOrDefault();
			if (c.provider == null)
			{
				Debug.LogWarning("[AdsCenter] no ads provider in the scene");
				return;
			}
			c.games = c.gamesSince = 0;
			c.lastInterstitial = Time.realtimeSinceStartup;
			c.interLoad = c.rewardedLoad = null;
			Debug.Log("[AdsCenter] init with " + c.provider.GetType().Name);
			c.provider.Init(appleId, androidId);
			c.WhenSdkReady(() =>
			{
				c.LoadInterstitial();
				c.LoadRewarded(false);
			});
		}

		public static GDPRPopup CustomGDPR { get; private set; }

		public static void SetCustomGDPR(GDPRPopup popup, Transform parent) { CustomGDPR = popup; }

		/// <summary>Once the SDK is up: the provider's consent flow if forced or if it says to ask, else loads the ads. True when consented.</summary>
		public IPromise<bool> ShowGDPRPopUp(bool force)
		{
			var result = new Promise<bool>();
			if (!IsInitialized) result.Resolve(false);
			else WhenSdkReady(() =>
			{
				if (!force && !provider.CanShowPopUp())
				{
					Debug.Log("[AdsCenter] no GDPR consent to ask: loading the ads");
					LoadInterstitial();
					LoadRewarded(false);
					result.Resolve(false);
					return;
				}
				Debug.Log("[AdsCenter] asking the GDPR consent" + (force ? " (forced)" : ""));
				provider.ShowGDPRPopUp(force).Done(result.Resolve, e => result.Resolve(false));
			});
			return result;
		}

		public IPromise<bool> DisplayEndGameInterstitial()
		{
			games++;
			gamesSince++;
			return Interstitial(true);
		}

		public IPromise<bool> DisplayInterstitial() { return Interstitial(false); }

		/// <summary>When ready and minDelay passed; at a game's end also enough games (the first only if adOnFirstGame), or else maxDelay passed.</summary>
		IPromise<bool> Interstitial(bool endGame)
		{
			float since = Time.realtimeSinceStartup - lastInterstitial;
			bool firstOk = games > 1 || adOnFirstGame, byGames = !endGame || firstOk && gamesSince >= gamesBetween;
			string no = !IsInitialized ? "no ads provider" : !provider.IsInterstitialReady ? "none ready" : byGames && since >= minDelay || endGame && since >= maxDelay ? null
				: !byGames ? (firstOk ? "not enough games" : "first game") : "under the min delay";
			Debug.Log("[AdsCenter] " + (endGame ? "game " + games + ", " + gamesSince + "/" + gamesBetween + " games, " : "") + since.ToString("0.0")
				+ " s since the last interstitial: " + (no == null ? "interstitial" : "no interstitial, " + no));
			if (no != null)
			{
				if (IsInitialized) LoadInterstitial();
				return Promise<bool>.Resolved(false);
			}
			return provider.DisplayInterstitial().Then(shown =>
			{
				if (shown)
				{
					lastInterstitial = Time.realtimeSinceStartup;
					gamesSince = 0;
				}
				return shown;
			});
		}

		/// <summary>A token when the player got the reward, else null.</summary>
		public IPromise<ActionToken> DisplayRewarded()
		{
			if (!IsRewardedReady)
			{
				Debug.Log("[AdsCenter] no rewarded ad ready");
				if (IsInitialized) LoadRewarded(false);
				return Promise<ActionToken>.Resolved(null);
			}
			Debug.Log("[AdsCenter] rewarded ad");
			return provider.DisplayRewarded().Then(reward =>
			{
				Debug.Log("[AdsCenter] rewarded ad " + (reward != null ? "watched: reward" : "ended: no reward"));
				return reward == null ? null : new ActionToken(reward);
			});
		}

		public IPromise<bool> LoadInterstitial()
		{
			if (interLoad == null || interLoad.CurState != PromiseState.Pending) interLoad = Load("an interstitial", () => provider.IsInterstitialReady, () => provider.LoadInterstitial());
			return interLoad;
		}

		/// <summary>retry: a failed load is tried again RetryDelay seconds (real time) later.</summary>
		public IPromise<bool> LoadRewarded(bool retry)
		{
			if (rewardedLoad != null && rewardedLoad.CurState == PromiseState.Pending) return rewardedLoad;
			rewardedLoad = Load("a rewarded ad", () => provider.IsRewardedReady, () => provider.LoadRewarded());
			rewardedLoad.Done(loaded =>
			{
				if (!loaded && retry) Sequence.Create().AddRealTimeDelay(RetryDelay).AddAction(() => LoadRewarded(true)).Run();
			}, e => { });
			return rewardedLoad;
		}

		IPromise<bool> Load(string kind, Func<bool> ready, Func<IPromise<bool>> load)
		{
			if (!IsInitialized || !provider.IsSDKInitialized() || ready()) return Promise<bool>.Resolved(IsInitialized && ready());
			Debug.Log("[AdsCenter] loading " + kind);
			return load().Catch(e => Debug.LogWarning("[AdsCenter] cannot load " + kind + ": " + e.Message));
		}

		/// <summary>Runs the action once the provider's SDK is initialized, checking each frame.</summary>
		void WhenSdkReady(Action action)
		{
			MainThreadExecutor.instance.StartCoroutine(WaitForSdk(provider, action));
		}

		IEnumerator WaitForSdk(IAdsProvider waited, Action action)
		{
			while (!waited.IsSDKInitialized())
			{
				yield return null;
				if (waited != provider) yield break;
			}
			action();
		}
	}
}
