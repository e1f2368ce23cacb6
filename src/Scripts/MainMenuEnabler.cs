using UnityEngine;

public class MainMenuEnabler : MonoBehaviour
{
	void OnEnable()
	{
		// Does nothing while no GameManager instance exists.
		if ( GameManager.Instance == null ) { return; }
		GameManager.Instance.levelManager.gameMode = LevelsManager.GameMode.Normal;
		GameManager.Instance.colorChanger.SetLevelColor( -1, true );
		GameManager.Instance.uiManager.UpdateChallengeUI();
		GameManager.Instance.uiManager.UpdateRaceUI();
	}
}
