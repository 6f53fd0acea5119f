/*
 * Drop destination that hands scoring and drop handling to delegates. It falls back to the base
 * distance score only when UseDefaultAcceptanceRatio is set, and otherwise scores 0 when no
 * scoring delegate is given.
 */
using System;
using UnityEngine;

[AddComponentMenu("EvriNo/D&D/DropDestinationProxy")]
public class DropDestinationProxy : DropDestination
{
    /// <summary>
    /// This field is separate from the inherited two-argument OnDropReceived, and only this one is
    /// raised here.
    /// </summary>
    public Action<DroppableElement> OnDropReceived;
    public Func<DroppableElement, float> OnAcceptanceRatioRequired;

    public bool UseDefaultAcceptanceRatio { get; set; }

    public override float AcceptanceRatio(DroppableElement possibleDrop)
    {
        if (this.UseDefaultAcceptanceRatio)
        {
            return base.AcceptanceRatio(possibleDrop);
        }

        if (OnAcceptanceRatioRequired != null)
        {
            return OnAcceptanceRatioRequired(possibleDrop);
        }

        return 0;
    }

    /// <summary>
    /// Does not call the base method, so the dropped element is not destroyed here and stays the
    /// listener's to handle.
    /// </summary>
    public override void DropReceived(DroppableElement receivedDrop)
    {
        if (OnDropReceived != null)
        {
            OnDropReceived(receivedDrop);
        }
    }
}
