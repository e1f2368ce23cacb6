using UnityEngine;
using UnityEngine.UI;

public class ColorChanger : MonoBehaviour
{
    public int NbLevelsToChange = 5;
    public Color[] colors;
    public Image background;

    public int selectedSkin { get; private set; }

    /// <summary>
    /// Colours the background with the colour of a block of NbLevelsToChange levels; -1 is the current level's block.
    /// </summary>
    public void SetLevelColor(int block, bool keep)
    {
        if (block < 0)
        {
            int level = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Normal].GetCurrentLevel();
            block = (level - 1) / NbLevelsToChange;
        }
        if (keep)
        {
            selectedSkin = block;
        }
        if (colors.Length > 0)
        {
            background.color = colors[block % colors.Length];
        }
    }
}
