using UnityEngine.SceneManagement;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.MetaGame.CrossPromotion;
using AlreNor.Services.GamingCloud;
using MobileConsole;
using System;
using UnityEngine;

[ExecutableCommand(name = "Data/Reset Data")]
public class EraseDataConsoleCommand : Command
{
	public override void InitDefaultVariableValue() { }
	public override void OnVariableValueLoaded() { }
	public override void OnValueChanged(string varName) { }

	public override void Execute()
	{
		// All cached data is cleared, and then the app restarts so nothing keeps the old values in
		// memory.
		DataCache.RemoveAll();

		RestartApp();

	}

	public static void RestartApp()
	{

		UnityEngine.Object.Destroy(GameManager.Instance.gameObject);


		// Static references outlive a scene load, so they are cleared by hand.
		PlayerController.camera = null;
		PlayerController.forwardFocus = null;

		CrossPromotionManager.Instance = null;

		// Waiting two frames lets the Destroy above take effect before the scene reloads.
		Sequence.Create().AddFrameDelay(2).AddAction(() =>
		{
			SceneManager.LoadScene(SceneManager.GetActiveScene().name);
		}).Run();

	}
}

[ExecutableCommand(name = "Data/Set Level")]
public class SetLevelConsoleCommand : Command
{
	public LevelsManager.GameMode mode;
	public int level;

	public override void InitDefaultVariableValue() { }
	public override void OnVariableValueLoaded() { }
	public override void OnValueChanged(string varName)
	{
		// Levels start at 1. Any smaller value is raised to 1 whenever a variable changes.
		if (level < 1)
			level = 1;
	}

	public override void Execute()
	{
		var levelManager = GameManager.Instance.levelManager;

		levelManager.SetLevel(mode, level);
	}
}

[ExecutableCommand(name = "Data/Set Medals")]
public class SetMedalsConsoleCommand : Command
{
	public bool uselessBool;
	public int level;

	public override void InitDefaultVariableValue() { }
	public override void OnVariableValueLoaded() { }
	public override void OnValueChanged(string varName)
	{
		if (level < 1)
			level = 1;
	}

	public override void Execute()
	{
		var levelManager = GameManager.Instance.levelManager;

		levelManager.SetMedals(level);
	}
}

[ExecutableCommand(name = "Data/No Ads")]
public class NoAdsConsoleCommand : Command
{
	public bool uselessBool;
	public bool activateNoAds;

	public override void InitDefaultVariableValue() { }
	public override void OnVariableValueLoaded() { }
	public override void OnValueChanged(string varName)
	{
	}

	public override void Execute()
	{
		// The flag is stored before the restart so the reloaded scene reads the new value.
		DataCache.CacheValue(AdsManager.noAdsKey, activateNoAds);

		EraseDataConsoleCommand.RestartApp();
	}
}
