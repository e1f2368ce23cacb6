// Stand-in for the studio's framework, AlreNor.Services.DevTools: Sequence, Log, DataCache (persisted as JSON under
// persistentDataPath) and EventListenerCenter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Unity;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace AlreNor.Services.DevTools
{
	/// <summary>Delays on scaled time, frame delays, real-time delays and actions, run one after another.</summary>
	public class Sequence
	{
		readonly List<Func<object>> steps = new List<Func<object>>();

		public static Sequence Create() { return new Sequence(); }

		public Sequence AddDelay(float seconds)
		{
			steps.Add(() => new WaitForSeconds(seconds));
			return this;
		}

		public Sequence AddRealTimeDelay(float seconds)
		{
			steps.Add(() => new WaitForSecondsRealtime(seconds));
			return this;
		}

		public Sequence AddFrameDelay(int frames = 1)
		{
			for (int i = 0; i < frames; i++) steps.Add(() => null);
			return this;
		}

		public Sequence AddAction(Action action)
		{
			steps.Add(() =>
			{
				action();
				return this;
			});
			return this;
		}

		public void Run(float delay = 0f)
		{
			MainThreadExecutor.instance.StartCoroutine(Play(delay));
		}

		IEnumerator Play(float delay)
		{
			if (delay > 0) yield return new WaitForSeconds(delay);
			foreach (var step in steps)
			{
				var wait = step();
				if (wait != this) yield return wait;
			}
		}
	}
}

/// <summary>The framework's log, seen from every file (some use it without importing AlreNor.Services.DevTools).</summary>
public static class Log
{
	public static void Debug(object message) { UnityEngine.Debug.Log(message); }
	public static void Warning(object message) { UnityEngine.Debug.LogWarning(message); }
	public static void Error(object message) { UnityEngine.Debug.LogError(message); }
}

namespace AlreNor.Services.DevTools.Cache
{
	public enum TIME_UNIT { Milliseconds }

	/// <summary>Key / value store, saved as JSON in persistentDataPath/DataCache.json.</summary>
	public static class DataCache
	{
		static JObject values;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "DataCache.json"); } }

		static JObject Values
		{
			get
			{
				if (loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					values = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
				}
				return values;
			}
		}

		public static JSONNode GetValue(string key, JSONNode defaultValue = null, bool crypted = true)
		{
			JToken token;
			return Values.TryGetValue(key, out token) ? new JSONNode(token.DeepClone()) : defaultValue;
		}

		public static void CacheValue(string key, JSONNode value, int expiry = -1, TIME_UNIT unit = TIME_UNIT.Milliseconds, bool crypted = true)
		{
			Values[key] = value == null ? JValue.CreateNull() : value.token.DeepClone();
			Save();
		}

		public static void RemoveAll()
		{
			Values.RemoveAll();
			Save();
		}

		static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, values.ToString());
		}
	}
}

namespace AlreNor.Services.DevTools.EventListener
{
	/// <summary>Notifications by key; a subscription ends when its owner is destroyed.</summary>
	public class EventListenerCenter
	{
		public static readonly EventListenerCenter Default = new EventListenerCenter();

		readonly List<KeyValuePair<string, KeyValuePair<GameObject, Action<object>>>> subscriptions = new List<KeyValuePair<string, KeyValuePair<GameObject, Action<object>>>>();

		public void SubscribeUntilDestroy(string key, GameObject owner, Action<object> callback)
		{
			subscriptions.Add(new KeyValuePair<string, KeyValuePair<GameObject, Action<object>>>(key, new KeyValuePair<GameObject, Action<object>>(owner, callback)));
		}

		public void SubscribeUntilDestroy<T>(string key, GameObject owner, Action<T> callback)
		{
			SubscribeUntilDestroy(key, owner, value => callback((T)value));
		}

		public void SetValueAndForceNotify(string key, object value)
		{
			subscriptions.RemoveAll(s => s.Value.Key == null);
			foreach (var s in subscriptions.Where(s => s.Key == key).ToList()) s.Value.Value(value);
		}
	}
}
