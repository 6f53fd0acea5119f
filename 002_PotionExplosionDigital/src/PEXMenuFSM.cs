/*
 * Drives the main menu as a state machine. Public Open methods move from MainMenu into a section:
 * each plays an Animator trigger on flow and enters the matching sub-machine, whose index is the
 * state value minus one, so Login uses subFSM[0] and AdditionalFeatures uses subFSM[4]. Each
 * sub-machine reports back through its Exit event. The matching handler acts only while the state
 * still matches, and then either returns to MainMenu or loads gameplay. PEXMenuGraphic supplies
 * the random decor and the tutorial and quit popups, while the Android back button and a
 * reconnection watchman react according to the current state.
 */
using EvriNo.Utils;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PEXMenuFSM : MonoBehaviour {
    [Serializable]
    public class UI {
        public PEXDefaultAnimatedButton[] animatedButtons;
        public Toggle optionsToggle;

        [Header("DEV")]
        public Animator devControlsAnima;
    }

    [Serializable]
    enum State {
        MainMenu = 0,
        Login = 1,
        Offline = 2,
        Online = 3,
        Online_buddy = 4,
        AdditionalFeatures = 5,
        Loading = 10,
        LoadingTutorial = 11,
        PromptLeaving = 12,
        Options = 13,
        PromptTutorial = 14,
    }

    public UI ui;
    public PEXMenuGraphic additionalGraphic;
    public Animator flow;
    State state;
    public PEXFSSM[] subFSM;
    public DoWExtendedNetworkParameters extNetworkParameters;
    PotionExplosionDigital.Nordadex.PlayReal.PEXLoginLogic loginLogic;

    /// <summary>
    /// Runs as a coroutine. The exit handlers of sub-machines 1 to 4 are subscribed once here,
    /// while the login machine is subscribed on each visit in OpenOnlineSection. The button entry
    /// animations, music and watchman start only after the first frame ends.
    /// </summary>
    IEnumerator Start() {
        state = State.MainMenu;
        additionalGraphic.SetRandomProfessorPose();
        additionalGraphic.SetRandomPotion();

        subFSM[1].Exit += offlineExit;
        subFSM[2].Exit += onlineExit;
        subFSM[3].Exit += buddyLobbyExit;
        subFSM[4].Exit += additionalFeaturesExit;

        PEXAndroidBackButtonManager.Instance.BackButtonPressed += AndroidBackCallback;

        yield return new WaitForEndOfFrame();
        for (int i = 0; i < ui.animatedButtons.Length; i++) {
            ui.animatedButtons[i].ApplyEntryAnimation();
        }
        TryStartBackgroundMusic();
        registerWatchman();
    }

    /// <summary>
    /// Unsubscribes itself first, so each login visit yields at most one callback. Condition 3
    /// continues to the online lobby, and condition 0 returns to MainMenu without a flow trigger.
    /// Any other value leaves the state at Login.
    /// </summary>
    void authExit(int authExitCondition) {
        subFSM[0].Exit -= authExit;
        if (state == State.Login && authExitCondition == 3) {
            openOnlineLobby();
        } else if (state == State.Login && authExitCondition == 0) {
            state = State.MainMenu;
            registerWatchman();
        }
    }

    /// <summary>
    /// Condition 0 returns to the main menu with a new professor pose and re-registers the
    /// watchman; condition 1 loads gameplay while the state stays Offline.
    /// </summary>
    void offlineExit(int exitCondition) {
        if (state == State.Offline) {
            if (exitCondition == 0) {
                additionalGraphic.SetRandomProfessorPose();
                state = State.MainMenu;
                registerWatchman();
                flow.SetTrigger("ACTION_back");
            }
            else if (exitCondition == 1) {
                loadGameplay();
            }
        }
    }

    void openOnlineLobby() {
        state = State.Online;
        // State is Online, so this enters subFSM[2]. The buddy list subFSM[3] is also entered, in the
        // background, while state stays Online.
        subFSM[(int)state - 1].Enter(0);
        subFSM[3].Enter(PEXBuddyLobbyFSSM.EnterCondition_Background);

        flow.SetTrigger("ACTION_playOnline");
    }

    void onlineExit(int exitCondition) {
        if (state == State.Online) {
            if (exitCondition == 0) {
                additionalGraphic.SetRandomProfessorPose();
                state = State.MainMenu;
                registerWatchman();
                flow.SetTrigger("ACTION_back");
            }
            else if (exitCondition == 1) {
                // The buddy sub-machine was entered in the background by openOnlineLobby, so it is
                // forced out before the scene changes.
                subFSM[3].ForceExit(0);
                loadGameplay();
            }
        }
    }

    /// <summary>
    /// Only condition 0 is handled. The state goes back to Online first, so the cast below targets
    /// subFSM[2], the online lobby, and hides its buddy list.
    /// </summary>
    void buddyLobbyExit(int exitCondition) {
        if (state == State.Online_buddy && exitCondition == 0) {
            state = State.Online;
            ((PEXOnlineLobbyFSSM)subFSM[(int)state - 1]).FlowBuddyList(false);
            flow.SetTrigger("ACTION_back");
        }
    }

    void additionalFeaturesExit(int exitCondition) {
        if (state == State.AdditionalFeatures) {
            if (exitCondition == 0) {
                state = State.MainMenu;
                registerWatchman();
                flow.SetTrigger("ACTION_back");
            }
            else if (exitCondition == 7) {
                TutorialManager.LoadTutorialGame();
                loadGameplay();
            }
        }
    }

    /// <summary>
    /// Turns the music flag off, then picks the loading scene by screen ratio: r916 and r1016 get
    /// GameplayLoading_916, and every other ratio gets GameplayLoading. The menu state is not
    /// changed.
    /// </summary>
    void loadGameplay() {
        AudioManager.Instance.BackgroundMusicPlay = false;
        DeviceInfo.RatioCategory ratio = DeviceInfo.ScreenRatioCategory;
        if (ratio == DeviceInfo.RatioCategory.r916 || ratio == DeviceInfo.RatioCategory.r1016) {
            SceneManager.LoadSceneAsync((int)PEXScenes.GameplayLoading_916);

        }
        else {
            SceneManager.LoadSceneAsync((int)PEXScenes.GameplayLoading);

        }
    }

    /// <summary>
    /// Ignored outside MainMenu. On first use, the tutorial prompt takes over instead. Because
    /// openTutorialRequest clears the flag, declining the prompt calls this method again, and that
    /// call takes the normal branch into subFSM[1].
    /// </summary>
    public void OpenOfflineSection() {
        if (state == State.MainMenu) {
            if (DataManager.Instance.ShowFirstUseTutorialRequest) {
                openTutorialRequest(false);
            }
            else {
                PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.OFFLINE_LOBBY, PEXAmplitude.ScreenEntry.PLAY_OFFLINE);
                flow.SetTrigger("ACTION_playOffline");
                state = State.Offline;
                subFSM[(int)state - 1].Enter(0);
            }
        }
    }

    public void OpenOnlineSection() {
        if (state == State.MainMenu) {
            if (DataManager.Instance.ShowFirstUseTutorialRequest) {
                openTutorialRequest(true);
            }
            else {
                PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.ONLINE_LOBBY, PEXAmplitude.ScreenEntry.PLAY_ONLINE);

                // The manager object is found by its scene name, which must exist, or the
                // GetComponent call below fails.
                if (RentaBex.PlayReal.Plugin.Manager.PlayRealManager.Instance == null) {
                    GameObject PMRef = GameObject.Find("Play Real Manager");
                    RentaBex.PlayReal.Plugin.Manager.PlayRealManager pm = PMRef.GetComponent<RentaBex.PlayReal.Plugin.Manager.PlayRealManager>();

                    //Reset of the singleton instance
                    pm.enabled = false;
                    pm.enabled = true;
                }

                // An already connected player skips login. Otherwise authExit is subscribed before
                // subFSM[0] is entered, so the login result comes back here.
                if (RentaBex.PlayReal.Plugin.Manager.PlayRealManager.Instance.Persistence.ConnectedPlayer != null) {
                    openOnlineLobby();
                }
                else {
                    state = State.Login;
                    subFSM[0].Exit += authExit;
                    subFSM[(int)state - 1].Enter(0);
                }
            }
        }
    }

    /// <summary>
    /// Only works from Online. The lobby shows its buddy list before the state moves to
    /// Online_buddy, so the cast still targets subFSM[2].
    /// </summary>
    public void OpenBuddyLobby() {
        if (state == State.Online) {
            PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.BUDDY_LIST, PEXAmplitude.ScreenEntry.ONLINE_SHOW_BUDDY_LIST);
            ((PEXOnlineLobbyFSSM)subFSM[(int)state - 1]).FlowBuddyList(true);
            flow.SetTrigger("ACTION_openFriendsList");
            state = State.Online_buddy;
            subFSM[(int)state - 1].Enter(0);
        }
    }

    public void OpenAdditionalFeaturesSection() {
        if (state == State.MainMenu) {
            PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.ADDITIONAL_FEATURES, PEXAmplitude.ScreenEntry.MORE_FEATURES);
            flow.SetTrigger("ACTION_openAdditionalFeatures");
            state = State.AdditionalFeatures;
            subFSM[(int)state - 1].Enter(0);
        }
    }

    /// <summary>
    /// Sets the state from the flag without checking the current state, so closing returns to
    /// MainMenu from any state.
    /// </summary>
    public void OpenOptions(bool isOpening) {
        if (isOpening) {
            state = State.Options;
            additionalGraphic.ShowOptions();
        }
        else {
            state = State.MainMenu;
            additionalGraphic.HideOptions();
        }

    }

    // TUTORIAL
    void openTutorialRequest(bool online) {
        // Clears the first-use flag before showing the prompt. The deny callbacks reset the state
        // to MainMenu and reopen the chosen section, and the cleared flag stops them from showing
        // the prompt again.
        state = State.PromptTutorial;
        DataManager.Instance.ShowFirstUseTutorialRequest = false;
        if (online) {
            additionalGraphic.OpenTutorialRequest(startTutorial, onlineDenyTutorial);
        }
        else {
            additionalGraphic.OpenTutorialRequest(startTutorial, offlineDenyTutorial);
        }
    }

    void offlineDenyTutorial() {
        state = State.MainMenu;
        OpenOfflineSection();
    }

    void onlineDenyTutorial() {
        state = State.MainMenu;
        OpenOnlineSection();
    }

    /// <summary>
    /// Accepting the prompt loads the tutorial game and the gameplay scene directly, without
    /// entering any sub-machine.
    /// </summary>
    void startTutorial() {
        TutorialManager.LoadTutorialGame();
        loadGameplay();
    }

    // EXIT BACK REQUEST
    void AndroidBackCallback() {
        // From MainMenu this opens the quit prompt and passes itself as the cancel action, so
        // cancelling runs the PromptLeaving case and closes the popup. In Options it only turns
        // the toggle off and does not change the state itself. Other states ignore the button.
        switch (state) {
            case State.MainMenu:
                state = State.PromptLeaving;
                additionalGraphic.OpenLeaveGameBackRequest(androidQuitGame, AndroidBackCallback);
                break;
            case State.PromptLeaving:
                state = State.MainMenu;
                additionalGraphic.CloseLeaveGameBackRequest();
                break;
            case State.Options:
                ui.optionsToggle.isOn = false;
                break;
        }
    }

    void androidQuitGame() {
        Application.Quit();
    }

    /// <summary>
    /// The BackgroundMusicPlay flag keeps a return to the menu from restarting the theme;
    /// loadGameplay clears it.
    /// </summary>
    public void TryStartBackgroundMusic() {
        if (!AudioManager.Instance.BackgroundMusicPlay) {
            AudioManager.Instance.BackgroundMusicPlay = true;
            AudioManager.PlayMainMusic("theme_menu");
        }
    }

    /// <summary>
    /// The callback reads the state when it runs, not when it is registered. After a reconnection
    /// it reloads the main menu scene unless the player is then in the Online or Offline section,
    /// and only while the PlayReal manager exists.
    /// </summary>
    void registerWatchman() {
        Action<GenericPopup> actionAfterReconnection = (GenericPopup popupInstance) => {
            if ((state != State.Online && state != State.Offline) && RentaBex.PlayReal.Plugin.Manager.PlayRealManager.Instance != null) {
                PlayRealManagerStaticExt.ClearAndPrepareForReload();
                SceneManager.LoadSceneAsync((int)PEXScenes.MainMenu);
            }
            return;
        };
        OnlineExceptionWatchman.SetCurrentScreen(PEXAmplitude.Screens.MAIN_MENU, actionAfterReconnection, false);
    }

    public void DEV_SwitchDevControlsVisibility() {
        // Checks whether layer 0 is in the "Visible" state and sets the visibility bool to the
        // opposite, so each call flips the dev controls.
        bool visible = ui.devControlsAnima.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("Visible");
        ui.devControlsAnima.SetBool("visibility", !visible);
    }

    public void Debug_DoWDisconnectionSimulation() {
        OnlineExceptionWatchman.DEV_DoWDisconnectionSimulation();
    }
}
