// Stand-in for the studio's rating prompt (AlreNor.Services.MetaGame.Rating): prints the store's rate prompt.
using System;
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Rating
{
	public static class RatingPopUp
	{
		static int? appId;

		public static void Init(int storeAppId) { appId = storeAppId; }

		public static IPromise<bool> ShowRatePopUp(string title, string message)
		{
			if (appId == null) return Promise<bool>.Rejected(new InvalidOperationException("RatingPopUp.Init not called"));
			Debug.Log("[RatingPopUp] " + title + " | " + message + " | [Rate] [Not now]");
			return Promise<bool>.Resolved(true);
		}
	}
}
