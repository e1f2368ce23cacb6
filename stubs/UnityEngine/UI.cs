// Stand-in for Unity UI (UnityEngine.UI Image / Text / Button), UnityEngine.Events and UnityEngine.EventSystems: plain, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	/// <summary>
	/// Plain data versions of the UI, event and event-system types with no rendering or input, so a
	/// Button's onClick fires only when code invokes it.
	/// </summary>
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public Material material;

		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
	}

	public class Button : MonoBehaviour
	{
		public class ButtonClickedEvent : UnityEvent { }

		public bool interactable = true;
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal abstract List<Delegate> Listeners { get; }

		/// <summary>A copy whose listeners on objects of a cloned tree call the clones.</summary>
		internal UnityEventBase Remapped(Dictionary<Object, Object> map)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (var d in Listeners)
			{
				var target = d.Target as Object;
				copy.Listeners.Add(target != null && map.ContainsKey(target) ? Delegate.CreateDelegate(d.GetType(), map[target], d.Method) : d);
			}
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		readonly List<Delegate> listeners = new List<Delegate>();

		internal override List<Delegate> Listeners { get { return listeners; } }

		public void AddListener(UnityAction call) { listeners.Add(call); }

		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToList()) call();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<Delegate> listeners = new List<Delegate>();

		internal override List<Delegate> Listeners { get { return listeners; } }

		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in listeners.ToList()) call(arg0);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour
	{
		/// <summary>
		/// Unity sets this when an EventSystem is enabled, but nothing in this stub assigns it.
		/// </summary>
		public static EventSystem current;

		/// <summary>No rendering here: nothing is under the pointer.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }
	}

	public class PointerEventData
	{
		public Vector2 position;

		public PointerEventData(EventSystem eventSystem) { }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
	}
}
