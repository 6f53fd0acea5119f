/*
 * Forwards a close request from the profile details view to CloseInteractionOccurred, but only
 * when IsInteractable is true and a handler is attached.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class PlayerProfileDetailsInteractions : MonoBehaviour, IPEXInteractable
{
    public Action CloseInteractionOccurred;

    public bool IsInteractable { get; set; }

    public void CloseDetails()
    {
        if (CloseInteractionOccurred != null && IsInteractable)
            CloseInteractionOccurred();
    }
}
