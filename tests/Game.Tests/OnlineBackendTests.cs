using System;
using System.Collections.Generic;
using com.zenmerix;
using com.zenmerix.async;
using PEX.Nordadex.ProtoBuf;
using PotionExplosionDigital.Protobuf;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.PlayReal.Plugin.Domain.Players;
using PotionExplosionDigital.Nordadex.PlayReal;
using RentaBex.Common.Plugin.Domain.Data;
using RentaBex.PlayReal.Plugin.Manager;
using UnityEngine;
using Xunit;

// The online jobs that the screens' tests (OnlineScreensTests) do not reach, through the game's network logic,
// against the in-process backend stand-in.
// Each test uses fresh account names, because the stand-in's store lives as long as the process.
public class OnlineBackendTests : IDisposable
{
    readonly List<PlayRealManager> clients = new List<PlayRealManager>();

    /// <summary>
    /// "N" formats the Guid as 32 hex digits. The first ten follow a "p", making an 11-character
    /// name.
    /// </summary>
    static string NewName() { return "p" + Guid.NewGuid().ToString("N").Substring(0, 10); }

    static void Frames(int count = 10)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.Step();
    }

    PlayRealManager NewClient()
    {
        PlayRealManager m = new GameObject("Play Real Manager").AddComponent<PlayRealManager>();
        clients.Add(m);
        return m;
    }

    /// <summary>A client logged in through PEXLoginLogic, as the login screen does.</summary>
    PlayRealManager LoggedIn(string name)
    {
        PlayRealManager m = NewClient();
        var login = new PEXLoginLogic(m.ServerConnection, m.Persistence, "PEX");
        login.Init();
        // The handler is attached before Connect, so authentication starts as soon as the
        // connection event fires.
        login.ConnectedToServerEvent += () => login.AuthenticateUser(name, "secret");
        login.Connect();
        Frames();
        Assert.Equal(name, m.Persistence.ConnectedPlayer.name);
        return m;
    }

    PEXLobbyNetworkLogic InLobby(PlayRealManager m)
    {
        var lobby = new PEXLobbyNetworkLogic(m.ServerConnection, m.Persistence);
        lobby.Init();
        Frames();
        return lobby;
    }

    static GameConfiguration Configuration(int players, int seed)
    {
        return new GameConfiguration
        {
            name = "game", min_players = players, max_players = players, timeout = 900, first_player = 1,
            game_mode = GameConfiguration.GameMode.collaborative,
            data = BitConverter.GetBytes(seed)
        };
    }

    public void Dispose()
    {
        foreach (PlayRealManager m in clients)
            UnityEngine.Object.Destroy(m.gameObject);
        // Destroy takes effect at the end of a frame, so one step removes the clients before the
        // next test.
        Frames(1);
    }

    [Fact]
    public void JoiningTheLastSeatStartsTheGameForEveryone()
    {
        PEXLobbyNetworkLogic creator = InLobby(LoggedIn(NewName()));
        PEXLobbyNetworkLogic joiner = InLobby(LoggedIn(NewName()));
        IGameDetails created = null, startedForCreator = null, startedForJoiner = null;
        LobbyNewPlayerRequest newPlayer = null;
        creator.GameCreatedEvent += d => created = d;
        creator.LobbyNewPlayerEvent += r => newPlayer = r;
        creator.StartGameRequest += d => startedForCreator = d;
        joiner.StartGameRequest += d => startedForJoiner = d;
        creator.CreateOnlineGame(Configuration(2, 1), "");
        Frames();

        // The configuration has two seats, so the joiner fills the last one and both sides should
        // get the start request.
        joiner.JoinGame(created);
        Frames();
        Assert.Equal(2, newPlayer.game.players.Count);
        Assert.Equal(created.game_id, startedForCreator.game_id);
        Assert.Equal(created.game_id, startedForJoiner.game_id);
    }

    [Fact]
    public void LeavingAWaitingGameTellsTheCreator()
    {
        // The joiner's client is kept so its player id can be compared with the one in the leave
        // notice.
        PlayRealManager joinerClient = LoggedIn(NewName());
        PEXLobbyNetworkLogic creator = InLobby(LoggedIn(NewName()));
        PEXLobbyNetworkLogic joiner = InLobby(joinerClient);
        IGameDetails created = null;
        LobbyPlayerLeftGameRequest left = null;
        creator.GameCreatedEvent += d => created = d;
        creator.LobbyPlayerLeftGameEvent += r => left = r;
        // Three seats: a second player leaves the game waiting rather than starting it.
        creator.CreateOnlineGame(Configuration(3, 1), "");
        Frames();
        joiner.JoinGame(created);
        Frames();

        joiner.LeaveWaitingGame(created.game_id);
        Frames();
        Assert.Equal(joinerClient.Persistence.ConnectedPlayer.w_w_w_id, left.leaving_player.w_w_w_id);
        // After the joiner leaves, only the creator is left in the game.
        Assert.Single(left.game.players);
    }

    [Fact]
    public void SearchOfAnUnknownLoginFindsNobody()
    {
        LoggedIn(NewName());
        var search = new BuddySearchLogic(new DoWNetworkParameters());
        // The locals start as "" and 0, so null and -1 afterwards show that the callback ran.
        string foundName = "";
        int foundId = 0;
        // The search is sent only once the search system reports ready, with a freshly generated
        // name that no account uses.
        search.SearchSysReady += ready => search.SearchName(NewName(), false);
        search.SearchResultReceived += (name, id) => { foundName = name; foundId = id; };
        search.Init();

        search.Connect();
        Frames();
        Assert.Null(foundName);
        Assert.Equal(-1, foundId);
    }

    [Fact]
    public void LobbyReconnectsWithThePlayerRestored()
    {
        PlayRealManager m = LoggedIn(NewName());
        PEXLobbyNetworkLogic lobby = InLobby(m);
        bool? reconnected = null;
        int playerAtReconnection = -1, lobbyEntries = 0;
        // The player id is read inside the handler, so it shows the player restored when
        // reconnection is reported.
        lobby.ReconnectionEvent += ok => { reconnected = ok; playerAtReconnection = lobby.LoggedPlayerDoWId; };
        // This handler is attached after the first lobby entry, so it counts only entries caused
        // by the reconnection.
        lobby.LobbyEnteredEvent += () => lobbyEntries++;

        m.ServerConnection.LoseConnection(true);
        Frames();
        Assert.True(reconnected);
        Assert.Equal(m.Persistence.ConnectedPlayer.w_w_w_id, playerAtReconnection);
        Assert.Equal(1, lobbyEntries);
    }

    [Fact]
    public void MatchHistoryReadsBackThroughTheGameDataModel()
    {
        PlayRealManager m = LoggedIn(NewName());
        var history = new GameStateBase
        {
            Events = new List<IEvent> { new NetworkEvent { PlayerLocalID = 2, payload = new GeneralPurposeEvent { id = 21, parameters = new[] { 3, 4 }, purpose = EventPurpose.INGAME } } },
            NextPlayers = new List<int> { 2 },
            PlayerSeats = new List<IPlayerSeat> { new DistantPlayerSeat(m.Persistence.ConnectedPlayer, true), new LocalPlayerSeat(2, "guest") }
        };
        var bytes = new System.IO.MemoryStream();
        ProtoBuf.Serializer.Serialize(bytes, history);
        // The stream is rewound after writing, so deserialization reads from the start.
        bytes.Position = 0;

        var read = (GameStateBase)m.ServerConnection.GameDataModel.Deserialize(bytes, null, typeof(GameStateBase));
        var move = Assert.IsType<NetworkEvent>(Assert.Single(read.Events));
        Assert.Equal(new[] { 3, 4 }, move.payload.parameters);
        // The event was written with the INGAME purpose and comes back through the game data model
        // as REPLAY.
        Assert.Equal(EventPurpose.REPLAY, move.payload.purpose);
        Assert.Equal(m.Persistence.ConnectedPlayer.w_w_w_id, Assert.IsType<DistantPlayerSeat>(read.PlayerSeats[0]).DoWPlayer.w_w_w_id);
        Assert.Equal("guest", Assert.IsType<LocalPlayerSeat>(read.PlayerSeats[1]).Name);
    }
}
