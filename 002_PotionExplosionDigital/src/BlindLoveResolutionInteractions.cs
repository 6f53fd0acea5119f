/*
 * Forwards selection requests from each registered flask slot graphic to the single
 * InteractionOccurred event, passing the slot index unchanged.
 */
using System;
using UnityEngine;

public class BlindLoveResolutionInteractions : MonoBehaviour
{
    public Action<int> InteractionOccurred;

    void Start()
    {
    }

    public void RegisterSlot(BlindLoveResolutionFlaskSlotGraphic slot)
    {
        slot.SelectionRequest += flaskDescriptionSelected;
    }

    private void flaskDescriptionSelected(int slotIndex)
    {
        if (InteractionOccurred != null)
            InteractionOccurred(slotIndex);
    }
}
