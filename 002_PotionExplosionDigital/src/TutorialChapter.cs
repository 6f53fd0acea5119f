/*
 * Runs one tutorial chapter as a popup that pages through its messages and limits which gameplay
 * elements accept input. OpenChapter creates the popup and shows page 0, and each Next press shows
 * the page at pageIndex and then advances it. Reaching the end calls LastPage, which either leaves
 * closing to a final Next press or hands it to a graphic event, a cause or a custom closure.
 * CloseChapter resets the filters and beacons. Methods that use interHub or popup rely on
 * OpenChapter having run first.
 */
using System;
using UnityEngine;
using PotionExplosionDigital.Rules;
using LSA.Logic.GenericInfrastructure;

[Serializable]
public class TutorialChapter {
	[HideInInspector] public string description;
	public TutorialChapterData data;
	public bool OpenConfirmed {
		get; private set;
	}
	/// <summary>
	/// Index of the next page to show, not the one on screen; once the chapter is open, the visible
	/// page is pageIndex - 1.
	/// </summary>
	private int pageIndex = 0;
	private GenericPopup popup = null;
	private RectTransform popupRoot;
	private PopupAnchorPointList anchorPoints;
	private RectTransform popupLayoutHandle;
	private PEXGameplayInteractions interHub;
	/// <summary>
	/// Raised with data.chapterIndex when the chapter closes on its own, either after a final Next
	/// press or from its custom closure.
	/// </summary>
	public event Action<int> ChapterClosedItself;
	public event Action<TutorialChapterData.InteractionBeacon> DisplayInteractionBeacon;
	public event Action RemoveAllInteractionBeacons;
	/// <summary>
	/// A chapter without scripted responses never holds the AI back. Otherwise the AI may play once
	/// all pages are shown or the popup is hidden, but never in a Next-closed chapter.
	/// </summary>
	public bool AICanPlay {
		get {
			if (data.aiResponses == null)
				return true;
			return ((pageIndex >= data.pages.Length && data.closureCondition != TutorialChapterData.ClosureCondition.Next) ||
				(data.closureCondition != TutorialChapterData.ClosureCondition.Next && !popup.gameObject.activeSelf));
		}
	}
	/// <summary>
	/// For three pages this becomes true after the third page loads and pageIndex reaches 3.
	/// </summary>
	public bool IsLastPage { get { return pageIndex >= data.Length; } }
	public bool IsClosureConditionPEXGE { get { return data.closureCondition == TutorialChapterData.ClosureCondition.PEXGE; } }
	public bool IsClosureConditionCause { get { return data.closureCondition == TutorialChapterData.ClosureCondition.Cause; } }
	public bool IsClosureConditionCustom { get { return data.closureCondition == TutorialChapterData.ClosureCondition.Custom; } }
	/// <summary>
	/// True when the first exit interaction is None; the manager's input inhibitor checks this to
	/// keep input open after the chapter closes.
	/// </summary>
	public bool HasInibithorExit {
		get {
			return data.exitInteractions != null && data.exitInteractions.Length > 0 &&
				data.exitInteractions[0] == PEXGameplayInteractions.InteractableElements.None;
		}
	}

	public int NextPopupAnchor() {
		return data[pageIndex].layout.anchorPointIndex;
	}
	/// <summary>
	/// A non-dynamic page keeps the current popup unless its type differs from the previous page's.
	/// In that case the popup is disposed and replaced, Next is re-hooked and the new one is shown,
	/// at position zero because the type is not dynamic.
	/// </summary>
	private void updatePopupLayout() {
		if (data[pageIndex].layout.popupType != TutorialPopupType.dynamic) {
			if (pageIndex > 0 && data[pageIndex].layout.popupType != data[pageIndex-1].layout.popupType) {
				var parent = popup.transform.parent.GetComponent<RectTransform>();
				Vector2 position = data[pageIndex].layout.popupType == TutorialPopupType.dynamic ? anchorPoints[data[pageIndex].layout.anchorPointIndex] : Vector2.zero;
				popup.Dispose();
				popup = DataManager.GraphicResources.InstantiateTutorialPopup(parent, position, data[pageIndex].layout.popupType);
				popup.ButtonPressed += Next;
				popup.Show();
			}
		}
		else {
			// Dynamic popups are reused: the root and the ElementIndex child are looked up once,
			// then moved to the page's anchor and resized to 1080x644 for horizontal or 680x900
			// for vertical.
			if (popupRoot == null) {
				popupRoot = popup.GetComponent<RectTransform>();
				popupLayoutHandle = popup.GetComponentInChildren<ElementIndex>().GetComponent<RectTransform>();
			}
			popupRoot.localPosition = anchorPoints[data[pageIndex].layout.anchorPointIndex];
			switch (data[pageIndex].layout.config) {
				case TutorialChapterData.PopupLayoutConfig.Horizontal: popupLayoutHandle.sizeDelta = new Vector2(1080, 644); break;
				case TutorialChapterData.PopupLayoutConfig.Vertical: popupLayoutHandle.sizeDelta = new Vector2(680, 900); break;
			}
		}
	}

	public bool CanOpen(PEXGraphicEvent gEvent) {
		return data.CanOpen(gEvent) && !OpenConfirmed;
	}

	public bool OpenChapter(RectTransform popupParent, PopupAnchorPointList popupAnchorPoints, PEXGameplayInteractions interactionHub, PEXGameplayGraphic graphic) {
		OpenConfirmed = false;
		// Only dynamic popups are placed at an anchor point; other types start at zero.
		Vector2 position = data[pageIndex].layout.popupType == TutorialPopupType.dynamic ? popupAnchorPoints[data[pageIndex].layout.anchorPointIndex] : Vector2.zero;
		popup = DataManager.GraphicResources.InstantiateTutorialPopup(popupParent, position, data[pageIndex].layout.popupType);
		anchorPoints = popupAnchorPoints;
		interHub = interactionHub;

		popup.ButtonPressed += Next;
		popup.Show();

		// The custom closure gets the popup and can end the chapter through selfClosure, just as a
		// final Next press does.
		if (data.closureCondition == TutorialChapterData.ClosureCondition.Custom) {
			data.customClosure.CloseChapter += selfClosure;
			data.customClosure.Initialize(interHub, graphic, popup);
		}

		// Page 0 is loaded and pageIndex is advanced at once, so a one-page chapter reaches
		// LastPage inside this call.
		loadCurrentPage();
		popup.gameObject.SetActive(true);
		selectNextPageIndex();
		return true;
	}

	/// <summary>
	/// On the first confirmation only, reapplies the filters of the page on screen when that page
	/// is marked forceAfterPexge.
	/// </summary>
	public void ChapterOpened() {
		if (!OpenConfirmed) {
			if (pageIndex-1 >= 0 && data[pageIndex-1].forceAfterPexge) {
				applyInteractionFilters(pageIndex-1);
			}
		}
		OpenConfirmed = true;
	}

	private void applyInteractionFilters(int index = -1) {
		if (index == -1)
			index = pageIndex;
		// None is enabled in both branches. When the page lists elements, each one is also
		// enabled, and the dispenser, depot or recipes library gets its page filter if the page
		// defines one.
		if (data[index].interactions == null || data[index].interactions.Length == 0) {
			interHub.SetInteractionEnabledOnElement(PEXGameplayInteractions.InteractableElements.None, true);
		}
		else {
			interHub.SetInteractionEnabledOnElement(PEXGameplayInteractions.InteractableElements.None, true);
			for (int i = 0; i < data[index].interactions.Length; i++) {
				interHub.SetInteractionEnabledOnElement(data[index].interactions[i], true);
				if (data[index].interactions[i] == PEXGameplayInteractions.InteractableElements.Dispenser && data.HasDispenserFilter(index))
					interHub.SetDispenserInteractionFilter(data.GetDispenserFilter(index));
				if (data[index].interactions[i] == PEXGameplayInteractions.InteractableElements.Depot && data.HasDepotFilter(index))
					interHub.SetDepotInteractionFilter(data.GetDepotFilter(index));
				if (data[index].interactions[i] == PEXGameplayInteractions.InteractableElements.RecipesLibrary && data.HasRecipesLibraryFilter(index))
					interHub.SetRecipesLibraryInteractionFilter(data.GetRecipesLibraryFilter(index));
			}
		}
	}

	private void loadCurrentPage() {
		updatePopupLayout();
		applyInteractionFilters();
		popup.Message = LocalizationManager.LocalizedString(data[pageIndex].message);
		// Beacons appear on the page named by instantiateAtPage; -1 defers them to LastPage.
		if (data.instantiateAtPage == pageIndex) {
			displayInteractionBeacons();
		}
	}

	private void selectNextPageIndex() {
		pageIndex = pageIndex + 1;
		if (IsLastPage) {
			LastPage();
		}
	}

	public void Next(int buttonIndex) {
		if (pageIndex < data.Length) {
			loadCurrentPage();
			selectNextPageIndex();
		}
		else {
			// Past the last page only Next-closed chapters react: the button is hidden and
			// unhooked before closing, so further presses do nothing.
			if (data.closureCondition == TutorialChapterData.ClosureCondition.Next) {
				popup.popupButtons[0].gameObject.SetActive(false);
				popup.ButtonPressed -= Next;
				selfClosure();
			}
		}
	}

	public bool LastPage() {
		// For the other closure types the button goes away at the end, and the chapter stays open
		// until its event, cause or custom closure ends it.
		if (data.closureCondition != TutorialChapterData.ClosureCondition.Next) {
			popup.popupButtons[0].gameObject.SetActive(false);
			popup.ButtonPressed -= Next;
			if (data.instantiateAtPage == -1)
				displayInteractionBeacons();
		}
		if (data.closureCondition == TutorialChapterData.ClosureCondition.Custom) {
			data.customClosure.Activate();
		}
		return true;
	}

	private void selfClosure() {
		CloseChapter();
		if (ChapterClosedItself != null)
			ChapterClosedItself(data.chapterIndex);
	}
	public bool CloseChapter() {
		if (RemoveAllInteractionBeacons != null)
			RemoveAllInteractionBeacons();
		// The three element filters are reset with null and the exit interactions are enabled
		// before the popup is dealt with.
		interHub.SetDispenserInteractionFilter(null);
		interHub.SetDepotInteractionFilter(null);
		interHub.SetRecipesLibraryInteractionFilter(null);
		if (data.exitInteractions != null && data.exitInteractions.Length > 0) {
			foreach (var interaction in data.exitInteractions)
				interHub.SetInteractionEnabledOnElement(interaction, true);
		}
		// Judged by the first page's type, a dynamic popup is only hidden, while other popups are
		// disposed.
		if (data[0].layout.popupType == TutorialPopupType.dynamic) {
			popup.gameObject.SetActive(false);
		}
		else {
			if (popup != null) {
				popup.Dispose();
				popup = null;
			}
		}
		return true;
	}

	public void UpdateCustomClosure(Cause c, int queueSize) {
		if (data.customClosure != null) {
			data.customClosure.UpdateWithCause(c, queueSize);
		}
	}

	private void displayInteractionBeacons() {
		if (data.interactionBeacons != null) {
			if (DisplayInteractionBeacon != null) {
				foreach (var beaconInfo in data.interactionBeacons) {
					DisplayInteractionBeacon(beaconInfo);
				}
			}
		}
	}

	/// <summary>
	/// Only the first response set is used; null makes the tutorial AI fall back to the regular
	/// engine.
	/// </summary>
	public ActionList GetAiResponseList() {
		if (data.aiResponses == null || data.aiResponses.responses.Length == 0) {
			return null;
		}
		return data.aiResponses.responses[0].AsActionList();
	}

	/// <summary>
	/// Waiting applies on the last page of a PEXGE-closed chapter flagged waitForPEXGECompletion,
	/// for any event when none is given, otherwise only for the closing id. Custom closures decide
	/// for themselves.
	/// </summary>
	public bool ShouldWaitPEXGECompletion(PEXGraphicEvent pexge = null) {
		return (data.waitForPEXGECompletion && IsClosureConditionPEXGE && IsLastPage && (pexge == null || pexge.id == data.closure)) ||
			(IsClosureConditionCustom && data.customClosure.ShouldWaitPEXGECompletion(pexge));
	}
	public bool PEXGECompleted(PEXGraphicEvent pexge = null) {
		if (IsClosureConditionCustom)
			return data.customClosure.PEXGECompleted(pexge);
		else if (data.waitForPEXGECompletion && IsClosureConditionPEXGE && IsLastPage)
			if (pexge == null || pexge.id == data.closure)
				return true;
		return false;
	}
}
