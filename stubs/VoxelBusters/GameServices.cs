// Stand-in for VoxelBusters Native Plugins' Game Services (NPBinding.GameServices): a local player signed in on this machine, scores and achievement progress kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Services.DevTools;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using VoxelBusters.NativePlugins.Internal;

namespace VoxelBusters.NativePlugins
{
	public enum eLeaderboardTimeScope { TODAY, WEEK, ALL_TIME }

	public static class NPBinding
	{
		public static readonly GameServices GameServices = new GameServices();
	}

	public class GameServices
	{
		internal const string NotAuthenticated = "The local user is not authenticated.";

		public LocalUser LocalUser { get; private set; }

		internal GameServices() { LocalUser = new LocalUser(); }

		public Leaderboard CreateLeaderboardWithGlobalID(string id) { return new Leaderboard(id); }

		/// <summary>Keeps the best score reported to each leaderboard.</summary>
		public void ReportScoreWithGlobalID(string id, long score, Action<bool, string> onCompletion)
		{
			string error = LocalUser.IsAuthenticated ? null : NotAuthenticated;
			long best;
			if (error == null && (!GameServicesStore.scores.TryGetValue(id, out best) || score > best)) GameServicesStore.scores[id] = score;
			if (onCompletion != null) onCompletion(error == null, error);
		}

		/// <summary>Keeps the highest progress (percent) reported to each achievement.</summary>
		public void ReportProgressWithGlobalID(string id, double percent, Action<bool, string> onCompletion)
		{
			string error = LocalUser.IsAuthenticated ? null : NotAuthenticated;
			double best;
			if (error == null && (!GameServicesStore.progress.TryGetValue(id, out best) || percent > best)) GameServicesStore.progress[id] = Math.Min(percent, 100);
			if (onCompletion != null) onCompletion(error == null, error);
		}

		public void LoadAchievements(Action<Achievement[], string> onCompletion)
		{
			if (!LocalUser.IsAuthenticated) onCompletion(null, NotAuthenticated);
			else onCompletion(GameServicesStore.progress.Select(p => new Achievement(p.Key, p.Value)).ToArray(), null);
		}

		public void ShowLeaderboardUIWithGlobalID(string id, eLeaderboardTimeScope scope, Action<string> onCompletion)
		{
			if (!LocalUser.IsAuthenticated)
			{
				onCompletion(NotAuthenticated);
				return;
			}
			long best;
			string score = GameServicesStore.scores.TryGetValue(id, out best) ? best.ToString() : "no score";
			// Writes a log line instead of opening the platform's leaderboard screen; the score
			// shown is this machine's best.
			Debug.Log("GameServices: Leaderboard UI: " + id + " (" + scope + "): " + LocalUser.Identifier + " " + score);
			onCompletion(null);
		}

		public void ShowAchievementsUI(Action<string> onCompletion)
		{
			if (!LocalUser.IsAuthenticated)
			{
				onCompletion(NotAuthenticated);
				return;
			}
			var reached = GameServicesStore.progress.Where(p => p.Value >= 100).Select(p => p.Key).ToList();
			Debug.Log("GameServices: Achievements UI: " + reached.Count + " reached" + (reached.Count > 0 ? ": " + string.Join(", ", reached) : ""));
			onCompletion(null);
		}
	}

	/// <summary>The player of this machine; Authenticate answers success a few frames later.</summary>
	public class LocalUser : ILocalUser
	{
		public const int AnswerFrames = 3;

		public string Identifier { get; private set; }

		public bool IsAuthenticated { get; private set; }

		string ILocalUser.id { get { return Identifier; } }

		internal LocalUser()
		{
			Identifier = "G:" + (string.IsNullOrEmpty(Environment.UserName) ? "player" : Environment.UserName);
		}

		public void Authenticate(Action<bool, string> onCompletion)
		{
			Sequence.Create().AddFrameDelay(AnswerFrames).AddAction(() =>
			{
				IsAuthenticated = true;
				Social.localUser = this;
				if (onCompletion != null) onCompletion(true, null);
			}).Run();
		}
	}

	public class Leaderboard
	{
		public string GlobalIdentifier { get; private set; }

		public int MaxResults { get; set; }

		internal Leaderboard(string id)
		{
			GlobalIdentifier = id;
			MaxResults = 25;
		}

		/// <summary>Answers (scores, the player's score or null when none was reported, error).</summary>
		public void LoadPlayerCenteredScores(Action<Score[], Score, string> onCompletion)
		{
			if (!NPBinding.GameServices.LocalUser.IsAuthenticated)
			{
				onCompletion(null, null, GameServices.NotAuthenticated);
				return;
			}
			long best;
			var mine = GameServicesStore.scores.TryGetValue(GlobalIdentifier, out best) ? new Score(best) : null;
			// Only the player's own score comes back; the real service also returns other players'
			// scores around it, up to MaxResults.
			onCompletion(mine == null || MaxResults < 1 ? new Score[0] : new[] { mine }, mine, null);
		}
	}

	public class Score
	{
		public long Value { get; private set; }

		internal Score(long value)
		{
			Value = value;
		}
	}

	public class Achievement
	{
		public string GlobalIdentifier { get; private set; }

		public double PercentageCompleted { get; private set; }

		internal Achievement(string id, double percent)
		{
			GlobalIdentifier = id;
			PercentageCompleted = percent;
		}
	}
}

namespace VoxelBusters.NativePlugins.Internal
{
	/// <summary>What the service keeps for the process: best score per leaderboard, progress per achievement.</summary>
	internal static class GameServicesStore
	{
		internal static readonly Dictionary<string, long> scores = new Dictionary<string, long>();
		internal static readonly Dictionary<string, double> progress = new Dictionary<string, double>();
	}
}
