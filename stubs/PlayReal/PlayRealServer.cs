// Stand-in for the backend's server: one in-process store shared by every ServerConnection (and RestAPI) of
// the process. It holds accounts, buddies, presence and games, and answers each request by queuing events on
// the clients concerned. Sign-up happens outside the game, so the first login of a name makes its account.
using System;
using System.Collections.Generic;
using com.zenmerix;
using com.zenmerix.async;
using ProtoBuf;
using RentaBex.PlayReal.Plugin.Domain.Message;

namespace RentaBex.PlayReal.Plugin.Network
{
    public partial class ServerConnection
    {
        internal sealed class Server
        {
            internal static readonly Server Shared = new Server();

            internal sealed class Account { public int id; public string name, hash; public List<int> buddies = new List<int>(); }
            sealed class Seat { public int account; public string name; public bool bot, answered, accepted, confirmedAbort; }
            sealed class Game
            {
                public long id, createdAt;
                public int active;                                          // seat id whose turn it is
                public GameConfiguration conf;
                public string password;
                public bool invitation;
                public GameStatus status;
                public List<Seat> seats = new List<Seat>();                 // seat id = index + 1
                public List<int> forfeiters = new List<int>(), left = new List<int>(), outcomeNotSeen = new List<int>();
                public byte[] data, summary;
                public DateTime turnStart;                                  // when the active seat's turn began
            }

            internal readonly List<ServerConnection> clients = new List<ServerConnection>();
            readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
            readonly List<Game> games = new List<Game>();
            readonly HashSet<string> tokens = new HashSet<string>();
            long lastGameId, clock;

            // ---- accounts and presence
            internal Account FindAccount(int id) { foreach (Account a in accounts.Values) if (a.id == id) return a; return null; }
            internal Account FindAccount(string name, bool partial = false)
            {
                Account a = null;
                if (name == null || accounts.TryGetValue(name, out a)) return a;
                if (partial) foreach (Account b in accounts.Values) if (b.name.StartsWith(name, StringComparison.OrdinalIgnoreCase)) return b;
                return null;
            }
            internal string IssueToken() { string t = Guid.NewGuid().ToString("N"); tokens.Add(t); return t; }
            internal bool ValidToken(string token) { return token != null && tokens.Contains(token); }
            bool Online(int accountId) { return clients.Exists(c => c.accountId == accountId); }

            internal void Login(ServerConnection c, string name, string hash)
            {
                AsyncConnectionErrorRequest.ConnectionError? error = null;
                Account a = FindAccount(name);
                if (c.ConnectionState < State.connected) error = AsyncConnectionErrorRequest.ConnectionError.NEEDAUTH;
                else if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(hash)) error = AsyncConnectionErrorRequest.ConnectionError.WRONGCREDENTIALS;
                else if (a != null && !string.Equals(a.hash, hash, StringComparison.OrdinalIgnoreCase)) error = AsyncConnectionErrorRequest.ConnectionError.WRONGCREDENTIALS;
                if (error != null)
                {
                    c.Post(() => c.AsyncConnectionErrorEvent?.Invoke(new AsyncConnectionErrorRequest { code = error.Value }));
                    return;
                }
                if (a == null) accounts.Add(name, a = new Account { id = accounts.Count + 1, name = name, hash = hash });
                if (c.accountId != 0 && c.accountId != a.id) Logout(c);
                bool wasOnline = Online(a.id);
                c.accountId = a.id; c.login = name; c.passHash = hash;
                c.ConnectionState = State.authenticated;
                var answer = new AsyncConnectedRequest { player = PlayerOf(a, 0), session = new Session { token = IssueToken() } };
                c.Post(() => c.AsyncConnectedEvent?.Invoke(answer));
                if (!wasOnline) PresenceChanged(a.id, true);
            }

            internal void Logout(ServerConnection c)
            {
                int id = c.accountId;
                c.accountId = 0; c.inGame = 0; c.inLobby = false; c.presenceSubscribed = false; c.watched.Clear();
                if (id != 0 && !Online(id)) PresenceChanged(id, false);
            }

            void PresenceChanged(int accountId, bool online)
            {
                foreach (ServerConnection c in clients)
                    if (c.presenceSubscribed && c.watched.Contains(accountId))
                    {
                        var update = new AsyncBuddyPresencePartialUpdateRequest();
                        (online ? update.present : update.absent).Add(accountId);
                        c.Post(() => c.AsyncBuddyPresencePartialUpdateEvent?.Invoke(update));
                    }
            }

            internal void SendPresence(ServerConnection c, List<int> accountIds)
            {
                if (!c.presenceSubscribed || accountIds.Count == 0) return;
                var update = new AsyncBuddyPresencePartialUpdateRequest();
                foreach (int id in accountIds) (Online(id) ? update.present : update.absent).Add(id);
                c.Post(() => c.AsyncBuddyPresencePartialUpdateEvent?.Invoke(update));
            }

            static Player PlayerOf(Account a, int seatId)
            {
                return new Player { id = seatId, name = a.name, w_w_w_id = a.id, is_active = true,
                                    avatar = new PlayerAvatar { image = "default.png" },    // a new account's default avatar
                                    rights = new AccessRights { rights = { AccessRights.Right.user } } };
            }

            // ---- buddies
            internal void Buddies(ServerConnection c)
            {
                Account me = FindAccount(c.accountId);
                if (me == null) return;
                var list = new PlayerList();
                foreach (int id in me.buddies) list.player.Add(PlayerOf(FindAccount(id), 0));
                c.Post(() => c.AsyncBuddyListContentEvent?.Invoke(new AsyncBuddyListContentRequest { buddies = list }));
            }

            internal void AddBuddy(ServerConnection c, int accountId)
            {
                Account me = FindAccount(c.accountId), buddy = FindAccount(accountId);
                if (me == null || buddy == null || buddy == me) return;
                if (!me.buddies.Contains(accountId)) me.buddies.Add(accountId);
                c.Post(() => c.AsyncBuddyAddedEvent?.Invoke(new AsyncBuddyAddedRequest { added_buddy = PlayerOf(buddy, 0) }));
            }

            internal void RemoveBuddy(ServerConnection c, int accountId)
            {
                Account me = FindAccount(c.accountId);
                if (me != null) me.buddies.Remove(accountId);
            }

            // ---- lobby
            internal void EnterLobby(ServerConnection c)
            {
                if (c.accountId == 0) return;
                c.inLobby = true;
                c.Post(() => c.LobbyEnteredEvent?.Invoke(new LobbyEnteredRequest()));
                SendOpenGames(c);
                var online = new List<SmallPlayer>();
                foreach (Account a in accounts.Values) if (Online(a.id)) online.Add(new SmallPlayer { w_w_w_id = a.id, name = a.name });
                c.Post(() => c.LobbyPlayerListEvent?.Invoke(online));
            }

            internal void ExitLobby(ServerConnection c)
            {
                if (!c.inLobby) return;
                c.inLobby = false;
                c.Post(() => c.LobbyExitedEvent?.Invoke(new LobbyExitedRequest()));
            }

            internal void Statistics(ServerConnection c)
            {
                var stats = new ServerStatisticsRequest();
                foreach (Game g in games) if (g.status != GameStatus.FINISHED && g.status != GameStatus.CANCELLED) stats.hosted_games++;
                foreach (Account a in accounts.Values) if (Online(a.id)) stats.connected_players++;
                c.Post(() => c.ServerStatisticsEvent?.Invoke(stats));
            }

            void SendOpenGames(ServerConnection c)
            {
                var list = new GameList();
                foreach (Game g in games) if (g.status == GameStatus.open) list.games.Add(Details(g));
                c.Post(() => c.LobbyGameListEvent?.Invoke(list));
            }

            void OpenGamesChanged() { foreach (ServerConnection c in clients) if (c.inLobby) SendOpenGames(c); }

            // ---- games
            GameDetails Details(Game g)
            {
                var d = new GameDetails { game_id = g.id, configuration = g.conf, players = new List<Player>() };
                for (int i = 0; i < g.seats.Count; i++) d.players.Add(SeatPlayer(g, i));
                return d;
            }

            Player SeatPlayer(Game g, int index)
            {
                Seat s = g.seats[index];
                if (s.bot) return new Player { id = index + 1, name = s.name, is_bot = true, is_active = true };
                Player p = PlayerOf(FindAccount(s.account), index + 1);
                p.is_active = !g.left.Contains(index + 1);
                return p;
            }

            StatusReport ReportOf(Game g)
            {
                GameDetails d = Details(g);
                var r = new StatusReport { game_id = g.id, configuration = g.conf, players = d.players, status = g.status,
                                           active_player = g.active,
                                           game_created_at = g.createdAt, data = g.data, summary_data = g.summary,
                                           forfeiters = new List<int>(g.forfeiters), left_players = new List<int>(g.left),
                                           outcome_not_seen = new List<int>(g.outcomeNotSeen) };
                r.next_player_ids.Add(r.active_player);
                if (g.invitation && g.status != GameStatus.PLAYING)     // a running game is reported without its invitation
                {
                    r.invitation = new InvitationDetails { invited_by = 1 };
                    for (int i = 0; i < g.seats.Count; i++)
                        if (g.seats[i].answered)
                            r.invitation.confirmation.Add(new InvitationDetails.Confirmation { player_id = i + 1, accepted = g.seats[i].accepted });
                }
                return r;
            }

            Game FindGame(long id) { return games.Find(g => g.id == id); }
            static int SeatOf(Game g, int accountId) { return g.seats.FindIndex(s => !s.bot && s.account == accountId); }

            /// <summary>The clients logged in as a player of the game (seat left or not).</summary>
            List<ServerConnection> Participants(Game g)
            {
                return clients.FindAll(c => c.accountId != 0 && SeatOf(g, c.accountId) != -1);
            }

            internal void Create(ServerConnection c, GameConfiguration conf, string password, List<int> invited)
            {
                Account me = FindAccount(c.accountId);
                if (me == null) return;
                var g = new Game { id = ++lastGameId, createdAt = ++clock, conf = conf, password = password ?? "", invitation = invited != null,
                                   status = invited != null ? GameStatus.PENDING : GameStatus.open,
                                   active = conf.first_player > 0 ? conf.first_player : 1 };
                g.seats.Add(new Seat { account = me.id, name = me.name, answered = true, accepted = true });
                if (invited != null)
                    foreach (int id in invited)
                    {
                        Account a = FindAccount(id);
                        if (id == 0) g.seats.Add(new Seat { bot = true, name = "Bot " + (g.seats.Count + 1), answered = true, accepted = true });
                        else if (a != null && a != me) g.seats.Add(new Seat { account = id, name = a.name });
                    }
                games.Add(g);
                c.lastGameId = g.id;
                if (g.invitation)
                {
                    foreach (ServerConnection p in Participants(g))
                    {
                        var created = new GameCreatedRequest { details = Details(g), invited_by = 1 };
                        p.Post(() => p.GameCreatedEvent?.Invoke(created));
                    }
                    if (g.seats.TrueForAll(s => s.accepted)) g.status = GameStatus.ACCEPTED;
                    return;
                }
                var lobbyCreated = new LobbyGameCreatedRequest { game = Details(g) };
                c.Post(() => c.LobbyGameCreatedEvent?.Invoke(lobbyCreated));
                if (g.seats.Count >= conf.max_players) Filled(g);
                OpenGamesChanged();
            }

            internal void Join(ServerConnection c, long gameId, string password)
            {
                Account me = FindAccount(c.accountId);
                if (me == null) return;
                Game g = FindGame(gameId);
                LobbyJoinDeniedRequest.JoinError? error = null;
                if (g == null) error = LobbyJoinDeniedRequest.JoinError.BAD_GAME_ID;
                else if (SeatOf(g, me.id) != -1) error = LobbyJoinDeniedRequest.JoinError.PLAYER_IN_GAME;
                else if (g.status != GameStatus.open) error = g.invitation ? LobbyJoinDeniedRequest.JoinError.ACCESS_RIGHT : LobbyJoinDeniedRequest.JoinError.GAME_FULL;
                else if (g.password != (password ?? "")) error = LobbyJoinDeniedRequest.JoinError.BAD_PASSWORD;
                if (error != null)
                {
                    var denied = new LobbyJoinDeniedRequest { cause = error.Value };
                    c.Post(() => c.LobbyJoinDeniedEvent?.Invoke(denied));
                    return;
                }
                g.seats.Add(new Seat { account = me.id, name = me.name });
                c.lastGameId = g.id;
                foreach (ServerConnection p in Participants(g))
                {
                    var joined = new LobbyNewPlayerRequest { game = Details(g) };
                    p.Post(() => p.LobbyNewPlayerEvent?.Invoke(joined));
                }
                if (g.seats.Count >= g.conf.max_players) Filled(g);
                OpenGamesChanged();
            }

            /// <summary>Every seat is taken: a GameCreatedEvent whose inviter is no player tells each one to start.</summary>
            void Filled(Game g)
            {
                g.status = GameStatus.ACCEPTED;
                foreach (ServerConnection p in Participants(g))
                {
                    var start = new GameCreatedRequest { details = Details(g), invited_by = 0 };
                    p.Post(() => p.GameCreatedEvent?.Invoke(start));
                }
            }

            internal void Leave(ServerConnection c, long gameId)
            {
                Game g = FindGame(gameId);
                int seat = g == null ? -1 : SeatOf(g, c.accountId);
                if (seat == -1) return;
                if (g.status == GameStatus.PENDING) { Answer(c, gameId, false); return; }
                Player leaving = SeatPlayer(g, seat);
                if (g.status == GameStatus.open)
                {
                    g.seats.RemoveAt(seat);
                    if (!g.seats.Exists(s => !s.bot)) games.Remove(g);
                    OpenGamesChanged();
                }
                else if (!g.left.Contains(seat + 1)) g.left.Add(seat + 1);
                foreach (ServerConnection p in Participants(g))
                {
                    var left = new LobbyPlayerLeftGameRequest { game = Details(g), leaving_player = leaving };
                    p.Post(() => p.LobbyPlayerLeftGameEvent?.Invoke(left));
                }
            }

            internal void Answer(ServerConnection c, long gameId, bool accept)
            {
                Game g = FindGame(gameId);
                int seat = g == null ? -1 : SeatOf(g, c.accountId);
                if (seat == -1 || g.status != GameStatus.PENDING) return;
                g.seats[seat].answered = true;
                g.seats[seat].accepted = accept;
                if (accept) c.lastGameId = g.id;
                if (!accept) g.status = GameStatus.CANCELLED;
                else if (g.seats.TrueForAll(s => s.accepted)) g.status = GameStatus.ACCEPTED;
                foreach (ServerConnection p in Participants(g))
                {
                    var answered = new InvitationAnsweredRequest { accept = accept, game_id = g.id, invitee = SeatPlayer(g, seat) };
                    p.Post(() => p.InvitationAnsweredEvent?.Invoke(answered));
                }
            }

            internal void Start(ServerConnection c, long gameId)
            {
                Game g = FindGame(gameId);
                if (g == null || SeatOf(g, c.accountId) == -1) return;
                c.inGame = g.id;
                if (g.status != GameStatus.ACCEPTED) return;
                g.status = GameStatus.PLAYING;
                g.turnStart = DateTime.UtcNow;
            }

            internal void Forfeit(ServerConnection c, long gameId)
            {
                Game g = FindGame(gameId);
                int seat = g == null ? -1 : SeatOf(g, c.accountId);
                if (seat == -1 || g.forfeiters.Contains(seat + 1)) return;
                g.forfeiters.Add(seat + 1);
                // In a running game with other humans still in, the seat is left to the others (its turns played
                // by the AI); the last human left wins: the game is over and their game is aborted for want of players.
                List<int> others = HumansIn(g).FindAll(s => s != seat + 1);
                if (g.status == GameStatus.PLAYING && others.Count > 0)
                {
                    Leave(c, gameId);
                    if (others.Count > 1) return;
                    g.status = GameStatus.FINISHED;
                    g.outcomeNotSeen.AddRange(others);
                    foreach (ServerConnection p in Participants(g))
                        p.Post(() => p.GameAbortedEvent?.Invoke(new GameAbortedRequest { game_id = g.id, aborting_player_ids = new List<int>(others) }));
                    return;
                }
                g.status = GameStatus.abort_requested;
                foreach (ServerConnection p in Participants(g))
                {
                    var aborted = new GameAbortedRequest { game_id = g.id, aborting_player_ids = { seat + 1 } };
                    p.Post(() => p.GameAbortedEvent?.Invoke(aborted));
                }
            }

            /// <summary>When every human seat has confirmed the abort, the game is cancelled.</summary>
            internal void ConfirmAbort(ServerConnection c, long gameId, int seatId)
            {
                Game g = FindGame(gameId);
                if (g == null || g.status != GameStatus.abort_requested || seatId < 1 || seatId > g.seats.Count
                    || g.seats[seatId - 1].account != c.accountId) return;
                g.seats[seatId - 1].confirmedAbort = true;
                if (g.seats.TrueForAll(s => s.bot || s.confirmedAbort)) g.status = GameStatus.CANCELLED;
            }

            /// <summary>The seat ids of the humans who have neither left nor forfeited.</summary>
            static List<int> HumansIn(Game g)
            {
                var seats = new List<int>();
                for (int i = 1; i <= g.seats.Count; i++)
                    if (!g.seats[i - 1].bot && !g.left.Contains(i) && !g.forfeiters.Contains(i)) seats.Add(i);
                return seats;
            }

            // ---- a running game
            /// <summary>The running game the client plays in, or null.</summary>
            Game Running(ServerConnection c, long gameId)
            {
                Game g = FindGame(gameId);
                return g != null && g.status == GameStatus.PLAYING && SeatOf(g, c.accountId) != -1 ? g : null;
            }

            /// <summary>The history is kept; the message goes, as bytes on the wire, to the game's other players in it.</summary>
            internal void Move(ServerConnection c, long gameId, IMessage message, byte[] data, byte[] summary)
            {
                Game g = Running(c, gameId);
                if (g == null) return;
                g.data = data; g.summary = summary;
                var wire = new System.IO.MemoryStream();
                Serializer.Serialize(wire, message);
                foreach (ServerConnection p in Participants(g))
                    if (p != c && p.inGame == g.id)
                    {
                        IMessage copy = Serializer.Deserialize<IMessage>(new System.IO.MemoryStream(wire.ToArray()));
                        p.Post(() => p.GameMessageEvent?.Invoke(gameId, copy));
                    }
            }

            /// <summary>The turn passes to the next seat, whatever plays it; every player is told.</summary>
            internal void EndTurn(ServerConnection c, long gameId, byte[] data, byte[] summary)
            {
                Game g = Running(c, gameId);
                if (g == null) return;
                g.data = data; g.summary = summary;
                int next = g.active = g.active % g.seats.Count + 1;
                g.turnStart = DateTime.UtcNow;
                foreach (ServerConnection p in Participants(g))
                    p.Post(() => p.PlayerTurnEvent?.Invoke(g.id, next));
            }

            /// <summary>Milliseconds left: the active seat's turn runs down from the game's time limit (in seconds).</summary>
            internal void Clocks(ServerConnection c, long gameId)
            {
                Game g = Running(c, gameId);
                if (g == null || g.conf.timeout <= 0) return;
                int limit = g.conf.timeout * 1000, elapsed = (int)(DateTime.UtcNow - g.turnStart).TotalMilliseconds;
                var clocks = new List<GameClock>();
                for (int i = 1; i <= g.seats.Count; i++) clocks.Add(new GameClock { remaining = i == g.active ? Math.Max(0, limit - elapsed) : limit });
                c.Post(() => c.GameClocksEvent?.Invoke(g.id, clocks));
            }

            internal void GameOver(ServerConnection c, long gameId, byte[] data, byte[] summary)
            {
                Game g = Running(c, gameId);
                if (g == null) return;
                g.data = data; g.summary = summary;
                g.status = GameStatus.FINISHED;
                g.outcomeNotSeen.AddRange(HumansIn(g));
            }

            internal void OutcomeSeen(ServerConnection c, long gameId)
            {
                Game g = FindGame(gameId);
                if (g != null) g.outcomeNotSeen.Remove(SeatOf(g, c.accountId) + 1);
            }

            internal void Reports(ServerConnection c)
            {
                if (c.accountId == 0) return;
                var reports = new List<StatusReport>();
                foreach (Game g in games) if (SeatOf(g, c.accountId) != -1) reports.Add(ReportOf(g));
                c.Post(() => c.GameStatusReportAllEvent?.Invoke(reports));
            }

            internal void Report(ServerConnection c, long gameId)
            {
                Game g = FindGame(gameId);
                if (g == null || SeatOf(g, c.accountId) == -1) { c.Post(() => c.EmptyGameStatusReportEvent?.Invoke()); return; }
                c.Post(() => c.GameStatusReportEvent?.Invoke(ReportOf(g)));    // as the game stands when it arrives
            }
        }
    }
}
