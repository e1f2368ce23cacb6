// Stand-in for the studio's game tools (AlreNor.Services.GameTools): easings, haptic feedback (printed) and the pattern spawner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools.Easings
{
	public enum EasingFunctions { Linear, BackEaseIn }

	public static class Easing
	{
		public static float Interpolate(float p, EasingFunctions function)
		{
			switch (function)
			{
				case EasingFunctions.BackEaseIn: return p * p * p - p * (float)Math.Sin(p * Math.PI);
				default: return p;
			}
		}
	}
}

namespace AlreNor.Services.GameTools.FeedbackHaptic
{
	public enum FeedbackHapticType { Success, Failure }

	public static class FeedbackHapticHandler
	{
		public static void Trigger(FeedbackHapticType type) { Debug.Log("[Haptic] " + type); }
	}
}

namespace AlreNor.Services.GameTools.PatternSpawner
{
	/// <summary>A piece of level; the next piece starts at its EndObject.</summary>
	public abstract class PatternController : MonoBehaviour
	{
		public Transform EndObject;

		protected abstract void AfterSpawn();

		protected abstract void BeforeDespawn();

		internal void Spawned() { AfterSpawn(); }

		internal void Despawning() { BeforeDespawn(); }
	}

	[Serializable]
	public class LevelDefinition
	{
		public List<PatternController> Patterns = new List<PatternController>();
	}

	/// <summary>The levels of one spawner: each a list of pattern prefabs.</summary>
	public class PatternSpawnerSettings : ScriptableObject
	{
		public List<LevelDefinition> LevelDefinitions = new List<LevelDefinition>();
	}

	public class PatternSpawnerManager : MonoBehaviour
	{
		public PatternSpawnerSettings settings;

		public List<PatternController> spawnedPatterns = new List<PatternController>();

		/// <summary>Spawns the patterns of a level one after another, each at the EndObject of the one before.</summary>
		public void SpawnLevel(int index)
		{
			Despawn();
			var position = transform.position;
			foreach (var prefab in settings.LevelDefinitions[index].Patterns)
			{
				var pattern = Instantiate(prefab, position, Quaternion.identity, transform);
				spawnedPatterns.Add(pattern);
				pattern.Spawned();
				position = pattern.EndObject.position;
			}
		}

		public void Despawn()
		{
			foreach (var pattern in spawnedPatterns)
			{
				if (pattern == null) continue;
				pattern.Despawning();
				pattern.gameObject.SetActive(false);
				Destroy(pattern.gameObject);
			}
			spawnedPatterns.Clear();
		}
	}
}
