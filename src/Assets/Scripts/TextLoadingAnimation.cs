using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextLoadingAnimation : MonoBehaviour {
   
    string text;
    TextMeshProUGUI tmp;
    
    void Start() {
        tmp = GetComponent<TextMeshProUGUI>();
        text = tmp.text;
    }

    void Update() {
        // Adds 0 to 3 dots, one step per real second, unaffected by timeScale.
        var n = (int)Time.realtimeSinceStartup % 4;
        var x = text;
        for(int i = 0; i < n; i++) {
            x += ".";
        }
        tmp.text = x;
    }
}
