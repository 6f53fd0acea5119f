using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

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

	/// <summary>
	/// Scene 0, the splash: its camera, its animator (bools skipSplashScreen and loading), its canvas raycaster and
	/// its event system, and PEXInitialLoading on the root, which boots analytics and hands over to scene 1 (at once
	/// when the splash's skip button is clicked). Beside it, the analytics' pause watcher (AmplitudeBootChecker), which
	/// stays when the splash is destroyed.
	/// </summary>
	static void BuildInitialLoading()
	{
		new GameObject("Analytics", typeof(AmplitudeBootChecker));
		var root = new GameObject("AppLoading");
		var camera = Child(root, "Loading Camera").AddComponent<Camera>();
		var animator = Child(root, "Splash", typeof(Canvas), typeof(GraphicRaycaster)).AddComponent<Animator>();
		var eventSystem = Child(root, "EventSystem", typeof(EventSystem));
		var loading = root.AddComponent<PEXInitialLoading>();
		loading.loadingCamera = camera;
		loading.loadingAnimator = animator;
		loading.canvasRaycaster = animator.GetComponent<GraphicRaycaster>();
		loading.eventSystemGameObject = eventSystem;
		Child(animator.gameObject, "Skip").AddComponent<Button>().onClick.AddPersistentListener(loading.SkipSplashScreen);
	}

	static GameObject Child(GameObject parent, string name, params System.Type[] components)
	{
		var child = new GameObject(name, components);
		child.transform.SetParent(parent.transform, false);
		return child;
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
