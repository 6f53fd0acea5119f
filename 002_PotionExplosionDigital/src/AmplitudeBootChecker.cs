/*
 * Reports app pauses and resumes to PEXAmplitudeSession as moves to the background and back to the
 * foreground.
 */
using UnityEngine;

public class AmplitudeBootChecker : MonoBehaviour {
    
    private bool hasBeenMinimized;
    
    private void OnApplicationPause (bool isPaused) {
        if (isPaused) {
            hasBeenMinimized = true;
            PEXAmplitudeSession.GoToBackground ();
        }
        else {
            // A resume counts as a return to the foreground only after a recorded pause.
            if (hasBeenMinimized) {
                PEXAmplitudeSession.GoToForeground ();
                hasBeenMinimized = false;
            }
        }
    }
}
