// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject): no editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's object model in memory: every GameObject is tracked in Host.objects,
	/// destroyed objects compare as null, and lifecycle calls and coroutines go through Host.
	/// </summary>
	public class Object
	{
		internal bool destroyed;
		string objectName = string.Empty;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return o != null; }

		public override bool Equals(object o) { return ReferenceEquals(this, o); }

		public override int GetHashCode() { return base.GetHashCode(); }

		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			var source = original is Component ? ((Component)(Object)original).gameObject : original as GameObject;
			var map = new Dictionary<Object, Object>();
			var clone = Host.Clone(source, map);
			clone.name = source.name + "(Clone)";
			if (parent != null) clone.transform.SetParent(parent, false);
			Host.Remap(map);
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			Host.Activate(clone, true);
			return (T)map[original];
		}

		public static void Destroy(Object o)
		{
			if (o != null) Host.destroyQueue.Add(o);
		}

		public static void DestroyImmediate(Object o)
		{
			Host.DestroyNow(o);
		}

		public static void DontDestroyOnLoad(Object o)
		{
			var go = o is Component ? ((Component)o).gameObject : o as GameObject;
			// Unity honours this only on root objects, but this stub marks the root of whatever
			// object it is given.
			if (go != null) go.transform.root.gameObject.keptOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			// Only components are searched, so asking for GameObject finds nothing here, whereas
			// Unity returns GameObjects.
			return Host.objects.Where(g => g != null && g.activeInHierarchy)
				.SelectMany(g => g.components).Where(c => type.IsInstanceOfType(c) && c != null).ToArray<Object>();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool keptOnLoad;
		bool active = true;

		public Transform transform { get; internal set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			Host.objects.Add(this);
		}

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy { get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool before = activeInHierarchy;
			active = value;
			if (before != activeInHierarchy) Host.Activate(this, activeInHierarchy);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform) && !(transform is RectTransform)) return Host.SwapRectTransform(this);
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			Host.InitSerializedFields(c);
			components.Add(c);
			if (activeInHierarchy && !Host.loading) Host.Activate(c);
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(c => c != null); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && c != null); }

		public static GameObject Find(string name)
		{
			// Only whole names are compared here, while Unity also accepts a path with slashes.
			return Host.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public virtual Transform transform { get { return gameObject.transform; } }

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (gameObject.activeInHierarchy && this is MonoBehaviour) Host.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}

		public bool isActiveAndEnabled { get { return isEnabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		/// <summary>
		/// Unity refuses to start a coroutine on an inactive object, but this stub has no such
		/// check.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { owner = this, routine = routine };
			Host.coroutines.Add(co);
			Host.Step(co);
			return co;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return Activator.CreateInstance<T>(); }
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal int lastFrame = -1;
		internal Func<bool> waiting;
	}
}
