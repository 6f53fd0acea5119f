/*
 * Runs the buddy list section in two modes. In background it keeps a network logic object alive
 * that fills LobbyPersistence.BuddyListCache. In foreground it also handles the Android back
 * button and the add and remove buddy popups. init creates PEXLobbyPlayersNetworkLogic whenever
 * none exists and wires its events to rebuild the cache and redraw the list, while the search
 * logic and popup handlers are wired only once. Adding goes through a name search whose result
 * either shows an error or sends the add request. Removing picks a slot, asks for confirmation and
 * then calls the network logic; ForceExit disposes that logic so the next Enter recreates it.
 */
using System;
using System.Collections.Generic;
using RentaBex.Common.Plugin.Domain.Data;
using RentaBex.PlayReal.Plugin.Manager;
using PotionExplosionDigital.Nordadex.PlayReal;
using UnityEngine;

/// <summary>
/// Finite State Machine which handles all the logic in the Buddy Lobby section.
/// </summary>
public class PEXBuddyLobbyFSSM : PEXFSSM {

	public const int EnterCondition_Foreground = 0;

	public const int EnterCondition_Background = 1;

	public const int ExitCondition_Back = 0;

	/// <summary>
	/// IdleForeground and IdleBackground must stay first: Back tests state &lt;= IdleBackground and
	/// passes (int)state, 0 or 1, to Exit.
	/// </summary>
	private enum State { IdleForeground, IdleBackground, AddBuddy, RemoveBuddy }

	[Serializable]
	public class UI {
		[Header("Popups")]
		public PopupBuddySearchGraphic buddySearchPopup;

		[Header("Popups flow")]
		public Animator additionalFlow;

		[Header("Buddy list")]
		public BuddyListGraphic buddyListGraphic;

		[Header("Popup-related content")]
		public TMPro.TextMeshProUGUI deleteBuddyLabel;
	}

	#region Public fields

	public PEXOnlineLobbyFSSM onlineLobby;

	public DoWNetworkParameters searchSysNetworkParams;

	[Header("UI")]
	public UI ui;

	#endregion


	#region Private fields

	/// <summary>
	/// DoW id of the buddy awaiting removal confirmation; -1 when no removal is pending.
	/// </summary>
	private int eligibleBuddyDoWId = -1;

	private PEXLobbyPlayersNetworkLogic playersLogic;

	private BuddySearchLogic searchLogic;

	private State state;

	private List<com.zenmerix.Player> buddyList;

	private bool initDone;

	#endregion

	#region Properties

	public BuddyListGraphic Graphic { get; set; }


	#endregion


	void Start () {
		// Start runs once, so this handler is added once; selecting a slot only opens the removal
		// popup while idle in foreground.
		ui.buddyListGraphic.SelectBuddyRequest += RemoveBuddy;
	}

	public override void Enter(int enterCondition) {
		if(enterCondition == EnterCondition_Foreground) {
			// Skips init only when returning from background with the network logic still alive
			// and its handlers live; after ForceExit, playersLogic is null and init runs again.
			if(state != State.IdleBackground || playersLogic == null)
				init();

			PEXAndroidBackButtonManager.Instance.BackButtonPressed += Back;

			state = State.IdleForeground;

			// Draws whatever list was cached earlier, for example while the section was in
			// background, right away.
			if(LobbyPersistence.BuddyListCache != null)
				ui.buddyListGraphic.LoadBuddyList(LobbyPersistence.BuddyListCache.ToArray(), null);
		}
		else {
			// Background entry always runs init; with playersLogic already present and search set
			// up, init only asks the server for the buddy list again.
			this.state = State.IdleBackground;
			init();
		}
	}

	public override void ForceExit (int forcedExitCondition) {
		PEXAndroidBackButtonManager.Instance.BackButtonPressed -= Back;
		// Disposing and clearing playersLogic makes the next init build new network logic and
		// subscribe its events again.
		if(playersLogic != null) {
			playersLogic.Dispose();
			playersLogic = null;
		}
	}

	private void init() {
		if(playersLogic == null) {
			playersLogic = new PEXLobbyPlayersNetworkLogic(PlayRealManager.Instance.ServerConnection, PlayRealManager.Instance.Persistence);
			playersLogic.Init();

			// A single buddy change is appended to the cache, which is created on first use, then
			// added to presence monitoring and redrawn, whether or not the section is in
			// foreground.
			playersLogic.BuddyStateChanged += (buddy) => {
				PlayerGraphicInfo info = new PlayerGraphicInfo();
				info.name = buddy.name;
				info.rank = buddy.rank;
				info.rankScore = buddy.rank_score;
				info.isBuddy = true;
				info.playerDoWId = buddy.w_w_w_id;
				info.customCoatOfArms = DataManager.GraphicResources.GetCustomCoatOfArmsDownloadURL(buddy);
				if(LobbyPersistence.BuddyListCache == null)
					LobbyPersistence.BuddyListCache = new List<PlayerGraphicInfo>();
				LobbyPersistence.BuddyListCache.Add(info);
				if(LobbyPersistence.PresenceMonitor != null)
					LobbyPersistence.PresenceMonitor.AddToMonitorList(new List<int> { buddy.w_w_w_id });
				ui.buddyListGraphic.LoadBuddyList(LobbyPersistence.BuddyListCache.ToArray(), null);
			};

			playersLogic.BuddyListReceived += (list) => {
				// A full list replaces the cache: each entry is mapped to PlayerGraphicInfo with
				// its coat of arms download URL, and all ids are handed to the presence monitor.
				var buddies = list.ConvertAll(p => new PlayerGraphicInfo() {
					name = p.name,
					rank = p.rank,
					rankScore = p.rank_score,
					isBuddy = true,
					playerDoWId = p.w_w_w_id,
					customCoatOfArms = DataManager.GraphicResources.GetCustomCoatOfArmsDownloadURL(p) });
				LobbyPersistence.BuddyListCache = buddies;

				if(LobbyPersistence.PresenceMonitor != null)
					LobbyPersistence.PresenceMonitor.AddToMonitorList(buddies.ConvertAll(p => p.playerDoWId));

				// In background only the cache is updated; Enter draws it on the next foreground
				// entry.
				if(state != State.IdleBackground)
					ui.buddyListGraphic.LoadBuddyList(buddies.ToArray(), null);
				
			};

		}
		// Search logic and popup handlers are built once; on later init calls the server is asked
		// for the buddy list instead.
		if(!initDone) {
			searchLogic = new BuddySearchLogic(searchSysNetworkParams);

			searchLogic.SearchSysReady += (bool ready) => {
				// Leaves the searching state whatever the value of ready.
				ui.buddySearchPopup.ToggleSearchingState(false);
			};
			searchLogic.Init();

			ui.buddySearchPopup.SearchAndTryAddBuddy += (string bName) => {
				ui.buddySearchPopup.ToggleSearchingState(true);
				searchLogic.SearchName(bName, false);
			};

			ui.buddySearchPopup.SearchValueChanged += (string val) => {
				// The search button is enabled only for non-empty text, and any previous error is
				// hidden as soon as the text changes.
				ui.buddySearchPopup.AllowBuddySearch(!String.IsNullOrEmpty(val));
				ui.buddySearchPopup.errorFeedbackObject.SetActive(false);
				ui.buddySearchPopup.errorFeedbackLabel.enabled = false;
				ui.buddySearchPopup.errorFeedbackLabel.text = String.Empty;
			};

			searchLogic.SearchResultReceived += (buddyName, buddyDoWId) => {
				ui.buddySearchPopup.ToggleSearchingState(false);
				// An empty name means no match, and a match whose id equals the connected player's
				// id is rejected; any other match is added straight away, with no further
				// confirmation step.
				if (String.IsNullOrEmpty(buddyName)) {
					ui.buddySearchPopup.errorFeedbackObject.SetActive(true);
					ui.buddySearchPopup.errorFeedbackLabel.enabled = true;
					ui.buddySearchPopup.errorFeedbackLabel.text = LocalizationManager.LocalizedString("BUDDYLIST_ADD_NOTFOUND");
				}
				else if(buddyDoWId.Equals(PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id)) {
					ui.buddySearchPopup.errorFeedbackObject.SetActive(true);
					ui.buddySearchPopup.errorFeedbackLabel.enabled = true;
					ui.buddySearchPopup.errorFeedbackLabel.text = LocalizationManager.LocalizedString("BUDDYLIST_ADD_MYSELF");
				}
				else
					ConfirmAddBuddy(buddyDoWId);
			};

			initDone = true;
		}
		else
			PlayRealManager.Instance.ServerConnection.AsyncBuddyListRequest();

		// The online lobby makes a new presence monitor each time the section is entered.
		if(LobbyPersistence.PresenceMonitor != null) {
			// Redraws from the cache on every presence update so the list follows presence
			// changes.
			LobbyPersistence.PresenceMonitor.PresenceUpdated += () => {
				if(LobbyPersistence.BuddyListCache != null)
					ui.buddyListGraphic.LoadBuddyList(LobbyPersistence.BuddyListCache.ToArray(), null);
			};
		}
	}

	public void Back() {
		// Analytics are recorded only for a back press in foreground; a background exit skips
		// them.
		if(state == State.IdleForeground)
			PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.BUDDY_LIST, PEXAmplitude.ScreenEntry.BACK);

		// From either idle state the section exits with (int)state (0 in foreground) and then
		// stays in IdleBackground, so the network logic keeps running and the next foreground
		// Enter skips init.
		if(state <= State.IdleBackground && Exit != null) {
			PEXAndroidBackButtonManager.Instance.BackButtonPressed -= Back;
			Exit((int) state);
			state = State.IdleBackground;
		}
		else if(state == State.AddBuddy) {
			ui.additionalFlow.SetTrigger("ACTION_back");
			state = State.IdleForeground;
		}
		else if(state == State.RemoveBuddy) {
			// Dropping the pending id cancels the removal without contacting the server.
			eligibleBuddyDoWId = -1;
			ui.additionalFlow.SetTrigger("ACTION_back");
			state = State.IdleForeground;
		}

	}

	/// <summary>
	/// Opens the add buddy popup interface.
	/// </summary>
	public void AddBuddy() {
		if(state == State.IdleForeground) {
			state = State.AddBuddy;

			// The search connection is opened every time the popup opens; results arrive through
			// SearchResultReceived, wired in init.
			searchLogic.Connect();

			ui.additionalFlow.SetTrigger("ACTION_addFriend");
		}
	}

	public void ConfirmAddBuddy(int DoWId) {

		// Sends the request in any state and leaves the cache untouched; the popup is closed only
		// if the add popup is the one open.
		PlayRealManager.Instance.ServerConnection.AddBuddy(DoWId);

		//closes search popup
		if(state == State.AddBuddy) {
			ui.additionalFlow.SetTrigger("ACTION_back");
			state = State.IdleForeground;
		}

	}

	public void RemoveBuddy(int index, PlayerSlotDescriptionGraphic slot) {
		if(state == State.IdleForeground) {
			// Only the id is kept for the server call; the name fills the confirmation text.
			eligibleBuddyDoWId = slot.DoWId;
			ui.deleteBuddyLabel.text = String.Format(
				LocalizationManager.LocalizedString("BUDDYLIST_POPUP_REMOVE_DESCR"),
				slot.PlayerName);
			ui.additionalFlow.SetTrigger("ACTION_removeFriend");
			state = State.RemoveBuddy;
		}
	}

	public void ConfirmRemoveBuddy() {

		if(state == State.RemoveBuddy) {
			// Uses the id stored by RemoveBuddy; the list is then redrawn from
			// LobbyPersistence.BuddyListCache as it stands after this call.
			playersLogic.RemoveBuddy(eligibleBuddyDoWId);
			eligibleBuddyDoWId = -1;
			ui.buddyListGraphic.LoadBuddyList(LobbyPersistence.BuddyListCache.ToArray(), null);
			ui.additionalFlow.SetTrigger("ACTION_back");
			state = State.IdleForeground;
		}
	}
		

}
