using UnityEngine;

[RequireComponent(typeof(Ghostable2D))]
public class PlayerGhostController : MonoBehaviour
{
    public static string NameToRecord = "PlayerRecord";

    public PlayerController controller;

    public GhostSaver ghostSaver;

    /// <summary>
    /// Read from the saver on each use, so toggling saveReplay changes what later Spawn and
    /// StopRecording calls do.
    /// </summary>
    bool saveToScriptableObject => ghostSaver.saveReplay;
    public Color GhostColor;

    public Ghostable2D[] objectsToGhost;

    bool recording;
    void Awake()
    {
    }

    public void SetGhostAlpha()
    {
        // The tint is used only while this real player is being recorded for saving; otherwise the
        // sprite is reset to white.
        var Ghost = controller.isReal && saveToScriptableObject;
        GetComponent<SpriteRenderer>().material.color = Ghost ? GhostColor : Color.white;
    }

    public void Start()
    {
        // Only the real player subscribes, which matches the early return in OnDestroy.
        if (!controller.isReal) return;
        
        GhostTool2D.instance.OnFinished += onFinished;
    }


    public void Spawn()
    {
        if (!controller.isReal || !saveToScriptableObject) return;

        // Set before recording starts so StopRecording and OnDestroy know to stop it.
        recording = true;

        GhostTool2D.instance.startRecording(objectsToGhost, NameToRecord);
    }

    public void Respawn()
    {
    }


    public void StopRecording()
    {
        if (!saveToScriptableObject || !recording) return;


        GhostTool2D.instance.stopRecording(NameToRecord);

        recording = false;
    }

    void onFinished(string name)
    {
        if (!controller.isReal) return;
    }


    void OnDestroy()
    {
        if (!controller.isReal) return;
        
        // A recording still running when this object is destroyed is stopped here.
        if(recording) GhostTool2D.instance.stopRecording(NameToRecord);
        GhostTool2D.instance.OnFinished -= onFinished;
    }
}
