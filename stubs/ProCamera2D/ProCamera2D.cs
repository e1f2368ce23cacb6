// Stand-in for the ProCamera2D asset (Com.LuisPedroFonseca.ProCamera2D): the camera's position and numeric boundaries, plain.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public class ProCamera2D : MonoBehaviour
	{
		public static ProCamera2D Instance { get; private set; }

		void Awake() { Instance = this; }

		public void MoveCameraInstantlyToPosition(Vector2 position) { transform.position = position; }
	}

	public class ProCamera2DNumericBoundaries : MonoBehaviour
	{
		public float LeftBoundary, RightBoundary, TopBoundary, BottomBoundary;
	}

	/// <summary>
	/// Empty here; the asset's ForwardFocus extension shifts the camera ahead of its target's
	/// movement.
	/// </summary>
	public class ProCamera2DForwardFocus : MonoBehaviour { }
}
