using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LevelNumberTextInit : MonoBehaviour
{
    public string prefix = "LEVEL ";

    public void OnEnable()
    {
        if (GameManager.Instance == null) { return; }
        int level = GameManager.Instance.modeManager.GetCurrentMode().GetCurrentLevel();
        GetComponent<Text>().text = prefix + level;
    }
}
