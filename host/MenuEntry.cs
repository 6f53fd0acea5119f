using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Scene 1's entry: PEXMenuEntry with its loading animation, the menu camera (inactive until the splash hands
	/// over), the menu canvas's raycaster (disabled until then) and the potion animator.
	/// </summary>
	static partial void BuildMenuEntry()
	{
		var root = new GameObject("MenuEntry");
		var loadingAnima = Child(root, "Loading Animation").AddComponent<Animator>();
		loadingAnima.gameObject.SetActive(false);
		var camera = Child(root, "Menu Camera").AddComponent<Camera>();
		camera.gameObject.SetActive(false);
		var raycaster = Child(root, "Menu Canvas", typeof(Canvas)).AddComponent<GraphicRaycaster>();
		raycaster.enabled = false;
		var entry = root.AddComponent<PEXMenuEntry>();
		entry.loadingAnima = loadingAnima;
		entry.menuMainCamera = camera;
		entry.gRaycaster = raycaster;
		entry.potionAnimator = Child(root, "Potion").AddComponent<Animator>();
	}
}
