using UnityEngine;
using AlreNor.Services.ExternalServices.Analytics;

public class MenuViewer : MonoBehaviour
{
    public string MenuName;

    private void OnEnable()
    {
        // An empty MenuName sends neither event, so opens and closes stay paired.
        if (string.IsNullOrEmpty(MenuName)) { return; }

        GameEvents.OpenMenu(MenuName);
    }

    private void OnDisable()
    {
        if (string.IsNullOrEmpty(MenuName)) { return; }

        GameEvents.CloseMenu(MenuName);
    }
}
