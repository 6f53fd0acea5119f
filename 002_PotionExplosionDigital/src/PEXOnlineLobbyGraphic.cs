/*
 * Drives the online lobby screen: two scrolling lists of game slots (the player's ongoing games
 * and the open public games), tab switching, notification badges, player and game statistics, and
 * a rank and time-limit filter summary. Init must run before either list refresh, because it
 * creates the two slot lists those refreshes fill. Each refresh reads games from LobbyPersistence
 * by index, reuses an existing slot (matched by game id, else any hidden one) or creates one, and
 * marks it Refreshed. Unmarked slots are hidden and kept for reuse, up to five, and the rest are
 * destroyed. Clicking a slot fires SelectGameRequest along with the index of the tab shown at that
 * moment.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Threading;
using System.Linq;
using RentaBex.PlayReal.Plugin.Manager;
using PEX.Extentions;
using TMPro;
using com.zenmerix;
using ProtoBuf;
using com.zenmerix.@async;
using com.zenmerix.game;

public class PEXOnlineLobbyGraphic : MonoBehaviour
{
	/// <summary>
	/// One badge, a GameObject shown or hidden, plus the text label that shows its count.
	/// </summary>
	[Serializable]
	public class NotificationBadge
	{
		public GameObject badge;

		public TextMeshProUGUI badgeValue;
	}

	/// <summary>
	/// Inspector references for every element the lobby updates, grouped by the Header attributes.
	/// </summary>
	[Serializable]
	public class UI
	{
		[Header("In progress game List")]
		public RectTransform inProgressGamesScrollContent;

		public TextMeshProUGUI noInProgressGameInfoLabel;

		[Header("Open game List")]
		public RectTransform openGamesScrollContent;

		public TextMeshProUGUI noOpenGameInfoLabel;

		[Header("Tab selectors")]
		public Toggle[] toggles;

		public Animator togglesAnima;

		[Header("Tabs")]
		public RectTransform[] tabs;

		[Header("Dynamic elements ref")]
		public RectTransform gameSlotRef;

		/// <summary>
		/// Height of one slot; each list's content height is this times the number of listed slots.
		/// </summary>
		public int gameSlotPreferredHeight;

		[Header("Animated buttons")]
		public PEXDefaultAnimatedButton[] buttons;

		[Header("Buttons (that acts as Toggles)")]
		public Toggle invitationButton;

		public Toggle filterButton;

		[Header("Notifications")]
		public NotificationBadge inviteNotifications;

		public NotificationBadge inProgressGamesNotifications;

		[Header("Statistics")]
		public TextMeshProUGUI currentGames;

		public TextMeshProUGUI currentPlayers;

		[Header("Filters info")]
		public TextMeshProUGUI filtersLabel;
	}

	[Header("UI")]
	public PEXOnlineLobbyGraphic.UI ui;

	/// <summary>
	/// Raised with the active tab index and the clicked slot; the slot may be null if the clicked
	/// slot is not an OnlineGameListSlot.
	/// </summary>
	public Action<int, OnlineGameListSlot> SelectGameRequest;

	private List<OnlineGameListSlot> inProgressGames;

	private List<OnlineGameListSlot> openGames;

	/// <summary>
	/// Tab index; 0 is the personal games tab, any other value the public games tab. It is kept
	/// across disable and enable, so OnEnable restores the same tab.
	/// </summary>
	private int activeList = 0;

	public int FiltersRankedValue
	{
		get;
		set;
	}

	public int FiltersTimeSpanValue
	{
		get;
		set;
	}

	/// <summary>
	/// Resets both filters to their starting values and allocates the slot lists, discarding any
	/// slots tracked before.
	/// </summary>
	public void Init()
	{
		this.FiltersRankedValue = 2;
		this.FiltersTimeSpanValue = 8;
		this.RefreshFilterDescriptionLabel();
		this.inProgressGames = new List<OnlineGameListSlot>();

		this.openGames = new List<OnlineGameListSlot>();
	}

	/// <summary>
	/// Entry animations start one frame later (see Activate); the label and tab animation are
	/// refreshed at once.
	/// </summary>
	private void OnEnable()
	{
		this.StartCoroutine(this.Activate());
		this.RefreshFilterDescriptionLabel();
		this.OnSwitchTab(this.activeList);
	}

	/// <summary>
	/// Waits one frame before playing each button's entry animation, so the buttons play it only
	/// after the enable step has finished.
	/// </summary>
	public IEnumerator Activate()
	{
		yield return null;
		for (int i = 0; i < this.ui.buttons.Length; i++)
		{
			this.ui.buttons[i].ApplyEntryAnimation();
		}
		yield break;
	}

	public GenericPopup GetWarningPopup(string title, string message)
	{
		return DataManager.GraphicResources.InstantiateWarningPopup(base.GetComponent<RectTransform>(), title, message, false);
	}

	/// <summary>
	/// Builds the reconnecting popup from a Resources prefab and parents it under this lobby. Scale
	/// and local position are reset after SetParent so the popup sits centred at natural size
	/// whatever its parent's transform.
	/// </summary>
	public GenericPopup ShowLoggingPopup(string message)
	{
		RectTransform original = Resources.Load<RectTransform>("LobbyPrefabs/Popup_reconnecting");
		RectTransform rectTransform = UnityEngine.Object.Instantiate<RectTransform>(original);
		GenericPopup componentInChildren = rectTransform.GetComponentInChildren<GenericPopup>();
		componentInChildren.Message = message;
		rectTransform.SetParent(base.GetComponent<RectTransform>());
		rectTransform.localScale = Vector3.one;
		rectTransform.localPosition = Vector3.zero;
		return componentInChildren;
	}

	/// <summary>
	/// Zero invites hides the badge and disables the invitation button; any positive count enables
	/// the button and shows the number.
	/// </summary>
	public void SetInvitesNotification(int queueLength)
	{
		if (this.ui.inviteNotifications != null)
		{
			this.ui.invitationButton.interactable = queueLength > 0;
			this.ui.inviteNotifications.badge.SetActive(queueLength > 0);
			this.ui.inviteNotifications.badgeValue.text = queueLength.ToString();
		}
	}

	/// <summary>
	/// Badge reads "myTurn/total", e.g. "2/5", and is hidden when total is 0.
	/// </summary>
	public void SetPersonalGamesNotification(int myTurn, int total)
	{
		if (this.ui.inProgressGamesNotifications != null)
		{
			this.ui.inProgressGamesNotifications.badge.SetActive(total > 0);
			this.ui.inProgressGamesNotifications.badgeValue.text = myTurn + "/" + total;
		}
	}

	public void RefreshOnlinePlayerStatistics(int nPlayers)
	{
		this.ui.currentPlayers.text = string.Format(LocalizationManager.LocalizedString("ONLINE_STATS_PLAYERSCOUNT"), nPlayers);
	}

	public void RefreshOnlineGamesStatistics(int nGames)
	{
		this.ui.currentGames.text = string.Format(LocalizationManager.LocalizedString("ONLINE_STATS_GAMESCOUNT"), nGames);
	}

	/// <summary>
	/// Each filter's description is wrapped in a colour tag when its value differs from the "All"
	/// value, which highlights active filters in the label.
	/// </summary>
	public void RefreshFilterDescriptionLabel()
	{
		this.ui.filtersLabel.text = string.Format(LocalizationManager.LocalizedString("ONLINE_LOBBY_FILTERSDATA_LABEL"), ((this.FiltersRankedValue != DataManager.Filters.RankFilterValue_All) ? "<#5EE0B8>" : string.Empty) + DataManager.Filters.GetRankedDescription(this.FiltersRankedValue) + ((this.FiltersRankedValue != 2) ? "</color>" : string.Empty), ((this.FiltersTimeSpanValue != DataManager.Filters.TimeSpanFilterValue_All) ? "<#5EE0B8>" : string.Empty) + DataManager.Filters.GetTimeSpanIndexDescription(this.FiltersTimeSpanValue) + ((this.FiltersTimeSpanValue != DataManager.Filters.TimeSpanFilterValue_All) ? "</color>" : string.Empty));
	}

	/// <summary>
	/// Rebuilds the ongoing games list from LobbyPersistence. Slots destroyed by an earlier call's
	/// trim are still in the list, so they are pruned first. Every slot is then cleared of
	/// Refreshed, so only slots that RefreshOngoingGameSlot lists this pass end up marked.
	/// </summary>
	public void RefreshOngoingGameList()
	{
		this.inProgressGames.RemoveAll(delegate(OnlineGameListSlot gi)
		{
			return gi == null || gi.gameObject == null;
		});
		this.inProgressGames.ForEach(delegate(OnlineGameListSlot gi)
		{
			gi.Refreshed = false;
		});
		int listedCount = 0;
		for (int i = 0; i < LobbyPersistence.OngoingGamesCount; i++)
		{
			if (this.RefreshOngoingGameSlot(i))
			{
				listedCount++;
			}
		}
		// When nothing is listed, forcing child height lets the "no games" label fill the content
		// area.
		bool hasGames = listedCount > 0;
		this.ui.inProgressGamesScrollContent.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = !hasGames;
		this.ui.noInProgressGameInfoLabel.gameObject.SetActive(!hasGames);
		this.inProgressGames.RemoveAll((OnlineGameListSlot s) => s == null);
		// Slots not listed this pass are hidden rather than destroyed so later refreshes can reuse
		// them.
		List<OnlineGameListSlot> staleSlots = this.inProgressGames.FindAll((OnlineGameListSlot gi) => !gi.Refreshed);
		staleSlots.ForEach(delegate(OnlineGameListSlot gi)
		{
			gi.gameObject.SetActive(false);
		});
		// Counts listed slots whose active player is the connected player, for the "my turn" part
		// of the badge. Hidden slots are excluded by the Refreshed check.
		int myTurnCount = 0;
		if (PlayRealManager.Instance.Persistence.ConnectedPlayer != null)
		{
			using (List<OnlineGameListSlot>.Enumerator enumerator = this.inProgressGames.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					OnlineGameListSlot slot = enumerator.Current;
					StatusReport sr = slot.GameDetails as StatusReport;
					if (sr != null)
					{
						Player player = sr.players.Find((Player p) => p.id == sr.active_player);
						if (player != null)
						{
							if (player.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id && slot.Refreshed)
							{
								myTurnCount++;
							}
						}
					}
				}
			}
		}
		this.SetPersonalGamesNotification(myTurnCount, listedCount);
		// Keeps at most five hidden slots, destroying from the end of the stale list; with 8 stale
		// slots, 3 are destroyed. These stay in inProgressGames until the next call prunes them.
		while (staleSlots.Count > 5)
		{
			UnityEngine.Object.Destroy(staleSlots.GetAndRemoveLast<OnlineGameListSlot>().gameObject);
		}
		// With no games, anchorMin is (0,0) and height 0; otherwise anchorMin is (0,1) and height
		// is slot height times listed count, e.g. 120 × 3 = 360.
		this.ui.inProgressGamesScrollContent.anchorMin = (!hasGames) ? Vector2.zero : Vector2.up;
		this.ui.inProgressGamesScrollContent.sizeDelta = new Vector2(this.ui.inProgressGamesScrollContent.sizeDelta.x, (!hasGames) ? 0f : ((float)(this.ui.gameSlotPreferredHeight * listedCount)));
	}

	/// <summary>
	/// Same refresh cycle as the ongoing list, but every open game gets a slot, and trimmed slots
	/// are also removed from openGames right away.
	/// </summary>
	public void RefreshOpenGameList()
	{
		this.openGames.RemoveAll(delegate(OnlineGameListSlot gi)
		{
			return gi.gameObject == null;
		});
		this.openGames.ForEach(delegate(OnlineGameListSlot gi)
		{
			gi.Refreshed = false;
		});
		for (int i = 0; i < LobbyPersistence.OpenGamesCount; i++)
		{
			this.RefreshOpenGameSlot(i);
		}
		List<OnlineGameListSlot> staleSlots = this.openGames.FindAll((OnlineGameListSlot gi) => !gi.Refreshed);
		staleSlots.ForEach(delegate(OnlineGameListSlot gi)
		{
			gi.gameObject.SetActive(false);
		});
		while (staleSlots.Count > 5)
		{
			OnlineGameListSlot destroyedSlot = staleSlots.GetAndRemoveLast<OnlineGameListSlot>();
			this.openGames.Remove(destroyedSlot);
			UnityEngine.Object.Destroy(destroyedSlot.gameObject);
		}
		// Counts the slots marked Refreshed this pass. A slot hidden by a filter or by version
		// still counts here, because those checks leave Refreshed set. Example: 10 slots with 7
		// stale trims to 8 and 5, leaving 3.
		int visibleCount = this.openGames.Count - staleSlots.Count;
		bool hasGames = visibleCount > 0;
		this.ui.openGamesScrollContent.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = !hasGames;
		this.ui.noOpenGameInfoLabel.gameObject.SetActive(!hasGames);
		this.ui.openGamesScrollContent.anchorMin = (!hasGames) ? Vector2.zero : Vector2.up;
		this.ui.openGamesScrollContent.sizeDelta = new Vector2(this.ui.openGamesScrollContent.sizeDelta.x, (!hasGames) ? 0f : ((float)(this.ui.gameSlotPreferredHeight * visibleCount)));
	}

	/// <summary>
	/// Fills the slot for one ongoing game and returns true when it is listed. Only PLAYING,
	/// PROPOSED, FINISHED and CANCELLED games are considered.
	/// </summary>
	private bool RefreshOngoingGameSlot(int slotIndex)
	{
		StatusReport statusReport = LobbyPersistence.GetOngoingGame(slotIndex);
		if (statusReport.status != GameStatus.PLAYING
			&& statusReport.status != GameStatus.PROPOSED
			&& statusReport.status != GameStatus.FINISHED
			&& statusReport.status != GameStatus.CANCELLED)
		{
			return false;
		}
		// A proposed game is listed only once the connected player's confirmation exists and is
		// accepted.
		if (statusReport.status == GameStatus.PROPOSED)
		{
			InvitationDetails.Confirmation confirmation = null;
			List<InvitationDetails.Confirmation> confirmation2 = statusReport.invitation.confirmation;
			Player iAmInTheGame = null;
			foreach (Player current in statusReport.players)
			{
				if (current.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id)
				{
					iAmInTheGame = current;
					break;
				}
			}
			foreach (InvitationDetails.Confirmation current2 in confirmation2)
			{
				if (current2.player_id == iAmInTheGame.id)
				{
					confirmation = current2;
				}
			}
			if (confirmation == null || (confirmation != null && !confirmation.accepted))
			{
				return false;
			}
		}
		// Reuse order: the slot already showing this game id, then any hidden slot, then a new
		// one.
		OnlineGameListSlot onlineGameListSlot = this.inProgressGames.Find((OnlineGameListSlot g) => g.GameDetails.game_id == statusReport.game_id);
		if (statusReport.status == GameStatus.PLAYING || statusReport.status == GameStatus.PROPOSED || statusReport.status == GameStatus.FINISHED || statusReport.status == GameStatus.CANCELLED)
		{
			if (onlineGameListSlot == null)
			{
				onlineGameListSlot = this.inProgressGames.Find((OnlineGameListSlot g) => !g.gameObject.activeSelf);
			}
			if (onlineGameListSlot == null)
			{
				onlineGameListSlot = this.createOnlineGameSlotGraphic(slotIndex, this.ui.inProgressGamesScrollContent);
				this.inProgressGames.Add(onlineGameListSlot);
			}
			onlineGameListSlot.gameObject.SetActive(true);
			onlineGameListSlot.Refreshed = true;
			onlineGameListSlot.GameDetails = statusReport;
			// Sibling order follows the persistence index, so the list matches LobbyPersistence
			// order.
			onlineGameListSlot.transform.SetSiblingIndex(slotIndex);
			int i = 0;
			int botIndex = 0;
			// Bot names are replaced by a difficulty label. The value for the n-th bot is read
			// from configuration.data at byte 8 + 4n; the second bot (n = 1) is read at bytes
			// 16–19. If data is too short, it falls back to 4.
			while (i < statusReport.players.Count)
			{
				if (statusReport.players[i].is_bot)
				{
					int botDifficulty;
					try
					{
						botDifficulty = BitConverter.ToInt32(statusReport.configuration.data, 8 + 4 * botIndex++);
					}
					catch (ArgumentOutOfRangeException)
					{
						Debug.LogWarning("Catched missing AI configuration for online game");
						botDifficulty = 4;
					}
					// Only a difficulty of 5 gets the hard label; any other value gets the easy
					// one.
					if (botDifficulty == 4 || botDifficulty != 5)
					{
						statusReport.players[i].name = LocalizationManager.LocalizedString("AI_NAME_EASY");
					}
					else
					{
						statusReport.players[i].name = LocalizationManager.LocalizedString("AI_NAME_HARD");
					}
				}
				i++;
			}
			onlineGameListSlot.Players = statusReport.players.ConvertAll<string>((Player p) => p.name).ToArray();
			Player me = statusReport.players.Find((Player p) => p.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id);
			Player activePlayer = statusReport.players.Find((Player p) => p.id == statusReport.active_player);
			// For a finished game whose result the player has not yet seen, the player is shown as
			// active, which flags the slot for attention.
			if (statusReport.status == GameStatus.FINISHED && statusReport.outcome_not_seen.Contains(me.id))
			{
				activePlayer = me;
			}
			// Games the player forfeited or timed out of are hidden and not counted.
			if (statusReport.forfeiters.Contains(me.id) || statusReport.timed_out_players.Contains(me.id))
			{
				onlineGameListSlot.gameObject.SetActive(false);
				onlineGameListSlot.Refreshed = false;
				return false;
			}
			// Finished games whose outcome the player has already seen are removed from the list.
			if (statusReport.status == GameStatus.FINISHED && !statusReport.outcome_not_seen.Contains(me.id))
			{
				onlineGameListSlot.gameObject.SetActive(false);
				onlineGameListSlot.Refreshed = false;
				return false;
			}
			// aP stays -1 when there is no active player, e.g. a proposed game; the slot then
			// shows the invitation coat of arms.
			int aP = -1;
			bool isActivePlayerConnected = false;
			if (activePlayer != null)
			{
				for (int j = 0; j < statusReport.players.Count; j++)
				{
					if (statusReport.players[j].w_w_w_id == activePlayer.w_w_w_id)
					{
						aP = j;
						isActivePlayerConnected = (statusReport.players[j].w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id);
						break;
					}
				}
			}
			onlineGameListSlot.SetTurnIndicator(aP, isActivePlayerConnected);
			if (aP < 0)
			{
				onlineGameListSlot.signGraphic.SetDisplayedCoatOfArms(CoatOfArms.invitation, null);
			}
			onlineGameListSlot.IsRanked = statusReport.configuration.rated;
			onlineGameListSlot.Timeout = statusReport.configuration.timeout;
			// Tokens come from the first 4 bytes of summary_data when present. Otherwise they
			// default to player count + 2, so 3 players gives 5. Finished games show 0.
			switch (statusReport.status)
			{
			case GameStatus.PLAYING:
			case GameStatus.CANCELLED:
				if (statusReport.summary_data != null && statusReport.summary_data.Length >= 4)
				{
					onlineGameListSlot.RemainingTokens = BitConverter.ToInt32(statusReport.summary_data, 0);
				}
				else
				{
					onlineGameListSlot.RemainingTokens = statusReport.players.Count + 2;
				}
				break;
			case GameStatus.PROPOSED:
				onlineGameListSlot.RemainingTokens = statusReport.players.Count + 2;
				break;
			default:
				onlineGameListSlot.RemainingTokens = 0;
				break;
			}
			if (activePlayer != null && activePlayer.avatar != null)
			{
				onlineGameListSlot.SetActivePlayer(DataManager.GraphicResources.GetCustomCoatOfArmsDownloadURL(activePlayer), activePlayer.w_w_w_id.ToString());
			}
			List<string> playerNames = statusReport.players.ConvertAll<string>((Player p) => p.name);
			// Every player is shown as Online; presence is not read from the report.
			List<PlayerProfileSlotGraphic.OnlineStatus> playerPresence = playerNames.ConvertAll<PlayerProfileSlotGraphic.OnlineStatus>((string p) => PlayerProfileSlotGraphic.OnlineStatus.Online);
			onlineGameListSlot.PlayersPresence = playerPresence.ToArray();
			return true;
		}
		if (onlineGameListSlot != null)
		{
			onlineGameListSlot.Refreshed = false;
		}
		return false;
	}

	/// <summary>
	/// Fills the slot for one open game. Filters hide the slot without clearing Refreshed, so
	/// hidden games still take up a slot.
	/// </summary>
	private void RefreshOpenGameSlot(int slotIndex)
	{
		IGameDetails gameDetails = LobbyPersistence.GetOpenGame(slotIndex);
		OnlineGameListSlot onlineGameListSlot = this.openGames.Find((OnlineGameListSlot g) => g.GameDetails.game_id == gameDetails.game_id);
		if (onlineGameListSlot == null)
		{
			onlineGameListSlot = this.openGames.Find((OnlineGameListSlot g) => !g.gameObject.activeSelf);
		}
		if (onlineGameListSlot == null)
		{
			onlineGameListSlot = this.createOnlineGameSlotGraphic(this.openGames.Count, this.ui.openGamesScrollContent);
			this.openGames.Add(onlineGameListSlot);
		}
		onlineGameListSlot.gameObject.SetActive(true);
		// Convert.ToBoolean maps 0 to unranked and any other value to ranked, then compares that
		// with the game's rated flag.
		if (this.FiltersRankedValue != DataManager.Filters.RankFilterValue_All && Convert.ToBoolean(this.FiltersRankedValue) != gameDetails.configuration.rated)
		{
			onlineGameListSlot.gameObject.SetActive(false);
		}
		// The time filter value indexes TimeLimits, and the slot is hidden unless that limit
		// equals the game's timeout.
		if (this.FiltersTimeSpanValue != DataManager.Filters.TimeSpanFilterValue_All && DataManager.GameConfiguration.TimeLimits[this.FiltersTimeSpanValue] != gameDetails.configuration.timeout)
		{
			onlineGameListSlot.gameObject.SetActive(false);
		}
		int requiredVersion = -1;
		// The required client version follows the per-player entries, at byte 8 + 4 * min_players;
		// with min_players 4 it is read at byte 24. Without it requiredVersion stays -1 and no game
		// is hidden for version.
		if (gameDetails.configuration.data.Length > 8 + 4 * gameDetails.configuration.min_players)
		{
			requiredVersion = BitConverter.ToInt32(gameDetails.configuration.data, 8 + 4 * gameDetails.configuration.min_players);
		}
		// Games that need a newer multiplayer version than this client are hidden.
		if (DataManager.GameConfiguration.MultiplayerVersion < requiredVersion)
		{
			onlineGameListSlot.gameObject.SetActive(false);
		}
		onlineGameListSlot.GameDetails = gameDetails;
		List<string> playerNames = gameDetails.players.ConvertAll<string>((Player p) => p.name);
		List<PlayerProfileSlotGraphic.OnlineStatus> playerPresence = playerNames.ConvertAll<PlayerProfileSlotGraphic.OnlineStatus>((string p) => PlayerProfileSlotGraphic.OnlineStatus.Online);
		// Pads up to min_players with free-seat labels marked AFK; a game with 2 players and
		// min_players 4 gets 2 free entries.
		while (playerNames.Count < gameDetails.configuration.min_players)
		{
			playerNames.Add("<i>" + LocalizationManager.LocalizedString("ONLINE_OPEN_FREESLOT") + "</i>");
			playerPresence.Add(PlayerProfileSlotGraphic.OnlineStatus.AFK);
		}
		onlineGameListSlot.Players = playerNames.ToArray();
		onlineGameListSlot.PlayersPresence = playerPresence.ToArray();
		// A game with no players is left unmarked, so it is treated as stale and hidden.
		onlineGameListSlot.Refreshed = gameDetails.players.Count > 0;
		onlineGameListSlot.SetTurnIndicator(-1, false);
		onlineGameListSlot.IsRanked = gameDetails.configuration.rated;
		onlineGameListSlot.Timeout = gameDetails.configuration.timeout;
		// Avatar choice falls back in order: the player whose name equals the configuration name,
		// then any other player with an avatar, then the connected player with an avatar.
		Player player = gameDetails.players.Find((Player p) => p.name.Equals(gameDetails.configuration.name));
		if (player == null || player.avatar == null)
		{
			player = gameDetails.players.Find((Player p) => p.avatar != null && p.w_w_w_id != PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id);
			if (player == null || player.avatar == null)
			{
				player = gameDetails.players.Find((Player p) => p.avatar != null && p.w_w_w_id == PlayRealManager.Instance.Persistence.ConnectedPlayer.w_w_w_id);
			}
		}
		if (player != null)
		{
			onlineGameListSlot.SetActivePlayer(DataManager.GraphicResources.GetCustomCoatOfArmsDownloadURL(player), player.w_w_w_id.ToString());
		}
	}

	/// <summary>
	/// Instantiates the slot template under the given content root, and resets scale after
	/// parenting so layout sizes are not distorted.
	/// </summary>
	private OnlineGameListSlot createOnlineGameSlotGraphic(int index, RectTransform contentRoot)
	{
		RectTransform rectTransform = UnityEngine.Object.Instantiate<RectTransform>(this.ui.gameSlotRef);
		OnlineGameListSlot component = rectTransform.GetComponent<OnlineGameListSlot>();
		component.Index = index;
		rectTransform.SetParent(contentRoot);
		rectTransform.localScale = Vector3.one;
		// activeList is read when the click happens, not when the slot is created, so the current
		// tab is reported.
		component.SelectGameRequest += delegate(UnfinishedOfflineGameListSlot selected)
		{
			if (this.SelectGameRequest != null)
			{
				this.SelectGameRequest(this.activeList, selected as OnlineGameListSlot);
			}
		};
		return component;
	}

	/// <summary>
	/// Toggles call this when switched off as well as on; only the toggle being turned on changes
	/// the tab and fires its animation trigger.
	/// </summary>
	public void OnSwitchTab(int toggleIndex)
	{
		if (this.ui.toggles[toggleIndex].isOn)
		{
			this.activeList = toggleIndex;
			this.ui.togglesAnima.SetTrigger((toggleIndex != 0) ? "ACTION_openPublicGames" : "ACTION_openPersonalGames");
		}
	}
}
