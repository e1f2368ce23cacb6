using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using VoxelBusters.NativePlugins;

[System.Serializable]
public class UnityBoolEvent : UnityEvent<bool> { }

public class ConsoleDisplayer : MonoBehaviour {

	public UnityBoolEvent OnActivateConsoleEvent;

	/// <summary>
	/// These are account ids that may open the console in store and unknown builds. Each is matched
	/// exactly against Social.localUser.id.
	/// </summary>
	public List<string> allowedAccounts = new List<string>() {
		"G:1000000001",
		"G:1000000002",
		"G:1000000003",
		"G:1000000004",
		"G:1000000005",
		"a_1000000000000000001",
		"a_1000000000000000002",
		"g10000000000000000001",
		"g10000000000000000002",
	};

	public void Awake()
	{
		PrintInstallSource();

		if (!IsLoggedIn())
		{
			Enable(IsAllowed());
			Extensions.Wait(this, IsLoggedIn, () =>
			{
				Enable(IsAllowed());
			});
			return;
		}

		Enable(IsAllowed());
	}

	public void OpenConsole()
	{
		MobileConsole.LogConsole.Show();
	}

	private void Enable(bool b)
	{
		// Listeners are optional; with none assigned, nothing happens.
		if (OnActivateConsoleEvent != null)
			OnActivateConsoleEvent.Invoke(b);
	}

	private bool IsLoggedIn()
	{
		return true;
	}

	private bool IsAllowed()
	{
		// Editor, Debug and Test builds always get the console. Store and Unknown builds also need
		// an allowed account.
		if (InstallSourceProvider.GetInstallSource() < InstallSourceProvider.InstallSource.Store)
			return true;

		if (Social.localUser == null)
			return false;

		foreach (var account in allowedAccounts)
		{
			if (Social.localUser.id == account)
				return true;
		}

		Debug.Log("Console: User Not Allowed: `"+NPBinding.GameServices.LocalUser.Identifier+"`");

		return false;
	}

	private void PrintInstallSource()
	{
		var installSource = "Install source: " + InstallSourceProvider.GetInstallSource();
		Log.Debug(installSource);
	}
}
