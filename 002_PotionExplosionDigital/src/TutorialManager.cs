/*
 * Steps through the tutorial chapters in order, opening each when its graphic event arrives and
 * closing it on the cause, graphic event or self-closure it waits for. chapterIndex and idle
 * together track the position. While running, chapterIndex is the open chapter; while idle,
 * chapterIndex - 1 is the chapter just closed and chapterIndex is the next to open. Initialize
 * must run before anything else, and queries from the AI and the graphics flow go to whichever of
 * those two chapters applies.
 */
using System.Collections.Generic;
using UnityEngine;
using PotionExplosionDigital.Rules;
using LSA.Logic.GenericInfrastructure;
using PEX.Extentions;

public class TutorialManager : MonoBehaviour {
	[Header("Chapters")]
	public TutorialChapter[] tutorial;
	[Header("Refs")]
	public PEXGameplayInteractions interactionHub;
	public PEXGameplayGraphic graphic;
	[Header("Components")]
	public HighlightManager highlightManager;
	public RectTransform popupRoot;
	public PopupAnchorPointList popupAnchorPoints;
	
	private TutorialPopupType instantiatedPopupType;
	private int chapterIndex;
	private bool idle;
	private List<RectTransform> beacons;
	/// <summary>
	/// Asks the open chapter, or while idle the chapter just closed if another one follows. Before
	/// the first chapter and after the last, the AI may play.
	/// </summary>
	public bool AICanPlay {
		get {
			if ((!idle && chapterIndex < tutorial.Length) ||
				(idle && (chapterIndex-1) < tutorial.Length && (chapterIndex-1) >= 0 && chapterIndex < tutorial.Length)) {
				return tutorial[idle ? chapterIndex-1 : chapterIndex].AICanPlay;
			}
			return true;
		}
	}
	public bool IsCompleted { get { return chapterIndex >= tutorial.Length; } }
	public void Initialize() {
		if (tutorial == null || tutorial.Length == 0)
			tutorial = loadChapters();
		chapterIndex = 0;
		idle = true;
		// Input is blocked while idle unless the last closed chapter has an inhibitor exit.
		interactionHub.TutorialInhibitor += ()=> {
			if ((chapterIndex-1) >= 0 && (chapterIndex-1) < tutorial.Length &&
				tutorial[chapterIndex-1].HasInibithorExit)
			{
				return false;
			}
			return idle;
		};
		foreach (var chapter in tutorial) {
			// The next chapter opens at once when it needs no opening event and either the manager
			// was running or the closed chapter used a custom closure; otherwise the manager idles
			// until EvaluatePEXGE opens it.
			chapter.ChapterClosedItself += index=> {
				TutorLog("|----| <b>ChapterClosedItself {0}</b> |----|", chapterIndex);
				removeAllInteractionBeacons();
				chapterIndex++;
				if (IsCompleted)
					PEXAmplitudeSession.TutorialCompleted();
				if (!idle && chapterIndex < tutorial.Length && tutorial[chapterIndex].data.opening == 0)
					openNextChapter();
				else if (idle && chapterIndex < tutorial.Length && tutorial[chapterIndex-1].IsClosureConditionCustom && tutorial[chapterIndex].data.opening == 0)
					openNextChapter();
				else
					idle = true;
			};
			chapter.DisplayInteractionBeacon += displayChapterInteractionBeacon;
			chapter.RemoveAllInteractionBeacons += removeAllInteractionBeacons;
		}
	}
	/// <summary>
	/// In the engine the chapters hang on the gameplay scene. Here chapter i is read from
	/// Resources/Tutorial/Chapter{i}, its AI responses from Chapter{i}_AI and its custom closure from
	/// Chapter{i}_{closure class}; beacon prefabs, which data files cannot name, are Tutorial/Beacon.
	/// </summary>
	private static TutorialChapter[] loadChapters() {
		var chapters = new List<TutorialChapter>();
		// Chapters are read by consecutive number until the first missing asset, so a gap ends the
		// list; with Chapter0 to Chapter2 present, three chapters load.
		for (TutorialChapterData data; (data = Resources.Load<TutorialChapterData>("Tutorial/Chapter" + chapters.Count)) != null; ) {
			string path = "Tutorial/Chapter" + chapters.Count + "_";
			data.aiResponses = Resources.Load<TutorialAIResponses>(path + "AI");
			// The ?? keeps the first closure found among the three types, and it also keeps a
			// closure already set on the data, so later types never replace it.
			foreach (var type in new[] { typeof(AutofillClosure), typeof(MagneticalResolutionClosure), typeof(ProfessorActivatedClosure) })
				data.customClosure = data.customClosure ?? (TutorialChapterCustomClosure)Resources.Load(path + type.Name, type);
			var magnetical = data.customClosure as MagneticalResolutionClosure;
			if (magnetical != null)
				foreach (var beacon in magnetical.marbleBeacons.Append(magnetical.potionBeacon))
					beacon.beacon = Resources.Load<RectTransform>("Tutorial/Beacon");
			chapters.Add(new TutorialChapter { data = data });
		}
		return chapters.ToArray();
	}
	/// <summary>
	/// The new beacon is placed under popupRoot with unit scale and its configured rotation and
	/// position, and kept in the list so removeAllInteractionBeacons can destroy it.
	/// </summary>
	private void displayChapterInteractionBeacon(TutorialChapterData.InteractionBeacon beaconInfo) {
		RectTransform beacon = Instantiate<RectTransform>(beaconInfo.beacon);
		beacon.SetParent(popupRoot);
		beacon.localScale = Vector3.one;
		beacon.localEulerAngles = new Vector3(0, 0, beaconInfo.zEulerAngle);
		beacon.localPosition = beaconInfo.position;
		if (beacons == null)
			beacons = new List<RectTransform>();
		beacons.Add(beacon);
	}
	private void removeAllInteractionBeacons() {
		if (beacons == null)
			return;
		// Beacons already destroyed elsewhere compare equal to null in Unity, so they are dropped
		// before the rest are destroyed from the end.
		beacons.RemoveAll(b=> { return b == null; });
		while (beacons.Count > 0) {
			Destroy(beacons.GetAndRemoveLast().gameObject);
		}
	}
	/// <summary>
	/// A running chapter closes only on its PEXGE closure id, while an idle manager may open the
	/// next chapter on an event; the else means one event never does both.
	/// </summary>
	public void EvaluatePEXGE(PEXGraphicEvent gEvent) {
		if (!idle && chapterIndex < tutorial.Length &&
			tutorial[chapterIndex].IsClosureConditionPEXGE &&
			gEvent.id == tutorial[chapterIndex].data.closure)
		{
			closeCurrentChapter();
		}
		else if (idle && chapterIndex < tutorial.Length && tutorial[chapterIndex].CanOpen(gEvent))
			openNextChapter();
	}

	private void closeCurrentChapter() {
		TutorLog("|----| <b>Closed chapter {0}</b> |----|", chapterIndex);
		tutorial[chapterIndex].CloseChapter();
		idle = true;
		chapterIndex++;
		if (IsCompleted)
			PEXAmplitudeSession.TutorialCompleted();
	}

	private void openNextChapter() {
		idle = false;
		TutorLog("<color=red>|-----|</color> Started chapter {0} <color=red>|-----|</color>", chapterIndex);
		tutorial[chapterIndex].OpenChapter(popupRoot, popupAnchorPoints, interactionHub, graphic);
		PEXAmplitudeSession.TutorialRegisterStep(chapterIndex);
	}

	/// <summary>
	/// The first graphic event applied after opening confirms the chapter, which lets it reapply
	/// forced filters once.
	/// </summary>
	public void AppliedPEXGE(PEXGraphicEvent gEvent) {
		if (!idle && chapterIndex < tutorial.Length && !tutorial[chapterIndex].OpenConfirmed) {
			tutorial[chapterIndex].ChapterOpened();
		}
	}

	public void PlayerInteractionWillOccur(Cause occurrence) {
	}
	/// <summary>
	/// A Cause-closed chapter closes on its cause id only while running, but Custom closures
	/// receive every cause, even while idle, together with the queue size.
	/// </summary>
	public void PlayerInteractionOccurred(Cause occurrence, int queueSize) {
		if (!idle && chapterIndex < tutorial.Length && tutorial[chapterIndex].data.closureCondition == TutorialChapterData.ClosureCondition.Cause &&
			occurrence.id == tutorial[chapterIndex].data.closure)
		{
			closeCurrentChapter();
		}
		else if (chapterIndex < tutorial.Length && tutorial[chapterIndex].data.closureCondition == TutorialChapterData.ClosureCondition.Custom) {
			tutorial[chapterIndex].UpdateCustomClosure(occurrence, queueSize);
		}
	}

	/// <summary>
	/// While idle, the chapter that just closed still supplies the scripted responses.
	/// </summary>
	public ActionList GetAiResponseList() {
		if (!idle && chapterIndex < tutorial.Length) {
			return tutorial[chapterIndex].GetAiResponseList();
		}
		else if (idle && (chapterIndex-1) < tutorial.Length && (chapterIndex-1) >= 0) {
			return tutorial[chapterIndex-1].GetAiResponseList();
		}
		return null;
	}

	/// <summary>
	/// Picks the open chapter, or the chapter just closed while idle; nothing is awaited once
	/// chapterIndex passes the end.
	/// </summary>
	public bool ShouldWaitPEXGECompletion(PEXGraphicEvent pexge = null) {
		int chap = (idle && (chapterIndex-1) >= 0) ? (chapterIndex-1) : chapterIndex;
		return chapterIndex < tutorial.Length && tutorial[chap].ShouldWaitPEXGECompletion(pexge);
	}
	public bool PEXGECompleted(PEXGraphicEvent pexge = null) {
		int chap = (idle && (chapterIndex-1) >= 0) ? (chapterIndex-1) : chapterIndex;
		return tutorial[chap].PEXGECompleted(pexge);
	}

	/// <summary>
	/// Sets up the fixed two-player tutorial match: two players, a seeded configuration, a preset
	/// grid of five tracks with sixteen values each, and two starting brewing tables.
	/// </summary>
	public static void LoadTutorialGame()
	{
		var game = LobbyPersistence.CreateNewGame(2);
		game.IsTutorial = true;

		var player = game.AddPlayer(0, LocalizationManager.LocalizedString("TUTORIAL_NAME_HUMAN"), 2, 0, true);
		var ai = game.AddPlayer(1, LocalizationManager.LocalizedString("TUTORIAL_NAME_AI"), 10, 1, true);
		player.CoatOfArms = CoatOfArms.unicorn;
		ai.CoatOfArms = CoatOfArms.tutorial;

		PEDRulezConfiguration config;
		config = new PEDRulezConfiguration();
		config.playerNum = 2;
		config.startingPlayer = 0;
		config.assignTokenOnTheFly = true;
		config.randomSeed      = 1319178882;
		// A bit mask with the low six bits set, 63 in all.
		config.availablePotions = 1 | 2 | 4 | 8 | 16 | 32;
		config.matchPotionList = DataManager.PotionDB();
		var grid = new PEDStartingGrid(5, 16);
		grid.tracks[0].AddRange(new int[]{0,0,2,3,1,2,3,1,1,0,0,2,3,3,2,0});
		grid.tracks[1].AddRange(new int[]{2,2,3,0,1,1,3,3,0,1,1,1,0,2,3,2});
		grid.tracks[2].AddRange(new int[]{2,1,1,1,2,3,3,1,0,2,3,3,1,0,2,0});
		grid.tracks[3].AddRange(new int[]{2,3,0,1,3,3,1,0,1,1,2,0,0,2,2,3});
		grid.tracks[4].AddRange(new int[]{2,3,1,0,0,0,0,1,2,3,3,3,2,0,1,2});
		game.CustomStartingGrid = grid;
		game.CustomTables = new[]{
			new PEDStartingBrewingTable(0, new int[]{1, 3}),
			new PEDStartingBrewingTable(1, new int[]{4, 1}),
		};
		game.Configuration = config;
	}
	public static void TutorLog(string format, params object[] line) {
	}
}
