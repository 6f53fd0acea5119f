/*
 * Drives the menu's online screens through the engine loop, one scene load per test. The
 * constructor loads scene 1 and takes the login, online lobby and buddy list state machines from
 * the menu's subFSM array. Dispose restores the engine loop and the avatar address. Helpers log
 * the player under test in, give each buddy a separate PlayRealManager with its own connection and
 * persistence, and set games up on the server. Tests press only buttons that are shown and step
 * frames after each request, so that the server's replies and the screens' updates land before
 * anything is asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.zenmerix;
using com.zenmerix.async;
using PotionExplosionDigital.Nordadex.PlayReal;
using RentaBex.PlayReal.Plugin.Manager;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The online screens (login, online lobby, buddy list and their popups) on their real classes, against the
// backend stand-in, as the host builds them in scene 1 (host/OnlineFlows.cs) and the menu enters them.
// The player under test is PlayRealManager.Instance; a buddy is a second client of the same stand-in server.
public class OnlineScreensTests : IDisposable
{
	public OnlineScreensTests()
	{
		// The order matters: the loop is reset and made to rethrow before the scene loads, so an
		// exception inside a frame fails the test. Run(3) lets scene 1 finish loading before
		// FindObjectOfType looks for the menu.
		EngineLoop.Reset();
		EngineLoop.RethrowExceptions = true;
		DataManager.Instance.ShowFirstUseTutorialRequest = false;
		// Crests are read from a local folder, not the game's address.
		avatars = DataManager.GraphicResources.dowAvatarsLocation;
		DataManager.GraphicResources.dowAvatarsLocation = new Uri(folder).AbsoluteUri + "/{0}";
		Scenes.Register();
		SceneManager.LoadSceneAsync(1);
		EngineLoop.Run(3);
		menu = UnityEngine.Object.FindObjectOfType<PEXMenuFSM>();
		// The casts fix which entries of subFSM the tests drive: entry 0 is login, 2 is the online
		// lobby and 3 is the buddy list.
		login = (PEXLoginFSSM)menu.subFSM[0];
		lobby = (PEXOnlineLobbyFSSM)menu.subFSM[2];
		buddies = (PEXBuddyLobbyFSSM)menu.subFSM[3];
		me = PlayRealManager.Instance;
	}

	/// <summary>
	/// Undoes the constructor's global changes so that the next test starts from a fresh loop and
	/// the original avatar address.
	/// </summary>
	public void Dispose()
	{
		EngineLoop.RethrowExceptions = false;
		EngineLoop.Reset();
		DataManager.GraphicResources.dowAvatarsLocation = avatars;
	}

	readonly PEXMenuFSM menu;
	readonly PEXLoginFSSM login;
	readonly PEXOnlineLobbyFSSM lobby;
	readonly PEXBuddyLobbyFSSM buddies;
	readonly PlayRealManager me;
	/// <summary>
	/// The GUID makes the folder unique to each test instance; only the crest test creates it on
	/// disk.
	/// </summary>
	readonly string folder = Path.Combine(Path.GetTempPath(), "pex-screens-" + Guid.NewGuid().ToString("N"));
	readonly string avatars;

	/// <summary>
	/// "s" plus the first 10 hex digits of a new GUID gives an 11-character name such as
	/// "s3f9a0c21bd", so accounts made by different tests do not collide.
	/// </summary>
	static string NewName() { return "s" + Guid.NewGuid().ToString("N").Substring(0, 10); }

	/// <summary>
	/// Steps the loop count times; the default of 10 is the budget the tests give a server round
	/// trip.
	/// </summary>
	static void Frames(int count = 10)
	{
		for (int i = 0; i < count; i++)
			EngineLoop.Step();
	}

	/// <summary>A user can press only a button that is shown.</summary>
	static void Press(Button button)
	{
		// activeInHierarchy is false when any parent is hidden, and interactable catches a
		// disabled button; the message names the button that could not be pressed.
		Assert.True(button.gameObject.activeInHierarchy && button.interactable, button.name + " is not shown");
		button.onClick.Invoke();
	}

	static List<T> Shown<T>(Component root) where T : Component
	{
		// Keeps the components under root whose objects are active in the hierarchy, in the order
		// Unity finds them.
		return new List<T>(Array.FindAll(root.GetComponentsInChildren<T>(), c => c.gameObject.activeInHierarchy));
	}

	// ---- players
	/// <summary>The player under test logs in through the login screen, with remembered credentials.</summary>
	Player LogIn(string name)
	{
		// Saving the name with the hash of "secret" makes the login entry use remembered
		// credentials instead of the form.
		DataManager.Instance.SaveCredentials(name, PasswordHash("secret"));
		login.Exit += condition => { };
		login.Enter(PEXLoginFSSM.EnterCondition_Login);
		Frames();
		// Null if authentication did not finish within the ten frames.
		return me.Persistence.ConnectedPlayer;
	}

	static string PasswordHash(string password)
	{
		// The MD5 digest printed as hex without dashes, which gives a 32-character uppercase
		// string.
		return BitConverter.ToString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.ASCII.GetBytes(password))).Replace("-", string.Empty);
	}

	/// <summary>A second account, logged in on its own client, in the lobby.</summary>
	PEXLobbyNetworkLogic Buddy(out Player player)
	{
		// The buddy's own PlayRealManager gives him a connection and persistence separate from
		// me's.
		PlayRealManager client = new GameObject("Buddy client").AddComponent<PlayRealManager>();
		SignIn(client.ServerConnection, client.Persistence, NewName());
		player = client.Persistence.ConnectedPlayer;
		var lobby = new PEXLobbyNetworkLogic(client.ServerConnection, client.Persistence);
		lobby.Init();
		return lobby;
	}

	/// <summary>An account logs in through the game's login logic.</summary>
	static void SignIn(ServerConnection connection, Persistence persistence, string name)
	{
		var login = new PEXLoginLogic(connection, persistence, "PEX");
		login.Init();
		// Authentication is sent from the connected event, so it runs only once Connect has
		// succeeded; Frames then gives both steps time to complete.
		login.ConnectedToServerEvent += () => login.AuthenticateUser(name, "secret");
		login.Connect();
		Frames();
	}

	static Button PlayOnline() { return GameObject.Find("Play online").GetComponent<Button>(); }

	static Button Child(Component screen, string button) { return screen.transform.Find(button).GetComponent<Button>(); }

	/// <summary>The menu's "Play online": the logged player enters the lobby, and the buddy list behind it.</summary>
	void Lobby(List<int> exits = null)
	{
		Press(PlayOnline());
		// Only callers that pass a list collect the lobby's exit conditions.
		if (exits != null)
			lobby.Exit += exits.Add;
		Frames();
	}

	/// <summary>A running game of the player under test against a bot, begun by invitation, set up on the server.</summary>
	long RunningGameAgainstABot()
	{
		var conf = new GameConfiguration { name = "g", min_players = 2, max_players = 2, timeout = 900, first_player = 1, data = new byte[16] };
		long id = 0;
		// id stays 0 if the creation reply does not arrive within the two frames.
		me.ServerConnection.GameCreatedEvent += created => id = created.details.game_id;
		me.ServerConnection.CreateInvitationGame(conf, new List<int> { 0 });
		Frames(2);
		// The resume request is only sent here; it is not waited for.
		me.ServerConnection.ResumeSyncGameRequest(id);
		return id;
	}

	/// <summary>The player under test logs in and enters the lobby, where another player has created an open game.</summary>
	IGameDetails OpenGameOfAnotherPlayer(int seats, int timeout, out Player host)
	{
		LogIn(NewName());
		PEXLobbyNetworkLogic other = Buddy(out host);
		IGameDetails created = null;
		other.GameCreatedEvent += d => created = d;
		// Setting min and max to seats fixes the game's size. created is filled before the lobby
		// is entered, so the open-games list already holds this game.
		other.CreateOnlineGame(new GameConfiguration { name = host.name, min_players = seats, max_players = seats, timeout = timeout, first_player = 1, data = new byte[16] }, "");
		Frames();
		Lobby();
		return created;
	}

	/// <summary>The open-games row of this game (the stand-in's store keeps other tests' open games).</summary>
	OnlineGameListSlot OpenGame(IGameDetails game)
	{
		// Find returns null when no shown row matches the game's id.
		return Shown<OnlineGameListSlot>(lobby.graphic.ui.openGamesScrollContent).Find(s => s.GameDetails.game_id == game.game_id);
	}

	// ---- login
	[Fact]
	public void LogInFromTheFormIsRememberedNextTimeThenLogOut()
	{
		string name = NewName();
		// Erasing the password forces the form to be shown instead of an automatic login.
		DataManager.Instance.ErasePswCredential();
		var exits = new List<int>();
		login.Exit += exits.Add;
		Press(PlayOnline());
		login.ui.loginNameInputField.text = name;
		// With a name but no password, the login button stays disabled.
		Assert.False(login.ui.loginButton.interactable);
		login.ui.loginPasswordInputField.text = "secret";
		Press(login.ui.loginButton);
		Frames();
		Assert.Equal(new[] { PEXLoginFSSM.ExitCondition_Authenticated }, exits);
		Assert.Equal(name, me.Persistence.ConnectedPlayer.name);

		Press(Child(lobby, "Back"));
		me.ServerConnection.Disconnect();
		Frames();
		// Clearing the field shows that the next Play online refills the name from the remembered
		// credentials and logs in without the form.
		login.ui.loginNameInputField.text = "";
		Press(PlayOnline());
		Assert.Equal(name, login.ui.loginNameInputField.text);
		Frames();
		Assert.Equal(name, me.Persistence.ConnectedPlayer.name);

		// Logout must end with the Disconnected exit, clear the connected player and forget the
		// stored password (LastCredentials()[1]).
		login.Enter(PEXLoginFSSM.EnterCondition_Logout);
		login.Logout();
		Frames();
		Assert.Equal(PEXLoginFSSM.ExitCondition_Disconnected, exits[exits.Count - 1]);
		Assert.Null(me.Persistence.ConnectedPlayer);
		Assert.Null(DataManager.Instance.LastCredentials()[1]);
	}

	[Fact]
	public void WrongPasswordIsRefused()
	{
		string name = NewName();
		// Creates the account with the password "secret" so that the later attempt is refused for
		// its password only.
		LogIn(name);
		me.ServerConnection.Disconnect();
		Frames();
		var exits = new List<int>();
		login.Exit += exits.Add;
		DataManager.Instance.ErasePswCredential();
		Press(PlayOnline());
		// Only the password is typed; the name field keeps the remembered name.
		login.ui.loginPasswordInputField.text = "wrong";

		Press(login.ui.loginButton);
		Frames();
		Assert.Empty(exits);
		Assert.Null(me.Persistence.ConnectedPlayer);
		Assert.True(login.ui.errorUI.panel.activeSelf);
		Assert.Equal(LocalizationManager.LocalizedString("DOW_ERROR_WRONGCREDENTIALS"), login.ui.errorUI.Feed);
		Assert.Null(DataManager.Instance.LastCredentials()[1]);
	}

	// ---- online lobby
	[Fact]
	public void TheLobbyListsThePlayersGamesAndInvitations()
	{
		Player player = LogIn(NewName());
		RunningGameAgainstABot();
		PEXLobbyNetworkLogic buddy = Buddy(out Player buddyPlayer);
		buddy.CreateInvitationGame(new GameConfiguration { name = "i", min_players = 2, max_players = 2, timeout = 900, first_player = 1, data = new byte[16] },
			new List<int> { player.w_w_w_id });
		Frames();

		Lobby();
		OnlineGameListSlot game = Assert.Single(Shown<OnlineGameListSlot>(lobby.graphic.ui.inProgressGamesScrollContent));
		Assert.Contains(player.name, game.playersLabel.text);
		// One running game appears in the in-progress badge as "1/1", and the buddy's invitation
		// as "1".
		Assert.Equal("1/1", lobby.graphic.ui.inProgressGamesNotifications.badgeValue.text);
		Assert.Equal("1", lobby.graphic.ui.inviteNotifications.badgeValue.text);
		Assert.True(lobby.graphic.ui.invitationButton.interactable);
		Assert.NotEmpty(lobby.graphic.ui.currentGames.text);

		// Switching the toggle on opens the received-invitation popup, which names the inviting
		// buddy.
		lobby.graphic.ui.invitationButton.isOn = true;
		Assert.Contains(buddyPlayer.name, lobby.ui.invitationReceivedPopup.playersLabel.text);
	}

	/// <summary>The buddy's invitations, as the buddy's lobby logic lists them.</summary>
	static List<StatusReport> Invitations(PEXLobbyNetworkLogic buddy)
	{
		List<StatusReport> invitations = null;
		// The list comes from the event raised by WhatsNewPussycat; the result stays null if no
		// update arrives within the frames.
		buddy.InvitationQueueUpdatedEvent += list => invitations = list;
		buddy.WhatsNewPussycat();
		Frames();
		return invitations;
	}

	/// <summary>The new-game popup: the logged player, a buddy invited from the buddy list, then a computer player.</summary>
	void NewGameAgainstABuddyAndABot(List<int> exits, out PEXLobbyNetworkLogic buddy)
	{
		LogIn(NewName());
		buddy = Buddy(out Player buddyPlayer);
		me.ServerConnection.AddBuddy(buddyPlayer.w_w_w_id);
		// One frame lets the buddy addition reach the server before the lobby is entered.
		Frames(1);
		Lobby(exits);
		lobby.InteractionOccurredCreateNewGame();
		PopupNewOnlineGameGraphic popup = lobby.ui.newGameConfiguration;
		// Button 1 of slot 1 opens the buddy picker, and button 0 of slot 2 adds a computer
		// player.
		Press(popup.Slot(1).SlotUi.buttons[1]);
		Assert.Single(Shown<PlayerSlotDescriptionGraphic>(lobby.ui.addBuddyGraphic)).OnSelect();
		Press(popup.Slot(2).SlotUi.buttons[0]);
		popup.StartGameRequest();
		Frames();
	}

	[Fact]
	public void InvitedBuddyAcceptsAndTheGameStarts()
	{
		var exits = new List<int>();
		NewGameAgainstABuddyAndABot(exits, out PEXLobbyNetworkLogic buddy);
		StatusReport invitation = Assert.Single(Invitations(buddy));
		// Seat 2 is the computer player chosen for slot 2 of the popup.
		Assert.True(invitation.players[2].is_bot);
		IGameDetails started = null;
		buddy.StartGameRequest += d => started = d;

		buddy.AcceptInvitation(invitation);
		Frames();
		Assert.Equal(invitation.game_id, started.game_id);
		Assert.Empty(Invitations(buddy));
		// Confirming the details popup is what makes the lobby exit with StartGame; the game
		// instance then has three players, and seat 2 has the easy AI's name.
		lobby.ui.onlineGameDetails.OnConfirm();
		Assert.Equal(new[] { PEXOnlineLobbyFSSM.ExitCondition_StartGame }, exits);
		Assert.Equal(3, LobbyPersistence.GameInstance.PlayerNum);
		Assert.Equal(LocalizationManager.LocalizedString("AI_NAME_EASY"), LobbyPersistence.GameInstance.GamePlayers[2].Name);
	}

	[Fact]
	public void InvitedBuddyRefusesAndTheSeatFrees()
	{
		NewGameAgainstABuddyAndABot(new List<int>(), out PEXLobbyNetworkLogic buddy);

		buddy.DeclineInvitation(Invitations(buddy)[0]);
		Frames();
		// The refusal shows exactly one popup; confirming it leaves the game listed as cancelled.
		GenericPopup refused = Assert.Single(Shown<GenericPopup>(lobby.graphic));
		Assert.Equal(LocalizationManager.LocalizedString("REJECTED_INVITE_MESSAGE"), refused.Message);
		refused.ButtonCallback(0);
		Frames();
		OnlineGameListSlot game = Assert.Single(Shown<OnlineGameListSlot>(lobby.graphic.ui.inProgressGamesScrollContent));
		Assert.Equal(GameStatus.CANCELLED, ((StatusReport)game.GameDetails).status);
		lobby.InteractionOccurredCreateNewGame();
		Press(lobby.ui.newGameConfiguration.Slot(1).SlotUi.buttons[1]);
		Assert.Single(Shown<PlayerSlotDescriptionGraphic>(lobby.ui.addBuddyGraphic)).OnSelect();
		// Once the buddy has refused, the same buddy can be invited again into slot 1.
		Assert.Equal(AddPlayerSlotGraphic.Configuration.InvitedBuddy, lobby.ui.newGameConfiguration.Slot(1).SlotConfiguration);
	}

	[Fact]
	public void OpenAGamesDetails()
	{
		IGameDetails created = OpenGameOfAnotherPlayer(3, 3600, out Player host);

		OnlineGameListSlot row = OpenGame(created);
		// The row shows the timeout through the same filter as the game screens use, for 3600
		// seconds here.
		Assert.Equal(DataManager.Filters.GetTimeSpanDescription(3600), row.timeoutLabel.text);
		row.OnSelectInteractionOccurred();
		PopupOnlineGameDetailsGraphic details = lobby.ui.onlineGameDetails;
		Assert.Equal(LocalizationManager.LocalizedString("ONLINE_OPENGAME_BTN_JOIN"), details.detailsUi.confirmLabel.text);
		Assert.True(details.detailsUi.confirmButton.interactable);
		Assert.Equal(host.name, details.Slot(0).SlotUi.labels[0].text);
		// One player slot is shown for each of the 3 seats.
		Assert.Equal(3, Shown<OnlineDetailsPlayerSlotGraphic>(details).Count);
	}

	[Fact]
	public void JoiningAGameThatFilledMeanwhileShowsWhy()
	{
		IGameDetails created = OpenGameOfAnotherPlayer(2, 900, out Player _);
		OpenGame(created).OnSelectInteractionOccurred();
		// A second client fills the last of the two seats after the details are open and before
		// the player under test confirms.
		Buddy(out Player _).JoinGame(created);

		lobby.ui.onlineGameDetails.OnConfirm();
		Frames();
		GenericPopup denied = Assert.Single(Shown<GenericPopup>(lobby.graphic));
		// The denial message is the localized text formatted with the GAME_FULL error. The next
		// check makes sure the localization key itself was resolved and does not appear in the
		// text.
		Assert.Equal(string.Format(LocalizationManager.LocalizedString("LOBBYJOIN_DENIED_GAMEFULL"), LobbyJoinDeniedRequest.JoinError.GAME_FULL), denied.Message);
		Assert.DoesNotContain("LOBBYJOIN_DENIED", denied.Message);
	}

	// ---- buddies
	[Fact]
	public void SearchAPlayerAndAddHimAsBuddy()
	{
		LogIn(NewName());
		Buddy(out Player buddyPlayer);
		Lobby();
		Press(GameObject.Find("Open buddy list").GetComponent<Button>());
		Frames();

		buddies.AddBuddy();
		Frames();
		// The query differs from the name in case and by a trailing "!", yet exactly one row with
		// the exact name is expected.
		buddies.ui.buddySearchPopup.searchField.text = buddyPlayer.name.ToUpperInvariant() + "!";
		buddies.ui.buddySearchPopup.OnSearch();
		Frames();
		PlayerSlotDescriptionGraphic row = Assert.Single(Shown<PlayerSlotDescriptionGraphic>(buddies.ui.buddyListGraphic));
		Assert.Equal(buddyPlayer.name, row.PlayerName);
		// Presence is read from the name of the sprite's texture.
		Assert.Equal("OnlineIndicator_Online", row.presenceImage.sprite.texture.name);
	}

	[Fact]
	public void ABuddysPresenceChangesInTheList()
	{
		LogIn(NewName());
		PEXLobbyNetworkLogic buddy = Buddy(out Player buddyPlayer);
		me.ServerConnection.AddBuddy(buddyPlayer.w_w_w_id);
		Frames(1);
		Lobby();
		Press(GameObject.Find("Open buddy list").GetComponent<Button>());
		Frames();
		PlayerSlotDescriptionGraphic row = Assert.Single(Shown<PlayerSlotDescriptionGraphic>(buddies.ui.buddyListGraphic));
		Assert.Equal("OnlineIndicator_Online", row.presenceImage.sprite.texture.name);

		// Out of the online section and in again: the list still follows presence.
		Press(Child(buddies, "Back"));
		Press(Child(lobby, "Back"));
		Lobby();
		Press(GameObject.Find("Open buddy list").GetComponent<Button>());
		Frames();
		row = Assert.Single(Shown<PlayerSlotDescriptionGraphic>(buddies.ui.buddyListGraphic));
		// Disconnecting the buddy must turn the same row to AFK without the list being reopened;
		// SignIn steps its own frames, so the row is back to Online straight after.
		buddy.ServerConnection.Disconnect();
		Frames();
		Assert.Equal("OnlineIndicator_AFK", row.presenceImage.sprite.texture.name);
		SignIn(buddy.ServerConnection, buddy.Persistence, buddyPlayer.name);
		Assert.Equal("OnlineIndicator_Online", row.presenceImage.sprite.texture.name);
	}

	// ---- forfeit
	[Fact]
	public void ForfeitARunningGame()
	{
		LogIn(NewName());
		long id = RunningGameAgainstABot();
		Lobby();
		Assert.Single(Shown<OnlineGameListSlot>(lobby.graphic.ui.inProgressGamesScrollContent)).OnSelectInteractionOccurred();

		// Delete asks for confirmation first; button 0 of that popup confirms the forfeit.
		Press(lobby.ui.onlineGameDetails.detailsUi.deleteButton);
		Assert.Single(Shown<GenericPopup>(lobby)).ButtonCallback(0);
		Frames();
		StatusReport report = null;
		me.ServerConnection.GameStatusReportEvent += r => report = r;
		// The game's status is read back from the server: cancelled, with 1 among the forfeiters,
		// and the game no longer listed as in progress.
		me.ServerConnection.WhatsNewPussycat(id);
		Frames();
		Assert.Equal(GameStatus.CANCELLED, report.status);
		Assert.Equal(new[] { 1 }, report.forfeiters);
		Assert.Empty(Shown<OnlineGameListSlot>(lobby.graphic.ui.inProgressGamesScrollContent));
	}

	// ---- crest download
	[Fact]
	public void TheLoggedPlayersCrestIsDownloadedFromTheAvatarAddress()
	{
		Directory.CreateDirectory(folder);
		byte[] png = new byte[24];
		// Only a few header bytes are filled; the width asserted at the end is the 40 written at
		// index 19.
		png[0] = 0x89; png[1] = (byte)'P'; png[19] = 40; png[23] = 30;
		File.WriteAllBytes(Path.Combine(folder, "default.png"), png);
		Player player = LogIn(NewName());
		Lobby();
		// RunUntil steps the loop until the crest is cached under the player's id, for at most
		// 1000 steps, and reports whether that happened.
		Assert.True(EngineLoop.RunUntil(() => DataManager.GraphicResources.HasCachedCustomCoatOfArms(player.w_w_w_id.ToString()), 1000));
		Assert.Equal(40, DataManager.GraphicResources.GetCustomCoatOfArmsImage(player.w_w_w_id.ToString(), false).texture.width);
	}
}
