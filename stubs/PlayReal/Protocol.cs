// Stand-in for the online backend's protocol classes (com.zenmerix.*): the messages and records that
// the backend SDK hands to the game. Only the fields the game reads or writes.
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace com.zenmerix
{
    [Serializable, ProtoContract]
    public class Player
    {
        [ProtoMember(1)] public int id;              // seat id in the current game, from 1
        [ProtoMember(2)] public string name;
        [ProtoMember(3)] public int w_w_w_id;        // account id (0 for a bot)
        [ProtoMember(4)] public PlayerAvatar avatar;
        [ProtoMember(5)] public bool hot_swapped;
        [ProtoMember(6)] public bool is_bot;
        [ProtoMember(7)] public bool is_active;
        [ProtoMember(8)] public int rank;
        [ProtoMember(9)] public double rank_score;
        [ProtoMember(10)] public AccessRights rights;
    }

    [Serializable, ProtoContract]
    public class PlayerAvatar
    {
        [ProtoMember(1)] public string image;
        [ProtoMember(2)] public string location;
        [ProtoMember(3)] public int id;
    }

    [Serializable, ProtoContract]
    public class AccessRights
    {
        public enum Right { user, admin }
        [ProtoMember(1)] public List<Right> rights = new List<Right>();
    }

    public interface IGameDetails
    {
        long game_id { get; set; }
        com.zenmerix.async.GameConfiguration configuration { get; set; }
        List<Player> players { get; set; }
    }
}

namespace com.zenmerix.async
{
    /// <summary>Several names the game uses for one status share a value.</summary>
    public enum GameStatus
    {
        PENDING = 0, PROPOSED = 0, invitation = 0,   // invitation not answered by everyone yet
        ACCEPTED = 1, unstarted = 1,                  // every seat filled, not started
        PLAYING = 2, started = 2,
        FINISHED = 3, Finished = 3,
        CANCELLED = 4,
        abort_requested = 5,
        open = 6                                      // public game waiting for players
    }

    public class GameConfiguration
    {
        public enum GameMode { collaborative, ONLINE, play }
        public string name;
        public bool rated;
        public int min_players, max_players;
        public GameMode game_mode;
        public int timeout;
        public int first_player;
        public byte[] data;
    }

    public class GameDetails : IGameDetails
    {
        public long game_id { get; set; }
        public GameConfiguration configuration { get; set; }
        public List<Player> players { get; set; }
    }

    public class StatusReport : IGameDetails
    {
        public long game_id { get; set; }
        public GameConfiguration configuration { get; set; }
        public List<Player> players { get; set; }
        public GameStatus status;
        public InvitationDetails invitation;
        public int active_player;
        public List<int> next_player_ids = new List<int>();
        public List<int> outcome_not_seen = new List<int>(), forfeiters = new List<int>(),
                         timed_out_players = new List<int>(), left_players = new List<int>();
        public byte[] data, summary_data;
        public long game_created_at;
    }

    public class InvitationDetails
    {
        public class Confirmation
        {
            public int player_id;   // seat id
            public bool accepted;
        }
        public List<Confirmation> confirmation = new List<Confirmation>();
        public int invited_by;
    }

    public class GameList { public List<GameDetails> games = new List<GameDetails>(); }
    public class SmallPlayer { public int w_w_w_id; public string name; }
    public class PlayerList { public List<Player> player = new List<Player>(); }

    [Serializable, ProtoContract]
    public class Session { [ProtoMember(1)] public string token; }

    public class AsyncConnectedRequest { public Player player; public Session session; }
    public class AsyncConnectionErrorRequest
    {
        public enum ConnectionError { WRONGCREDENTIALS, MAINTENANCE, NEEDAUTH, SERVERFULL, GENERICERROR, GAMEDATAERROR, UPDATEORINSTALL }
        public ConnectionError code;
    }
    public class LobbyEnteredRequest { }
    public class LobbyExitedRequest { }
    public class ServerStatisticsRequest { public int hosted_games, connected_players; }
    public class GameCreatedRequest { public GameDetails details; public int invited_by; }
    public class LobbyGameCreatedRequest { public GameDetails game; }
    public class LobbyNewPlayerRequest { public GameDetails game; }
    public class LobbyPlayerLeftGameRequest { public GameDetails game; public Player leaving_player; }
    public class LobbyJoinDeniedRequest
    {
        public enum JoinError { SERVER_ERROR, CANNOT_JOIN_RANKED, MAX_PLAYERS, GAME_FULL, PLAYER_IGNORED, BAD_PASSWORD, BAD_GAME_ID, PLAYER_IN_GAME, ACCESS_RIGHT, NOT_ENOUGH_RANK }
        public JoinError cause;
    }
    public class InvitationAnsweredRequest { public bool accept; public long game_id; public Player invitee; }
    public class GameAbortedRequest { public long game_id; public List<int> aborting_player_ids = new List<int>(); }
    public class AsyncBuddyListContentRequest { public PlayerList buddies; }
    public class AsyncBuddyAddedRequest { public Player added_buddy; }
    public class AsyncBuddyPresencePartialUpdateRequest { public List<int> present = new List<int>(), absent = new List<int>(); }
    public class PlayerTimeoutRequest { public enum PlayerStatus { playerStatus_online, playerStatus_offline } }
    public class GameClock { public int remaining; }

    // The envelope of an authentication request (the game builds one; the SDK call sends the same data).
    public class Packet { public Message payload; }
    public class Message { public int request_number; public AsyncAuthRequest async_auth_request; }
    public class AsyncAuthRequest
    {
        public string name, pass, game_type;
        public Session session;
        public com.zenmerix.game.push.DeviceType device;
    }
}

namespace com.zenmerix.game.push
{
    public static class Devices { public enum Type { Gcm, Apns } }
    public class DeviceType { public Devices.Type type; public byte[] token; }
}
