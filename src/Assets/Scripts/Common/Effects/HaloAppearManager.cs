using AlreNor.Services.GameTools.Easings;
using UnityEngine;

public class HaloAppearManager : MonoBehaviour
{
	public float appearDuration = .3f;

	void OnEnable()
	{
		if (gameObject == null || gameObject.IsDestroyed() || transform == null)
			return;

		transform.SetScale(0);

		// The callback checks the object again because the count can keep running after this
		// object is destroyed.
		Extensions.CountTo(0,1,appearDuration,(val) => { if (gameObject == null || gameObject.IsDestroyed() || transform == null) return; transform.SetScale(val); }, null, EasingFunctions.Linear);
	}
}
