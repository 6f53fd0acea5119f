/*
 * Turns recipe library UI input into InteractionOccurred callbacks, each with an interaction type
 * and an index. Open, close, browse and confirm are reported only while IsInteractable is true.
 * Open also needs isOpen to be false, and close needs it true. Open sets isOpen to true and clears
 * the selection. Select only records the index of a toggle that was switched on, and
 * ConfirmSelection reports that index, or -1 if nothing was chosen since Start or Open.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;       
using System.Collections.Generic;

public class RecipesLibraryInteractions : MonoBehaviour, IPEXInteractable
{
    public enum InteractionType
    {
		Open, Next, Prev, Select, ConfirmSelection, Close
    }
    
    public Toggle[] libraryToggles;
    public Toggle peekToggle;

    public bool isOpen;
    private int selectedIndex;
    private int[] iFilter;
    private bool interactable;

    public Action<InteractionType, int> InteractionOccurred;
    
    /// <summary>
    /// Enables only the toggles whose positions appear in the array. For example, {0, 2} with four
    /// toggles leaves only 0 and 2 interactable. A null value is stored but leaves the toggles as
    /// they are.
    /// </summary>
    public int[] InteractionFilter {
        get {
            return iFilter;
        }
        set {
            iFilter = value;
            if (iFilter == null)
                return;
            var idx = new HashSet<int>(iFilter);
            for (int i = 0; i < libraryToggles.Length; ++i)
                libraryToggles[i].interactable = idx.Contains(i);
        }
    }
    
	/// <summary>
	/// Sets every toggle alike, so it overrides any per-toggle state left by InteractionFilter.
	/// </summary>
	public bool IsInteractable {
        get {
            return interactable;
        }
        set {
            interactable = value;
            foreach (var t in libraryToggles)
                t.interactable = interactable;
        }
    }

    void Start()
    {
        selectedIndex = -1;
        isOpen = false;
    }

    public void OpenRecipesLibraryInteraction()
    {
        if (!IsInteractable)
            return;
        if (isOpen)
            return;
        if (InteractionOccurred != null)
            InteractionOccurred(InteractionType.Open, 0);
    }

    public void CloseRecipesLibraryInteraction()
    {
        if (!IsInteractable)
            return;
        if (!isOpen)
            return;
        if (InteractionOccurred != null)
            InteractionOccurred(InteractionType.Close, 0);
    }

    /// <summary>
    /// direction is cast straight to InteractionType, so 1 means Next and 2 means Prev.
    /// </summary>
    public void BrowseInteraction(int direction)
    {
        if (!IsInteractable)
            return;
        if (InteractionOccurred != null)
            InteractionOccurred((InteractionType)direction, 0);
    }

    public void Open(int openedSlot)
    {
        isOpen = true;
		selectedIndex = -1;
    }

    public void Select(Toggle t)
    {
        if (!IsInteractable)
            return;
        if (t.isOn)
        {
            // Turning a toggle off leaves the earlier selection in place.
            selectedIndex = t.GetComponent<ElementIndex>().index;

        }
    }

    public void ConfirmSelection()
    {
        if (!IsInteractable)
            return;
        if (InteractionOccurred != null)
            InteractionOccurred(RecipesLibraryInteractions.InteractionType.ConfirmSelection, selectedIndex);
    }
}
