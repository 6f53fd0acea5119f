using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// This class represents the entry point for the Scene Menu. 
/// I'm planning to make my InitialLoading independent from built-in Unity scene transition
/// and being able to run it for every scene. At the moment, the game is relying on having 
/// the team running the game from INIT.
/// </summary>
public class PEXMenuEntry : MonoBehaviour {

    public Animator loadingAnima;
    public Camera menuMainCamera;
    public GraphicRaycaster gRaycaster;
    public Animator potionAnimator;

    /// <summary>
    /// Without a PEXInitialLoading object the menu has no loader to hand over to, so it shows
    /// itself. Otherwise the main-menu screen is recorded as entered from boot.
    /// </summary>
    void Awake()
    {
        // Keep screen always awake for this game.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        var loading = FindObjectOfType<PEXInitialLoading>();
        if (loading == null)
        {
            loadingAnima.gameObject.SetActive(true);
            menuMainCamera.gameObject.SetActive(true);
            if (gRaycaster != null)
                gRaycaster.enabled = true;            
        }
        else
        {
            PEXAmplitudeSession.RegisterNextScreen(
                 PEXAmplitude.Screens.MAIN_MENU, 
                 PEXAmplitude.ScreenEntry.BOOT
            );
        }
    }

    public void LoadingComplete(GameObject toDelete, Camera loadingCamera)
    {
        StartCoroutine(displayMenu(toDelete, loadingCamera));
    }
    /// <summary>
    /// The loading animation plays for 0.3 seconds before the menu camera and input are enabled.
    /// Only then is the loader destroyed, so the screen is never left without a camera.
    /// </summary>
    IEnumerator displayMenu(GameObject toDelete, Camera loadingCamera)
    {
        loadingAnima.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.3f);
            menuMainCamera.gameObject.SetActive(true);
            if (gRaycaster != null)
                gRaycaster.enabled = true;

            Destroy(toDelete);
        yield break;
    }
}
