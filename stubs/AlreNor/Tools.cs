// Stand-in for the studio's tools (AlreNor.Tools): DeviceDetector, MainThreadExecutor, StreamingAssets.
using System;
using System.IO;
using AlreNor.Libs.JSON;
using Newtonsoft.Json.Linq;
using RSG;
using UnityEngine;

namespace AlreNor.Tools
{
	public static class DeviceDetector
	{
		public enum DEVICE_TYPE { PHONE, TABLET }

		/// <summary>A tablet has a screen wider than 0.7 of its height.</summary>
		public static DEVICE_TYPE GetDeviceType()
		{
			return (float)Screen.width / Screen.height > 0.7f ? DEVICE_TYPE.TABLET : DEVICE_TYPE.PHONE;
		}
	}
}

namespace AlreNor.Tools.Unity
{
	/// <summary>Runs coroutines for code that has no MonoBehaviour of its own; kept across scenes.</summary>
	public class MainThreadExecutor : MonoBehaviour
	{
		static MainThreadExecutor current;

		public static MainThreadExecutor instance
		{
			get
			{
				if (current == null)
				{
					var go = new GameObject("MainThreadExecutor");
					DontDestroyOnLoad(go);
					current = go.AddComponent<MainThreadExecutor>();
				}
				return current;
			}
		}
	}

	/// <summary>Files under Application.streamingAssetsPath.</summary>
	public static class StreamingAssets
	{
		static string Full(string path) { return Path.Combine(Application.streamingAssetsPath, path); }

		public static IPromise<byte[]> GetFileBytes(string path)
		{
			return File.Exists(Full(path)) ? Promise<byte[]>.Resolved(File.ReadAllBytes(Full(path))) : Promise<byte[]>.Rejected(new FileNotFoundException(path));
		}

		public static IPromise<JSONObject> GetObject(string path)
		{
			if (!File.Exists(Full(path))) return Promise<JSONObject>.Rejected(new FileNotFoundException(path));
			return Promise<JSONObject>.Resolved(new JSONObject(JObject.Parse(File.ReadAllText(Full(path)))));
		}

		public static void SaveObject(string path, JSONObject json)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
			File.WriteAllText(Full(path), json.ToString());
		}
	}
}
