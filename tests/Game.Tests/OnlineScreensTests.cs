using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using com.zenmerix;
using com.zenmerix.async;
using PotionExplosionDigital.Nordadex.PlayReal;
using RentaBex.PlayReal.Plugin.Manager;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The online screens (login, online lobby, buddy list and their popups) on their real classes, against the
// backend stand-in. The screens' objects are built as a scene would hold them: every serialized reference is
// filled with a blank part of its type; prefab references ("...Ref") are prefab assets of the row they stand for.
// The player under test is PlayRealManager.Instance; a buddy is a second client of the same stand-in server.
public class OnlineScreensTests : IDisposable
{
	public OnlineScreensTests()
	{
		EngineLoop.Reset();
		EngineLoop.RethrowExceptions = true;
		// Without the localization data (the menu's issue brings it) the screens read an empty map: a key reads as itself.
		if (Resources.Load<LocalizationMap>("ScriptableObjects/LocalizationMap") == null)
		{
			Directory.CreateDirectory(Path.Combine(folder, "ScriptableObjects"));
			File.WriteAllText(Path.Combine(folder, "ScriptableObjects", "LocalizationMap.json"), "{\"keys\":[],\"languages\":[],\"values\":[{\"list\":[]}]}");
			resources = Environment.GetEnvironmentVariable(Resources.FolderVariable) ?? "";
			Environment.SetEnvironmentVariable(Resources.FolderVariable, folder);
		}
		foreach (string kind in new[] { "simple_warning", "binary_warning" })
			Resources.RegisterPrefab("LobbyPrefabs/Popup_" + kind, root => Fill(root.AddComponent<GenericPopup>(), root.transform, 1));
		me = new GameObject("Play Real Manager").AddComponent<PlayRealManager>();
	}

	public void Dispose()
	{
		EngineLoop.RethrowExceptions = false;
		EngineLoop.Reset();
		if (resources != null)
			Environment.SetEnvironmentVariable(Resources.FolderVariable, resources == "" ? null : resources);
	}

	readonly PlayRealManager me;
	readonly string folder = Path.Combine(Path.GetTempPath(), "pex-screens-" + Guid.NewGuid().ToString("N"));
	readonly string resources;

	static string NewName() { return "s" + Guid.NewGuid().ToString("N").Substring(0, 10); }

	static void Frames(int count = 10)
	{
		for (int i = 0; i < count; i++)
			EngineLoop.Step();
	}

	// ---- scene parts
	static readonly Dictionary<string, Type> PrefabRows = new Dictionary<string, Type>
	{
		{ "gameSlotRef", typeof(OnlineGameListSlot) },
		{ "slotRef", typeof(PlayerSlotDescriptionGraphic) },
		{ "addPlayerSlotRef", typeof(OnlineDetailsPlayerSlotGraphic) },
	};

	static T Build<T>() where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform));
		go.SetActive(false);
		T c = go.AddComponent<T>();
		Fill(c, go.transform, 0);
		go.SetActive(true);
		return c;
	}

	static void Fill(object target, Transform owner, int depth)
	{
		for (Type t = target.GetType(); t != null && t.Assembly != typeof(Component).Assembly && t != typeof(object); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(HideInInspector)) && !f.IsInitOnly
					&& !f.FieldType.IsValueType && f.GetValue(target) == null)
					f.SetValue(target, Part(f.Name, f.FieldType, owner, depth));
	}

	static object Part(string field, Type type, Transform owner, int depth)
	{
		if (type == typeof(RectTransform) && field.EndsWith("Ref"))
		{
			Type row = PrefabRows.TryGetValue(field, out Type r) ? r : typeof(SlotConfigurationUI);
			Resources.RegisterPrefab("Tests/" + row.Name, root => Fill(root.AddComponent(row), root.transform, 1));
			return Resources.Load<RectTransform>("Tests/" + row.Name);
		}
		if (depth > 6 || typeof(PEXFSSM).IsAssignableFrom(type) || type == typeof(string) || typeof(Delegate).IsAssignableFrom(type))
			return null;
		if (type.IsArray)
		{
			Array parts = Array.CreateInstance(type.GetElementType(), 8);
			for (int i = 0; i < parts.Length; i++)
				parts.SetValue(Part(field, type.GetElementType(), owner, depth), i);
			return parts;
		}
		if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
		{
			GameObject go = new GameObject(field, typeof(RectTransform));
			go.transform.SetParent(owner);
			if (type == typeof(GameObject))
				return go;
			if (field.EndsWith("ScrollContent"))
				go.AddComponent<VerticalLayoutGroup>();
			Component c = go.GetComponent(type) ?? go.AddComponent(type);
			Fill(c, go.transform, depth + 1);
			return c;
		}
		if (!type.IsDefined(typeof(SerializableAttribute), false) || type.IsAbstract || type.IsGenericType)
			return null;
		object o = Activator.CreateInstance(type);
		Fill(o, owner, depth + 1);
		return o;
	}

	static List<T> Shown<T>(Component root) where T : Component
	{
		return new List<T>(Array.FindAll(root.GetComponentsInChildren<T>(), c => c.gameObject.activeInHierarchy));
	}

	// ---- players
	/// <summary>The player under test logs in through the login screen, with remembered credentials.</summary>
	Player LogIn(string name)
	{
		DataManager.Instance.SaveCredentials(name, PasswordHash("secret"));
		PEXLoginFSSM login = Build<PEXLoginFSSM>();
		login.extNetworkParameters = new DoWExtendedNetworkParameters();
		login.Exit += condition => { };
		login.Enter(PEXLoginFSSM.EnterCondition_Login);
		Frames();
		return me.Persistence.ConnectedPlayer;
	}

	static string PasswordHash(string password)
	{
		return BitConverter.ToString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.ASCII.GetBytes(password))).Replace("-", string.Empty);
	}

	/// <summary>A second account, logged in through the game's login logic on its own client, in the lobby.</summary>
	PEXLobbyNetworkLogic Buddy(out Player player)
	{
		PlayRealManager client = new GameObject("Buddy client").AddComponent<PlayRealManager>();
		string name = NewName();
		var login = new PEXLoginLogic(client.ServerConnection, client.Persistence, "PEX");
		login.Init();
		login.ConnectedToServerEvent += () => login.AuthenticateUser(name, "secret");
		login.Connect();
		Frames();
		player = client.Persistence.ConnectedPlayer;
		var lobby = new PEXLobbyNetworkLogic(client.ServerConnection, client.Persistence);
		lobby.Init();
		return lobby;
	}

	PEXOnlineLobbyFSSM Lobby(List<int> exits)
	{
		PEXOnlineLobbyFSSM lobby = Build<PEXOnlineLobbyFSSM>();
		lobby.Exit += exits.Add;
		lobby.Enter(0);
		Frames();
		return lobby;
	}

	/// <summary>A running game of the player under test against a bot, set up on the server.</summary>
	long RunningGameAgainstABot()
	{
		var conf = new GameConfiguration { name = "g", min_players = 2, max_players = 2, timeout = 900, first_player = 1, data = new byte[16] };
		long id = 0;
		me.ServerConnection.GameCreatedEvent += created => id = created.details.game_id;
		me.ServerConnection.CreateInvitationGame(conf, new List<int> { 0 });
		Frames(2);
		me.ServerConnection.ResumeSyncGameRequest(id);
		return id;
	}

	/// <summary>The open-games row of this game (the stand-in's store keeps other tests' open games).</summary>
	static OnlineGameListSlot OpenGame(PEXOnlineLobbyFSSM lobby, IGameDetails game)
	{
		return Shown<OnlineGameListSlot>(lobby.graphic.ui.openGamesScrollContent).Find(s => s.GameDetails.game_id == game.game_id);
	}

	// ---- login
	[Fact]
	public void LogInFromTheFormIsRememberedNextTimeThenLogOut()
	{
		string name = NewName();
		DataManager.Instance.ErasePswCredential();
		PEXLoginFSSM form = Build<PEXLoginFSSM>();
		form.extNetworkParameters = new DoWExtendedNetworkParameters();
		var exits = new List<int>();
		form.Exit += exits.Add;
		form.Enter(PEXLoginFSSM.EnterCondition_Login);
		form.ui.loginNameInputField.text = name;
		form.ui.loginPasswordInputField.text = "secret";
		form.TryLogin();
		Frames();
		Assert.Equal(new[] { PEXLoginFSSM.ExitCondition_Authenticated }, exits);
		Assert.Equal(name, me.Persistence.ConnectedPlayer.name);

		me.ServerConnection.Disconnect();
		Frames();
		PEXLoginFSSM next = Build<PEXLoginFSSM>();
		next.extNetworkParameters = new DoWExtendedNetworkParameters();
		next.Exit += exits.Add;
		next.Enter(PEXLoginFSSM.EnterCondition_Login);
		Assert.Equal(name, next.ui.loginNameInputField.text);
		Frames();
		Assert.Equal(name, me.Persistence.ConnectedPlayer.name);

		next.Enter(PEXLoginFSSM.EnterCondition_Logout);
		next.Logout();
		Frames();
		Assert.Equal(PEXLoginFSSM.ExitCondition_Disconnected, exits[exits.Count - 1]);
		Assert.Null(me.Persistence.ConnectedPlayer);
		Assert.Null(DataManager.Instance.LastCredentials()[1]);
	}

	[Fact]
	public void WrongPasswordIsRefused()
	{
		string name = NewName();
		LogIn(name);
		me.ServerConnection.Disconnect();
		Frames();
		PEXLoginFSSM login = Build<PEXLoginFSSM>();
		login.extNetworkParameters = new DoWExtendedNetworkParameters();
		var exits = new List<int>();
		login.Exit += exits.Add;
		login.ui.loginNameInputField.text = name;
		login.ui.loginPasswordInputField.text = "wrong";
		DataManager.Instance.ErasePswCredential();
		login.Enter(PEXLoginFSSM.EnterCondition_Login);

		login.TryLogin();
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

		PEXOnlineLobbyFSSM lobby = Lobby(new List<int>());
		OnlineGameListSlot game = Assert.Single(Shown<OnlineGameListSlot>(lobby.graphic.ui.inProgressGamesScrollContent));
		Assert.Contains(player.name, game.playersLabel.text);
		Assert.Equal("1/1", lobby.graphic.ui.inProgressGamesNotifications.badgeValue.text);
		Assert.Equal("1", lobby.graphic.ui.inviteNotifications.badgeValue.text);
		Assert.True(lobby.graphic.ui.invitationButton.interactable);
		Assert.NotEmpty(lobby.graphic.ui.currentGames.text);

		lobby.InteractionOccurredOpenInvites(true);
		Assert.Contains(buddyPlayer.name, lobby.ui.invitationReceivedPopup.playersLabel.text);
	}

	/// <summary>The buddy's invitations, as the buddy's lobby logic lists them.</summary>
	static List<StatusReport> Invitations(PEXLobbyNetworkLogic buddy)
	{
		List<StatusReport> invitations = null;
		buddy.InvitationQueueUpdatedEvent += list => invitations = list;
		buddy.WhatsNewPussycat();
		Frames();
		return invitations;
	}

	/// <summary>The new-game popup: the logged player, a buddy invited from the buddy list, then a computer player.</summary>
	PEXOnlineLobbyFSSM NewGameAgainstABuddyAndABot(List<int> exits, out PEXLobbyNetworkLogic buddy)
	{
		LogIn(NewName());
		buddy = Buddy(out Player buddyPlayer);
		me.ServerConnection.AddBuddy(buddyPlayer.w_w_w_id);
		PEXOnlineLobbyFSSM lobby = Lobby(exits);
		Build<PEXBuddyLobbyFSSM>().Enter(PEXBuddyLobbyFSSM.EnterCondition_Background);
		Frames();
		lobby.InteractionOccurredCreateNewGame();
		PopupNewOnlineGameGraphic popup = lobby.ui.newGameConfiguration;
		popup.Slot(1).SlotUi.OnButtonInteractionOccurred(1);
		Assert.Single(Shown<PlayerSlotDescriptionGraphic>(lobby.ui.addBuddyGraphic)).OnSelect();
		popup.Slot(2).SlotUi.OnButtonInteractionOccurred(0);
		popup.StartGameRequest();
		Frames();
		return lobby;
	}

	[Fact]
	public void InvitedBuddyAcceptsAndTheGameStarts()
	{
		var exits = new List<int>();
		PEXOnlineLobbyFSSM lobby = NewGameAgainstABuddyAndABot(exits, out PEXLobbyNetworkLogic buddy);
		StatusReport invitation = Assert.Single(Invitations(buddy));
		Assert.True(invitation.players[2].is_bot);

		buddy.AcceptInvitation(invitation);
		Frames();
		lobby.ui.onlineGameDetails.OnConfirm();
		Assert.Equal(new[] { PEXOnlineLobbyFSSM.ExitCondition_StartGame }, exits);
		Assert.Equal(3, LobbyPersistence.GameInstance.PlayerNum);
		Assert.Equal(LocalizationManager.LocalizedString("AI_NAME_EASY"), LobbyPersistence.GameInstance.GamePlayers[2].Name);
	}

	[Fact]
	public void InvitedBuddyRefusesAndTheSeatFrees()
	{
		PEXOnlineLobbyFSSM lobby = NewGameAgainstABuddyAndABot(new List<int>(), out PEXLobbyNetworkLogic buddy);

		buddy.DeclineInvitation(Invitations(buddy)[0]);
		Frames();
		GenericPopup refused = Assert.Single(Shown<GenericPopup>(lobby.graphic));
		Assert.Equal(LocalizationManager.LocalizedString("REJECTED_INVITE_MESSAGE"), refused.Message);
		refused.ButtonCallback(0);
		Frames();
		OnlineGameListSlot game = Assert.Single(Shown<OnlineGameListSlot>(lobby.graphic.ui.inProgressGamesScrollContent));
		Assert.Equal(GameStatus.CANCELLED, ((StatusReport)game.GameDetails).status);
		lobby.InteractionOccurredCreateNewGame();
		lobby.ui.newGameConfiguration.Slot(1).SlotUi.OnButtonInteractionOccurred(1);
		Assert.Single(Shown<PlayerSlotDescriptionGraphic>(lobby.ui.addBuddyGraphic)).OnSelect();
		Assert.Equal(AddPlayerSlotGraphic.Configuration.InvitedBuddy, lobby.ui.newGameConfiguration.Slot(1).SlotConfiguration);
	}

	[Fact]
	public void OpenAGamesDetails()
	{
		LogIn(NewName());
		PEXLobbyNetworkLogic other = Buddy(out Player host);
		IGameDetails created = null;
		other.GameCreatedEvent += d => created = d;
		other.CreateOnlineGame(new GameConfiguration { name = host.name, min_players = 3, max_players = 3, timeout = 3600, first_player = 1, data = new byte[24] }, "");
		Frames();
		PEXOnlineLobbyFSSM lobby = Lobby(new List<int>());

		OpenGame(lobby, created).OnSelectInteractionOccurred();
		PopupOnlineGameDetailsGraphic details = lobby.ui.onlineGameDetails;
		Assert.Equal(LocalizationManager.LocalizedString("ONLINE_OPENGAME_BTN_JOIN"), details.detailsUi.confirmLabel.text);
		Assert.True(details.detailsUi.confirmButton.interactable);
		Assert.Equal(host.name, details.Slot(0).SlotUi.labels[0].text);
		Assert.Equal(3, Shown<OnlineDetailsPlayerSlotGraphic>(details).Count);
	}

	[Fact]
	public void JoiningAGameThatFilledMeanwhileShowsWhy()
	{
		LogIn(NewName());
		PEXLobbyNetworkLogic host = Buddy(out Player hostPlayer);
		IGameDetails created = null;
		host.GameCreatedEvent += d => created = d;
		host.CreateOnlineGame(new GameConfiguration { name = hostPlayer.name, min_players = 2, max_players = 2, timeout = 900, first_player = 1, data = new byte[16] }, "");
		Frames();
		PEXOnlineLobbyFSSM lobby = Lobby(new List<int>());
		OpenGame(lobby, created).OnSelectInteractionOccurred();
		Buddy(out Player _).JoinGame(created);

		lobby.ui.onlineGameDetails.OnConfirm();
		Frames();
		GenericPopup denied = Assert.Single(Shown<GenericPopup>(lobby.graphic));
		Assert.Equal(string.Format(LocalizationManager.LocalizedString("LOBBYJOIN_DENIED_GAMEFULL"), LobbyJoinDeniedRequest.JoinError.GAME_FULL), denied.Message);
	}

	// ---- buddies
	[Fact]
	public void SearchAPlayerAndAddHimAsBuddy()
	{
		LogIn(NewName());
		Buddy(out Player buddyPlayer);
		PEXBuddyLobbyFSSM buddies = Build<PEXBuddyLobbyFSSM>();
		buddies.Enter(PEXBuddyLobbyFSSM.EnterCondition_Foreground);
		Frames();

		buddies.AddBuddy();
		Frames();
		buddies.ui.buddySearchPopup.searchField.text = buddyPlayer.name;
		buddies.ui.buddySearchPopup.OnSearch();
		Frames();
		PlayerSlotDescriptionGraphic row = Assert.Single(Shown<PlayerSlotDescriptionGraphic>(buddies.ui.buddyListGraphic));
		Assert.Equal(buddyPlayer.name, row.PlayerName);
	}

	[Fact]
	public void ABuddysPresenceChangesInTheList()
	{
		LogIn(NewName());
		PEXLobbyNetworkLogic buddy = Buddy(out Player buddyPlayer);
		me.ServerConnection.AddBuddy(buddyPlayer.w_w_w_id);
		Lobby(new List<int>());
		PEXBuddyLobbyFSSM buddies = Build<PEXBuddyLobbyFSSM>();
		buddies.Enter(PEXBuddyLobbyFSSM.EnterCondition_Foreground);
		Frames();
		PlayerSlotDescriptionGraphic row = Assert.Single(Shown<PlayerSlotDescriptionGraphic>(buddies.ui.buddyListGraphic));
		Assert.Equal("OnlineIndicator_Online", row.presenceImage.sprite.texture.name);

		buddy.ServerConnection.Disconnect();
		Frames();
		Assert.Equal("OnlineIndicator_AFK", row.presenceImage.sprite.texture.name);
	}

	// ---- forfeit
	[Fact]
	public void ForfeitARunningGame()
	{
		Player player = LogIn(NewName());
		long id = RunningGameAgainstABot();
		PEXOnlineLobbyFSSM lobby = Lobby(new List<int>());
		Assert.Single(Shown<OnlineGameListSlot>(lobby.graphic.ui.inProgressGamesScrollContent)).OnSelectInteractionOccurred();

		lobby.ui.onlineGameDetails.OnDelete();
		Assert.Single(Shown<GenericPopup>(lobby)).ButtonCallback(0);
		Frames();
		StatusReport report = null;
		me.ServerConnection.GameStatusReportEvent += r => report = r;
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
		png[0] = 0x89; png[1] = (byte)'P'; png[19] = 40; png[23] = 30;
		File.WriteAllBytes(Path.Combine(folder, "crest.png"), png);
		string address = DataManager.GraphicResources.dowAvatarsLocation;
		DataManager.GraphicResources.dowAvatarsLocation = new Uri(folder).AbsoluteUri + "/{0}";
		try
		{
			Player player = LogIn(NewName());
			player.avatar = new PlayerAvatar { image = "crest.png" };
			Lobby(new List<int>());
			Assert.True(EngineLoop.RunUntil(() => DataManager.GraphicResources.HasCachedCustomCoatOfArms(player.w_w_w_id.ToString()), 1000));
			Assert.Equal(40, DataManager.GraphicResources.GetCustomCoatOfArmsImage(player.w_w_w_id.ToString(), false).texture.width);
		}
		finally { DataManager.GraphicResources.dowAvatarsLocation = address; }
	}
}
