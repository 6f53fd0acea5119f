using System.Collections;
using UnityEngine;

using EvriNo.Utils;
using UnityEngine.SceneManagement;

/// <summary>
/// PEXGameplayEntry is the entry point of the gameplay.
/// 
/// I'll start Gameplay state machine after everything is loaded.
/// Will also keeps references to the main systems
/// needed.
/// </summary>
public class PEXGameplayEntry : MonoBehaviour 
{
	public Camera gameplayMainCamera;
	public Camera gameplayOverlayCamera;
	public PEXGameplayFSM gameplayFSM;

	/// <summary>
	/// When no loading screen exists, as when the gameplay scene is started on its own, the cameras
	/// are turned on at once.
	/// </summary>
	void Awake()
	{
		var loading = FindObjectOfType<PEXGameplayLoading>();
		if (loading == null)
		{
			gameplayMainCamera.gameObject.SetActive(true);
			gameplayOverlayCamera.gameObject.SetActive(true);		
		}
	}

	void Start () 
	{
	}

    public void LoadingComplete(GameObject toDelete, Camera loadingCamera)
    {
        StartCoroutine(displayGameplay(toDelete, loadingCamera));
    }

    /// <summary>
    /// Preloading finishes before the cameras turn on and the loading object is destroyed. The menu
    /// scene is unloaded 2 seconds after the FSM starts, and its build index must match the one the
    /// ratio check picked.
    /// </summary>
    IEnumerator displayGameplay(GameObject toDelete, Camera loadingCamera)
    {
        yield return StartCoroutine(gameplayFSM.Preload());

        gameplayMainCamera.gameObject.SetActive(true);
        gameplayOverlayCamera.gameObject.SetActive(true);        
        
        Object.Destroy(toDelete);
        StartCoroutine(gameplayFSM.LoadAndStart());
        yield return new WaitForSeconds(2f);
        var sRatio = DeviceInfo.ScreenRatioCategory;
        if (sRatio == DeviceInfo.RatioCategory.r916 || sRatio == DeviceInfo.RatioCategory.r1016)
            SceneManager.UnloadScene(3); // Menu_short
        else
            SceneManager.UnloadScene(2); // Menu
    }
}
