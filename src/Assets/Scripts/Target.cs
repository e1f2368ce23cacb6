using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(Animator))]
public class Target : MonoBehaviour {

    public GameObject halo;
    public bool active = true;

    public Rigidbody2D rb { get; private set; }
    SpriteRenderer rend;
    Animator animator;

    /// <summary>
    /// These integer values are what the animator's "State" parameter receives.
    /// </summary>
    enum TargetState {Normal = 0, Close = 1, Hooked = 2}
    TargetState currentState;

    public void Start() {
        rb = GetComponent<Rigidbody2D>();
        rend = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
        // Forced because the default state is already Normal, and the halo and animator still need
        // setting.
        MarkNormal(true);
    }

    public void MarkNormal(bool force = false) {
        if(!force && currentState == TargetState.Normal) return;

        halo.SetActive(false);
        animator.SetInteger("State", (int)TargetState.Normal);

        currentState = TargetState.Normal;
    }

    public void MarkAsClosest() {
        if(currentState == TargetState.Close) return;

        halo.SetActive(true);

        // A hooked target shows the halo but keeps its Hooked animation and state.
        if(currentState == TargetState.Hooked) return;
        animator.SetInteger("State", (int)TargetState.Close);

        currentState = TargetState.Close;
    }

    public void MarkAsHooked() {
        if(currentState == TargetState.Hooked) return;

        halo.SetActive(false);
        animator.SetInteger("State", (int)TargetState.Hooked);
        

        currentState = TargetState.Hooked;
    }

}
