using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class NbSkinsDisplayer : MonoBehaviour
{
    private TextMeshProUGUI text;

    private void OnEnable()
    {
        if(text == null)
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        ShopManager shopMan = GameManager.Instance.shopManager;
        // Copied once per enable, so later count changes appear only after re-enabling.
        text.text = shopMan.nbUnlockedText.text;
    }
}
