/*
 * Sets up analytics at launch, then shows a splash screen until it times out or is skipped, and
 * finally loads the main menu scene. Awake configures the analytics session and logs a boot event.
 * Start runs a coroutine that waits out the splash and turns off this scene's UI input. The
 * coroutine then loads scene index 1 on top of this one, and after a short delay passes this
 * object and its camera to the menu's entry component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PEXInitialLoading : MonoBehaviour
{
    [SerializeField]
    public Camera loadingCamera;
    [SerializeField]
    public Animator loadingAnimator;
    [SerializeField]
    public GraphicRaycaster canvasRaycaster;
    [SerializeField]
    public GameObject eventSystemGameObject;

    private float startTime;

    void Awake()
    {
        //Disable MultiTouch
        Input.multiTouchEnabled = false;

        // Enable logging
        Amplitude amplitude = Amplitude.Instance;
        amplitude.logging = true;

        // Start a new session automatically
        amplitude.trackSessionEvents (true);

        // time zone info
        TimeZone localZone = TimeZone.CurrentTimeZone;
        DateTime currentDate = DateTime.Now;
        DateTime currentDateUniversal = localZone.ToUniversalTime(currentDate);
        System.TimeSpan offset = localZone.GetUtcOffset (currentDate);

        string[] credentials = DataManager.Instance.LastCredentials ();
        // A stored user id is used only when both credential entries are non-null, and only the
        // first entry is passed on.
        if (credentials [0] != null && credentials [1] != null) {
            amplitude.init (PEXAmplitude.APP_ID,credentials[0]);
        } else {
            amplitude.init (PEXAmplitude.APP_ID);
        }

        var userProperties = new Dictionary<string, object>(){
            { PEXAmplitude.Attributes.AdditionalGlobal.ENVIROMENT, PEXAmplitude.Parameters.AdditionalGlobal.ENVIROMENT_NORDADEX_PROD},
            { PEXAmplitude.Attributes.AdditionalGlobal.DISPLAY_RESOLUTION, Screen.currentResolution.ToString()},
            { PEXAmplitude.Attributes.AdditionalGlobal.TIMEZONE_OFFSET, (offset.Hours * 60) + offset.Minutes},
            { PEXAmplitude.Attributes.AdditionalGlobal.IS_TRIAL, false}
        };
        Amplitude.Instance.setUserProperties (userProperties);

        IDictionary<string, object> eventProperties = new Dictionary<string, object> ();
        eventProperties.Add (PEXAmplitude.Attributes.LAUNCH_METHOD, "boot");

        // Log an event with an associated set of properties
        Amplitude.Instance.logEvent (PEXAmplitude.Events.APP_BOOT, eventProperties);
    }

	// Use this for initialization
	void Start () 
    {
        StartCoroutine (loadMainMenu ());
	}

    private IEnumerator loadMainMenu()
    {
        do
        {
            yield return null;
            // Frame times add up here, and at least one frame passes before the skip flag or the
            // 6.5 second limit is checked.
            startTime += Time.deltaTime;
        } 
        while (startTime < 6.5f && !loadingAnimator.GetBool ("skipSplashScreen"));

        Destroy (canvasRaycaster);
        eventSystemGameObject.SetActive (false);

        // The additive load keeps this scene's objects alive for the handoff below.
        yield return SceneManager.LoadSceneAsync (1, LoadSceneMode.Additive);

        PEXMenuEntry menuEntry = FindObjectOfType<PEXMenuEntry> ();

        yield return null;

        loadingAnimator.SetBool ("loading", false);

        yield return new WaitForSeconds (1.5f);

        menuEntry.LoadingComplete (gameObject, loadingCamera);
    }

    public void SkipSplashScreen()
    {
        // Moving the timer past 6.5 ends the wait loop on its next check without depending on the
        // animator flag alone.
        startTime += 10;
        loadingAnimator.SetBool ("skipSplashScreen", true);
    }
}
