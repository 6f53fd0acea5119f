/*
 * Asset data for one tutorial chapter: its pages, its optional scripted AI responses and beacons,
 * and how it opens and closes. TutorialChapter reads pages through the indexer and Length, and
 * turns each page's filters into arrays for the interaction hub. TutorialManager compares the
 * hidden opening and closure ids with incoming events and causes.
 */
using System;
using UnityEngine;
using PotionExplosionDigital.Rules;
using PEX.Extentions;

public class TutorialChapterData : ScriptableObject {
	[Header("Chapter index")]
	public int chapterIndex;
	[Header("Page list")]
	public TutorialChapterPage[] pages;
	public TutorialAIResponses aiResponses;
	public int Length { get { return pages.Length; } } 
	public TutorialChapterPage this[int key]
	{
		get { return pages[key];}
	}

	[Header("Interaction beacons")]
	public InteractionBeacon[] interactionBeacons;
	/// <summary>
	/// Page on which beacons appear; -1 shows them when the last page is reached, unless the
	/// chapter closes with Next.
	/// </summary>
	public int instantiateAtPage = -1;

	/// <summary>
	/// Numeric event id matched against incoming graphic events; 0 lets the chapter open on any
	/// event.
	/// </summary>
	[HideInInspector] public int opening;
	[Header("Opening")]
	public PEXGraphicEventIdList.Description openingEvent;
	public int[] openingChecks;

	/// <summary>
	/// Id of the cause or graphic event that ends the chapter, according to closureCondition.
	/// </summary>
	[HideInInspector] public int closure;
	[Header("Closure")]
	public ClosureCondition closureCondition;
	public PECause.Desctiption closureCause;
	public PEXGraphicEventIdList.Description closureGraphicEvent;
	public TutorialChapterCustomClosure customClosure;
	public bool waitForPEXGECompletion;
	public PEXGameplayInteractions.InteractableElements[] exitInteractions;
	/// <summary>
	/// With openingChecks set, a matching event must carry at least as many parameters, each equal
	/// to its check in order. For checks {2, 5}, the parameters {2, 5, 9} open the chapter and {2,
	/// 4} do not.
	/// </summary>
	public bool CanOpen(PEXGraphicEvent gEvent) {
		if (openingChecks != null && openingChecks.Length > 0) {
			if (gEvent.id == opening) {
				if (gEvent.parameters != null && gEvent.parameters.Length >= openingChecks.Length) {
					bool check = true;
					for (int i = 0; i < openingChecks.Length; i++) {
						check = check && gEvent.parameters[i] == openingChecks[i];
					}
					return check;
				}
				return false;
			}
		}
		return gEvent.id == opening || opening == 0;
	}

	public bool HasDispenserFilter(int pageIndex) {
		return pages[pageIndex].dispenserFilter != null && pages[pageIndex].dispenserFilter.Length > 0;
	}
	public SlotIndex[] GetDispenserFilter(int pageIndex) {
		return Array.ConvertAll(pages[pageIndex].dispenserFilter, f => { return new SlotIndex { track = f.track, row = f.row }; });
	}

	public bool HasDepotFilter(int pageIndex) {
		return pages[pageIndex].depotFilter != null && pages[pageIndex].depotFilter.Length > 0;
	}
	public int[] GetDepotFilter(int pageIndex) {
		return pages[pageIndex].depotFilter.Duplicate();
	}

	public bool HasRecipesLibraryFilter(int pageIndex) {
		return pages[pageIndex].libraryFilter != null && pages[pageIndex].libraryFilter.Length > 0;
	}
	public int[] GetRecipesLibraryFilter(int pageIndex) {
		return pages[pageIndex].libraryFilter.Duplicate();
	}

	/// <summary>
	/// Next closes on a Next press after the last page, Cause and PEXGE close on a matching closure
	/// id, and Custom closes through customClosure.
	/// </summary>
	public enum ClosureCondition {
		Next,
		Cause,
		PEXGE,
		Custom,
	}

	public enum PopupLayoutConfig {
		Horizontal,
		Vertical
	}

	[Serializable]
	public class PopupLayout {
		public int anchorPointIndex;
		public PopupLayoutConfig config;
		public TutorialPopupType popupType;
	}

	[Serializable]
	public class InteractionBeacon {
		public RectTransform beacon;
		public Vector2 position;
		public float zEulerAngle;
	}

	[Serializable]
	public class DispenserFilter {
		public int track;
		public int row;
		public SlotIndex AsSlotIndex() {
			return new SlotIndex { track = track, row = row };
		}
	}

	[Serializable]
	public class TutorialChapterPage {
		[Header("Copy")]
		public string message;

		[Header("Layout info")]
		public PopupLayout layout;

		[Header("Highlights & Interactions")]
		public int[] highlights;
		public PEXGameplayInteractions.InteractableElements[] interactions;
		public bool forceAfterPexge;

		[Header("Dispenser Interaction Filter")]
		public DispenserFilter[] dispenserFilter;

		[Header("Depot Interaction Filter")]
		public int[] depotFilter;

		[Header("Recipes Library Interaction Filter")]
		public int[] libraryFilter;
	}
}
