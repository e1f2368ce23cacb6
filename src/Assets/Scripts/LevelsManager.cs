using System.Collections.Generic;
using System.Linq;
using AlreNor.Services.GameTools.PatternSpawner;
using UnityEngine;
using UnityEngine.UI;

public class LevelsManager : MonoBehaviour
{
    public enum GameMode
    {
        Normal,
        Challenge,
        Race,
    }

    public GameMode gameMode = GameMode.Normal;
    /// <summary>
    /// The mode actually spawned. UnloadLevel despawns that spawner even if SetMode has changed
    /// gameMode since.
    /// </summary>
    public GameMode loadedMode = GameMode.Normal;
    public int nbChallengeLevels;
    public CameraBoundariesSetter cameraBoundariesSetter;
    public Dictionary<GameMode, PatternSpawnerManager> patternManagers = new Dictionary<GameMode, PatternSpawnerManager>();
    public PlayerController playerController;

    /// <summary>
    /// Must match the child name GameScene.BuildPattern gives spawn points.
    /// </summary>
    public string spawnPointName = "SpawnPoint";

    public void SetMode(GameMode mode)
    {
        gameMode = mode;
    }

    /// <summary>
    /// Spawns the mode's current level, places the player at its spawn point and starts the progress bar.
    /// </summary>
    public void SubLoadLevel(GameMode mode)
    {
        loadedMode = mode;
        var spawner = patternManagers[mode];
        int level = GameManager.Instance.modeManager.unlockModes[mode].GetCurrentLevel();
        // Levels are 1-based and wrap: with 10 definitions, level 12 loads index 1. C# % keeps the
        // sign, so level 0 would give -1, and zero definitions divide by zero.
        int index = (level - 1) % spawner.settings.LevelDefinitions.Count;
        spawner.SpawnLevel(index);

        var spawnPoints = GetSpawnPoints();
        if (mode == GameMode.Race)
        {
            // Init's return value picks which spawn point the player gets.
            var spawnPoint = spawnPoints[RaceGhostsManager.Instance.Init(index)];
            playerController.Spawn(spawnPoint.position, false);
            var countText = spawnPoint.FindChildWithName("Countdown").FindChildWithName("Count").GetComponent<Text>();
            RaceGhostsManager.Instance.SetupStartingUI(spawnPoint.position, countText);
            RaceGhostsManager.Instance.StartRace(playerController.StartMoving);
        }
        else
        {
            // Other modes use the first spawn point found.
            playerController.Spawn(spawnPoints[0].position, true);
        }

        cameraBoundariesSetter.SetCameraBoundaries();
        GameManager.Instance.uiManager.HideSkipButton();
        GameManager.Instance.uiManager.ResetProgressBar(true);
        GameManager.Instance.uiManager.updateProgressBar = true;
    }

    public void UnloadLevel()
    {
        // Progress updates stop before the player is deactivated.
        GameManager.Instance.uiManager.updateProgressBar = false;
        playerController.gameObject.SetActive(false);
        patternManagers[loadedMode].Despawn();
    }

    public void SetLevel(GameMode mode, int level)
    {
        GameManager.Instance.modeManager.unlockModes[mode].SetCurrentLevel(level);
        GameManager.Instance.uiManager.UpdateChallengeUI();
        GameManager.Instance.uiManager.UpdateRaceUI();
    }

    public void SetMedals(int medals)
    {
        GameManager.Instance.achievementManager.SendMedalsAchievement(medals);
    }

    public void HideSpawnPoints()
    {
        foreach (var spawnPoint in GetSpawnPoints())
        {
            var countdown = spawnPoint.FindChildWithName("Countdown");
            if (countdown != null)
            {
                countdown.gameObject.SetActive(false);
            }
        }
    }

    List<Transform> GetSpawnPoints()
    {
        // Only the direct children of each spawned pattern are searched, which is where
        // BuildPattern puts the spawn points.
        return patternManagers[gameMode].spawnedPatterns
            .SelectMany(p => p.transform.Cast<Transform>())
            .Where(t => t.name == spawnPointName)
            .ToList();
    }
}
