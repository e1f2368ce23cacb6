using UnityEngine;

public partial class RaceGhostsManager
{
	public float spawnBounceScale = 1.3f;

	void BouncePlayerSpawn(Transform playerSpawn)
	{
		Extensions.CountTo(spawnBounceScale, 1f, 0.3f, (val) => { if (playerSpawn != null) playerSpawn.SetScale(val); });
	}
}
