/*
 * Shows the turn order, loads the gameplay scene on top of the loading scene, then hands its own
 * object to the gameplay entry to destroy.
 */
using System.Collections;
using UnityEngine;

using EvriNo.Utils;
using UnityEngine.SceneManagement;

/// <summary>
/// This class will load Gameplay and close GameplayLoading as soon
/// as possible. 
/// </summary>
public class PEXGameplayLoading : MonoBehaviour 
{
	public Camera loadingCamera;
	public Animator loadingAnimator;
	public GameTurnOrderGraphic turnOrderGraphic;

	void Start () 
	{
        StartCoroutine(loadGameplay());
	}

    IEnumerator loadGameplay()
    {
        PEXGameplayFSM.LoadPlayerTurn(turnOrderGraphic);

        // Gameplay loading only starts after this fixed two-second pause; the short scene variant
        // is chosen for ratio categories r916 and r1016.
        yield return new WaitForSeconds(2f);
		var sRatio = DeviceInfo.ScreenRatioCategory;
		if (sRatio == DeviceInfo.RatioCategory.r916 || sRatio == DeviceInfo.RatioCategory.r1016)
            yield return SceneManager.LoadSceneAsync(5, LoadSceneMode.Additive); // Gameplay_short
		else
            yield return SceneManager.LoadSceneAsync(4, LoadSceneMode.Additive); // Gameplay
        var gameplayEntry = FindObjectOfType<PEXGameplayEntry>();
        yield return new WaitForSeconds(1.5f);

		gameplayEntry.LoadingComplete(this.gameObject, loadingCamera);
    }
}
