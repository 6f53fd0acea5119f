/*
 * Relays open and close requests for a player profile, identified by its index, to the matching
 * callback. Each request is dropped when IsInteractable is false or no handler is attached.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class PlayerProfilesInteractions : MonoBehaviour, IPEXInteractable
{
    public Action<int> OpenInteractionOccurred;
    public Action<int> CloseInteractionOccurred;

    public bool IsInteractable { get; set; }

    public void OpenDetails(int profileIndex)
    {
        if (OpenInteractionOccurred != null && IsInteractable)
            OpenInteractionOccurred(profileIndex);
    }

    public void CloseDetails(int profileIndex)
    {
        if (CloseInteractionOccurred != null && IsInteractable)
            CloseInteractionOccurred(profileIndex);
    }
}
