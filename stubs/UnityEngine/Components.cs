// Stand-in for Unity's built-in components and assets: Animator, SpriteRenderer, Rigidbody2D, Camera, Canvas, Sprite, Material, Gizmos, Social.
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object { }

	public class Sprite : Object { }

	public class Material : Object
	{
		public Color color = Color.white;
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, int> integers = new Dictionary<string, int>();
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

		public RuntimeAnimatorController runtimeAnimatorController;

		/// <summary>Not a Unity API: the last trigger set, which the player's `show` prints.</summary>
		public string lastTrigger { get; private set; }

		public void SetTrigger(string name) { lastTrigger = name; }
		public void SetInteger(string name, int value) { integers[name] = value; }
		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) { bool v; bools.TryGetValue(name, out v); return v; }
	}

	public enum SpriteDrawMode { Simple, Sliced, Tiled }

	public enum SpriteTileMode { Continuous, Adaptive }

	public class SpriteRenderer : Component
	{
		public Sprite sprite;
		public Vector2 size = Vector2.one;
		public bool flipX;
		public int sortingOrder;
		public SpriteDrawMode drawMode;
		public SpriteTileMode tileMode;
		public Material material = new Material();
	}

	/// <summary>Velocity, gravity and the position moved by the velocity each frame: nothing more.</summary>
	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float gravityScale = 1f;
		public bool isKinematic;

		public Vector2 position { get { return transform.position; } set { transform.position = value; } }

		internal void Step(float dt)
		{
			if (isKinematic || dt <= 0) return;
			velocity += Physics2D.gravity * gravityScale * dt;
			transform.position += (Vector3)(velocity * dt);
		}
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
	}

	/// <summary>A UI root: the player's `show` prints each active one.</summary>
	public class Canvas : Behaviour { }

	public static class Gizmos
	{
		public static Color color;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public static class Social
	{
		public static ILocalUser localUser;
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		string id { get; }
	}
}
