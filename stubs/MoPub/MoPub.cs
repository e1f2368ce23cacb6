// Stand-in for the MoPub Unity SDK (MoPubBase, MoPubAndroid, MoPubManager): ads load, show and close, and the consent dialog, raising the SDK's callbacks from coroutines.
using System;
using System.Collections.Generic;
using System.Reflection;
using AlreNor.Services.DevTools;
using UnityEngine;

public class MoPubBase
{
	public enum AdPosition { TopLeft, TopCenter, TopRight, Centered, BottomLeft, BottomCenter, BottomRight }

	public enum RewardedNetwork { AdMob, AppLovin, Chartboost, Facebook, IronSource, Unity, Vungle }

	public class SdkConfiguration
	{
		public string AdUnitId;
		public RewardedNetwork[] NetworksToInit = new RewardedNetwork[0];
	}

	public static class Consent
	{
		public enum Status { Unknown, Denied, DoNotTrack, PotentialWhitelist, Consented }
	}
}

public class MoPubAndroid : MoPubBase
{
	public const float InitTime = 0.5f, ShowTime = 1f;

	static readonly HashSet<string> units = new HashSet<string>(), loaded = new HashSet<string>();
	static bool dialogLoaded;

	public static bool IsSdkInitialized { get; private set; }
	public static Consent.Status CurrentConsentStatus { get; private set; }
	public static bool? IsGdprApplicable { get { return IsSdkInitialized ? true : (bool?)null; } }
	public static bool ShouldShowConsentDialog { get { return CurrentConsentStatus == Consent.Status.Unknown; } }

	/// <summary>Up InitTime s (real time) later; forgets the ad units, ads and consent of a former run.</summary>
	public static void InitializeSdk(SdkConfiguration config)
	{
		IsSdkInitialized = dialogLoaded = false;
		units.Clear();
		loaded.Clear();
		CurrentConsentStatus = Consent.Status.Unknown;
		if (string.IsNullOrEmpty(config.AdUnitId))
		{
			Debug.LogError("[MoPub] no ad unit id: the SDK is not initialized");
			return;
		}
		Debug.Log("[MoPub] initializing the SDK with " + string.Join(", ", config.NetworksToInit));
		Sequence.Create().AddRealTimeDelay(InitTime).AddAction(() =>
		{
			IsSdkInitialized = true;
			Debug.Log("[MoPub] SDK initialized");
		}).Run();
	}

	public static void LoadInterstitialPluginsForAdUnits(string[] ids) { units.UnionWith(ids); }
	public static void LoadRewardedVideoPluginsForAdUnits(string[] ids) { units.UnionWith(ids); }
	public static void LoadBannerPluginsForAdUnits(string[] ids) { units.UnionWith(ids); }

	public static void RequestInterstitialAd(string adUnitId, string keywords = "", string userDataKeywords = "") { Request(adUnitId, "Interstitial"); }

	public static void RequestRewardedVideo(string adUnitId, object mediationSettings = null, string keywords = null, string userDataKeywords = null,
		double latitude = 99999, double longitude = 99999, string customerId = null)
	{
		Request(adUnitId, "RewardedVideo");
	}

	/// <summary>A frame later: Loaded for an ad unit whose plugins were loaded, else Failed (id, error).</summary>
	static void Request(string id, string kind)
	{
		Later(() =>
		{
			if (IsSdkInitialized && units.Contains(id))
			{
				loaded.Add(id);
				MoPubManager.Emit("On" + kind + "LoadedEvent", id);
			}
			else MoPubManager.Emit("On" + kind + "FailedEvent", id, IsSdkInitialized ? "unknown ad unit" : "SDK not initialized");
		});
	}

	public static void ShowInterstitialAd(string adUnitId)
	{
		Show(adUnitId, "interstitial", "OnInterstitialFailedEvent", "OnInterstitialShownEvent", () => MoPubManager.Emit("OnInterstitialDismissedEvent", adUnitId));
	}

	public static void ShowRewardedVideo(string adUnitId, string customData = null)
	{
		Show(adUnitId, "rewarded video", "OnRewardedVideoFailedToPlayEvent", "OnRewardedVideoShownEvent", () =>
		{
			MoPubManager.Emit("OnRewardedVideoReceivedRewardEvent", adUnitId, "reward", 1f);
			MoPubManager.Emit("OnRewardedVideoClosedEvent", adUnitId);
		});
	}

	/// <summary>A frame later Shown, ShowTime s (real time) after the end; nothing loaded: the failure a frame later.</summary>
	static void Show(string id, string kind, string failed, string shown, Action end)
	{
		if (!loaded.Remove(id))
		{
			Debug.Log("[MoPub] no " + kind + " loaded for " + id);
			Later(() => MoPubManager.Emit(failed, id, "no ad loaded"));
			return;
		}
		Debug.Log("[MoPub] showing the " + kind + " ad " + id);
		Sequence.Create().AddFrameDelay().AddAction(() => MoPubManager.Emit(shown, id)).AddRealTimeDelay(ShowTime).AddAction(() =>
		{
			Debug.Log("[MoPub] the " + kind + " ad ends");
			end();
		}).Run();
	}

	public static void CreateBanner(string adUnitId, AdPosition position) { Debug.Log("[MoPub] banner " + adUnitId + " created at " + position); }
	public static void ShowBanner(string adUnitId, bool shouldShow) { Debug.Log("[MoPub] banner " + adUnitId + (shouldShow ? " shown" : " hidden")); }
	public static void DestroyBanner(string adUnitId) { Debug.Log("[MoPub] banner " + adUnitId + " destroyed"); }

	public static void LoadConsentDialog()
	{
		Later(() =>
		{
			dialogLoaded = IsSdkInitialized;
			if (dialogLoaded) MoPubManager.Emit("OnConsentDialogLoadedEvent");
			else MoPubManager.Emit("OnConsentDialogFailedEvent", "SDK not initialized");
		});
	}

	/// <summary>Prints the dialog; Shown a frame later; the player accepts ShowTime s (real time) after.</summary>
	public static void ShowConsentDialog()
	{
		if (!dialogLoaded)
		{
			Debug.Log("[MoPub] no consent dialog loaded");
			return;
		}
		dialogLoaded = false;
		Debug.Log("[MoPub] consent dialog: personalized ads? [Yes] [No]");
		Sequence.Create().AddFrameDelay().AddAction(() => MoPubManager.Emit("OnConsentDialogShownEvent")).AddRealTimeDelay(ShowTime).AddAction(() =>
		{
			Debug.Log("[MoPub] the player answers Yes");
			SetConsent(Consent.Status.Consented, true);
		}).Run();
	}

	static void SetConsent(Consent.Status status, bool answered)
	{
		var old = CurrentConsentStatus;
		CurrentConsentStatus = status;
		if (old != status || answered) Later(() => MoPubManager.Emit("OnConsentStatusChangedEvent", old, status, status == Consent.Status.Consented));
	}

	static void Later(Action raise) { Sequence.Create().AddFrameDelay().AddAction(raise).Run(); }

	public static class PartnerApi
	{
		public static void GrantConsent() { SetConsent(Consent.Status.Consented, false); }
		public static void RevokeConsent() { SetConsent(Consent.Status.Denied, false); }
	}
}

public static class MoPubManager
{
#pragma warning disable 67
	public static event Action<string, float> OnAdLoadedEvent;
	public static event Action<string> OnAdClickedEvent, OnAdExpandedEvent, OnAdCollapsedEvent, OnInterstitialLoadedEvent, OnInterstitialShownEvent,
		OnInterstitialClickedEvent, OnInterstitialDismissedEvent, OnInterstitialExpiredEvent, OnRewardedVideoLoadedEvent, OnRewardedVideoExpiredEvent,
		OnRewardedVideoShownEvent, OnRewardedVideoClickedEvent, OnRewardedVideoClosedEvent, OnRewardedVideoLeavingApplicationEvent, OnConsentDialogFailedEvent;
	public static event Action<string, string> OnAdFailedEvent, OnInterstitialFailedEvent, OnRewardedVideoFailedEvent, OnRewardedVideoFailedToPlayEvent;
	public static event Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
	public static event Action OnConsentDialogLoadedEvent, OnConsentDialogShownEvent;
	public static event Action<MoPubBase.Consent.Status, MoPubBase.Consent.Status, bool> OnConsentStatusChangedEvent;
#pragma warning restore 67

	internal static void Emit(string eventName, params object[] args)
	{
		var handlers = (Delegate)typeof(MoPubManager).GetField(eventName, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		foreach (var handler in handlers == null ? new Delegate[0] : handlers.GetInvocationList())
		{
			try { handler.DynamicInvoke(args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}
	}
}
