using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using AlreNor.Services.DevTools;

[RequireComponent(typeof(Rigidbody2D))]
public class TargetMover : MonoBehaviour {

    public List<Transform> pathsPositions;

    public float speed = 3;
    public float minProximity = 0.1f;
    public float targetFreezeDelay = 0.5f;

    [Header("Delay")]
    public bool waitForHook = false;
    public float startDelay = 0;

    [Header("Sprites")]
    public Sprite lineSprite;
    public Sprite posSprite;

    Transform t;
    /// <summary>
    /// Starts at 1 because Start places the object on point 0.
    /// </summary>
    int currentObjective = 1;
    protected bool canMove = true;
    public float posSize = 1;

    protected void Start() {
        t = transform;
        // Rebuilds the point markers and lines before play.
        OnValidate();

        if(Application.isPlaying) {
            foreach(var p in pathsPositions) {
                // Points are moved out from under this object so they stay still while it moves.
                if(p.parent == t) p.parent = t.parent;
            }
        }
        transform.position = pathsPositions[0].position;

        // With waitForHook, the object stays still until OnHooked, and startDelay is counted from
        // the hook instead.
        if(waitForHook) {
            canMove = false;
        } else {
            if(startDelay > 0) {
                canMove = false;
                Sequence.Create().AddDelay(startDelay).AddAction(() => {
                    canMove = true;
                }).Run();
            }
        }
       
    }

    public void OnHooked() {
        if(waitForHook) {
            if(startDelay > 0) {
                Sequence.Create().AddDelay(startDelay).AddAction(() => {
                    canMove = true;
                }).Run();
            }
            else {
                canMove = true;
            }
        }
    }

    void Update() {
        if(!canMove) return;

        // Needs at least two points. Only the current objective and point 0 are checked for null.
        if(pathsPositions.Count < 2 || pathsPositions[currentObjective] == null || pathsPositions[0] == null) return;

        var nextPos = pathsPositions[currentObjective].position;
        var d = Vector2.Distance(t.position, nextPos);

        if(d <= minProximity) {
            // Wraps after the last point, so the path loops. With 3 points the objectives run 1,
            // 2, 0, 1.
            currentObjective = (currentObjective + 1) % pathsPositions.Count;
            nextPos = pathsPositions[currentObjective].position;

            // Reaching point 0 with waitForHook stops movement until the next OnHooked.
            if(currentObjective == 1 && waitForHook) { //<- Back to the start
                canMove = false;
                return;
            }

            // Pauses for targetFreezeDelay at every point reached.
            if(targetFreezeDelay > 0) {
                canMove = false;
                Sequence.Create().AddDelay(targetFreezeDelay).AddAction(() => {
                    canMove = true;
                }).Run();
            }

        }

        Vector3 toTargetPos = nextPos - t.position;
        Vector3 toTargetVector = toTargetPos.normalized * speed * Time.deltaTime;
        // The step is clamped to the remaining distance so it never overshoots. For example, speed
        // 3 at 60 fps moves 0.05 per frame.
        transform.position += (toTargetPos.magnitude > toTargetVector.magnitude) ? toTargetVector : toTargetPos;
    }

    void OnDrawGizmos() {
        Gizmos.color = Color.magenta;
        for(int i = 0; i < pathsPositions.Count; i++) {
            Gizmos.DrawLine(pathsPositions[i].position, pathsPositions[(i+1) % pathsPositions.Count].position);
            Gizmos.DrawWireSphere(pathsPositions[i].position, minProximity);
        }
    }

    [Button]
    private void OnValidate() {

        var linkPos = new System.Action<Transform, Transform>((pos, next) => {
            if(pos == null || next == null) return;

            var sr = pos.GetComponent<SpriteRenderer>();
            if(sr == null) {
                sr = pos.gameObject.AddComponent<SpriteRenderer>();
            }
            sr.transform.SetScale(posSize);
            sr.sprite = posSprite;
            sr.sortingOrder = -100;

            CreateLineBetween(pos, next);
        });

        // With fewer than two points, all generated markers and lines are removed.
        if(pathsPositions.Count < 2) {
            foreach(var p in pathsPositions) {
                p.ForAllChildren((c) => {
                    DestroyImmediate(c.gameObject);
                });
            }
        }
        else if(pathsPositions.Count == 2) {
            // Two points get a single line, with no return segment. Longer lists also link the
            // last point back to the first.
            linkPos(pathsPositions[0], pathsPositions[1]);
        }
        else {
            for(int i = 0; i < pathsPositions.Count; i++) {
                Transform p1 = pathsPositions[i];
                Transform p2 = pathsPositions[(i+1) % pathsPositions.Count]; 
                
                linkPos(p1, p2);
            }
        }
    }

    private void CreateLineBetween(Transform p1, Transform p2) {
        Vector3 diff = p2.position - p1.position;

        SpriteRenderer sr = null;
        var line = p1.FindChildWithName("Line");
        if(line != null) {
            sr = line.GetComponent<SpriteRenderer>();
            sr.sprite = lineSprite;
        } else {
            sr = new GameObject("Line").AddComponent<SpriteRenderer>();
        }        
        // The height is doubled because the line is scaled to 0.5 below. It is divided by this
        // object's y scale and posSize. Distance 3 with both at 1 gives size 6, drawn as 3 units.
        sr.size = new Vector2(1, diff.magnitude*2 / (transform.lossyScale.y * posSize));
        

        sr.drawMode = SpriteDrawMode.Tiled;
        sr.tileMode = SpriteTileMode.Adaptive;
        
        sr.transform.parent = p1;
        // Centred between the two points and pointing along the segment.
        sr.transform.position = p1.position + diff/2;
        sr.transform.up = diff.normalized;
        sr.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

        sr.sprite = lineSprite;
    }

    private void RedrawnLines() {
        foreach(var p in pathsPositions) {
            p.ForAllChildren((c) => {
                DestroyImmediate(c.gameObject);
            });
        }
        OnValidate();
    }
}
