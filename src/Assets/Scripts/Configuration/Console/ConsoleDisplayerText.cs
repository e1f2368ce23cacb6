using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConsoleDisplayerText : ConsoleDisplayer
{
	private TextMeshProUGUI text;
	private Button button;
	public void Awake()
	{
		text = GetComponent<TextMeshProUGUI>();
		button = GetComponent<Button>();
		// The components are fetched first because base.Awake raises the activation event straight
		// away.
		base.Awake();
	}

	public void Activate(bool b)
	{
		if (!b)
		{
			text.text = string.Empty;
			button.interactable = false;
		}
		else
		{
			text.text = "OPEN\nCONSOLE";
			button.interactable = true;
		}

	}
}
