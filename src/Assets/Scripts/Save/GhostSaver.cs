using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Tools;
using AlreNor.Tools.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RSG;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;

[Serializable]
public class GhostSave
{
    [ReadOnly] public string name;
    [ReadOnly] public int spawnPoint;
    [ReadOnly] public PlayerSkinScriptable skin;
    [ReadOnly] public string path;
    [HideInInspector] byte[] data;
    [ReadOnly] public string oldPath;
    [ReadOnly] public float duration = -1f;

    public GhostSave(string name, byte[] data, int spawnPoint, PlayerSkinScriptable skin, float duration, string path)
    {
        // The random suffix keeps several saves made from the same base name apart, since the name
        // is also the key inside the JSON file.
        this.name = name + UnityEngine.Random.Range(0, 99999999);
        this.spawnPoint = spawnPoint;
        this.skin = skin;
        // For example, a duration of 12.0 is stored as 11.75.
        this.duration = duration - 0.25f;
        // For example, with name "PlayerReplaySave1234" and path "Ghosts/3/{difficulty}/", the
        // file is "Ghosts/3/{difficulty}/PlayerReplaySave1234.ghost".
        this.path = path + this.name + ".ghost";
        this.data = data;

        SaveData(data);
    }

    /// <summary>
    /// Sorting by this puts shorter runs first.
    /// </summary>
    public int CompareTo(GhostSave other)
    {
        return duration.CompareTo(other.duration);
    }

    public IPromise<byte[]> GetOldData()
    {
        if (oldPath == null)
            return Promise<byte[]>.Resolved(null);

        return StreamingAssets.GetFileBytes(oldPath);
    }

    public IPromise<byte[]> GetData()
    {
        var prm = new Promise<byte[]>();

        // A missing file or any load error resolves to null rather than rejecting.
        StreamingAssets.GetObject(path).Then(JSON =>
        {
            if (JSON == null)
            {
                prm.Resolve(null);
                return;
            }

            var base64 = JSON[name].AsString;
            var arr = Convert.FromBase64String(base64);
            prm.Resolve(arr);
        }).Catch(e =>
        {
            prm.Resolve(null);
        });
        return prm;
    }

    [Button]
    void CheckNewData()
    {
        GetOldData().Then(d1 => { GetData().Then(d2 => { Debug.LogWarning(d1 != null && d2 != null && d1.SequenceEqual(d2)); }); });
    }

    [Button]
    void changePath()
    {
        if (string.IsNullOrEmpty(oldPath)) return;

        path = oldPath;
        oldPath = string.Empty;
    }

    [Button]
    public void ConvertToNewFormat(int level)
    {
        ConvertToNewFormatPromise(level);
    }

    public IPromise<bool> ConvertToNewFormatPromise(int level)
    {
        var prm = new Promise<bool>();
        SubConvertToNewFormat(level).Then(b =>
        {
            Debug.LogWarning($"{name}: {b}");
            prm.Resolve(true);
        }).Catch(e =>
        {
            Debug.LogError($"{name}: {e}");
            prm.Reject(e);
        });
        return prm;
    }

    IPromise<bool> SubConvertToNewFormat(int level)
    {
        // A non-empty oldPath means this save was already converted, so the call resolves false
        // and leaves the data untouched.
        if (!string.IsNullOrEmpty(oldPath))
            return Promise<bool>.Resolved(false);

        // oldPath must be set before path changes, because GetOldData reads the old file through
        // it.
        oldPath = path;
        // Every ghost of a level shares one file, with each ghost stored under its own name.
        path = $"Ghosts/{level}.json";

        var prm = new Promise<bool>();
        GetOldData().Then(d =>
        {
            Debug.LogWarning("Got Old Data");
            SaveData(d).Then(b =>
            {
                Debug.LogWarning("Saved Old Data");

                prm.Resolve(true);
            }).Catch(prm.Reject);
        }).Catch(prm.Reject);
        return prm;
    }


    IPromise<bool> SaveData(byte[] data)
    {
        var prm = new Promise<bool>();
        // Adds this ghost to whatever the file already holds, so other ghosts in a shared file are
        // kept. If the file is missing or unreadable, a new object is used.
        Action<JSONObject> save = JSON =>
        {
            if (JSON == null) JSON = new JSONObject();

            JSON[name] = new JSONString(Convert.ToBase64String(data));
            StreamingAssets.SaveObject(path, JSON);
            prm.Resolve(true);
        };
        StreamingAssets.GetObject(path).Then(save).Catch(err => { save(null); });
        return prm;
    }


    [GUIColor(1, 0, 0)]
    [Button]
    void DeleteStreamingAsset()
    {
        StreamingAssets.GetObject(path).Then(JSON =>
        {
            if (JSON == null) return;

            JSON.Remove(name);
            StreamingAssets.SaveObject(path, JSON);
        });
    }
}

[CreateAssetMenu(menuName = "GhostSaver")]
public class GhostSaver : SerializedScriptableObject
{
    [Header("Save to persistent data")]
    public bool saveReplay;
    [Header("Force race")]
    public bool forceLevelRace;
    public int levelToSave;

    [BoxGroup("Save Ghost")]
    public GhostDifficulty difficultyToSave;


    [Header("Saves")] public Dictionary<int, Dictionary<GhostDifficulty, List<GhostSave>>> saves;

    [HideInInspector] public string nameToSave = "PlayerReplaySave";

    [CustomValueDrawer("SpawnSlider")] [Header("Saving vars")]
    public int spawnPointToSave = 1;

    public void Init()
    {
        saveReplay = false;
    }

    public string StartGhost(string name)
    {
        return string.Empty;
    }

    public void StopGhost(string name = "")
    {
    }

    public void SaveGhostWithData(string name, byte[] data, float duration)
    {
        if (!saveReplay) return;

        if (!saves.ContainsKey(levelToSave)) saves[levelToSave] = new Dictionary<GhostDifficulty, List<GhostSave>>();

        if (!saves[levelToSave].ContainsKey(difficultyToSave))
            saves[levelToSave][difficultyToSave] = new List<GhostSave>();

        var path = $"Ghosts/{levelToSave}/{difficultyToSave}/";

        var gs = new GhostSave(name, data, spawnPointToSave, GameManager.Instance.shopManager.selected.GetScriptable(),
            duration, path);

        saves[levelToSave][difficultyToSave].Add(gs);
    }


    public GhostSave GetRandomSaveForRace(int level, int spawnPoint, GhostDifficulty diff = GhostDifficulty.Any)
    {
        if (!saves.ContainsKey(level)) return null;

        // Tries each difficulty once, in a weighted random order. The first one that has a save
        // for this spawn point wins.
        if (diff == GhostDifficulty.Any)
        {
            var diffs = saves[level].Keys.ToArray();

            var weightedDifficulties = SortDifficultiesWithWeight(diffs);

            foreach (var difficulty in weightedDifficulties)
            {
                var save = GetRandomSaveForRace(level, spawnPoint, difficulty);
                if (save != null) return save;
            }

            return null;
        }

        if (!saves[level].ContainsKey(diff) || saves[level][diff] == null) return null;

        // Shuffling picks a random save among those that match the spawn point.
        var list = saves[level][diff].Shuffled();
        foreach (var gs in list)
            if (gs.spawnPoint == spawnPoint)
                return gs;

        return null;
    }


    [BoxGroup("Save Ghost"), GUIColor(0, 1, 0), PropertySpace(32)]
    [Button]
    public void SaveLastReplay()
    {
        if (!Application.isPlaying)
        {
            Debug.LogError("GhostSaver:Can not save while not playing!");
            return;
        }

        var currentReplay = GhostTool2D.instance.loadReplay(PlayerGhostController.NameToRecord);
        var duration = GhostTool2D.instance.getReplayDuration(currentReplay);

        // The replay is stored under nameToSave before shareReplay reads it back by that name.
        GhostTool2D.instance.saveRecordingFromCache(PlayerGhostController.NameToRecord, true, nameToSave);

        var data = GhostTool2D.instance.shareReplay(nameToSave);

        SaveGhostWithData(nameToSave, data, duration);
    }

    List<GhostDifficulty> SortDifficultiesWithWeight(GhostDifficulty[] diffs)
    {
        var multipliers = RaceGhostsManager.Instance.GetWeightFromMedals();

        var multipliedList = new List<GhostDifficulty>();
        // Each difficulty is added once per point of weight. With weights 3 and 1, the first
        // difficulty is drawn first 3 times in 4.
        foreach (var diff in diffs)
        {
            var weight = multipliers[diff];
            for (var i = 0; i < weight; i++)
            {
                multipliedList.Add(diff);
            }
        }


        var samples = new List<GhostDifficulty>();
        for (var i = 0; i < diffs.Length; i++)
        {
            var dif = multipliedList.Random();

            // Removing every copy of the drawn difficulty means each one appears in the result
            // only once.
            multipliedList.RemoveAll(a => a == dif);

            samples.Add(dif);
        }


        return samples;
    }


    [GUIColor(0.6272724f, 1f, 1f), PropertySpace(32), Button]
    void RandomSkin()
    {
        var shopManager = GameManager.Instance.shopManager;
        var skin        = shopManager.skins.Random();
        skin.Select();
    }


    [GUIColor(1f, 0f, 0f), PropertySpace(32), Button]
    void FixData()
    {
        var list = new List<GhostSave>();
        foreach (var key in saves.Keys.ToList())
        {
            // Saves under level 0 are not converted.
            if (key == 0) continue;

            foreach (var diff in saves[key].Keys.ToList())
            {
                foreach (var gs in saves[key][diff])
                {
                    list.Add(gs);
                }
            }
        }

        SubFixData(list, 0);
    }

    IPromise<bool> SubFixData(List<GhostSave> l, int index)
    {
        if (index >= l.Count)
        {
            Debug.LogWarning("FINISHED !");
            return Promise<bool>.Resolved(true);
        }

        var prm   = new Promise<bool>();
        // The level comes from the second path segment. "Ghosts/3/{difficulty}/x.ghost" and
        // "Ghosts/3.json" both give 3.
        var level = short.Parse(l[index].path.Split('/', '.')[1]);
        // Conversions run one at a time, and a rejection stops the rest of the chain.
        l[index].ConvertToNewFormatPromise(level).Then(b =>
        {
            Debug.LogWarning($"Ghost: {l[index].name} Fixed");
            SubFixData(l, index + 1).Then(prm.Resolve).Catch(prm.Reject);
        }).Catch(e => { Debug.LogError(e); prm.Reject(e); });

        return prm;
    }
}
