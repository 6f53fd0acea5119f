/*
 * Coordinates one drag at a time across a list of drop destinations. Destinations register and get
 * a numeric id, and the list is kept ordered by destinationZ. StartDrag records the dragged
 * element and its source and moves it under the context transform. EndCurrentDrag elects the
 * active destination with the highest acceptance ratio, delivers the drop or cancels it through
 * the source, and always clears the active drag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu("EvriNo/D&D/DragContext")]
public class DragContext : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so if several instances exist, the one that woke last is the one returned.
    /// </summary>
    static DragContext _instance;

    public static DragContext Instance {
        get { return _instance; }
    }

    public RectTransform context;

    void Awake() {
        _instance = this;
        contextActiveTarget = null;
        activeTargetSource = null;
        destinations = new List<DropDestination>();
        if (context == null) {
            context = GetComponent<RectTransform>();
        }
    }

    uint dropCounter;
    List<DropDestination> destinations;
    DroppableElement contextActiveTarget;
    IDragSource activeTargetSource;

    public uint RegisterDestination(DropDestination dest) {
        destinations.Add(dest);
        // The list is sorted in descending order of destinationZ. When acceptance ratios tie,
        // CheckCurrentLandingTarget keeps the first one found, which is the one with the higher Z.
        destinations.Sort((d1, d2) => -1 * d1.destinationZ.CompareTo(d2.destinationZ));
        // Returned ids start at 1, grow by one per registration and are never reused.
        return ++dropCounter;
    }

    public bool DeregisterDestination(uint destId) {
        // Removes only the first destination whose DestinationID matches and returns false if none
        // does.
        for (int i = 0; i < destinations.Count; i++) {
            if (destinations[i].DestinationID == destId) {
                destinations.RemoveAt(i);
                return true;
            }
        }

        return false;
    }

    public bool StartDrag(DroppableElement element, IDragSource source = null) {
        // Refused when the element is null or a drag is already active; only EndCurrentDrag clears
        // the active drag.
        if (contextActiveTarget == null && element != null) {
            contextActiveTarget = element;
            activeTargetSource = source;

            var drag = contextActiveTarget.GetComponent<RectTransform>();
            drag.SetParent(context);
            return true; // allow change target
        }

        return false; // dissallow change target
    }

    public void EndCurrentDrag() {
        if (contextActiveTarget == null) {
            return;
        }

        DropDestination target = CheckCurrentLandingTarget();

        if (target != null) {
            //normal behaviour, target is elected and receives drop
            if (activeTargetSource != null) {
                // With a source, the destination gets the drop only when the source reports
                // Succeeded; a Cancelled or Unfinished result drops it without delivery.
                if (activeTargetSource.DragEnded(contextActiveTarget) ==
                    IDragSource.DragEndResult.Succeeded) {
                    target.DropReceived(contextActiveTarget);
                }
            } else {
                target.DropReceived(contextActiveTarget);
            }
        } else {
            // no target elected, drop cancelled
            if (activeTargetSource != null) {
                activeTargetSource.OnDragCanceled(contextActiveTarget);
            } //else just ignore
        }

        // Cleared on every path so that the next StartDrag can succeed.
        contextActiveTarget = null;
    }

    public DropDestination CheckCurrentLandingTarget() {
        float acceptRatio = 0.0f;
        DropDestination target = null;

        foreach (DropDestination dropDest in destinations) {
            if (dropDest.isActive && dropDest.AcceptDrop(contextActiveTarget)) {
                //check for better ratio than current
                float currentRatio = dropDest.AcceptanceRatio(contextActiveTarget);
                // Strict comparison starting from 0: ratios 0.3 and 0.7 elect the 0.7 destination,
                // and a destination scoring 0 or less is never chosen, which leads to a cancel.
                if (currentRatio > acceptRatio) {
                    acceptRatio = currentRatio;
                    target = dropDest;
                }
            }
        }

        return target;
    }

    public DropDestination[] ValidLandingTargetList(DroppableElement droppableElement = null) {
        // With no argument, the element currently being dragged is tested.
        if (droppableElement == null) {
            droppableElement = contextActiveTarget;
        }

        List<DropDestination> res = new List<DropDestination>();

        foreach (DropDestination dropDest in destinations) {
            if (dropDest.isActive && dropDest.AcceptDrop(droppableElement)) {
                res.Add(dropDest);
            }
        }

        return res.ToArray();
    }
}
