// Stand-in for the Unity player loop (the host's part): lifecycle calls by reflection, frames of 1/60 s, coroutines,
// cloning, end-of-frame destruction and scene loading. Not a Unity API: the player and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Host
	{
		public const float FrameTime = 1f / 60f;

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static bool loading;
		internal static string pendingScene;
		internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static string activeScene;
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static bool booted;

		public static bool quitRequested { get; internal set; }

		/// <summary>Registers the scenes (RuntimeInitializeOnLoadMethod) and loads the first one.</summary>
		public static void Boot()
		{
			if (!booted)
			{
				booted = true;
				foreach (var m in typeof(Host).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					.Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null))
					m.Invoke(null, null);
			}
			LoadNow(scenes.Keys.First());
		}

		/// <summary>Destroys every object and sets the clocks back to zero, as a new start of the program.</summary>
		public static void Reset()
		{
			foreach (var go in objects.ToList()) DestroyNow(go);
			destroyQueue.Clear();
			coroutines.Clear();
			pendingScene = null;
			quitRequested = false;
			Resources.loaded.Clear();
			Time.Reset();
			Input.Reset();
		}

		public static void Frame()
		{
			Time.Advance(FrameTime);
			// Bodies step once a frame, before Update, and FixedUpdate is never called, unlike
			// Unity's fixed-timestep physics.
			foreach (var rb in objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody2D>()).ToList())
				rb.Step(Time.deltaTime);
			var behaviours = Live();
			foreach (var b in behaviours.Where(b => !b.started))
			{
				// Set even when the behaviour is disabled, so one disabled on its first frame
				// never gets Start; Unity calls Start on the first frame it is enabled.
				b.started = true;
				if (b.isActiveAndEnabled) Call(b, "Start");
			}
			foreach (var b in behaviours) if (b.isActiveAndEnabled) Call(b, "Update");
			foreach (var co in coroutines.ToList())
				if (co.lastFrame != Time.frameCount && (co.waiting == null || co.waiting())) Step(co);
			coroutines.RemoveAll(c => c.done);
			foreach (var b in behaviours) if (b.isActiveAndEnabled) Call(b, "LateUpdate");
			Input.EndFrame();
			while (destroyQueue.Count > 0)
			{
				var list = destroyQueue.ToList();
				destroyQueue.Clear();
				foreach (var o in list) DestroyNow(o);
			}
			if (pendingScene != null) LoadNow(pendingScene);
		}

		public static void Quit()
		{
			// Unlike Unity, OnDestroy is not called on quit.
			foreach (var b in Live()) Call(b, "OnApplicationQuit");
			foreach (var b in Live()) if (b.enabled) Call(b, "OnDisable");
			quitRequested = true;
		}

		/// <summary>A prefab: an object kept out of the scene, only to be instantiated.</summary>
		public static T AsPrefab<T>(T o) where T : Object
		{
			var go = o is Component ? ((Component)(Object)o).gameObject : o as GameObject;
			foreach (var g in Tree(go)) objects.Remove(g);
			return o;
		}

		static List<MonoBehaviour> Live()
		{
			return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
		}

		internal static IEnumerable<GameObject> Tree(GameObject go)
		{
			yield return go;
			foreach (var child in go.transform.children.ToList())
				foreach (var g in Tree(child.gameObject)) yield return g;
		}

		internal static void LoadNow(string scene)
		{
			pendingScene = null;
			foreach (var go in objects.Where(g => g.transform.parent == null && !g.keptOnLoad).ToList()) DestroyNow(go);
			activeScene = scene;
			int first = objects.Count;
			loading = true;
			try { scenes[scene](); }
			finally { loading = false; }
			foreach (var go in objects.Skip(first).Where(g => g.transform.parent == null).ToList())
				if (go.activeInHierarchy) Activate(go, true);
		}

		internal static object Call(Component c, string name)
		{
			var type = c.GetType();
			string key = type.FullName + "." + name;
			MethodInfo m;
			if (!methods.TryGetValue(key, out m))
			{
				for (var t = type; m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[key] = m;
			}
			if (m == null) return null;
			try
			{
				var result = m.Invoke(c, null);
				// Any method called here that returns IEnumerator starts a coroutine; Unity does
				// this for Start but not for Awake, Update or LateUpdate.
				if (result is IEnumerator) ((MonoBehaviour)c).StartCoroutine((IEnumerator)result);
				return result;
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static void Activate(Component c)
		{
			var b = c as MonoBehaviour;
			if (b == null) return;
			if (!b.awoken)
			{
				b.awoken = true;
				Call(b, "Awake");
			}
			if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
		}

		internal static void Activate(GameObject go, bool on)
		{
			if (loading) return;
			foreach (var c in go.components.ToList())
			{
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				if (on) Activate(c);
				else if (((MonoBehaviour)c).enabled && ((MonoBehaviour)c).awoken) Call(c, "OnDisable");
			}
			foreach (var child in go.transform.children.ToList())
				if (child.gameObject.activeSelf) Activate(child.gameObject, on);
		}

		internal static void DestroyNow(Object o)
		{
			if (ReferenceEquals(o, null) || o.destroyed) return;
			var go = o as GameObject;
			if (go == null)
			{
				var c = o as Component;
				if (c is MonoBehaviour && ((MonoBehaviour)c).awoken)
				{
					if (c.gameObject.activeInHierarchy && ((MonoBehaviour)c).enabled) Call(c, "OnDisable");
					Call(c, "OnDestroy");
				}
				o.destroyed = true;
				if (c != null) c.gameObject.components.Remove(c);
				return;
			}
			if (go.activeInHierarchy) Activate(go, false);
			foreach (var g in Tree(go).ToList())
			{
				foreach (var c in g.components.OfType<MonoBehaviour>().Where(b => b.awoken).ToList()) Call(c, "OnDestroy");
				foreach (var c in g.components) c.destroyed = true;
				g.destroyed = true;
				objects.Remove(g);
			}
			if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
		}

		internal static void Step(Coroutine co)
		{
			co.lastFrame = Time.frameCount;
			if (co.done) return;
			if (co.owner == null || !co.owner.gameObject.activeInHierarchy)
			{
				co.done = true;
				return;
			}
			try
			{
				if (!co.routine.MoveNext())
				{
					co.done = true;
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				co.done = true;
				return;
			}
			var y = co.routine.Current;
			if (y is WaitForSeconds)
			{
				double until = Time.timeAsDouble + ((WaitForSeconds)y).seconds;
				co.waiting = () => Time.timeAsDouble >= until - 1e-6;
			}
			else if (y is WaitForSecondsRealtime)
			{
				double until = Time.realtimeAsDouble + ((WaitForSecondsRealtime)y).seconds;
				co.waiting = () => Time.realtimeAsDouble >= until - 1e-6;
			}
			else if (y is Coroutine)
			{
				var nested = (Coroutine)y;
				co.waiting = () => nested.done;
			}
			else if (y is IEnumerator)
			{
				var nested = co.owner.StartCoroutine((IEnumerator)y);
				co.waiting = () => nested.done;
			}
			else co.waiting = null;
		}

		internal static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
		{
			bool wasLoading = loading;
			loading = true;
			var clone = new GameObject(source.name);
			clone.SetActive(source.activeSelf);
			if (source.transform is RectTransform) SwapRectTransform(clone);
			var t = clone.transform;
			t.localPosition = source.transform.localPosition;
			t.localScale = source.transform.localScale;
			t.localRotation = source.transform.localRotation;
			t.up = source.transform.up;
			map[source] = clone;
			map[source.transform] = t;
			foreach (var c in source.components.Where(c => !(c is Transform)))
			{
				// Shallow copy: arrays, serializable class instances and lists of non-Object items
				// stay shared with the source, and non-serialized fields are copied too, unlike
				// Unity's Instantiate.
				var copy = (Component)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
				copy.gameObject = clone;
				var b = copy as MonoBehaviour;
				if (b != null) b.awoken = b.started = false;
				clone.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform) Clone(child.gameObject, map).transform.SetParent(t, false);
			loading = wasLoading;
			return clone;
		}

		internal static void Remap(Dictionary<Object, Object> map)
		{
			foreach (var c in map.Values.OfType<Component>().Where(c => !(c is Transform)).ToList())
			{
				for (var type = c.GetType(); type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour); type = type.BaseType)
				{
					foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						var value = f.GetValue(c);
						Object mapped;
						if (value is Object && map.TryGetValue((Object)value, out mapped)) f.SetValue(c, mapped);
						else if (value is UnityEventBase) f.SetValue(c, ((UnityEventBase)value).Remapped(map));
						else if (value is IList && f.FieldType.IsGenericType && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
						{
							var list = (IList)Activator.CreateInstance(f.FieldType);
							foreach (var item in (IList)value) list.Add(item is Object && map.ContainsKey((Object)item) ? map[(Object)item] : item);
							f.SetValue(c, list);
						}
					}
				}
			}
		}

		/// <summary>As Unity's serializer does: serialized arrays, lists, strings and [Serializable] classes are never null.</summary>
		internal static void InitSerializedFields(Component c)
		{
			for (var type = c.GetType(); type != typeof(Component) && type != null; type = type.BaseType)
			{
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.GetValue(c) != null || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
					var t = f.FieldType;
					if (t == typeof(string)) f.SetValue(c, string.Empty);
					else if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
					else if ((t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) || (t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null))
						f.SetValue(c, Activator.CreateInstance(t, true));
				}
			}
		}

		internal static RectTransform SwapRectTransform(GameObject go)
		{
			var old = go.transform;
			var rect = new RectTransform { gameObject = go, localPosition = old.localPosition, localScale = old.localScale, children = old.children, parentTransform = old.parentTransform };
			foreach (var child in rect.children) child.parentTransform = rect;
			if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rect;
			go.components[go.components.IndexOf(old)] = rect;
			go.transform = rect;
			return rect;
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	public static class SceneManager
	{
		/// <summary>Not a Unity API: a scene built by code registers itself here.</summary>
		public static void AddScene(string name, System.Action build) { Host.scenes[name] = build; }

		public static Scene GetActiveScene() { return new Scene { name = Host.activeScene }; }

		public static void LoadScene(string name) { Host.pendingScene = name; }
	}
}
