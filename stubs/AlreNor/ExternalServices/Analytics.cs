// Stand-in for the studio's analytics service (AlreNor.Services.ExternalServices.Analytics): prints each event.
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Services.ExternalServices.Ads;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Analytics
{
	public static class AnalyticsCenter
	{
		[Flags]
		public enum PROVIDERS { UNITY = 1, FACEBOOK = 2, WEB_GL = 4, ANSWERS = 8, GAME_ANALYTICS = 16, ALL = 31 }

		public static void SendEvent(string name, Dictionary<string, object> parameters = null, PROVIDERS providers = PROVIDERS.ALL)
		{
			string args = parameters == null ? "" : " {" + string.Join(", ", parameters.Select(p => p.Key + ": " + p.Value)) + "}";
			Debug.Log("[Analytics] " + name + args + " -> " + providers);
		}

		public static void PrintAds(AdsCenter.ADS_TYPE type, string location, Dictionary<string, object> parameters = null, PROVIDERS providers = PROVIDERS.ALL)
		{
			SendEvent("ad " + type + " at " + location, parameters, providers);
		}
	}

	public static class GameEvents
	{
		public static void OpenMenu(string menu) { AnalyticsCenter.SendEvent("open menu " + menu); }
		public static void CloseMenu(string menu) { AnalyticsCenter.SendEvent("close menu " + menu); }
	}

	public static class AdsEvents
	{
		public static void InterstitialRequestAds() { AnalyticsCenter.SendEvent("interstitial request"); }
		public static void InterstitialAdsRequestFailed(string error) { AnalyticsCenter.SendEvent("interstitial request failed: " + error); }
		public static void RewardedRequestAds() { AnalyticsCenter.SendEvent("rewarded request"); }
		public static void RewardedAdsRequestFailed(string error) { AnalyticsCenter.SendEvent("rewarded request failed: " + error); }
	}
}
