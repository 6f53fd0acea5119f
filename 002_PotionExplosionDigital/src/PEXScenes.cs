/*
 * Scene numbers: app loading is 0 and main menu is 1. Each loading and gameplay scene is followed
 * by a _916 counterpart numbered one higher.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using UnityEngine.EventSystems;

public struct PEXScenes {
	public const int AppLoading = 0;
	public const int MainMenu = 1;
	public const int GameplayLoading = 2;
	public const int GameplayLoading_916 = 3;
	public const int Gameplay = 4;
	public const int Gameplay_916 = 5;
}
