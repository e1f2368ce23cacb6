using AlreNor.Services.GameTools.PatternSpawner;
using UnityEngine;

public class PatternBehavior : PatternController
{
    protected override void AfterSpawn()
    {
    }

    protected override void BeforeDespawn()
    {
    }

    /// <summary>
    /// Editor-only hook: keeps the end marker named after this pattern and at Y zero on every
    /// inspector change.
    /// </summary>
    private void OnValidate()
    {
        if (EndObject != null)
        {
            EndObject.gameObject.name = "End_" + gameObject.name;

            EndObject.SetPositionY(0);
        }
    }
}
