/*
 * Builds scene 1's online hierarchy in code. The root "Online" node's Animator is shared as `flow`
 * by the login, online lobby and buddy list components, and a separate root object carries
 * PlayRealManager. Each builder creates named child nodes through OnlineNode and assigns their
 * components into the UI objects and fields that the components read, wiring buttons and toggles
 * as persistent listeners. Row, slot and seat prefabs are not instantiated here: OnlinePrefab
 * registers a builder under an "Online/..." path and keeps whatever Resources.Load returns for
 * that path. Order matters, because the lobby is built before the buddy list that references it,
 * and nested labels are assigned after the initializer that creates their parent.
 */
using System;
using RentaBex.PlayReal.Plugin.Manager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene 1's online part: the "Play Real Manager" object that runs the backend stand-in's client, and the login,
/// online lobby and buddy list flows with their popups and row prefabs (assets under "Online/"). No art: only the
/// objects and references the components use. `PEXMenuFSM` (MenuFlows.cs) finds these flows and enters them.
/// Buttons without an argument are wired as the inspector does; the others are called by whoever drives the screens.
/// </summary>
public static partial class Scenes
{
	static partial void BuildOnlineFlows()
	{
		// Created at the scene root, outside the "Online" hierarchy, so nothing below holds a
		// reference to it.
		new GameObject("Play Real Manager", typeof(PlayRealManager));
		// The reconnecting popup is only registered here, not loaded; its builder gives it exactly
		// one button (Button 0, which calls ButtonCallback(0)).
		Resources.RegisterPrefab("LobbyPrefabs/Popup_reconnecting", root => OnlinePopup(root.transform, 1));
		// A null parent leaves this node at the scene root; its Animator becomes the `flow` that
		// the login, lobby and buddy list all receive.
		RectTransform online = OnlineNode("Online", null, typeof(Animator));
		Animator flow = online.GetComponent<Animator>();
		OnlineLogin(online, flow);
		PEXOnlineLobbyFSSM lobby = OnlineLobby(online, flow);

		// Components are added in the order given, so the node gets PEXBuddyLobbyFSSM first and
		// then its own Animator. That Animator is stored as additionalFlow, separate from the
		// shared `flow`.
		RectTransform buddyNode = OnlineNode("Buddy list", online, typeof(PEXBuddyLobbyFSSM), typeof(Animator));
		PEXBuddyLobbyFSSM buddies = buddyNode.GetComponent<PEXBuddyLobbyFSSM>();
		buddies.flow = flow;
		// This needs the lobby returned by OnlineLobby, which is why the lobby is built before the
		// buddy list.
		buddies.onlineLobby = lobby;
		// The buddy search gets its own DoWExtendedNetworkParameters instance, distinct from the
		// one created for login.
		buddies.searchSysNetworkParams = new DoWExtendedNetworkParameters();
		RectTransform search = OnlineNode("Search", buddyNode, typeof(PopupBuddySearchGraphic));
		PopupBuddySearchGraphic s = search.GetComponent<PopupBuddySearchGraphic>();
		s.searchField = OnlineNode("Name", search, typeof(InputField)).GetComponent<InputField>();
		s.searchButton = OnlineButton("Search", search, s.OnSearch);
		s.searchingIndicator = OnlineNode("Searching", search).gameObject;
		s.errorFeedbackObject = OnlineNode("Error", search).gameObject;
		s.errorFeedbackLabel = OnlineLabel("Feed", s.errorFeedbackObject.transform);
		buddies.ui = new PEXBuddyLobbyFSSM.UI
		{
			buddySearchPopup = s,
			additionalFlow = buddyNode.GetComponent<Animator>(),
			buddyListGraphic = OnlineBuddyList(buddyNode),
			deleteBuddyLabel = OnlineLabel("Remove", buddyNode),
		};
		// These buttons are not kept in any field; their only link is the persistent listener to
		// the buddy list's method.
		OnlineButton("Add", buddyNode, buddies.AddBuddy);
		OnlineButton("Confirm remove", buddyNode, buddies.ConfirmRemoveBuddy);
		OnlineButton("Back", buddyNode, buddies.Back);
	}

	static void OnlineLogin(Transform online, Animator flow)
	{
		PEXLoginFSSM login = OnlineNode("Login", online, typeof(PEXLoginFSSM)).GetComponent<PEXLoginFSSM>();
		login.flow = flow;
		login.extNetworkParameters = new DoWExtendedNetworkParameters();
		login.ui = new PEXLoginFSSM.UI
		{
			loginNameInputField = OnlineNode("Name", login.transform, typeof(InputField)).GetComponent<InputField>(),
			loginPasswordInputField = OnlineNode("Password", login.transform, typeof(InputField)).GetComponent<InputField>(),
			loginButton = OnlineButton("Login", login.transform, login.TryLogin),
			closeButton = OnlineButton("Close", login.transform, login.Back),
			errorUI = new PEXLoginFSSM.ErrorUI { panel = OnlineNode("Error", login.transform).gameObject },
			waitingLabel = OnlineLabel("Waiting", login.transform),
		};
		// This is a separate statement because the error panel only exists once the initializer
		// above has run.
		login.ui.errorUI.feedLabel = OnlineLabel("Feed", login.ui.errorUI.panel.transform);
		// Both fields share one handler, and each registers itself as the argument, so the handler
		// receives the field whose value changed.
		login.ui.loginNameInputField.onValueChanged.AddPersistentListener(login.OnInputFieldValueChanged, login.ui.loginNameInputField);
		login.ui.loginPasswordInputField.onValueChanged.AddPersistentListener(login.OnInputFieldValueChanged, login.ui.loginPasswordInputField);
		// Like Logout below, these buttons are not stored in the UI object; they only carry
		// listeners.
		OnlineButton("Forgot password", login.transform, login.OpenBrowserForgotPassword);
		OnlineButton("Register", login.transform, login.OpenBrowserRegister);
		OnlineButton("Logout", login.transform, login.Logout);
	}

	static PEXOnlineLobbyFSSM OnlineLobby(Transform online, Animator flow)
	{
		// A single node holds both the lobby state machine and its graphic, so the two
		// GetComponent calls below find them on the same object.
		RectTransform node = OnlineNode("Online lobby", online, typeof(PEXOnlineLobbyFSSM), typeof(PEXOnlineLobbyGraphic));
		PEXOnlineLobbyFSSM lobby = node.GetComponent<PEXOnlineLobbyFSSM>();
		lobby.flow = flow;
		PEXOnlineLobbyGraphic g = lobby.graphic = node.GetComponent<PEXOnlineLobbyGraphic>();
		g.ui = new PEXOnlineLobbyGraphic.UI
		{
			inProgressGamesScrollContent = OnlineNode("My games", node, typeof(VerticalLayoutGroup)),
			openGamesScrollContent = OnlineNode("Open games", node, typeof(VerticalLayoutGroup)),
			toggles = new[] { OnlineNode("My games tab", node, typeof(Toggle)).GetComponent<Toggle>(), OnlineNode("Open games tab", node, typeof(Toggle)).GetComponent<Toggle>() },
			togglesAnima = OnlineNode("Tabs", node, typeof(Animator)).GetComponent<Animator>(),
			tabs = new RectTransform[0],
			gameSlotRef = OnlinePrefab("Online/GameSlot", OnlineGameSlot),
			gameSlotPreferredHeight = 120,
			buttons = new PEXDefaultAnimatedButton[0],
			invitationButton = OnlineNode("Invitations", node, typeof(Toggle)).GetComponent<Toggle>(),
			filterButton = OnlineNode("Filters", node, typeof(Toggle)).GetComponent<Toggle>(),
			inviteNotifications = OnlineBadge("Invitations badge", node),
			inProgressGamesNotifications = OnlineBadge("My games badge", node),
			currentGames = OnlineLabel("Games", node),
			currentPlayers = OnlineLabel("Players", node),
			filtersLabel = OnlineLabel("Filters label", node),
		};
		// Each "No games" label is a child of its scroll content, so it can only be created after
		// the initializer has made both contents.
		g.ui.noInProgressGameInfoLabel = OnlineLabel("No games", g.ui.inProgressGamesScrollContent);
		g.ui.noOpenGameInfoLabel = OnlineLabel("No games", g.ui.openGamesScrollContent);
		// This is set before any listener is attached, so selecting the first tab here does not
		// reach OnSwitchTab.
		g.ui.toggles[0].isOn = true;
		// The toggle's bool is ignored, so turning a tab either on or off calls OnSwitchTab with
		// that toggle's fixed index (0 for "My games", 1 for "Open games").
		g.ui.toggles[0].onValueChanged.AddPersistentListener(on => g.OnSwitchTab(0));
		g.ui.toggles[1].onValueChanged.AddPersistentListener(on => g.OnSwitchTab(1));
		// The invitation and filter toggles report to the lobby state machine, not to the graphic
		// that holds them.
		g.ui.invitationButton.onValueChanged.AddPersistentListener(lobby.InteractionOccurredOpenInvites);
		g.ui.filterButton.onValueChanged.AddPersistentListener(lobby.InteractionOccurredOpenFilters);
		OnlineButton("New game", node, lobby.InteractionOccurredCreateNewGame);
		OnlineButton("Back", node, lobby.Back);

		// The new-game popup uses the base seat type, while the details popup below uses
		// OnlineDetailsPlayerSlotGraphic. Each therefore gets its own seat prefab path.
		PopupNewOnlineGameGraphic newGame = OnlineGamePopup<PopupNewOnlineGameGraphic>("New game", node, typeof(AddPlayerSlotGraphic));
		newGame.onlineUi = new PopupNewOnlineGameGraphic.OnlineUI
		{
			rankedButtonAnimator = OnlineNode("Ranked", newGame.transform, typeof(Animator)).GetComponent<Animator>(),
			rankedIcon = OnlineNode("Ranked icon", newGame.transform, typeof(Image)).GetComponent<Image>(),
			rankedLabel = OnlineLabel("Ranked label", newGame.transform),
			timeLimitButtonAnimator = OnlineNode("Time limit", newGame.transform, typeof(Animator)).GetComponent<Animator>(),
			timeLimitLabel = OnlineLabel("Time limit label", newGame.transform),
		};
		OnlineButton("Switch ranked", newGame.transform, newGame.OnRankedValueChange);
		OnlineButton("Next time limit", newGame.transform, newGame.OnTimeLimitValueChange);
		OnlineButton("Potions", newGame.transform, newGame.PotionConfigurationRequest);

		PopupOnlineGameDetailsGraphic details = OnlineGamePopup<PopupOnlineGameDetailsGraphic>("Game details", node, typeof(OnlineDetailsPlayerSlotGraphic));
		details.detailsUi = new PopupOnlineGameDetailsGraphic.DetailsUI
		{
			titleLabel = OnlineLabel("Title", details.transform),
			confirmButton = OnlineButton("Confirm", details.transform, details.OnConfirm),
			waitingLabel = OnlineLabel("Waiting", details.transform),
			deleteButton = OnlineButton("Delete", details.transform, details.OnDelete),
			closeButton = details.transform.Find("Close").GetComponent<Button>(),
			rankedIcon = OnlineNode("Ranked", details.transform).gameObject,
			remainingTimeLabel = OnlineLabel("Time limit", details.transform),
		};
		// The label sits under the confirm button, which exists only after the initializer above.
		details.detailsUi.confirmLabel = OnlineLabel("Label", details.detailsUi.confirmButton.transform);

		PopupAddBuddyGraphic addBuddy = OnlineNode("Add buddy", node, typeof(PopupAddBuddyGraphic)).GetComponent<PopupAddBuddyGraphic>();
		addBuddy.ui = new PopupAddBuddyGraphic.UI { graphic = OnlineBuddyList(addBuddy.transform) };
		OnlineButton("Cancel", addBuddy.transform, addBuddy.CancelRequest);

		PopupInvitationGraphic invitation = OnlineNode("Invitation", node, typeof(PopupInvitationGraphic)).GetComponent<PopupInvitationGraphic>();
		// The popup's root is its own node, so showing or hiding popupRoot acts on the whole
		// popup.
		invitation.popupRoot = (RectTransform)invitation.transform;
		invitation.invitedByLabel = OnlineLabel("Invited by", invitation.transform);
		invitation.playersLabel = OnlineLabel("Players", invitation.transform);
		invitation.rankedIcon = OnlineNode("Ranked", invitation.transform).gameObject;
		invitation.timeLimitLabel = OnlineLabel("Time limit", invitation.transform);
		invitation.potionSubsetSnap = OnlinePotions(invitation.transform);
		OnlineButton("Accept", invitation.transform, invitation.OnAccept);
		OnlineButton("Decline", invitation.transform, invitation.OnDecline);
		OnlineButton("Close", invitation.transform, invitation.OnClosePopup);

		PopupFiltersGraphic filters = OnlineNode("Filters popup", node, typeof(PopupFiltersGraphic)).GetComponent<PopupFiltersGraphic>();
		filters.popupRoot = (RectTransform)filters.transform;
		// This is the same Toggle instance stored in the lobby's UI, which also reports
		// InteractionOccurredOpenFilters.
		filters.filtersToggle = g.ui.filterButton;
		filters.rankedLabel = OnlineLabel("Ranked", filters.transform);
		filters.timeSpanLabel = OnlineLabel("Time limit", filters.transform);
		OnlineButton("Next ranked", filters.transform, filters.OnNextRanked);
		OnlineButton("Next time limit", filters.transform, filters.OnNextTimeSpan);

		PopupPotionSubsetConfigGraphic potions = MenuPotionSubset(node);

		// Assigned last, once every popup it points to has been built.
		lobby.ui = new PEXOnlineLobbyFSSM.UI
		{
			newGameConfiguration = newGame, potionSubsetConfiguration = potions, onlineGameDetails = details,
			addBuddyGraphic = addBuddy, invitationReceivedPopup = invitation, filtersPopup = filters,
		};
		return lobby;
	}

	/// <summary>A popup with seats (new game, game details): its slot prefab swaps in a configuration per seat kind.</summary>
	static T OnlineGamePopup<T>(string name, Transform parent, Type slot) where T : PopupNewGameGraphic
	{
		T popup = OnlineNode(name, parent, typeof(T)).GetComponent<T>();
		popup.ui = new PopupNewGameGraphic.UI
		{
			playerListRoot = OnlineNode("Players", popup.transform),
			addPlayerSlotRef = OnlinePrefab("Online/" + slot.Name, root => OnlineSeat(root, slot)),
			potionSubsetSnap = OnlinePotions(popup.transform),
			playButton = OnlineButton("Play", popup.transform, popup.StartGameRequest),
			signGraphic = OnlineSign(popup.transform),
		};
		OnlineButton("Close", popup.transform, popup.CloseRequest);
		return popup;
	}

	static void OnlineSeat(GameObject root, Type slot)
	{
		// `slot` must derive from AddPlayerSlotGraphic, or this cast throws InvalidCastException.
		AddPlayerSlotGraphic g = (AddPlayerSlotGraphic)root.AddComponent(slot);
		g.ui = new AddPlayerSlotGraphic.UI { avatarVisibilityRoot = OnlineNode("Avatar", root.transform), configRoot = OnlineNode("Configuration", root.transform) };
		g.ui.avatarImage = OnlineNode("Crest", g.ui.avatarVisibilityRoot, typeof(Image)).GetComponent<Image>();
		// The number is the button count handed to OnlineSeatConfiguration: 3 for the add seat, 0
		// for the logged player and 2 for any other player.
		g.ui.onlineAddPlayerConfigRef = OnlinePrefab("Online/Add", c => OnlineSeatConfiguration(c, 3));
		g.ui.localLoggedConfigRef = OnlinePrefab("Online/Logged player", c => OnlineSeatConfiguration(c, 0));
		// The chained assignment makes four configuration kinds share one prefab reference.
		g.ui.localPlayerConfigRef = g.ui.localAIConfigRef = g.ui.onlineOpponentConfigRef = g.ui.invitedBuddyConfigRef
			= OnlinePrefab("Online/Player", c => OnlineSeatConfiguration(c, 2));
		// Only the details seat type has these extra fields; a plain AddPlayerSlotGraphic skips
		// this block.
		if (g is OnlineDetailsPlayerSlotGraphic d)
		{
			d.activePlayerHighlight = OnlineNode("Turn", root.transform).gameObject;
			d.presenceImage = OnlineNode("Presence", root.transform, typeof(Image)).GetComponent<Image>();
			d.scoreLabel = OnlineLabel("Score", root.transform);
			d.readyTick = OnlineNode("Ready", root.transform).gameObject;
		}
	}

	/// <summary>A seat configuration: the name label and its buttons (add: computer, buddy, open seat).</summary>
	static void OnlineSeatConfiguration(GameObject root, int buttons)
	{
		SlotConfigurationUI ui = root.AddComponent<SlotConfigurationUI>();
		ui.labels = new[] { OnlineLabel("Name", root.transform) };
		// With a count of 0 the array is empty and the loop does not run. The buttons get no
		// listener here; ui is then handed to MenuSeatButtons.
		ui.buttons = new Button[buttons];
		for (int i = 0; i < buttons; i++)
			ui.buttons[i] = OnlineButton("Button " + i, root.transform, null);
		MenuSeatButtons(ui);
	}

	static void OnlineGameSlot(GameObject root)
	{
		OnlineGameListSlot s = root.AddComponent<OnlineGameListSlot>();
		s.playersLabel = OnlineLabel("Players", root.transform);
		s.remainingTokensLabel = OnlineLabel("Tokens", root.transform);
		s.activePlayerCoatOfArms = OnlineNode("Active player", root.transform, typeof(Image)).GetComponent<Image>();
		s.signGraphic = OnlineSign(root.transform);
		// The four presence images are named "Presence 0" to "Presence 3" and fill indices 0 to 3
		// in order.
		s.presenceImages = new Image[4];
		for (int i = 0; i < 4; i++)
			s.presenceImages[i] = OnlineNode("Presence " + i, root.transform, typeof(Image)).GetComponent<Image>();
		s.rankedIcon = OnlineNode("Ranked", root.transform).gameObject;
		s.timeoutLabel = OnlineLabel("Time limit", root.transform);
		s.myTurnIndicator = OnlineNode("My turn", root.transform).gameObject;
		OnlineButton("Select", root.transform, s.OnSelectInteractionOccurred);
	}

	static BuddyListGraphic OnlineBuddyList(Transform parent)
	{
		BuddyListGraphic list = OnlineNode("Buddies", parent, typeof(BuddyListGraphic)).GetComponent<BuddyListGraphic>();
		// The rows node is stored twice, as scrollContent and through its VerticalLayoutGroup as
		// scrollContentLayout.
		RectTransform content = OnlineNode("Rows", list.transform, typeof(VerticalLayoutGroup));
		list.ui = new BuddyListGraphic.UI
		{
			scrollContent = content, scrollContentLayout = content.GetComponent<VerticalLayoutGroup>(), slotPreferredHeight = 100,
			noBuddyLabel = OnlineLabel("No buddies", list.transform),
			slotRef = OnlinePrefab("Online/PlayerRow", root =>
			{
				// This lambda is the row prefab's builder, and each button here is wired to a
				// method of the row component it belongs to.
				PlayerSlotDescriptionGraphic row = root.AddComponent<PlayerSlotDescriptionGraphic>();
				row.playerNameLabel = OnlineLabel("Name", root.transform);
				row.rankScoreLabel = OnlineLabel("Rank", root.transform);
				row.coatOfArmsImage = OnlineNode("Crest", root.transform, typeof(Image)).GetComponent<Image>();
				row.presenceImage = OnlineNode("Presence", root.transform, typeof(Image)).GetComponent<Image>();
				row.buddyButton = OnlineButton("Buddy", root.transform, row.OnChangeBuddyState);
				row.selectButton = OnlineButton("Select", root.transform, row.OnSelect);
			}),
		};
		return list;
	}

	static PotionSubsetSnapshotGraphic OnlinePotions(Transform parent)
	{
		PotionSubsetSnapshotGraphic snap = OnlineNode("Potions", parent, typeof(PotionSubsetSnapshotGraphic)).GetComponent<PotionSubsetSnapshotGraphic>();
		// Six fixed slots, named "Potion 0" to "Potion 5".
		snap.ui = new PotionSubsetSnapshotGraphic.UI { potionSlots = new RectTransform[6] };
		for (int i = 0; i < 6; i++)
			snap.ui.potionSlots[i] = OnlineNode("Potion " + i, snap.transform);
		return snap;
	}

	static MetalSignGraphic OnlineSign(Transform parent)
	{
		// The sign's Animator is on the same node and becomes tokenPostAnima below; cockades is
		// left as an empty array.
		MetalSignGraphic sign = OnlineNode("Sign", parent, typeof(MetalSignGraphic), typeof(Animator)).GetComponent<MetalSignGraphic>();
		sign.avatar = OnlineNode("Crest", sign.transform, typeof(Image)).GetComponent<Image>();
		sign.tokenPostAnima = sign.GetComponent<Animator>();
		sign.cockades = new RectTransform[0];
		return sign;
	}

	static PEXOnlineLobbyGraphic.NotificationBadge OnlineBadge(string name, Transform parent)
	{
		RectTransform badge = OnlineNode(name, parent);
		// The badge node is returned as a GameObject, and its "Value" child label holds the count.
		return new PEXOnlineLobbyGraphic.NotificationBadge { badge = badge.gameObject, badgeValue = OnlineLabel("Value", badge) };
	}

	/// <summary>A GenericPopup with its labels and buttons, which call ButtonCallback with their index.</summary>
	static void OnlinePopup(Transform root, int buttons)
	{
		GenericPopup popup = OnlineNode("Popup", root, typeof(GenericPopup)).GetComponent<GenericPopup>();
		popup.titleLabel = OnlineLabel("Title", popup.transform);
		popup.messageLabel = OnlineLabel("Message", popup.transform);
		popup.popupButtons = new Button[buttons];
		for (int i = 0; i < buttons; i++)
		{
			// The button is created without a listener and gets one on the next line.
			popup.popupButtons[i] = OnlineButton("Button " + i, popup.transform, null);
			// `i` is passed by value as the listener's argument, so each button keeps its own
			// index. For example, Button 1 calls ButtonCallback(1).
			popup.popupButtons[i].onClick.AddPersistentListener(popup.ButtonCallback, i);
		}
	}

	static RectTransform OnlinePrefab(string path, Action<GameObject> build)
	{
		// The builder is registered first, so the Load on the next line resolves the path that was
		// just registered.
		Resources.RegisterPrefab(path, build);
		return Resources.Load<RectTransform>(path);
	}

	static RectTransform OnlineNode(string name, Transform parent, params Type[] components)
	{
		// The GameObject is created with a RectTransform, which makes this cast valid.
		RectTransform node = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
		// SetParent with worldPositionStays false keeps the node's local values rather than
		// preserving its world position.
		if (parent != null)
			node.SetParent(parent, false);
		foreach (Type c in components)
			node.gameObject.AddComponent(c);
		return node;
	}

	static TextMeshProUGUI OnlineLabel(string name, Transform parent)
	{
		return OnlineNode(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
	}

	static Button OnlineButton(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
	{
		Button button = OnlineNode(name, parent, typeof(Button)).GetComponent<Button>();
		// A null callback leaves the button without a listener, for seat and popup buttons whose
		// wiring happens afterwards.
		if (onClick != null)
			button.onClick.AddPersistentListener(onClick);
		return button;
	}
}
