using TMPro;
using UnityEngine;

public class GameCenterPopupManager : Singleton<GameCenterPopupManager>
{
    public Animator animator;
    public TextMeshProUGUI levelsScore;
    public TextMeshProUGUI medalsScore;

    /// <summary>
    /// "Show" and "Hide" must match trigger parameters on the Animator.
    /// </summary>
    public void Show() {
        animator.SetTrigger( "Show" );
    }
    public void Hide() {
        animator.SetTrigger( "Hide" );
    }
}
