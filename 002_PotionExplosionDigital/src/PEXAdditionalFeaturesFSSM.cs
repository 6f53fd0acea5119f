/*
 * Drives the Additional Features screen as a small state machine. Enter resets the state to Idle
 * and subscribes to the login FSSM's Exit and to the Android back button. Each Open method moves
 * from Idle to one sub-screen by firing an animator trigger. Login and Logout hand control to
 * loginFSSM, whose exit callback clears lobby caches on disconnect, refreshes the account widgets
 * and returns to Idle. Back closes the open sub-screen or, from Idle, leaves the section. Leaving
 * through Back or StartTutorial removes both subscriptions.
 */
using System;
using UnityEngine;
using RentaBex.PlayReal.Plugin.Manager;

/// <summary>
/// Finite State Machine which handles all the logic of the Additional Features section.
/// </summary>
public class PEXAdditionalFeaturesFSSM : PEXFSSM {

	/// <summary>
	/// Equals (int)State.Idle, the value Back passes to Exit when it leaves from Idle.
	/// </summary>
	public const int ExitCondition_Back = 0;

	/// <summary>
	/// Equals (int)State.Tutorial, the eighth member at index 7, which StartTutorial passes to
	/// Exit.
	/// </summary>
	public const int ExitCondition_StartTutorial = 7;

	[Serializable]
	public class UI {
		// DoW ACCOUNT
		[Header("DoW Account")]
		public RectTransform loginButton;
		public RectTransform logoutButton;
		public TMPro.TextMeshProUGUI accountInfoLabel;

		// OTHER SECTIONS
		[Header("Other sections")]
		public Animator additionalFlow;
		public LeaderboardGraphic leaderboard;
	}
		
	#region PUBLIC FIELDS

	public UI ui;

	#endregion

	#region PRIVATE/PROTECTED FIELDS

	/// <summary>
	/// Member order matters: Exit receives (int)state, so Idle and Tutorial must keep positions 0
	/// and 7 to match the exit constants.
	/// </summary>
	private enum State { Idle, Credits, Rulebook, Achievements, Leaderboards, Login, Logout, Tutorial }

	public PEXLoginFSSM loginFSSM;

	private State state = State.Idle;

	private bool initDone;

	#endregion

	void Start () {
	}

	public override void Enter (int enterCondition) {
		state = State.Idle;

		Init();
	}

	private void Init() {
		if (!initDone) {
			
		}

		// Added on every Enter and removed only when the section is left through Back or
		// StartTutorial.
		loginFSSM.Exit += onAuthenticationExit;

		PEXAndroidBackButtonManager.Instance.BackButtonPressed += Back;

		updateConnectionButtonInteractability();
	}
		
	private void updateConnectionButtonInteractability() {
		// A null connected player means nobody is logged in: the label format then receives an
		// empty name, and only the login button is shown.
		bool notNullPlayer = PlayRealManager.Instance.Persistence.ConnectedPlayer != null;
		String playerName = notNullPlayer ? PlayRealManager.Instance.Persistence.ConnectedPlayer.name : String.Empty;
		ui.accountInfoLabel.text = String.Format(LocalizationManager.LocalizedString(notNullPlayer ? "MORE_TEXT_DOW_LOGGEDIN" : "MORE_TEXT_DOW_NOTLOGGEDIN"), playerName);
		ui.loginButton.gameObject.SetActive(!notNullPlayer);
		ui.logoutButton.gameObject.SetActive(notNullPlayer);
	}
		
	private void onAuthenticationExit(int exitCondition) {
		if(exitCondition == PEXLoginFSSM.ExitCondition_Authenticated) {
		}
		else if(exitCondition == PEXLoginFSSM.ExitCondition_Disconnected) {
			// Clears the cached buddies, invitations and game lists so nothing from the
			// disconnected account stays in the lobby.
			LobbyPersistence.BuddyListCache = null;
			LobbyPersistence.Invitations = null;
			LobbyPersistence.UpdateOngoingGameList(null);
			LobbyPersistence.UpdateOpenGameList(null);
		}
		else if(exitCondition == PEXLoginFSSM.ExitCondition_AbortedLogout) {
		}

		// Runs for every exit condition, including a cancelled login, so the label and buttons
		// always match the current connected player.
		updateConnectionButtonInteractability();

		state = State.Idle;
	}
		
	public void OpenCredits() {
		if(state == State.Idle) {
			PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.CREDITS, PEXAmplitude.ScreenEntry.OPEN_CREDITS);
			flow.SetTrigger("ACTION_openCredits");
			state = State.Credits;
		}
	}

	public void OpenRulebook() {
		if(state == State.Idle) {
			PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.GAME_MANUAL, PEXAmplitude.ScreenEntry.OPEN_GAME_MANUAL);
			flow.SetTrigger("ACTION_openHandbook");
			state = State.Rulebook;
		}
	}

	public void OpenAchievements() {
		if(state == State.Idle) {
			// Only changes state and fires no trigger; Back from Achievements falls into the
			// generic branch, which fires ACTION_back on flow.
			state = State.Achievements;
		}
	}

	public void OpenLeaderboards() {
		if(state == State.Idle) {
			PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.LEADERBOARD, PEXAmplitude.ScreenEntry.OPEN_LEADERBOARD);

			state = State.Leaderboards;

			// Leaderboards use ui.additionalFlow rather than flow, which is why Back has a
			// separate branch for this state.
			StartCoroutine(ui.leaderboard.Show());
			ui.additionalFlow.SetTrigger("ACTION_openLeaderboard");
		}
	}

	public void OpenBrowserBoardGameWebpage() {
		// Opens the board game page in the system browser without checking or changing state, so
		// it works from any sub-screen.
		Application.OpenURL("http://www.potion-publisher.example/pex.html");
	}

	public void Login() {
		// There is no Idle check here; while in Login or Logout, Back below ignores the button, so
		// loginFSSM, which is also subscribed to it, handles it.
		state = State.Login;
		loginFSSM.Enter(PEXLoginFSSM.EnterCondition_Login);
	}

	public void Logout() {
		state = State.Logout;
		loginFSSM.Enter(PEXLoginFSSM.EnterCondition_Logout);
	}

	public void StartTutorial() {
		// Requires a listener on Exit; without one the call does nothing and the state stays Idle.
		if(state == State.Idle && Exit != null) {
			PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.GAMEPLAY, PEXAmplitude.ScreenEntry.START_TUTORIAL);

			state = State.Tutorial;
			loginFSSM.Exit -= onAuthenticationExit;
			PEXAndroidBackButtonManager.Instance.BackButtonPressed -= Back;
			// state is Tutorial here, so Exit receives 7, matching ExitCondition_StartTutorial.
			Exit((int)state);
		}
	}
		
	public void Back() {
		if(state == State.Idle && Exit != null) {
			PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.MAIN_MENU, PEXAmplitude.ScreenEntry.BACK);

			loginFSSM.Exit -= onAuthenticationExit;
			PEXAndroidBackButtonManager.Instance.BackButtonPressed -= Back;
			// state is Idle, so Exit receives 0 (ExitCondition_Back); Enter resets the state to
			// Idle again anyway.
			Exit((int)state);       
		}
		else if(state == State.Leaderboards) {
			PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.ADDITIONAL_FEATURES, PEXAmplitude.ScreenEntry.BACK);

			state = State.Idle;
			ui.additionalFlow.SetTrigger("ACTION_back");
		}
		else if(state != State.Login && state != State.Logout
				&& state != State.Idle) {
			PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.ADDITIONAL_FEATURES, PEXAmplitude.ScreenEntry.BACK);

			state = State.Idle;
			flow.SetTrigger("ACTION_back");
		}
	}
}
