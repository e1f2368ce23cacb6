// Stand-in for Unity's core services: Time, Input, Application, Screen, Debug, Resources, yield instructions, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class Time
	{
		internal static double timeAsDouble, realtimeAsDouble;

		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static float deltaTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float time { get { return (float)timeAsDouble; } }
		public static float realtimeSinceStartup { get { return (float)realtimeAsDouble; } }

		internal static void Advance(float frame)
		{
			frameCount++;
			deltaTime = frame * timeScale;
			timeAsDouble += deltaTime;
			realtimeAsDouble += frame;
		}

		internal static void Reset()
		{
			timeAsDouble = realtimeAsDouble = 0;
			frameCount = 0;
			timeScale = 1f;
			deltaTime = 0;
		}
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		static bool mouse, mouseDown, mouseUp;
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; set; }

		public static bool GetMouseButton(int button) { return button == 0 && mouse; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
		public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }

		/// <summary>Not a Unity API: the player's touch down / up.</summary>
		public static void SetMouse(bool down)
		{
			if (down == mouse) return;
			mouse = down;
			mouseDown = down;
			mouseUp = !down;
		}

		/// <summary>Not a Unity API: the player's key press / release.</summary>
		public static void SetKey(KeyCode key, bool down)
		{
			if (down ? !keys.Add(key) : !keys.Remove(key)) return;
			if (!down) keysUp.Add(key);
		}

		internal static void EndFrame()
		{
			mouseDown = mouseUp = false;
			keysUp.Clear();
		}

		internal static void Reset()
		{
			mouse = false;
			keys.Clear();
			EndFrame();
		}
	}

	public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public static bool isPlaying { get { return true; } }

		public static ApplicationInstallMode installMode { get { return ApplicationInstallMode.DeveloperBuild; } }

		public static string persistentDataPath
		{
			get
			{
				var path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				return string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "save") : path;
			}
		}

		public static NetworkReachability internetReachability
		{
			get { return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
		}

		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Host.Quit();
		}
	}

	public static class Screen
	{
		public static int width = 1080;
		public static int height = 1920;
	}

	public static class Debug
	{
		public static void Log(object message) { Write("Log", message); }
		public static void LogWarning(object message) { Write("Warning", message); }
		public static void LogError(object message) { Write("Error", message); }
		public static void LogException(Exception e) { Write("Exception", e.GetType().Name + ": " + e.Message + " " + (e.StackTrace ?? "").Split('\n')[0].Trim()); }

		static void Write(string level, object message) { Console.WriteLine("[" + level + "] " + (message + "").Replace("\n", "\\n")); }
	}

	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForSecondsRealtime : YieldInstruction
	{
		internal float seconds;
		public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
	}

	public static class Resources
	{
		/// <summary>Unity's serializer: public and [SerializeField] fields; an object without a parameterless constructor is made without calling one.</summary>
		internal class UnitySerializer : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type type)
			{
				var list = new List<MemberInfo>();
				for (var t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !list.Exists(m => m.Name == f.Name))
							list.Add(f);
				return list;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				var c = base.CreateObjectContract(objectType);
				if (!objectType.IsValueType && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				{
					c.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
					c.DefaultCreatorNonPublic = false;
				}
				return c;
			}
		}

		public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new UnitySerializer(), Formatting = Formatting.Indented };

		internal static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		/// <summary>As Unity does, the same asset for each load of a path.</summary>
		public static T Load<T>(string path) where T : Object
		{
			Object asset;
			if (loaded.TryGetValue(typeof(T).Name + path, out asset)) return (T)asset;
			if (typeof(T) == typeof(TextAsset))
			{
				var files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path)), Path.GetFileName(path) + ".*");
				if (files.Length == 0) return null;
				asset = new TextAsset { text = File.ReadAllText(files[0]) };
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
			{
				var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
				if (!File.Exists(file)) return null;
				asset = (Object)JsonConvert.DeserializeObject(File.ReadAllText(file), typeof(T), Settings);
			}
			else asset = (Object)Activator.CreateInstance(typeof(T), true);
			asset.name = Path.GetFileName(path);
			loaded[typeof(T).Name + path] = asset;
			return (T)asset;
		}

		public static void UnloadAsset(Object asset) { }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0, -9.81f);
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

	[AttributeUsage(AttributeTargets.Class)]
	public class CreateAssetMenuAttribute : Attribute { public string menuName; }

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.Serialization { }
