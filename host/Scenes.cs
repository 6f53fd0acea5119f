using UnityEngine.SceneManagement;

/// <summary>
/// The scenes that the host builds: 0, the splash (`PEXInitialLoading`), and 1, the menu. The gameplay scenes
/// (2 to 5) are scene data that is not written; a match runs through `PEXLogicBridge`.
/// Each builder creates the scene's objects and sets the fields that the engine would read from the scene.
/// </summary>
public static partial class Scenes
{
	public static void Register()
	{
		SceneManager.RegisterSceneBuilder(0, BuildInitialLoading, "AppLoading");
		SceneManager.RegisterSceneBuilder(1, BuildMenu, "MainMenu");
	}

	static void BuildInitialLoading()
	{
	}

	static void BuildMenu()
	{
		BuildMenuEntry();
		BuildOnlineFlows();
		BuildMenuFlows();
	}

	// Scene 1's parts, one file each: the menu entry (MenuEntry.cs), the online flows (OnlineFlows.cs), the
	// menu's flows (MenuFlows.cs).
	static partial void BuildMenuEntry();
	static partial void BuildOnlineFlows();
	static partial void BuildMenuFlows();
}
