// Stand-in for Unity's Transform and RectTransform: position = parent position + localPosition, scales, children.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps transforms as a plain parent-child tree in which world position is only the sum of
	/// local positions, unlike Unity, which also applies parent rotation and scale.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;
		/// <summary>
		/// This is a fixed field here, while Unity derives up from rotation.
		/// </summary>
		public Vector3 up = Vector3.up;

		public override Transform transform { get { return this; } }

		public Transform parent { get { return parentTransform; } set { SetParent(value); } }

		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }

		public Vector3 lossyScale
		{
			get
			{
				if (parentTransform == null) return localScale;
				var p = parentTransform.lossyScale;
				return new Vector3(localScale.x * p.x, localScale.y * p.y, localScale.z * p.z);
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }

		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			var world = position;
			bool before = gameObject.activeInHierarchy;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null) newParent.children.Add(this);
			if (worldPositionStays) position = world;
			if (before != gameObject.activeInHierarchy) Host.Activate(gameObject, !before);
		}

		public void SetSiblingIndex(int index)
		{
			if (parentTransform == null) return;
			var list = parentTransform.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}

		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
		public Vector2 anchorMin;
		public Vector2 anchorMax;
		public Vector2 pivot;
		public Vector2 offsetMin;
		public Vector2 offsetMax;
		public Vector2 sizeDelta;
	}
}
