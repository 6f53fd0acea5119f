/*
 * Reports the summary panel's close action and potion activation requests through callbacks. Close
 * is gated by IsInteractable, but OnActivatePotion ignores that flag and passes the note's Index
 * and Content whenever a handler is attached.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class PotionActivationSummaryInteractions : MonoBehaviour, IPEXInteractable
{
    public enum Interaction
    {
        Open, Close
    }

    public Action<Interaction> InteractionOccurred;
    public Action<int, RectTransform> ActivatePotionInteractionOccurred;

    public bool IsInteractable { get; set; }

    public void OnClose()
    {
        if (InteractionOccurred != null && IsInteractable)
            InteractionOccurred(Interaction.Close);
    }

    public void OnActivatePotion(PotionSummaryNoteGraphic note)
    {
        if (ActivatePotionInteractionOccurred != null)
            ActivatePotionInteractionOccurred(note.Index, note.Content);
    }
}
