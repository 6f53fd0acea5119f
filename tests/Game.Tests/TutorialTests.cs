using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RentaBex.PlayReal.Plugin.Manager;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The tutorial match that TutorialManager.LoadTutorialGame sets up, played on the gameplay screen with its
/// TutorialManager joined as PEXGameplayFSM joins it; the chapters come from Resources/Tutorial. The screen's scene is
/// the one GameplayScreenTests builds: its builder is private there, so it is reached by reflection.
/// </summary>
public class TutorialTests : IDisposable
{
	readonly GameplayScreenTests screen = new GameplayScreenTests();
	PEXGameplayFSM fsm;
	PEXGameplayInteractions interactions;
	TutorialManager tutorial;

	public void Dispose()
	{
		screen.Dispose();
	}

	object Call(string method, params object[] args)
	{
		return typeof(GameplayScreenTests).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(screen, args);
	}

	void Set(string field, object value)
	{
		typeof(GameplayScreenTests).GetField(field, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).SetValue(screen, value);
	}

	/// <summary>The popup the chapters show: a professor, the popup, its next button and its message.</summary>
	static void TutorialPopupPrefab(GameObject go)
	{
		var popup = go.AddComponent<TutorialPopup>();
		popup.professorAnima = new GameObject("professor", typeof(Animator)).GetComponent<Animator>();
		popup.popupAnima = new GameObject("popup", typeof(Animator)).GetComponent<Animator>();
		popup.nextButtonAnima = new GameObject("next", typeof(Animator), typeof(Button)).GetComponent<Animator>();
		popup.popupButtons = new[] { popup.nextButtonAnima.GetComponent<Button>() };
		popup.messageLabel = new GameObject("message", typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
		foreach (Component part in new Component[] { popup.professorAnima, popup.popupAnima, popup.nextButtonAnima, popup.messageLabel })
			part.transform.SetParent(go.transform, false);
	}

	/// <summary>Builds the screen on the tutorial match and preloads it, as the menu's tutorial button leads to.</summary>
	void Start()
	{
		TutorialManager.LoadTutorialGame();
		new GameObject("Play Real Manager").AddComponent<PlayRealManager>();
		new GameObject("camera", typeof(Camera)) { tag = "MainCamera" };
		((IDictionary)typeof(GameplayScreenTests).GetField("scene", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		Call("RegisterPotionPrefabs");
		Resources.RegisterPrefab("Tutorial/Popup_tutorial_chapter_step_static_bottom", TutorialPopupPrefab);
		var root = new GameObject("Gameplay", typeof(RectTransform));
		root.SetActive(false);
		Set("sceneRoot", root.transform);
		var context = (RectTransform)Call("Child", "context", root.transform);
		context.gameObject.AddComponent<DragContext>();
		fsm = ((RectTransform)Call("Child", "fsm", root.transform)).gameObject.AddComponent<PEXGameplayFSM>();
		Call("Fill", fsm, fsm.transform);
		Set("fsm", fsm);
		Set("graphic", fsm.graphic);
		Set("interactions", interactions = fsm.interactions);
		Call("Configure", context);
		tutorial = fsm.ui.tutorial;
		root.SetActive(true);
		((RectTransform)fsm.graphic.dispenser.transform).sizeDelta = new Vector2(500, 900);
		EngineLoop.Step();
		fsm.StartCoroutine(fsm.Editor_PreLoad_Load_Start());
		Assert.True(Settle(() => Page != null, 6000));
	}

	/// <summary>
	/// The screen's Settle, a frame at a time; a brewing-table potion's completion animation also reaches its marks (0:
	/// the score ribbon leaves, 1: the end) once it has taken its trigger.
	/// </summary>
	bool Settle(Func<bool> until = null, int frames = 600)
	{
		for (int i = 0; i < frames; i++)
		{
			if (until != null && until())
				return true;
			Call("Settle", null, 1);
			foreach (Animator potion in fsm.graphic.brewingTable.GetComponentsInChildren<Animator>())
			{
				if (potion.GetBool("complete"))
				{
					potion.ResetTrigger("complete");
					potion.GetComponent<AnimationCallbackListener>().OnMarkInt(0);
					potion.GetComponent<AnimationCallbackListener>().OnMarkInt(1);
				}
			}
		}
		return until == null || until();
	}

	/// <summary>The message of the chapter's popup on screen, null when none is.</summary>
	string Page
	{
		get
		{
			TutorialPopup popup = tutorial.popupRoot.GetComponentInChildren<TutorialPopup>();
			return popup != null && popup.IsVisible ? popup.Message : null;
		}
	}

	/// <summary>The popup's next button, which the prefab points at ButtonCallback(0).</summary>
	void Next()
	{
		tutorial.popupRoot.GetComponentInChildren<TutorialPopup>().ButtonCallback(0);
	}

	void Tap(int track, int row)
	{
		var marbles = (IEnumerable<(int ingredient, int track, int row, Button button)>)Call("Marbles");
		marbles.First(m => m.track == track && m.row == row).button.onClick.Invoke();
		Settle();
	}

	void Do(Action input)
	{
		input();
		Settle();
	}

	/// <summary>The causes the match has taken, as "id[parameters]".</summary>
	IEnumerable<string> Causes
	{
		get
		{
			var bridge = (PEXLogicBridge)typeof(PEXGameplayFSM).GetField("logicBridge", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fsm);
			return bridge.gameStateEvents.Select(c => c.id + "[" + string.Join(",", c.parameters) + "]");
		}
	}

	static string Text(string key)
	{
		return LocalizationManager.LocalizedString(key);
	}

	/// <summary>
	/// Each chapter is first given an input the rules would take but the chapter does not ask for (a professor, an
	/// end of turn, a regular pick), then its own; the causes taken show that only the asked ones went through.
	/// Between the professor's chapter and the potion's, the board is the player's.
	/// </summary>
	[Fact]
	public void EachChapterLetsOnlyItsInputThroughAndTheLastOneRecordsTheTutorialAsCompleted()
	{
		Start();
		Assert.Equal(Text("TUTORIAL_CH0_P0"), Page);
		Next();
		Assert.Equal(Text("TUTORIAL_CH0_P1"), Page);
		Do(interactions.NotifyInteractionProfessor);
		Tap(4, 4);

		Assert.Equal(Text("TUTORIAL_CH1_P0"), Page);
		Do(interactions.NotifyInteractionEndTurn);
		Do(interactions.NotifyInteractionAutofill);

		Assert.Equal(Text("TUTORIAL_CH2_P0"), Page);
		Do(interactions.NotifyInteractionProfessor);
		Do(interactions.NotifyInteractionEndTurn);

		Assert.Equal(Text("TUTORIAL_CH3_P0"), Page);
		Tap(1, 0);
		Do(interactions.NotifyInteractionProfessor);
		Assert.Null(Page);
		Tap(0, 1);
		Tap(1, 0);
		Do(interactions.NotifyInteractionAutofill);

		Assert.Equal(Text("TUTORIAL_CH4_P0"), Page);
		Do(interactions.NotifyInteractionEndTurn);
		Do(interactions.depotInteractions.slots[0].button.onClick.Invoke);
		Do(() => interactions.potionSummary.OnActivatePotion(fsm.graphic.potionSummary.summary));
		Assert.False(tutorial.IsCompleted);
		Tap(1, 0);
		Tap(2, 0);

		// The opponent's turn is the chapter's script: a pick at the bottom of track 0, the end of its turn.
		Assert.Equal(new[] { "21[0,4,4]", "23[0,4,0,0,0]", "23[0,2,1,0,1]", "30[0]", "21[1,0,0]", "30[1]", "22[0,0,1]", "21[0,1,0]", "23[0,2,2,0,0]", "24[0,0]", "27[0,1,2,0]" }, Causes);
		Assert.True(tutorial.IsCompleted);
		Assert.Null(Page);
		Assert.True(interactions.InteractionEnabled);
		var step = Amplitude.Instance.Events.Last(e => e.Key == PEXAmplitude.Events.TUTORIAL_STEP).Value;
		Assert.Equal(true, step[PEXAmplitude.Attributes.Tutorial.IS_TUTO_COMPLETE]);
	}

	[Fact]
	public void TheFirstChapterStaysOpenUntilTheMarkedMarbleIsTakenOnItsLastPage()
	{
		Start();
		Tap(4, 4);
		Next();
		Tap(1, 0);

		Assert.Empty(Causes);
		Assert.Equal(Text("TUTORIAL_CH0_P1"), Page);
		Tap(4, 4);
		Assert.Equal(Text("TUTORIAL_CH1_P0"), Page);
	}
}
