/*
 * Plays online matches end to end between several devices in one process, each with its own
 * logged-in PlayRealManager client and its own PEXLogicBridge coroutine. NewMatch logs the clients
 * in, creates the invitation game from the first one, has the rest accept, fetches the status
 * report and hands it to Join, which builds each bridge. Play then steps EngineLoop and lets
 * Answer turn each device's new graphic events into causes. The tests compare the devices' final
 * scores with each other and with the server's status report. State shared across calls is the
 * devices list and gameId, so NewMatch must run before Play, Report or Close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zenmerix.async;
using LSA.Logic.GenericInfrastructure;
using PotionExplosionDigital.Nordadex.PlayReal;
using PotionExplosionDigital.Rules;
using RentaBex.PlayReal.Plugin.Domain.GameConfiguration;
using RentaBex.PlayReal.Plugin.Manager;
using UnityEngine;
using Xunit;

/// <summary>
/// Online matches between devices in one process: each device is a client of the backend stand-in (its own account)
/// with its own PEXLogicBridge, run on the engine loop as the gameplay screen runs it. Its player answers the bridge's
/// prompts through the human input path (QueuedWaitingPlayerCause): a pick at the foot of a track, the autofill's
/// causes, the first potion offered, end of turn.
/// </summary>
public class OnlineMatchTests : IDisposable
{
	/// <summary>
	/// Empty component whose only job is to host the bridge's Play coroutine, since StartCoroutine
	/// needs a MonoBehaviour.
	/// </summary>
	class Runner : MonoBehaviour { }

	class Device
	{
		public PlayRealManager client;
		public PEXLogicBridge bridge;
		public GameObject screen;
		public int seat;
		/// <summary>
		/// Receives events both from the bridge's constructor callback and from DirectGraphicInput,
		/// in the order they were raised. Answer reads it from index seen onward.
		/// </summary>
		public readonly List<PEXGraphicEvent> events = new List<PEXGraphicEvent>();
		public readonly List<object> states = new List<object>();    // aborts and reconnection states the bridge raised
		/// <summary>
		/// Autofill causes still to be sent, one per prompt.
		/// </summary>
		public readonly Queue<Cause> pending = new Queue<Cause>();
		/// <summary>
		/// Seeded with the match seed, so the random track picks repeat from run to run.
		/// </summary>
		public System.Random random;
		public int seen;
		/// <summary>
		/// After the queued autofill causes run out, the next prompt sees autofilled still true and
		/// ends the turn with cause 30 instead of generating again. It is then reset to false for
		/// the next turn.
		/// </summary>
		public bool autofilled;
		/// <summary>
		/// Last event with id 60, or null while the game is still running.
		/// </summary>
		public PEXGraphicEventGameOver Over { get { return (PEXGraphicEventGameOver)events.LastOrDefault(e => e.id == 60); } }
	}

	/// <summary>
	/// Only these devices are answered by Play; Close removes one and Join does not add one.
	/// </summary>
	readonly List<Device> devices = new List<Device>();
	/// <summary>
	/// Filled in by the GameCreatedEvent handler in NewMatch, then used to accept invitations and
	/// ask for status.
	/// </summary>
	long gameId;
	/// <summary>
	/// Read only inside NewMatch, so a test must set it before calling that.
	/// </summary>
	bool withoutConfigurationData;    // a game whose configuration carries no data block

	public OnlineMatchTests()
	{
		// Clears loop state left by earlier tests; with RethrowExceptions, errors in stepped code
		// reach the test.
		EngineLoop.Reset();
		EngineLoop.RethrowExceptions = true;
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		EngineLoop.RethrowExceptions = false;
		// Join points Instance at a client; this clears it so nothing leaks into the next test.
		PlayRealManager.Instance = null;
	}

	/// <summary>One device a human seat (names and a bot, 0, as the invitation lists them), the first one creating the game.</summary>
	void NewMatch(int seed, params string[] seats)
	{
		// Seats named "0" are bots and get no client. Each human logs in under its name plus eight
		// random hex digits, so every run uses fresh accounts.
		var humans = seats.Where(s => s != "0").Select(name =>
		{
			var client = new GameObject("Play Real Manager").AddComponent<PlayRealManager>();
			var login = new PEXLoginLogic(client.ServerConnection, client.Persistence, "PEX");
			login.Init();
			login.ConnectedToServerEvent += () => login.AuthenticateUser(name + Guid.NewGuid().ToString("N").Substring(0, 8), "secret");
			login.Connect();
			return client;
		}).ToList();
		// Steps the loop so the connections and logins finish before the game is created.
		EngineLoop.Run(3);

		int n = seats.Length;
		var rules = new PEDRulezConfiguration { randomSeed = seed, availablePotions = 63, playerNum = n };
		// Packs four bytes per seat, with bot levels first and zeros after. For "ann", "bob", "0"
		// that gives AI_EASY's four bytes followed by eight zero bytes, whatever the bot's seat
		// position.
		byte[] levels = seats.Where(s => s == "0").SelectMany(s => BitConverter.GetBytes(PlayerType.AI_EASY)).Concat(new byte[4 * n]).Take(4 * n).ToArray();
		// first_player adds one because server player ids start at 1. data is seed, potion count,
		// levels and a trailing Int32; for two humans that is 4 + 4 + 8 + 4 = 20 bytes.
		var conf = new GameConfiguration { name = "match", min_players = n, max_players = n, timeout = 900,
			first_player = PotionExplosionDigital.Rules.Utils.PERulesHelper.GetFirstPlayer(rules) + 1,
			data = withoutConfigurationData ? null : BitConverter.GetBytes(seed).Concat(BitConverter.GetBytes(63)).Concat(levels).Concat(BitConverter.GetBytes(1)).ToArray() };
		humans[0].ServerConnection.GameCreatedEvent += created => gameId = created.details.game_id;
		var invited = new Queue<PlayRealManager>(humans.Skip(1));
		// Lists one entry per seat after the first: 0 for a bot, otherwise the next invited
		// client's id. The named clients are therefore invited in seat order.
		humans[0].ServerConnection.CreateInvitationGame(conf, seats.Skip(1).Select(s => s == "0" ? 0 : invited.Dequeue().Persistence.ConnectedPlayer.w_w_w_id).ToList());
		EngineLoop.Run(2);
		foreach (PlayRealManager client in humans.Skip(1))
			client.ServerConnection.AcceptInvitation(gameId);
		StatusReport report = null;
		humans[0].ServerConnection.GameStatusReportEvent += r => report = r;
		// The report arrives through the event only after the loop is stepped, so report stays
		// null until Run(2).
		humans[0].ServerConnection.WhatsNewPussycat(gameId);
		EngineLoop.Run(2);

		foreach (PlayRealManager client in humans)
			devices.Add(Join(client, report, seed));
	}

	/// <summary>As the online lobby starts a game (PEXOnlineLobbyFSSM.createGameInstance) and the gameplay screen its bridge.</summary>
	Device Join(PlayRealManager client, StatusReport report, int seed, bool resume = false)
	{
		int me = client.Persistence.ConnectedPlayer.w_w_w_id;
		var game = new GameInstance(report.players.Count) { Type = GameInstance.GameType.multiplayer_waiting_configuration, ShouldResume = resume };
		foreach (com.zenmerix.Player p in report.players)
			game.AddPlayer(p.w_w_w_id, p.name, p.is_bot ? PlayerType.AI_EASY : p.w_w_w_id == me ? PlayerType.Human_Local : PlayerType.Human_Online, p.id, true);
		client.Persistence.CurrentGameDetails = report;
		client.Persistence.GameType = GameType.multiplayerOnline;
		PlayRealManager.Instance = client;

		// Seats are zero-based: server player id 1 is seat 0.
		var d = new Device { client = client, seat = report.players.Find(p => p.w_w_w_id == me).id - 1, random = new System.Random(seed) };
		d.bridge = new PEXLogicBridge(new PEXGameplayFSM.PreloadedGame { instance = game }, d.events.Add);
		d.bridge.DirectGraphicInput += d.events.Add;
		d.bridge.AbortGameRequest += r => d.states.Add(r);
		d.bridge.ReconnectionStatusUpdate += s => d.states.Add(s);
		_ = d.bridge.CauseMakerHelper;
		d.screen = new GameObject("gameplay");
		// The coroutine lives on screen, so destroying screen in Close ends it.
		d.screen.AddComponent<Runner>().StartCoroutine(d.bridge.Play());
		return d;
	}

	/// <summary>Steps the loop, each device's player answering its prompts, until the condition holds (false after the frames).</summary>
	bool Play(Func<bool> until, int frames = 20000)
	{
		// The condition is checked before each step and once more after the last. With frames set
		// to 10, at most ten steps run.
		for (int f = 0; f < frames; f++)
		{
			if (until())
				return true;
			EngineLoop.Step();
			foreach (Device d in devices)
				Answer(d);
		}
		return until();
	}

	static void Answer(Device d)
	{
		// Each event is handled once; seen moves past it whatever the outcome.
		for (; d.seen < d.events.Count; d.seen++)
		{
			PEXGraphicEvent e = d.events[d.seen];
			var choice = e as PEXGraphicEventWaitPlayerPotionChoice;
			var wait = e as PEXGraphicEventWaitPlayerInteraction;
			// Picks the first potion offered (parameters[1]) for a non-notification choice
			// addressed to this seat.
			if (choice != null && !choice.ShowAsNotification && e.parameters[0] == d.seat)
				d.bridge.QueuedWaitingPlayerCause = new Cause(e.parameters[1], d.seat, 0);
			if (wait == null || !wait.IsInteractable || e.parameters[0] != d.seat)
				continue;
			// The cause ids the prompt allows follow the seat number.
			int[] allowed = e.parameters.Skip(1).ToArray();
			if (d.pending.Count == 0 && allowed.Contains(21))
			{
				// Tracks come from the latest dispenser snapshot (id 12); a random non-empty track
				// is picked at its foot.
				var tracks = ((PEXGraphicEventDispenserSnapshot)d.events.Last(g => g.id == 12)).Tracks;
				int[] full = Enumerable.Range(0, tracks.Count).Where(t => tracks[t].Count > 0).ToArray();
				d.bridge.QueuedWaitingPlayerCause = new Cause(21, d.seat, full[d.random.Next(full.Length)], 0);
				continue;
			}
			if (d.pending.Count == 0 && !d.autofilled && allowed.Contains(23))
				foreach (Cause c in d.bridge.CauseMakerHelper.GenerateAutofill())
					d.pending.Enqueue(c);
			d.autofilled = d.pending.Count > 0;
			d.bridge.QueuedWaitingPlayerCause = d.pending.Count > 0 ? d.pending.Dequeue() : new Cause(30, d.seat);
		}
	}

	/// <summary>
	/// Uses the first device still in play. It returns null if no report arrives within two frames.
	/// </summary>
	StatusReport Report()
	{
		StatusReport report = null;
		devices[0].client.ServerConnection.GameStatusReportEvent += r => report = r;
		devices[0].client.ServerConnection.WhatsNewPussycat(gameId);
		EngineLoop.Run(2);
		return report;
	}

	static int[] Scores(PEXGraphicEventGameOver over)
	{
		// Ordering by localId lets arrays from different devices be compared seat by seat.
		return over.Results.OrderBy(r => r.localId).Select(r => r.finalScore).ToArray();
	}

	/// <summary>The player quits the match (forfeit, leave, or the game just closes); the gameplay screen goes.</summary>
	void Close(Device d, Action quit)
	{
		// The quit action runs while the bridge is still alive; removing the device stops Play
		// from answering for it.
		quit();
		UnityEngine.Object.DestroyImmediate(d.screen);
		devices.Remove(d);
	}

	/// <summary>The device's player is asked to play.</summary>
	static bool Prompted(Device d)
	{
		// Last throws if no id 20 event has been seen yet.
		return ((PEXGraphicEventWaitPlayerInteraction)d.events.Last(e => e.id == 20)).IsInteractable;
	}

	static bool Picked(Device d, int seat)
	{
		return d.events.Any(e => e.id == 30 && e.parameters[0] == seat);
	}

	[Fact]
	public void TwoDevicesPlayAMatchToItsEndWithTheSameResult()
	{
		NewMatch(11, "ann", "bob");
		Device ann = devices[0], bob = devices[1];

		Assert.True(Play(() => ann.Over != null && bob.Over != null));

		Assert.True(Picked(ann, bob.seat) && Picked(bob, ann.seat));
		Assert.Equal(Scores(ann.Over), Scores(bob.Over));
		// 900000 is the configuration's 900-second timeout in milliseconds.
		Assert.Contains(bob.events, e => e.id == 101 && e.parameters[0] == ann.seat && ((PEXDirectGraphicEventPlayerClock)e).ClockMilliseconds <= 900000);
		StatusReport report = Report();
		Assert.Equal(GameStatus.FINISHED, report.status);
		// summary_data holds one Int32 per seat starting at byte 4, so i = 1 and 2 read offsets 4
		// and 8.
		Assert.Equal(Scores(ann.Over), Enumerable.Range(1, 2).Select(i => BitConverter.ToInt32(report.summary_data, 4 * i)));
		Assert.Empty(ann.states.Concat(bob.states));

		Close(bob, bob.bridge.Dispose);    // bob opens the finished game again: the result is shown, and seen
		Device back = Join(bob.client, report, 11, true);
		// Back is not in devices, so it is never answered; it only has to show the stored result
		// within ten frames.
		Assert.True(Play(() => back.Over != null, 10));
		Assert.Equal(Scores(ann.Over), Scores(back.Over));
		// Only ann's id is still listed, so reopening counted as bob seeing the outcome.
		Assert.Equal(new[] { ann.seat + 1 }, Report().outcome_not_seen);
	}

	[Fact]
	public void AGameWithoutConfigurationDataLeavesTheWaitingPhase()
	{
		withoutConfigurationData = true;
		NewMatch(17, "ann", "bob");
		Device ann = devices[0], bob = devices[1];

		Assert.True(Play(() => Picked(ann, bob.seat) && Picked(bob, ann.seat)));
	}

	[Fact]
	public void TheBotSeatIsPlayedByTheActiveDeviceAndSeenByTheOther()
	{
		NewMatch(12, "ann", "bob", "0");
		Device ann = devices[0], bob = devices[1];
		Assert.True(Play(() => Picked(ann, 2) && Prompted(ann)));
		// The server's active player is ann's id again, after the bot's turn.
		Assert.Equal(ann.seat + 1, Report().active_player);    // the bot's turn passed through the server too

		Assert.True(Play(() => ann.Over != null && bob.Over != null));

		Assert.True(Picked(bob, 2));    // bob's bridge has no AI for the bot: its moves came from ann's
		Assert.Equal(Scores(ann.Over), Scores(bob.Over));
		Assert.Equal(3, Scores(bob.Over).Length);
	}

	[Fact]
	public void ADeviceThatLosesItsConnectionCatchesUpWithTheMovesItMissed()
	{
		NewMatch(13, "ann", "bob");
		Device ann = devices[0], bob = devices[1];
		Assert.True(Play(() => Picked(ann, bob.seat) && Prompted(ann)));
		// Number of picks bob had seen before the link went down.
		int seen = bob.events.Count(e => e.id == 30);

		bob.client.ServerConnection.LoseConnection(true, 300);
		Assert.True(Play(() => bob.states.Contains(PEXLogicBridge.ReconnectionState.Success)));
		Assert.Equal(seen, bob.events.Count(e => e.id == 30));    // nothing reached bob while the link was down...
		Assert.True(ann.events.Count(e => e.id == 30) > seen);    // ...while ann played on
		Assert.True(Play(() => ann.Over != null && bob.Over != null));

		Assert.Equal(new object[] { PEXLogicBridge.ReconnectionState.Reconnecting, PEXLogicBridge.ReconnectionState.Success }, bob.states);
		Assert.Equal(ann.events.Count(e => e.id == 30), bob.events.Count(e => e.id == 30));
		Assert.Equal(Scores(ann.Over), Scores(bob.Over));
	}

	[Fact]
	public void APlayerWhoForfeitsLeavesTheOtherTheGame()
	{
		NewMatch(14, "ann", "bob");
		Device ann = devices[0], bob = devices[1];
		Assert.True(Play(() => Picked(ann, bob.seat)));

		Close(bob, bob.bridge.Forfeit);
		// Ann's bridge must notice within ten frames that no opponent is left.
		Assert.True(Play(() => ann.states.Count > 0, 10));

		Assert.Equal(new object[] { PEXLogicBridge.AbortReason.NoMorePlayers }, ann.states);
		StatusReport report = Report();
		Assert.Equal(GameStatus.FINISHED, report.status);
		Assert.Equal(new[] { bob.seat + 1 }, report.forfeiters);
		Assert.Equal(new[] { ann.seat + 1 }, report.outcome_not_seen);
	}

	[Fact]
	public void TheSeatOfAPlayerWhoLeavesIsPlayedByTheActiveDevice()
	{
		NewMatch(15, "ann", "bob", "cid");
		Device ann = devices[0], bob = devices[1], cid = devices[2];
		Assert.True(Play(() => Picked(ann, cid.seat)));

		Close(cid, cid.bridge.Leave);
		// With cid's device gone, any further picks for its seat must come from ann's or bob's
		// bridge.
		int picks = bob.events.Count(e => e.id == 30 && e.parameters[0] == cid.seat);
		Assert.True(Play(() => ann.Over != null && bob.Over != null));

		Assert.True(bob.events.Count(e => e.id == 30 && e.parameters[0] == cid.seat) > picks);
		Assert.Equal(Scores(ann.Over), Scores(bob.Over));
	}

	[Fact]
	public void ADeviceBackToTheGameResumesItFromTheServersHistory()
	{
		NewMatch(16, "ann", "bob");
		Device ann = devices[0], bob = devices[1];
		Assert.True(Play(() => Picked(ann, bob.seat) && Prompted(ann)));
		int seen = bob.events.Count(e => e.id == 30);
		Close(bob, bob.bridge.Dispose);
		// Waits until ann has played on and is no longer prompted, so the turn has passed to bob's
		// closed seat.
		Assert.True(Play(() => ann.events.Count(e => e.id == 30) > seen && !Prompted(ann)));

		Device back = Join(bob.client, Report(), 16, true);
		// Join does not register the device, so it is added here to have its prompts answered.
		devices.Add(back);
		Assert.True(Play(() => ann.Over != null && back.Over != null));

		Assert.Equal(Scores(ann.Over), Scores(back.Over));
	}
}
