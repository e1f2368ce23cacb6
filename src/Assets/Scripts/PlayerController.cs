using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class PlayerController : MonoBehaviour
{
    public static PlayerController player;
    public static Camera camera;
    public static float initialCameraZoom;
    public static float initialBoundary;
    public static ProCamera2DForwardFocus forwardFocus;

    [Header("Swing")]
    public float reach = 8f;
    public Vector2 launchVelocity = new Vector2(3f, 6f);

    [Header("Skip")]
    public int nbOfDeathBeforeSkip = 3;

    [Header("Ghost")]
    public bool isReal = true;
    public Transform balancingHook;

    public Rigidbody2D _rb { get; private set; }
    public Transform _t { get; private set; }
    public Target hookedTarget { get; private set; }
    public Vector2 startingPos { get; private set; }
    public int deathCount { get; private set; }

    PlayerAnimationController animationController;
    PlayerGhostController ghostController;
    Target closestTarget;
    Transform finish;
    float ropeLength;
    bool moving;
    bool finished;

    void Awake()
    {
        player = this;
        _rb = GetComponent<Rigidbody2D>();
        _t = transform;
        animationController = GetComponent<PlayerAnimationController>();
        ghostController = GetComponent<PlayerGhostController>();
        if (camera == null)
        {
            camera = FindObjectOfType<Camera>();
            initialCameraZoom = camera.orthographicSize;
            forwardFocus = camera.GetComponent<ProCamera2DForwardFocus>();
        }
        initialBoundary = GameManager.Instance.levelManager.cameraBoundariesSetter.topBoundary;
    }

    /// <summary>
    /// Places the player at the level's spawn point; it flies off at once, or when StartMoving is called.
    /// </summary>
    public void Spawn(Vector2 position, bool move)
    {
        gameObject.SetActive(true);
        startingPos = position;
        deathCount = 0;
        finished = false;
        var finishObject = GameObject.Find("Finish");
        finish = finishObject == null ? null : finishObject.transform;
        Respawn();
        if (move)
        {
            StartMoving();
        }
        else
        {
            moving = false;
            _rb.isKinematic = true;
            _rb.velocity = Vector2.zero;
        }
        ghostController.SetGhostAlpha();
        ghostController.Spawn();
    }

    public void StartMoving()
    {
        moving = true;
        _rb.isKinematic = false;
        _rb.velocity = launchVelocity;
    }

    void Respawn()
    {
        Release();
        MarkClosest(null);
        _t.position = startingPos;
        _rb.velocity = launchVelocity;
        animationController.SetState(PlayerState.Fall, true);
    }

    void Update()
    {
        if (!moving || finished) { return; }

        if (hookedTarget == null)
        {
            MarkClosest(FindClosestTarget());
        }
        if (Input.GetMouseButtonDown(0) && closestTarget != null)
        {
            Hook(closestTarget);
        }
        if (Input.GetMouseButtonUp(0))
        {
            Release();
        }
        if (hookedTarget != null)
        {
            Swing();
        }

        if (finish != null && _t.position.x >= finish.position.x - finish.GetComponent<SpriteRenderer>().size.x / 2)
        {
            ForceFinish();
        }
        else if (_t.position.y < GameManager.Instance.levelManager.cameraBoundariesSetter.bounds.BottomBoundary)
        {
            Die();
        }
    }

    Target FindClosestTarget()
    {
        Target closest = null;
        float closestDistance = reach;
        foreach (var target in FindObjectsOfType<Target>())
        {
            float distance = Vector2.Distance(_t.position, target.transform.position);
            if (target.active && distance < closestDistance)
            {
                closest = target;
                closestDistance = distance;
            }
        }
        return closest;
    }

    void MarkClosest(Target target)
    {
        if (target == closestTarget) { return; }
        if (closestTarget != null)
        {
            closestTarget.MarkNormal();
        }
        closestTarget = target;
        if (target != null)
        {
            target.MarkAsClosest();
        }
    }

    void Hook(Target target)
    {
        closestTarget = null;
        hookedTarget = target;
        target.MarkAsHooked();
        var mover = target.GetComponent<TargetMover>();
        if (mover != null)
        {
            mover.OnHooked();
        }
        ropeLength = Vector2.Distance(_t.position, target.transform.position);
        animationController.SetState(PlayerState.Hook, true);
    }

    void Release()
    {
        if (hookedTarget == null) { return; }
        hookedTarget.MarkNormal();
        hookedTarget = null;
        animationController.SetState(PlayerState.Fall);
    }

    /// <summary>
    /// The rope keeps its length: the player is put back on the circle around the target and keeps only the velocity along it.
    /// </summary>
    void Swing()
    {
        Vector2 anchor = hookedTarget.transform.position;
        Vector2 direction = ((Vector2)_t.position - anchor).normalized;
        _t.position = anchor + direction * ropeLength;
        _rb.velocity -= direction * Vector2.Dot(_rb.velocity, direction);
    }

    void Die()
    {
        deathCount++;
        Debug.Log("Fell off: death " + deathCount + ", back to the spawn point");
        Respawn();
        GameManager.Instance.uiManager.RestoreSkipButton();
    }

    public void ForceFinish()
    {
        if (finished) { return; }
        finished = true;
        Release();
        _rb.isKinematic = true;
        _rb.velocity = Vector2.zero;
        animationController.SetState(PlayerState.Finished, true);
        ghostController.StopRecording();
        RaceGhostsManager.Instance.PlayerFinished();
        if (GameManager.Instance.levelManager.gameMode == LevelsManager.GameMode.Race)
        {
            RaceGhostsManager.Instance.IncrementRewardedMultiplier();
        }
        GameManager.Instance.uiManager.ShowEndGame();
        GameManager.Instance.adsManager.ShowRatePopup();
    }
}
