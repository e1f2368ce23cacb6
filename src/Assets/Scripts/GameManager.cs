using System;
using System.Collections;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    public ModeManager modeManager;
    public LevelsManager levelManager;
    public ColorChanger colorChanger;
    public UIManager uiManager;
    public ShopManager shopManager;
    public AdsManager adsManager;
    public AchievementManager achievementManager;
    public AnalyticsManager analyticsManager;
    public Patcher patcher;

    void Awake()
    {
        Instance = this;
    }

    public void GoHome()
    {
        UnPause();
        if (levelManager.loadedMode == LevelsManager.GameMode.Race)
        {
            RaceGhostsManager.Instance.StopRace();
        }
        levelManager.UnloadLevel();
    }

    public void Pause()
    {
        Extensions.SetTimeScale(0f);
    }

    public void UnPause()
    {
        Extensions.SetTimeScale(1f);
    }

    public void FreeMemory(Action a)
    {
        StartCoroutine(SubFreeMemory(a));
    }

    IEnumerator SubFreeMemory(Action a)
    {
        yield return Resources.UnloadUnusedAssets();
        GC.Collect();
        a();
    }
}
