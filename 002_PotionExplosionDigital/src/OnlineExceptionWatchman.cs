/*
 * Keeps one persistent watcher that reacts when the server connection reports a disconnection.
 * Awake hooks the connection's disconnect event, or destroys itself when the server manager is
 * missing. Each screen calls SetCurrentScreen to install its own fallback handler and choose
 * silent or popup notification. SetPopupDisplayedCallback, if needed, must come after it, because
 * SetCurrentScreen clears that callback.
 */
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;
using System;
using UnityEngine;

public class OnlineExceptionWatchman : MonoBehaviour
{
    private static OnlineExceptionWatchman _instance;

    private ServerConnection sConn;
    private Persistence persistence;

    private PEXAmplitude.Screens currentScreen;

    private Action<GenericPopup> popupDisplayedCallback;
    private Action<GenericPopup> disconnectionFallback;
    private bool silentNotification;
    public static OnlineExceptionWatchman Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("OnlineExceptionWatchman");
                _instance = go.AddComponent<OnlineExceptionWatchman>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        if (_instance != null)
        {
            Destroy(base.gameObject);
            return;
        }
        _instance = this;

        // Without the server manager there is no connection to watch, so the watcher removes
        // itself.
        if (RentaBex.PlayReal.Plugin.Manager.PlayRealManager.Instance == null)
        {
            UnityEngine.Object.Destroy(base.gameObject);
            return;
        }

        sConn = RentaBex.PlayReal.Plugin.Manager.PlayRealManager.Instance.ServerConnection;

        persistence = RentaBex.PlayReal.Plugin.Manager.PlayRealManager.Instance.Persistence;

        sConn.DisconnectedFromDowServer += handleDisconnection;

        DontDestroyOnLoad(base.gameObject);
    }

    private void handleDisconnection()
    {
        // Without a fallback from the current screen, a disconnection is ignored, and the
        // connection is not disposed.
        if (disconnectionFallback != null)
        {
            sConn.Dispose();

            if (silentNotification)
            {
                // Silent mode skips the popup and calls the fallback at once, passing null for the
                // popup.
                this.disconnectionFallback(null);
            }
            else
            {

                GameObject canvas = GameObject.Find("PEXDefaultCanvas");

                // If no canvas with this name exists, no popup is shown and the fallback is not
                // called.
                if (canvas != null)
                {
                    RectTransform canvasRT = canvas.GetComponent<RectTransform>();

                    GenericPopup disconnectionWarningPopup = DataManager.GraphicResources.InstantiateWarningPopup(canvasRT, LocalizationManager.LocalizedString("POPUP_ERROR_TITLE"), String.Format(LocalizationManager.LocalizedString("NORDADEX_PERSISTENCE_SERVERERROR"), "ONLINE_EXC_WATCHMAN"), false);
                    
                    if (popupDisplayedCallback != null)
                    {
                        this.popupDisplayedCallback(disconnectionWarningPopup);
                    }

                    // Whichever button is pressed, the fallback receives the popup so it can
                    // dismiss it.
                    disconnectionWarningPopup.ButtonPressed += (int bIndex) =>
                    {
                        this.disconnectionFallback(disconnectionWarningPopup);
                    };
                }
            }
        }

    }

    public static void SetCurrentScreen(PEXAmplitude.Screens screen, Action<GenericPopup> disconnectionHandler = null, bool silent=false)
    {
        Instance.currentScreen = screen;
        // Switching screen drops any popup callback left by the previous screen.
        _instance.popupDisplayedCallback = null;
        _instance.disconnectionFallback = disconnectionHandler;
        _instance.silentNotification = silent;
    }

    public static void SetPopupDisplayedCallback(Action<GenericPopup> popupDisplayedCallback)
    {
        Instance.popupDisplayedCallback = null;
        _instance.popupDisplayedCallback = popupDisplayedCallback;
    }

    public static void DEV_DoWDisconnectionSimulation()
    {
         // Runs the same handler the real disconnect event would, so the current screen's fallback
         // path can be exercised by hand.
         Instance.handleDisconnection();
    }
}
