/*
 * Drives login and logout against the game server through PEXLoginLogic, keeping a State that
 * decides which server events still matter. A login moves from WaitingCredentials to
 * ConnectingToServer, LoggingIn and then Authenticated, as Connect, the connected event and the
 * authenticated event follow one another. Errors and disconnects send it back to
 * WaitingCredentials with a message. A logout goes from WaitingLogoutConfirm to LoggingOut and
 * ends on the disconnected event. Every exit passes (int)state to Exit, so the enum order gives
 * the exit values, and credentials saved through DataManager let Enter connect without showing the
 * form.
 */
using System;
using RentaBex.PlayReal.Plugin.Manager;
using com.zenmerix.async;
using PotionExplosionDigital.Nordadex.PlayReal;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Finite State Machine which handles all the logic of the authentication process.
/// </summary>
public class PEXLoginFSSM : PEXFSSM {

	/// <summary>
	/// Equals (int)State.Authenticated; the other exit constants likewise match WaitingCredentials
	/// (0), LoggingOut (5) and LogoutCancelled (6).
	/// </summary>
	public const int ExitCondition_Authenticated = 3;

	public const int ExitCondition_Cancel = 0;

	public const int ExitCondition_Disconnected = 5;

	public const int ExitCondition_AbortedLogout = 6;

	public const int EnterCondition_Login = 0;

	public const int EnterCondition_Logout = 1;

	/// <summary>
	/// Order must not change: doExit passes (int)state, and the ExitCondition constants are these
	/// positions.
	/// </summary>
	private enum State {
		WaitingCredentials,
		ConnectingToServer, LoggingIn, Authenticated,
		WaitingLogoutConfirm, LoggingOut, LogoutCancelled }

	[Serializable]
	public class ErrorUI {
		public TMPro.TextMeshProUGUI feedLabel;
		public GameObject panel;

		public string Feed {
			get {
				return feedLabel.text;
			}
			set {
				feedLabel.text = value;
			}
		}

		/// <summary>
		/// Shows or hides the panel and the label together.
		/// </summary>
		public void SetVisible(bool visible) {
			panel.SetActive(visible);
			feedLabel.enabled = visible;
		}
	}

	[Serializable]
	public class UI {
		[Header("Login")]
		public UnityEngine.UI.InputField loginNameInputField;
		public UnityEngine.UI.InputField loginPasswordInputField;
		public UnityEngine.UI.Button loginButton;
		public UnityEngine.UI.Button closeButton;
		public ErrorUI errorUI;

		[Header("Wait popup elements")]
		public TMPro.TextMeshProUGUI waitingLabel;

		public void UpdateLoginButtonEnabled() {
			// Login is enabled only when both the name and the password are non-empty.
			loginButton.interactable = loginPasswordInputField.text != null && loginPasswordInputField.text.Length > 0
									   && loginNameInputField.text != null && loginNameInputField.text.Length > 0;
		}
	}

	#region PUBLIC FIELDS

	public bool DEV_SkipAutoLogin;
	public UI ui;
	public DoWExtendedNetworkParameters extNetworkParameters;

	#endregion

	#region PRIVATE/PROTECTED FIELDS

	private State state;

	private PEXLoginLogic loginLogic;

	private bool initDone;

	/// <summary>
	/// Set when the user backs out while a connection or login is in progress, so a late
	/// authenticated event disconnects instead of completing the login.
	/// </summary>
	private bool canceledLoginGuard;

	#endregion

	#region IFSSM

	public override void Enter(int enterCondition) {
		Init();

		//plug back in credentials, if any
		if(DataManager.Instance.LastCredentials()[0] != null || DataManager.Instance.LastCredentials()[1] != null)
			ui.loginNameInputField.text = DataManager.Instance.LastCredentials()[0];

		// LastCredentials()[0] is the name and [1] the stored password digest saved by TryLogin;
		// only when both are present and DEV_SkipAutoLogin is off does login skip the form.
		if (enterCondition == EnterCondition_Login) {
			ui.UpdateLoginButtonEnabled();
			state = State.WaitingCredentials;

			//if there's persisted login credentials, go straight to server connection,
			//otherwise ask user to fill out the form
			if(DataManager.Instance.LastCredentials()[0] != null && DataManager.Instance.LastCredentials()[1] != null && !DEV_SkipAutoLogin)
				Connect();
			else
				flow.SetTrigger("ACTION_openLogin");
		}
		else if(enterCondition == EnterCondition_Logout) {
			// Logout waits for the user's confirmation, which calls Logout below.
			state = State.WaitingLogoutConfirm;
			flow.SetTrigger("ACTION_openLogout");
		}
	}

	private void Init() {
		if (!initDone) {
			// Built and subscribed once; later Enter calls reuse the same login logic.
			loginLogic = new PEXLoginLogic(PlayRealManager.Instance.ServerConnection, PlayRealManager.Instance.Persistence, extNetworkParameters.GameID);
			loginLogic.LogEnabled = PlayRealManager.Instance.LogLogicEnabled;
			loginLogic.ConnectedToServerEvent += LoginLogic_ConnectedToServerEvent;
			loginLogic.DisconnectedFromServerEvent += LoginLogic_DisconnectedFromServerEvent;
			loginLogic.AuthenticatedEvent += LoginLogic_AuthenticatedEvent;
			loginLogic.AuthenticateErrorEvent += LoginLogic_AuthenticateErrorEvent;
			loginLogic.Init();
			initDone = true;
		}

		// Removing the handler before adding it keeps a single back handler however many times
		// Enter runs.
		PEXAndroidBackButtonManager.Instance.BackButtonPressed -= Back;
		PEXAndroidBackButtonManager.Instance.BackButtonPressed += Back;
	}

	private void LoginLogic_ConnectedToServerEvent() {
		// The connection leads to authentication only if the user has not backed out in the
		// meantime, since Back resets the state to WaitingCredentials.
		if(state == State.ConnectingToServer) {
			state = State.LoggingIn;
			loginLogic.AuthenticateUser();
		}
	}

	private void LoginLogic_DisconnectedFromServerEvent() {
		// A drop during login only returns to the form state; no exit is raised.
		if(state == State.ConnectingToServer || state == State.LoggingIn) {
			state = State.WaitingCredentials;
		}
		else if(state == State.LoggingOut) {
			// During logout, the disconnect is the success signal: analytics user properties and
			// the saved password are cleared, and the FSSM exits from LoggingOut with 5
			// (ExitCondition_Disconnected).
			flow.SetTrigger("CONDITION_logoutOK");
			Amplitude.Instance.clearUserProperties();
			DataManager.Instance.ErasePswCredential();
			doExit();
		}
	}

	private void LoginLogic_AuthenticatedEvent(AsyncConnectedRequest asyncConnectedRequest) {
		// Backing out during login does not stop the server from authenticating; the guard turns
		// that late success into a disconnect and is then cleared.
		if (canceledLoginGuard) {
			this.loginLogic.Disconnect();
			this.canceledLoginGuard = false;
		} else {
			if(state == State.LoggingIn) {
				// Exit receives 3, ExitCondition_Authenticated.
				state = State.Authenticated;
				flow.SetTrigger("CONDITION_loginOK");
				Amplitude.Instance.setUserId(asyncConnectedRequest.player.name);
				doExit();
			}
		}
	}
		
	private void LoginLogic_AuthenticateErrorEvent(AsyncConnectionErrorRequest errorRequest = null) {
		if(state == State.LoggingIn) {
			state = State.WaitingCredentials;
			flow.SetTrigger("CONDITION_loginError");
			this.loginLogic.Disconnect();
			ui.errorUI.SetVisible(true);
			// A failed login drops the saved password, so the next Enter shows the form instead of
			// retrying automatically.
			DataManager.Instance.ErasePswCredential();

			switch(errorRequest.code) {
				case AsyncConnectionErrorRequest.ConnectionError.WRONGCREDENTIALS:
					ui.errorUI.Feed = LocalizationManager.LocalizedString("DOW_ERROR_WRONGCREDENTIALS");
					break;
				case AsyncConnectionErrorRequest.ConnectionError.MAINTENANCE:
					ui.errorUI.Feed = LocalizationManager.LocalizedString("DOW_ERROR_MAINTENANCE");
					break;
				case AsyncConnectionErrorRequest.ConnectionError.NEEDAUTH:
					ui.errorUI.Feed = LocalizationManager.LocalizedString("DOW_ERROR_NEEDAUTH");
					break;
				case AsyncConnectionErrorRequest.ConnectionError.SERVERFULL:
					ui.errorUI.Feed = LocalizationManager.LocalizedString("DOW_ERROR_SERVERFULL");
					break;
				case AsyncConnectionErrorRequest.ConnectionError.GENERICERROR:
				case AsyncConnectionErrorRequest.ConnectionError.GAMEDATAERROR:
				case AsyncConnectionErrorRequest.ConnectionError.UPDATEORINSTALL:
					// These codes share one message, into which the enum member's name is
					// formatted, for example GENERICERROR.
					ui.errorUI.Feed = String.Format(LocalizationManager.LocalizedString("DOW_GENERICERROR"), Enum.GetName(typeof(AsyncConnectionErrorRequest.ConnectionError), errorRequest.code));
					break;
				default:
					ui.errorUI.Feed = LocalizationManager.LocalizedString("DOW_ERROR_UNKNOWN");
					break;
			}
		}
		else if(state == State.ConnectingToServer) {
			state = State.WaitingCredentials;
			flow.SetTrigger("CONDITION_loginError");
			this.loginLogic.Disconnect();
			ui.errorUI.SetVisible(true);
			ui.errorUI.Feed = LocalizationManager.LocalizedString("DOW_ERROR_NOCONNECTION");
		}
	}
		
	#endregion

	#region LOGIC

	private void Connect() {
		if (state == State.WaitingCredentials) {

			// Cleared so that a guard left over from an earlier cancelled attempt cannot drop this
			// login.
			canceledLoginGuard = false;
			//proceed to connection screen
			if(ui.waitingLabel != null)
				ui.waitingLabel.text = String.Format(LocalizationManager.LocalizedString("DOW_LOADING_DESCR"), ui.loginNameInputField.text);
			flow.SetTrigger("ACTION_connect");
			state = State.ConnectingToServer;

			//start try to connect
			try {
				// Exceptions thrown here go to the error handler; the state is already
				// ConnectingToServer, so it shows the no-connection message.
				loginLogic.Connect();
			}
			catch (Exception) {
				LoginLogic_AuthenticateErrorEvent(null);
			}

		}
	}

	#endregion


	#region UI CALLBACKS

	private void OnDestroy() {
		if(loginLogic != null) {
			loginLogic.ConnectedToServerEvent -= this.LoginLogic_ConnectedToServerEvent;
			loginLogic.DisconnectedFromServerEvent -= this.LoginLogic_DisconnectedFromServerEvent;
			loginLogic.AuthenticatedEvent -= this.LoginLogic_AuthenticatedEvent;
			loginLogic.AuthenticateErrorEvent -= this.LoginLogic_AuthenticateErrorEvent;
			loginLogic.Dispose();
		}
	}
		
	public void OnInputFieldValueChanged(UnityEngine.UI.InputField field) {
		ui.UpdateLoginButtonEnabled();
	}

	public void TryLogin() {
		if (state == State.WaitingCredentials) {
			ui.errorUI.SetVisible(false);
			// The name and a digest of the password are saved before connecting, which lets a
			// later Enter log in automatically.
			DataManager.Instance.SaveCredentials(ui.loginNameInputField.text, cryptPsw());
			Connect();
		}
	}

	public void Back() {
		ui.errorUI.SetVisible(false);

		if (state == State.WaitingCredentials && Exit != null) {
			// Exit gets 0 (ExitCondition_Cancel) because the state is still WaitingCredentials;
			// the animator trigger fires after the exit callback.
			doExit();
			flow.SetTrigger("ACTION_back");
		}
		else if(state == State.WaitingLogoutConfirm && Exit != null) {
			// Both logout states become LogoutCancelled, so Exit gets 6
			// (ExitCondition_AbortedLogout).
			state = State.LogoutCancelled;
			doExit();
			flow.SetTrigger("ACTION_back");
		}
		else if(state == State.LoggingOut && Exit != null) {
			// In LoggingOut the disconnect was already requested; with the state now
			// LogoutCancelled, its later disconnected event no longer triggers the logout exit.
			state = State.LogoutCancelled;
			doExit();
			flow.SetTrigger("ACTION_back");
		}
		else if(state == State.LoggingIn || state == State.ConnectingToServer) {
			// Cancelling mid-login stays in the section: the guard handles a late authentication,
			// the saved password is erased and the form state is restored.
			canceledLoginGuard = true;

			Amplitude.Instance.clearUserProperties();
			DataManager.Instance.ErasePswCredential();
			loginLogic.Disconnect();

			state = State.WaitingCredentials;
			flow.SetTrigger("ACTION_back");
		}
	}

	private void doExit() {
		PEXAndroidBackButtonManager.Instance.BackButtonPressed -= Back;
		// Every exit path unsubscribes from the back button; Init adds it again on the next Enter.
		Exit((int)state);
	}
		
	private String cryptPsw() {
		// MD5 over the ASCII bytes of the password, with characters outside ASCII becoming '?'
		// before hashing; BitConverter gives pairs such as "3F-A0", so removing the dashes yields
		// 32 uppercase hex characters.
		MD5 md5Hash = MD5.Create();
		byte[] encodedPsw = Encoding.ASCII.GetBytes(ui.loginPasswordInputField.text);
		return BitConverter.ToString(md5Hash.ComputeHash(encodedPsw)).Replace("-", String.Empty);
	}

	public void Logout() {
		// Acts only after Enter with EnterCondition_Logout; success is then signalled by the
		// disconnected event.
		if(initDone && state == State.WaitingLogoutConfirm) {
			state = State.LoggingOut;
			loginLogic.Disconnect();
		}
	}

	/// <summary>
	/// These two methods open account pages in the system browser and leave the state unchanged.
	/// </summary>
	public void OpenBrowserForgotPassword() {
		Application.OpenURL("https://account.game-network.example/reset");
	}

	public void OpenBrowserRegister() {
		Application.OpenURL("https://account.game-network.example/signup");
	}

	#endregion

}
