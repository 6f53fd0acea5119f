/*
 * Builds scene 1's main menu in code. It registers four popup prefabs, then creates the menu
 * canvas with its PEXMenuFSM and click sounds, and adds the offline lobby, the more-features
 * section, the options panel and the dev overlay through helpers that each return the component
 * the caller stores. The canvas Animator goes to the menu and to both sub-flows built here, so
 * they drive one shared animator. The login, online lobby and buddy lobby are looked up with
 * FindObjectOfType rather than built, so they must already be in the scene when BuildMenuFlows
 * runs; the login flow is also handed to more features.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene 1's menu: `PEXMenuFSM` with its five sub-flows (the login, online lobby and buddy list that OnlineFlows.cs
/// builds first, the offline lobby and more features built here), the offline lobby's popups and row prefabs (assets
/// under "Menu/"), the options panel, the popups DataManager loads, the click sounds and the dev overlay. No art: only
/// the objects and references the components use. Every control is wired as the inspector does, with a constant
/// argument where the handler takes one (a seat's buttons, a potion selector, a popup's buttons).
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// The order matters: the flow animator is read from the canvas before any sub-flow is built,
	/// and the sub-flow array is assembled last, after every button is wired.
	/// </summary>
	static partial void BuildMenuFlows()
	{
		// Kinds that start with "binary" get two buttons and the rest get one, so
		// Popup_binary_warning builds with 2 and Popup_simple_info with 1. C# gives the lambda a
		// fresh loop variable on each pass, so every prefab keeps its own kind.
		foreach (string kind in new[] { "binary_warning", "simple_warning", "binary_info", "simple_info" })
			Resources.RegisterPrefab("LobbyPrefabs/Popup_" + kind, root => OnlinePopup(root.transform, kind.StartsWith("binary") ? 2 : 1));

		// Main menu sits under PEXDefaultCanvas. Its Animator becomes the one flow animator that
		// the menu, the offline lobby and more features all share.
		RectTransform canvas = OnlineNode("Main menu", OnlineNode("PEXDefaultCanvas", null, typeof(Canvas)), typeof(Animator));
		Animator flow = canvas.GetComponent<Animator>();
		PEXMenuFSM menu = canvas.gameObject.AddComponent<PEXMenuFSM>();
		AudioManagerEntry sounds = canvas.gameObject.AddComponent<AudioManagerEntry>();
		menu.flow = flow;
		// Professor poses and available potions start as empty arrays. The options panel is the
		// only object in optionsGameObjects.
		menu.additionalGraphic = new PEXMenuGraphic
		{
			popupRoot = OnlineNode("Popups", canvas),
			professorParent = OnlineNode("Professor", canvas),
			professorAvailablePoses = new RectTransform[0],
			potionPlacementTransform = OnlineNode("Potion", canvas),
			availablePotions = new RectTransform[0],
			optionsGameObjects = new[] { MenuOptions(canvas).gameObject },
		};
		// The three animated buttons open the offline, online and more-features sections.
		// devControlsAnima is the dev panel's Animator, as returned by MenuDevControls.
		menu.ui = new PEXMenuFSM.UI
		{
			animatedButtons = new[]
			{
				MenuButton("Play offline", canvas, "MENU_PLAY_OFFLINE", menu.OpenOfflineSection),
				MenuButton("Play online", canvas, "MENU_PLAY_ONLINE", menu.OpenOnlineSection),
				MenuButton("More", canvas, "MENU_MORE_FEATURES", menu.OpenAdditionalFeaturesSection),
			},
			optionsToggle = OnlineNode("Options button", canvas, typeof(Toggle)).GetComponent<Toggle>(),
			devControlsAnima = MenuDevControls(canvas, menu),
		};
		// Every change of the options toggle forwards the toggle's new value to OpenOptions.
		menu.ui.optionsToggle.onValueChanged.AddPersistentListener(menu.OpenOptions);
		// The confirm sound is added only to the three animated buttons. The buddy-list button
		// below gets no sound listener.
		foreach (PEXDefaultAnimatedButton b in menu.ui.animatedButtons)
			b.anima.GetComponent<Button>().onClick.AddPersistentListener(sounds.PlayClickConfirm);
		OnlineButton("Open buddy list", canvas, menu.OpenBuddyLobby);

		// The login flow is found once and used twice: as the first sub-flow and as the login
		// reference of more features.
		PEXLoginFSSM login = Object.FindObjectOfType<PEXLoginFSSM>();
		// FindObjectOfType returns null when no such component is in the scene, so the online
		// lobby and buddy list entries are set only if those flows exist before this method runs.
		menu.subFSM = new PEXFSSM[]
		{
			login,
			MenuOfflineLobby(canvas, flow, sounds),
			Object.FindObjectOfType<PEXOnlineLobbyFSSM>(),
			Object.FindObjectOfType<PEXBuddyLobbyFSSM>(),
			MenuMoreFeatures(canvas, flow, login, sounds),
		};
	}

	/// <summary>The dev overlay: its switch, the disconnection simulation and the log printers.</summary>
	static Animator MenuDevControls(Transform canvas, PEXMenuFSM menu)
	{
		// The dev root carries PEXDevBehaviourEntry, and its switch button calls the menu's
		// dev-controls visibility toggle.
		RectTransform dev = OnlineNode("Dev", canvas, typeof(PEXDevBehaviourEntry));
		OnlineButton("Dev controls switch", dev, menu.DEV_SwitchDevControlsVisibility);
		// The panel holds both the Animator returned to the caller and the DevControls that own
		// the log labels.
		RectTransform panel = OnlineNode("Dev controls", dev, typeof(Animator), typeof(DevControls));
		DevControls controls = panel.GetComponent<DevControls>();
		controls.exceptionPrinter = OnlineLabel("Exceptions", panel);
		controls.productionLogPrinter = OnlineLabel("Production log", panel);
		OnlineNode("Show production log", panel, typeof(Toggle)).GetComponent<Toggle>().onValueChanged.AddPersistentListener(controls.OnShowProductionLogToggleValueChanged);
		OnlineButton("Disconnection", panel, menu.Debug_DoWDisconnectionSimulation);
		// The entry lists only the panel as a dev object. It shares the same production-log label
		// that the controls print to.
		PEXDevBehaviourEntry entry = dev.GetComponent<PEXDevBehaviourEntry>();
		entry.devObjects = new[] { panel.gameObject };
		entry.productionLogPrinter = controls.productionLogPrinter;
		return panel.GetComponent<Animator>();
	}

	/// <summary>
	/// Creates a named child with an Image and returns that Image. It is used for crests, turn
	/// marks and popup icons.
	/// </summary>
	static Image MenuImage(string name, Transform parent)
	{
		return OnlineNode(name, parent, typeof(Image)).GetComponent<Image>();
	}

	/// <summary>A menu button with its entry animation and a localized label.</summary>
	static PEXDefaultAnimatedButton MenuButton(string name, Transform parent, string labelKey, UnityEngine.Events.UnityAction onClick)
	{
		// Every menu button gets an Animator on the button itself and enters from the west. Its
		// label holds only a localization key.
		Button button = OnlineButton(name, parent, onClick);
		OnlineNode("Label", button.transform, typeof(LocalizedTextMeshUI)).GetComponent<LocalizedTextMeshUI>().localizationKey = labelKey;
		return new PEXDefaultAnimatedButton { anima = button.gameObject.AddComponent<Animator>(), entryDirection = PEXDefaultAnimatedButton.EntryDirection.west };
	}

	/// <summary>Music and sound switches (the audio settings) and the language button.</summary>
	static RectTransform MenuOptions(Transform canvas)
	{
		RectTransform options = OnlineNode("Options", canvas);
		options.gameObject.SetActive(false);
		Toggle music = OnlineNode("Music", options, typeof(Toggle)).GetComponent<Toggle>();
		// isOn is set from the saved setting before the listener is attached, so building the
		// panel does not push the value back through AudioManager.
		music.isOn = DataManager.MusicEnabled;
		// AudioManager.Instance is read at each change rather than while building, so it only has
		// to exist by the time the toggle is used.
		music.onValueChanged.AddPersistentListener(on => AudioManager.Instance.MusicOn = on);
		Toggle sound = OnlineNode("Sound", options, typeof(Toggle)).GetComponent<Toggle>();
		sound.isOn = DataManager.SoundEnabled;
		sound.onValueChanged.AddPersistentListener(on => AudioManager.Instance.SoundOn = on);
		LanguagePopup language = OnlineNode("Language", options, typeof(LanguagePopup)).GetComponent<LanguagePopup>();
		// The change-language button is a child of the LanguagePopup whose ChangeLanguage it
		// calls.
		OnlineButton("Change language", language.transform, language.ChangeLanguage);
		return options;
	}

	static PEXOfflineLobbyFSSM MenuOfflineLobby(Transform canvas, Animator flow, AudioManagerEntry sounds)
	{
		// One node carries both the lobby state machine and its graphic, and the graphic is
		// assigned to fssm.graphic below.
		RectTransform lobby = OnlineNode("Offline lobby", canvas, typeof(PEXOfflineLobbyFSSM), typeof(PEXOfflineLobbyGraphic));
		PEXOfflineLobbyFSSM fssm = lobby.GetComponent<PEXOfflineLobbyFSSM>();
		fssm.flow = flow;
		PEXOfflineLobbyGraphic g = fssm.graphic = lobby.GetComponent<PEXOfflineLobbyGraphic>();
		// The lobby has no animated buttons. Each saved match becomes a row from the "Menu/Saved
		// game" prefab, and its Select button raises the row's SelectGameRequest through
		// OnSelectInteractionOccurred.
		g.ui = new PEXOfflineLobbyGraphic.UI
		{
			buttons = new PEXDefaultAnimatedButton[0],
			scrollContent = OnlineNode("Saved games", lobby, typeof(VerticalLayoutGroup)),
			gameSlotRef = OnlinePrefab("Menu/Saved game", root =>
			{
				UnfinishedOfflineGameListSlot s = root.AddComponent<UnfinishedOfflineGameListSlot>();
				s.playersLabel = OnlineLabel("Players", root.transform);
				s.remainingTokensLabel = OnlineLabel("Tokens", root.transform);
				s.activePlayerCoatOfArms = MenuImage("Active player", root.transform);
				OnlineButton("Select", root.transform, s.OnSelectInteractionOccurred);
			}),
			gameSlotPreferredHeight = 120,
		};
		// The no-saved-games label is a child of the scroll content, so it sits among the
		// saved-match rows.
		g.ui.noOfflineGameInfoLabel = OnlineNode("No saved games", g.ui.scrollContent, typeof(LocalizedTextMeshUI)).GetComponent<LocalizedTextMeshUI>();
		g.ui.noOfflineGameInfoLabel.localizationKey = "OFFLINE_NO_GAMES";
		OnlineButton("Create new game", lobby, fssm.CreateNewGame);
		// Back both leaves the lobby and plays the back click sound.
		OnlineButton("Back", lobby, fssm.Back).onClick.AddPersistentListener(sounds.PlayClickBack);
		fssm.ui = new PEXOfflineLobbyFSSM.UI
		{
			gameDetails = MenuGameDetails(lobby, sounds),
			newGameConfiguration = MenuNewGame(lobby),
			potionSubsetConfiguration = MenuPotionSubset(lobby),
		};
		return fssm;
	}

	static PopupGameDetails MenuGameDetails(Transform lobby, AudioManagerEntry sounds)
	{
		PopupGameDetails details = OnlineNode("Match details", lobby, typeof(PopupGameDetails)).GetComponent<PopupGameDetails>();
		// The popup builds n rows, and the five per-player arrays are all indexed by row number.
		// For example, row 2 fills playerNames[2], playerScores[2], playerCoatOfArms[2] and
		// activePlayerMarks[2].
		int n = PopupNewGameLogic.MaxSlotCount;
		details.ui = new PopupGameDetails.UI
		{
			playerRows = new RectTransform[n], playerNames = new TextMeshProUGUI[n], playerScores = new TextMeshProUGUI[n],
			playerCoatOfArms = new Image[n], activePlayerMarks = new Image[n],
			signGraphic = OnlineSign(details.transform),
			potionSubsetSnap = OnlinePotions(details.transform),
		};
		for (int i = 0; i < n; i++)
		{
			RectTransform row = details.ui.playerRows[i] = OnlineNode("Player " + i, details.transform);
			details.ui.playerNames[i] = OnlineLabel("Name", row);
			details.ui.playerScores[i] = OnlineLabel("Score", row);
			details.ui.playerCoatOfArms[i] = MenuImage("Crest", row);
			details.ui.activePlayerMarks[i] = MenuImage("Turn", row);
		}
		OnlineButton("Play", details.transform, details.OnPlayInteractionOccurred);
		// Delete also plays the delete click. Play and Close get no sound.
		OnlineButton("Delete", details.transform, details.OnDeleteInteractionOccurred).onClick.AddPersistentListener(sounds.PlayClickDelete);
		OnlineButton("Close", details.transform, details.OnCloseInteractionOccurred);
		return details;
	}

	/// <summary>The new-game popup: its seat prefab swaps in a configuration (add, local player, computer).</summary>
	static PopupNewGameGraphic MenuNewGame(Transform lobby)
	{
		PopupNewGameGraphic popup = OnlineNode("New game", lobby, typeof(PopupNewGameGraphic)).GetComponent<PopupNewGameGraphic>();
		// Each seat clone gets three configuration prefabs: add (two buttons), local player (one
		// button plus a name field) and computer (made by the online helper with two buttons).
		popup.ui = new PopupNewGameGraphic.UI
		{
			playerListRoot = OnlineNode("Players", popup.transform),
			addPlayerSlotRef = OnlinePrefab("Menu/Seat", root =>
			{
				AddPlayerSlotGraphic g = root.AddComponent<AddPlayerSlotGraphic>();
				g.ui = new AddPlayerSlotGraphic.UI { avatarVisibilityRoot = OnlineNode("Avatar", root.transform), configRoot = OnlineNode("Configuration", root.transform) };
				g.ui.avatarImage = MenuImage("Crest", g.ui.avatarVisibilityRoot);
				OnlineButton("Change crest", g.ui.avatarVisibilityRoot, g.InteractionOccurredOnAvatarChange);
				g.ui.addPlayerConfigRef = OnlinePrefab("Menu/Add", c => MenuSeatConfiguration(c, 2, false));
				g.ui.localPlayerConfigRef = OnlinePrefab("Menu/Local player", c => MenuSeatConfiguration(c, 1, true));
				g.ui.localAIConfigRef = OnlinePrefab("Menu/Computer", c => OnlineSeatConfiguration(c, 2));
			}),
			potionSubsetSnap = OnlinePotions(popup.transform),
			playButton = OnlineButton("Play", popup.transform, popup.StartGameRequest),
			signGraphic = OnlineSign(popup.transform),
		};
		OnlineButton("Choose potions", popup.transform, popup.PotionConfigurationRequest);
		OnlineButton("Close", popup.transform, popup.CloseRequest);
		return popup;
	}

	/// <summary>A seat configuration without a name label: add (player, computer), or the local player's name field.</summary>
	static void MenuSeatConfiguration(GameObject root, int buttons, bool nameField)
	{
		// Seats have no labels. Their buttons are created with no handler and wired afterwards by
		// index in MenuSeatButtons.
		SlotConfigurationUI ui = root.AddComponent<SlotConfigurationUI>();
		ui.labels = new TextMeshProUGUI[0];
		ui.buttons = new Button[buttons];
		for (int i = 0; i < buttons; i++)
			ui.buttons[i] = OnlineButton("Button " + i, root.transform, null);
		if (nameField)
		{
			ui.inputField = OnlineNode("Name", root.transform, typeof(InputField)).GetComponent<InputField>();
			// When editing ends, the input field passes itself as the listener's argument.
			ui.inputField.onEndEdit.AddPersistentListener(ui.OnInputFieldInteractionOccurred, ui.inputField);
			// The local player's remove button shows from the second seat on.
			ui.buttons[0].gameObject.SetActive(false);
		}
		MenuSeatButtons(ui);
	}

	/// <summary>A seat's buttons call OnButtonInteractionOccurred with their index.</summary>
	static void MenuSeatButtons(SlotConfigurationUI ui)
	{
		// The index is a constant argument, so button 1 always calls
		// OnButtonInteractionOccurred(1).
		for (int i = 0; i < ui.buttons.Length; i++)
			ui.buttons[i].onClick.AddPersistentListener(ui.OnButtonInteractionOccurred, i);
	}

	/// <summary>The potion subset popup, in the offline lobby and in the online one.</summary>
	static PopupPotionSubsetConfigGraphic MenuPotionSubset(Transform lobby)
	{
		PopupPotionSubsetConfigGraphic popup = OnlineNode("Potion subset", lobby, typeof(PopupPotionSubsetConfigGraphic)).GetComponent<PopupPotionSubsetConfigGraphic>();
		// There are eight selectors, one per potion type. The colour map is loaded from the
		// ScriptableObjects folder.
		popup.ui = new PopupPotionSubsetConfigGraphic.UI
		{
			potionSelectors = new Animator[8],
			selectedPotionTitle = OnlineLabel("Title", popup.transform),
			selectedPotionDescription = OnlineLabel("Description", popup.transform),
			randomizeButton = OnlineButton("Randomize", popup.transform, popup.OnRandomizeSubsetInteraction),
			confirmButton = OnlineButton("Confirm", popup.transform, popup.ConfirmSubsetRequest),
			potionIcon = MenuImage("Icon", popup.transform),
			boxBorders = MenuImage("Box", popup.transform),
			backgroundTriangles = new Image[0],
			colorMap = Resources.Load<PEXColorMap>("ScriptableObjects/PEXColorMap"),
		};
		for (int i = 0; i < 8; i++)
		{
			popup.ui.potionSelectors[i] = OnlineNode("Potion " + (i + 1), popup.transform, typeof(Animator), typeof(Button)).GetComponent<Animator>();
			// Selector i passes i + 1 to match the potion type numbers 1 to 8, so the first
			// selector sends 1.
			popup.ui.potionSelectors[i].GetComponent<Button>().onClick.AddPersistentListener(popup.OnPotionSelectedInteraction, i + 1);
		}
		OnlineButton("Cancel", popup.transform, popup.CancelSubsetRequest);
		OnlineButton("Close", popup.transform, popup.CloseRequest);
		return popup;
	}

	static PEXAdditionalFeaturesFSSM MenuMoreFeatures(Transform canvas, Animator flow, PEXLoginFSSM login, AudioManagerEntry sounds)
	{
		// The section's own Animator becomes additionalFlow, which is separate from the shared
		// flow animator.
		RectTransform more = OnlineNode("More features", canvas, typeof(PEXAdditionalFeaturesFSSM), typeof(Animator));
		PEXAdditionalFeaturesFSSM fssm = more.GetComponent<PEXAdditionalFeaturesFSSM>();
		fssm.flow = flow;
		fssm.loginFSSM = login;
		LeaderboardGraphic leaderboard = OnlineNode("Leaderboard", more, typeof(LeaderboardGraphic)).GetComponent<LeaderboardGraphic>();
		leaderboard.playerNameLabel = OnlineLabel("Player", leaderboard.transform);
		leaderboard.rankLabel = OnlineLabel("Rank", leaderboard.transform);
		// The logout confirmation's text, shown by the login flow's logout state (the stand-in's animator shows nothing).
		RectTransform logout = OnlineNode("Logout confirmation", login.transform);
		logout.gameObject.SetActive(false);
		logout.gameObject.AddComponent<LogoutDescription>().description = OnlineLabel("Description", logout);
		fssm.ui = new PEXAdditionalFeaturesFSSM.UI
		{
			loginButton = (RectTransform)OnlineButton("Login", more, fssm.Login).transform,
			logoutButton = (RectTransform)OnlineButton("Logout", more, fssm.Logout).transform,
			accountInfoLabel = OnlineLabel("Account", more),
			additionalFlow = more.GetComponent<Animator>(),
			leaderboard = leaderboard,
		};
		// The section buttons carry no sound listener; only Back below plays a click.
		OnlineButton("Leaderboards", more, fssm.OpenLeaderboards);
		OnlineButton("Tutorial", more, fssm.StartTutorial);
		OnlineButton("Credits", more, fssm.OpenCredits);
		OnlineButton("Handbook", more, fssm.OpenRulebook);
		OnlineButton("Achievements", more, fssm.OpenAchievements);
		OnlineButton("Publisher page", more, fssm.OpenBrowserBoardGameWebpage);
		// The way back from each section (credits, handbook, achievements, leaderboard) and from the section itself.
		OnlineButton("Back", more, fssm.Back).onClick.AddPersistentListener(sounds.PlayClickBack);
		return fssm;
	}
}
