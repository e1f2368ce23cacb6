// Stand-in for the GhostTool2D replay asset (GhostTool2D, Ghostable2D): records 2D positions, keeps, serializes and replays them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>Marks an object whose position GhostTool2D records.</summary>
public class Ghostable2D : MonoBehaviour
{
}

public class GhostTool2D : MonoBehaviour
{
	/// <summary>Sample times (scaled seconds from the start) and, per sample, one position per recorded object.</summary>
	class Recording
	{
		public List<float> times = new List<float>();
		public List<Vector2[]> positions = new List<Vector2[]>();

		public float duration { get { return times.Count == 0 ? 0 : times[times.Count - 1]; } }
	}

	/// <summary>A recording in progress (objects) or a loaded replay (name, ghosts while it plays), on scaled time.</summary>
	class Track
	{
		public string name;
		public Ghostable2D[] objects;
		public GameObject[] ghosts;
		public Recording recording = new Recording();
		public float elapsed;
		public int startFrame;
	}

	static GhostTool2D current;

	public static GhostTool2D instance
	{
		get
		{
			if (current == null)
			{
				var go = new GameObject("GhostTool2D");
				DontDestroyOnLoad(go);
				current = go.AddComponent<GhostTool2D>();
			}
			return current;
		}
	}

	/// <summary>Samples recorded per second of scaled time (the final position is added when a recording stops).</summary>
	public float samplesPerSecond = 5f;

	public event Action<string> OnFinished;

	readonly Dictionary<string, Recording> recordings = new Dictionary<string, Recording>();
	readonly Dictionary<string, Track> recorders = new Dictionary<string, Track>();
	readonly Dictionary<string, Track> replays = new Dictionary<string, Track>();
	int lastReplayId;

	public void startRecording(Ghostable2D[] objects, string name)
	{
		var recorder = new Track { objects = objects.ToArray(), startFrame = Time.frameCount };
		recorders[name] = recorder;
		Sample(recorder);
	}

	/// <summary>Adds the final position and keeps the recording under its name.</summary>
	public void stopRecording(string name)
	{
		Track recorder;
		if (!recorders.TryGetValue(name, out recorder)) return;
		recorders.Remove(name);
		Sample(recorder);
		recordings[name] = recorder.recording;
	}

	public void saveRecordingFromCache(string name, bool overwrite, string newName)
	{
		Recording recording;
		if (!recordings.TryGetValue(name, out recording) || (!overwrite && recordings.ContainsKey(newName))) return;
		recordings[newName] = new Recording { times = recording.times.ToList(), positions = recording.positions.ToList() };
	}

	/// <summary>The recording as bytes: object count, sample count, then per sample its time and x, y per object.</summary>
	public byte[] shareReplay(string name)
	{
		Recording recording;
		if (!recordings.TryGetValue(name, out recording)) return null;
		var stream = new MemoryStream();
		using (var writer = new BinaryWriter(stream))
		{
			writer.Write(recording.positions.Count == 0 ? 0 : recording.positions[0].Length);
			writer.Write(recording.times.Count);
			for (int i = 0; i < recording.times.Count; i++)
			{
				writer.Write(recording.times[i]);
				foreach (var p in recording.positions[i])
				{
					writer.Write(p.x);
					writer.Write(p.y);
				}
			}
		}
		return stream.ToArray();
	}

	public void receiveReplay(string name, byte[] data)
	{
		try
		{
			var recording = new Recording();
			using (var reader = new BinaryReader(new MemoryStream(data)))
			{
				int objects = reader.ReadInt32(), samples = reader.ReadInt32();
				for (int i = 0; i < samples; i++)
				{
					recording.times.Add(reader.ReadSingle());
					var positions = new Vector2[objects];
					for (int o = 0; o < objects; o++) positions[o] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
					recording.positions.Add(positions);
				}
			}
			recordings[name] = recording;
		}
		catch (Exception e)
		{
			Debug.LogError("GhostTool2D: replay '" + name + "' not received: " + e.Message);
		}
	}

	/// <summary>A new replay of the recording kept under that name; null when there is none.</summary>
	public string loadReplay(string name)
	{
		Recording recording;
		if (!recordings.TryGetValue(name, out recording))
		{
			Debug.LogWarning("GhostTool2D: no recording named '" + name + "'");
			return null;
		}
		string id = name + "#" + ++lastReplayId;
		replays[id] = new Track { name = name, recording = recording };
		return id;
	}

	public float getReplayDuration(string id)
	{
		Track replay;
		return id != null && replays.TryGetValue(id, out replay) ? replay.recording.duration : 0;
	}

	public void startReplaying(string id)
	{
		Track replay;
		if (id == null || !replays.TryGetValue(id, out replay)) return;
		Stop(replay);
		int count = replay.recording.positions.Count == 0 ? 0 : replay.recording.positions[0].Length;
		replay.ghosts = new GameObject[count];
		for (int o = 0; o < count; o++)
		{
			var ghost = new GameObject(o == 0 ? "Ghost " + replay.name : "Ghost " + replay.name + " " + o);
			ghost.AddComponent<SpriteRenderer>();
			replay.ghosts[o] = ghost;
		}
		replay.elapsed = 0;
		replay.startFrame = Time.frameCount;
		Move(replay);
	}

	public void StopAllReplays()
	{
		foreach (var replay in replays.Values) Stop(replay);
	}

	public void clearAllReplayingCache2D()
	{
		StopAllReplays();
		replays.Clear();
	}

	void Update()
	{
		foreach (var recorder in recorders.Values)
		{
			if (recorder.startFrame == Time.frameCount) continue;
			recorder.elapsed += Time.deltaTime;
			if (recorder.elapsed >= recorder.recording.duration + 1f / samplesPerSecond - 1e-4f) Sample(recorder);
		}
		foreach (var entry in replays.Where(r => r.Value.ghosts != null && r.Value.startFrame != Time.frameCount).ToList())
		{
			var replay = entry.Value;
			if (replay.ghosts == null) continue;
			replay.elapsed += Time.deltaTime;
			Move(replay);
			if (replay.elapsed < replay.recording.duration) continue;
			Stop(replay);
			if (OnFinished != null) OnFinished(entry.Key);
		}
	}

	void Sample(Track recorder)
	{
		var recording = recorder.recording;
		var positions = recorder.objects.Select((o, i) => o != null ? (Vector2)o.transform.position
			: recording.positions.Count > 0 ? recording.positions[recording.positions.Count - 1][i] : Vector2.zero).ToArray();
		if (recording.times.Count > 0 && recorder.elapsed <= recording.duration)
			recording.positions[recording.positions.Count - 1] = positions;
		else
		{
			recording.times.Add(recorder.elapsed);
			recording.positions.Add(positions);
		}
	}

	/// <summary>Puts each ghost where its object was at the replay's time, between the two samples around it.</summary>
	static void Move(Track replay)
	{
		var times = replay.recording.times;
		if (times.Count == 0) return;
		int next = times.FindIndex(t => t > replay.elapsed);
		int last = next < 0 ? times.Count - 1 : Math.Max(next - 1, 0);
		if (next < 0) next = last;
		float span = times[next] - times[last];
		float k = span > 0 ? Mathf.Clamp((replay.elapsed - times[last]) / span, 0, 1) : 0;
		for (int o = 0; o < replay.ghosts.Length; o++)
		{
			var from = replay.recording.positions[last][o];
			var to = replay.recording.positions[next][o];
			if (replay.ghosts[o] != null) replay.ghosts[o].transform.position = from + (to - from) * k;
		}
	}

	static void Stop(Track replay)
	{
		if (replay.ghosts == null) return;
		foreach (var ghost in replay.ghosts) Destroy(ghost);
		replay.ghosts = null;
	}
}
