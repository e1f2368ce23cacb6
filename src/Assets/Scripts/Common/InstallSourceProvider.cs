using UnityEngine;


public class InstallSourceProvider : MonoBehaviour
{
	/// <summary>
	/// Order matters: ConsoleDisplayer treats every value below Store as a non-store build, and
	/// Unknown sorts above Store.
	/// </summary>
	public enum InstallSource
	{
		Editor = -1,
		Debug = 0,
		Test = 1,
		Store = 2,
		Unknown = 9999,
	}

	public static InstallSource GetInstallSource()
	{
		return GetSourceFromUnity();
	}

	private static InstallSource GetSourceFromUnity()
	{
		switch (Application.installMode)
		{
			case ApplicationInstallMode.Store:
				return InstallSource.Store;
			case ApplicationInstallMode.DeveloperBuild:
				return InstallSource.Debug;
			case ApplicationInstallMode.Editor:
				return InstallSource.Editor;
			case ApplicationInstallMode.Adhoc:
				return InstallSource.Test;
		}
		// Install modes not listed above map to Unknown.
		return InstallSource.Unknown;
	}
}
