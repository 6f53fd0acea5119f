using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The start as the host runs it: its scene builders and the engine loop.</summary>
public class HostTests : IDisposable
{
	// As in the host, a script's exception is logged and the loop goes on (scene 1 holds other parts' scripts too).
	public HostTests()
	{
		EngineLoop.Reset();
	}

	public void Dispose()
	{
		PlayerPrefs.DeleteKey("PEXAC_USR");
		PlayerPrefs.DeleteKey("PEXAC_PSW");
		EngineLoop.Reset();
	}

	[Fact]
	public void TheSplashBootsAnalyticsWithTheRememberedUserAndItsSkipButtonHandsOverToTheMenu()
	{
		// The credentials are saved before any scene loads, so the splash finds a remembered user
		// when it boots analytics.
		DataManager.Instance.SaveCredentials("marta", "0C9A8074F8640985DA6ABE73BA57ACCD");
		Scenes.Register();
		SceneManager.LoadSceneAsync(0);
		EngineLoop.Step();

		Assert.Equal("app_boot", Amplitude.Instance.Events.Last().Key);
		Assert.Equal("marta", Amplitude.Instance.UserId);
		// The splash is taken before the skip. Unity's overloaded equality reports a destroyed
		// component as null, so the later wait can see the splash go away.
		var splash = UnityEngine.Object.FindObjectOfType<PEXInitialLoading>();
		GameObject.Find("Splash/Skip").GetComponent<Button>().onClick.Invoke();
		Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByBuildIndex(1).isLoaded, 5));

		var entry = UnityEngine.Object.FindObjectOfType<PEXMenuEntry>();
		// The menu camera stays off while the splash is still alive. It is only switched on, with
		// the raycaster, once the splash has been destroyed.
		Assert.False(entry.menuMainCamera.gameObject.activeSelf);
		Assert.True(EngineLoop.RunUntil(() => splash == null, 200));
		Assert.True(entry.menuMainCamera.gameObject.activeSelf);
		Assert.True(entry.gRaycaster.enabled);
		Assert.Equal("screen_display", Amplitude.Instance.Events.Last().Key);

		// A pause followed by a resume is expected to log a fresh boot event that carries the
		// launch method "resume".
		EngineLoop.ApplicationPause(true);
		EngineLoop.ApplicationPause(false);
		Assert.Equal("resume", Amplitude.Instance.Events.Last(e => e.Key == "app_boot").Value["launch_method"]);
	}

	[Fact]
	public void ADroppedConnectionInTheMenuShowsTheWarningAndItsButtonReloadsTheMenu()
	{
		Scenes.Register();
		SceneManager.LoadSceneAsync(PEXScenes.MainMenu);
		EngineLoop.Run(3);
		var menu = UnityEngine.Object.FindObjectOfType<PEXMenuFSM>();

		menu.Debug_DoWDisconnectionSimulation();

		var popup = GameObject.Find("PEXDefaultCanvas/Popup_simple_warning(Clone)/Popup").GetComponent<GenericPopup>();
		Assert.Equal(LocalizationManager.LocalizedString("POPUP_ERROR_TITLE"), popup.Title);
		popup.ButtonCallback(0);
		EngineLoop.Run(3);
		var reloaded = UnityEngine.Object.FindObjectOfType<PEXMenuFSM>();
		Assert.True(reloaded != null && reloaded != menu);
	}
}
