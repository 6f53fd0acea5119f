/*
 * Runs whole offline matches through the logic bridge on a stepped engine loop and records every
 * graphic event in one list, which the helpers and assertions search by event id. Start builds the
 * bridge and launches Play() as a coroutine. PlayHumans then steps the loop until new events
 * arrive and answers each interactive prompt by writing a cause into the bridge's waiting slot
 * through Send. The tests check game-over results, the saved file's listing, details, resume and
 * deletion, that a refused cause leaves the save unchanged, and that player names survive
 * serialization. The constructor and Dispose reset the shared engine loop around each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LSA.Logic.GenericInfrastructure;
using RentaBex.PlayReal.Plugin.Manager;
using UnityEngine;
using Xunit;

/// <summary>
/// An offline match run by PEXLogicBridge as the gameplay screen runs it: Play() stepped on the engine loop, the
/// graphic events collected, and the human seat's causes queued while the bridge's waiting slot is free.
/// </summary>
public class MatchTests : IDisposable
{
	/// <summary>
	/// Empty component whose only use here is to host the bridge's Play() coroutine on a
	/// GameObject.
	/// </summary>
	class Runner : MonoBehaviour { }

	/// <summary>
	/// Holds the events from the bridge callback and from DirectGraphicInput in arrival order.
	/// PlayHumans walks it by index, and the tests search it with Last, Contains or Count.
	/// </summary>
	readonly List<PEXGraphicEvent> events = new List<PEXGraphicEvent>();
	PEXLogicBridge bridge;
	GameInstance game;
	/// <summary>
	/// Set by the bridge callback when event 60 arrives. It ends the PlayHumans loop and is
	/// asserted by the game-over test.
	/// </summary>
	bool over;

	public MatchTests()
	{
		EngineLoop.Reset();
		EngineLoop.RethrowExceptions = true;
		new GameObject("Play Real Manager").AddComponent<PlayRealManager>();
		// Deleting every listed save means the later checks on SavedGamesList and SavePath see
		// only files that this test wrote.
		foreach (string save in DataManager.SavedGamesList())
			File.Delete(save);
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		EngineLoop.RethrowExceptions = false;
	}

	/// <summary>As PopupNewGameLogic.CreateGameInstance builds it: seat i is a local player (type 2) or an AI (4, 5).</summary>
	static GameInstance NewGame(int seed, params int[] types)
	{
		var game = new GameInstance(types.Length, GameInstance.GameType.singleplayer);
		game.Configuration = new PotionExplosionDigital.Rules.PEDRulezConfiguration { randomSeed = seed, availablePotions = 63, playerNum = types.Length, startingPlayer = -1 };
		for (int i = 0; i < types.Length; i++)
			game.AddPlayer(types[i] == 2 ? 0 : i, "P" + i, types[i], i, false).CoatOfArms = (CoatOfArms)i;
		// The save file that SavePath builds is named from this id.
		game.OfflineMatchId = DataManager.GenerateOfflineMatchId(game.Configuration);
		return game;
	}

	void Start(GameInstance g)
	{
		game = g;
		bridge = new PEXLogicBridge(new PEXGameplayFSM.PreloadedGame { instance = g }, e => { events.Add(e); if (e.id == 60) over = true; });
		// Direct graphic events come through this handler rather than the constructor callback, so
		// both feed the same list.
		bridge.DirectGraphicInput += events.Add;
		_ = bridge.CauseMakerHelper;    // the gameplay screen reads it before Play(), which uses it
		// Nothing in Play() advances until EngineLoop.Run or RunUntil steps the loop.
		new GameObject("gameplay").AddComponent<Runner>().StartCoroutine(bridge.Play());
	}

	/// <summary>
	/// Reads the current game, so after a resume it names the resumed instance's file.
	/// </summary>
	string SavePath { get { return Path.Combine(DataManager.SavedGamesFolder, game.OfflineMatchId + ".pexdat"); } }

	/// <summary>
	/// Plays the human seats for up to n causes, answering the bridge's prompts: a regular pick, then the autofill
	/// causes (one a wait, as the gameplay screen sends a batch), the first potion of the list when asked, end of turn.
	/// </summary>
	void PlayHumans(int n)
	{
		// pending holds autofill causes not yet sent. autofilled blocks a second batch until cause
		// 30 resets it.
		var pending = new Queue<Cause>();
		bool autofilled = false;
		int sent = 0, seen = 0;
		// The loop ends on game over, after n answered prompts, or when RunUntil returns false
		// because no new event came within its 2000 limit.
		while (!over && sent < n && EngineLoop.RunUntil(() => over || events.Count > seen, 2000))
		{
			for (; seen < events.Count; seen++)
			{
				PEXGraphicEvent e = events[seen];
				// A potion-choice prompt shown only as a notification is skipped. Otherwise any
				// queued autofill is dropped, and parameters[1] becomes the cause id with
				// parameters[0] as the player.
				if (e.id == 22 && !((PEXGraphicEventWaitPlayerPotionChoice)e).ShowAsNotification)
				{
					pending.Clear();
					Send(new Cause(e.parameters[1], e.parameters[0], 0)); sent++;
				}
				else if (e.id == 20 && ((PEXGraphicEventWaitPlayerInteraction)e).IsInteractable)
				{
					int player = e.parameters[0];
					int[] allowed = e.parameters.Skip(1).ToArray();
					// A random pick is sent only when no autofill is queued and cause 21 is
					// allowed.
					if (pending.Count == 0 && allowed.Contains(21))
						Send(Pick(player));
					else
					{
						// Autofill is generated at most once until cause 30 is sent, and only when
						// cause 23 is allowed.
						if (pending.Count == 0 && !autofilled && allowed.Contains(23))
						{
							foreach (Cause c in bridge.CauseMakerHelper.GenerateAutofill()) pending.Enqueue(c);
							autofilled = true;
						}
						if (pending.Count > 0) Send(pending.Dequeue());
						else if (allowed.Contains(30)) { Send(new Cause(30, player)); autofilled = false; }
					}
					// Counts the prompt as answered even when no cause was queued and cause 30 was
					// not allowed.
					sent++;
				}
			}
		}
	}

	void Send(Cause c)
	{
		// Every cause passes through here, so answering a prompt while the slot still holds a
		// cause fails the test.
		Assert.True(bridge.IsWaitingSlotFree);
		bridge.QueuedWaitingPlayerCause = c;
	}

	/// <summary>
	/// The fixed seed gives the same sequence of picks on every run.
	/// </summary>
	readonly System.Random random = new System.Random(7);

	/// <summary>A regular pick of a visible marble chosen at random, from the last dispenser snapshot.</summary>
	Cause Pick(int player)
	{
		var tracks = ((PEXGraphicEventDispenserSnapshot)events.Last(e => e.id == 12)).Tracks;
		// Lists every track and row pair with the row below both 9 and the track's length. A track
		// of 12 marbles gives rows 0 to 8, and a track of 4 gives rows 0 to 3.
		var slots = Enumerable.Range(0, tracks.Count).SelectMany(t => Enumerable.Range(0, Math.Min(9, tracks[t].Count)).Select(r => new[] { t, r })).ToList();
		int[] slot = slots[random.Next(slots.Count)];
		return new Cause(21, player, slot[0], slot[1]);
	}

	[Fact]
	public void AHumanAgainstAnAIPlaysToGameOverAndTheSaveIsDeleted()
	{
		Start(NewGame(1234, 2, 4));
		PlayHumans(5000);

		Assert.True(over);
		Assert.Contains(events, e => e.id == 30 && e.parameters[0] == 1);    // the AI picked marbles
		// Event 1 is the one the invalid-move test expects for a refused cause, so a full match
		// must never produce it.
		Assert.DoesNotContain(events, e => e.id == 1);
		var result = (PEXGraphicEventGameOver)events.Last(e => e.id == 60);
		int top = result.Results.Max(r => r.finalScore);
		Assert.Equal(new[] { 0, 1 }, result.Results.Select(r => r.localId).OrderBy(i => i));
		// Each seat's winner flag must equal having the top score, so a tie gives several winners.
		Assert.All(result.Results, r => Assert.Equal(r.finalScore == top, r.isWinner));
		Assert.False(File.Exists(SavePath));
	}

	[Fact]
	public void ASavedMatchIsListedDetailedResumedAtTheSameStateAndDeleted()
	{
		Start(NewGame(3, 2, 2));
		PlayHumans(10);
		Assert.False(over);
		// Two more steps run before the dispenser tracks are captured for comparison after the
		// resume.
		EngineLoop.Run(2);
		var dispenser = ((PEXGraphicEventDispenserSnapshot)events.Last(e => e.id == 12)).Tracks;

		Assert.Contains(SavePath, DataManager.SavedGamesList().Select(Path.GetFullPath));
		PEXGameDetails details = DataManager.SavedGameDetails(SavePath);
		Assert.Equal(2, details.playerNum);
		Assert.Contains(details.scores, s => s > 0);
		GameInstance saved = DataManager.LoadSavedGame(SavePath);
		Assert.Equal(new[] { "P0", "P1" }, saved.GamePlayers.Select(p => p.Name));
		Assert.Equal(details.activePlayer, ((PEXGraphicEventWaitPlayerInteraction)events.Last(e => e.id == 20)).parameters[0]);
		Assert.Equal(((PEXDirectGraphicEventTokenAssignementSnaphot)events.Last(e => e.id == 106)).RemainingTokens, details.remainingSkillTokens);

		// Rebuilding the loop and the manager and clearing the list means every event read below
		// comes from the resumed bridge.
		EngineLoop.Reset();
		new GameObject("Play Real Manager").AddComponent<PlayRealManager>();
		events.Clear();
		saved.ShouldResume = true;
		Start(saved);
		EngineLoop.Run(2);
		// Before any cause is sent, the resumed match must show the scores recorded in the save
		// and the dispenser captured before the save was loaded.
		Assert.Equal(details.scores, ((PEXDirectGraphicEventPlayersProfileSnapshot)events.Last(e => e.id == 104)).Snapshots.Select(u => u.score).ToArray());
		Assert.Equal(dispenser, ((PEXGraphicEventDispenserSnapshot)events.Last(e => e.id == 12)).Tracks);
		PlayHumans(3);
		Assert.DoesNotContain(events, e => e.id == 1);

		DataManager.DeleteMatch(SavePath);
		// The list ends empty because the constructor removed all the other saves.
		Assert.Empty(DataManager.SavedGamesList());
	}

	[Fact]
	public void ASavedMatchKeepsItsSeatsWhenANameIsANumber()
	{
		GameInstance game = NewGame(1, 2, 2, 2);
		game.GamePlayers[1].Name = "12";

		GameInstance read = GameInstance.DEV_Deserialize(game.DEV_Serialize().TrimEnd('$'));    // as the save's reader cuts it

		Assert.Equal(new[] { "P0", "12", "P2" }, read.GamePlayers.Select(p => p.Name));
		Assert.Equal(new[] { 0, 1, 2 }, read.GamePlayers.Select(p => p.LocalId));
	}

	[Fact]
	public void ACauseTheRulesRefuseGivesTheInvalidMoveEventAndLeavesTheSave()
	{
		Start(NewGame(5, 2, 2));
		EngineLoop.Run(2);
		// The save as it stands before the refused cause, compared again after it.
		string before = File.ReadAllText(SavePath);
		int player = ((PEXGraphicEventWaitPlayerInteraction)events.Last(e => e.id == 20)).parameters[0];

		Send(new Cause(21, player, 0, 12));    // a marble out of reach
		EngineLoop.Run(2);

		Assert.Contains(events, e => e.id == 1);
		Assert.Equal(before, File.ReadAllText(SavePath));
		int picks = events.Count(e => e.id == 30);
		Send(new Cause(21, player, 1, 0));    // the match still waits for the player
		EngineLoop.Run(2);
		Assert.Equal(picks + 1, events.Count(e => e.id == 30));
		// The accepted pick adds exactly one event 30 and changes the save's contents.
		Assert.NotEqual(before, File.ReadAllText(SavePath));
	}

	[Fact]
	public void ADevConfiguredMatchSavedInTwoClockSecondsIsOneFile()
	{
		var dev = ScriptableObject.CreateInstance<DEVGameplayeConfiguration>();
		var human = new DEVGameplayeConfiguration.PlayerConfiguration { typeDescription = PlayerType.Description.Human_Local };
		dev.players = new[] { human, human };
		Start(dev.GenerateGameInstance());
		EngineLoop.Run(2);
		// Sleeping to the next whole clock second puts the start of the match and the save after
		// one cause in different clock seconds. The list must still hold a single file, the one
		// SavePath names.
		System.Threading.Thread.Sleep(1000 - DateTime.Now.Millisecond);

		PlayHumans(1);
		EngineLoop.Run(2);

		Assert.Equal(new[] { SavePath }, DataManager.SavedGamesList().Select(Path.GetFullPath));
	}
}
