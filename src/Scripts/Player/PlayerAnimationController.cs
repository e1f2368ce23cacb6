using AlreNor.Services.DevTools;
using UnityEngine;

public class PlayerAnimationController : MonoBehaviour {
    public PlayerState currentState {
        get;
        private set;
    }
    private PlayerController controller;
    public Animator animator;
    public SpriteRenderer renderer;
    
    [Header("Hooked vars")]
    public float hookedStoppedSpeedThreshold = 0.1f;
    public float hookAnimationDuration = 0.5f;
    private float hookTime;
    
    [Header("Misc")]
    public float minCooldownBetweenAnimations = 0.2f;
    private float switchTime;
    public float rollDuration = 0.2f;

    private void Awake() {
        controller = GetComponent<PlayerController>();
        SetState(PlayerState.Fall);
    }
    
    private void Update() {
        var state = currentState;
        var velocity = controller._rb.velocity;
        // A real player that is not hooked only gets facing set from horizontal velocity. The
        // state is left unchanged here.
        if (controller.isReal && controller.hookedTarget == null) {
            renderer.flipX = velocity.x < 0;
            return;
        }
        
        Vector3 targetPos;
        
        if (controller.isReal) {
            var t = controller.hookedTarget.transform;
            targetPos = t.position;
        } else {
            var t = controller.balancingHook.transform;
            targetPos = t.position;
        }

        // Above the anchor, the facing rule is inverted, and the side of the anchor decides
        // between fast and slow.
        if (controller._t.position.y > targetPos.y) {
            renderer.flipX = velocity.x > 0;
            if (controller._t.position.x > targetPos.x) {
                state = renderer.flipX ? PlayerState.HookFast : PlayerState.HookSlow;
            } else {
                state = renderer.flipX ? PlayerState.HookSlow : PlayerState.HookFast;
            }
        } else {
            renderer.flipX = velocity.x < 0;
            // Below the anchor, speed at or under the threshold (0.1 by default) means
            // HookStopped.
            if (velocity.magnitude <= hookedStoppedSpeedThreshold) {
                state = PlayerState.HookStopped;
            } else if (controller._t.position.x <= targetPos.x) {
                state = renderer.flipX ? PlayerState.HookSlow : PlayerState.HookFast;
            } else {
                state = renderer.flipX ? PlayerState.HookFast : PlayerState.HookSlow;
            }
        }
        
        SetState(state);
    }

    public void SetState(PlayerState state, bool force = false) {
        // Repeating the current state is ignored. Unless forced, a switch within the cooldown (0.2
        // s by default) is dropped, and no switch is queued.
        if (currentState == state || (!force && Time.time - switchTime < minCooldownBetweenAnimations))
            return;
        // Once Hook starts, HookFast and HookSlow wait hookAnimationDuration so the hook animation
        // can play out. Force does not bypass this.
        if (currentState == PlayerState.Hook
            && (state == PlayerState.HookFast || state == PlayerState.HookSlow)) {
            if (Time.time - hookTime < hookAnimationDuration)
                return;
        }

        // Unless forced, Fall cannot interrupt a Roll.
        if (!force && state == PlayerState.Fall && currentState == PlayerState.Roll)
            return;
        
        switchTime = Time.time;
        if (state == PlayerState.Hook) hookTime = Time.time;
        
        currentState = state;
        animator.SetInteger("State", (int)state);
        
        // One frame after Finished, the animator's State is overwritten with 9999, while
        // currentState stays Finished.
        if (state == PlayerState.Finished) {
            Sequence.Create()
                .AddFrameDelay()
                .AddAction(() => { animator.SetInteger("State", 9999); })
                .Run();
        }
    }
}
