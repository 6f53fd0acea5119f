/*
 * Turns a UI object into a drop target for the drag-and-drop system. It registers with DragContext
 * to get an ID, either in Start when autoregister is set or later through Register. It decides
 * through an optional validator whether an element may drop here and scores how close the element
 * landed. When a drop completes, it notifies the OnDropReceived listener and destroys the dropped
 * object.
 */
#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.

using System;
using UnityEngine;

[AddComponentMenu("EvriNo/D&D/DropDestination")]
public class DropDestination : MonoBehaviour
{

	public float destinationZ;
    public float minimumDropDistance;

	public bool autoregister = true;
	public bool isActive = true;
    public System.Func<DropDestination, DroppableElement, bool> DropValidationFunction;
    public System.Action<DropDestination, DroppableElement> OnDropReceived;

    /// <summary>
    /// Holds the value RegisterDestination returned. It stays at the uint default of 0 until Start
    /// or Register runs.
    /// </summary>
    protected uint dropDestinationID;

    public uint DestinationID
    {
        get
        {
            return dropDestinationID;
        }
    }

    void Start()
	{
		if (autoregister)
		{
			dropDestinationID = DragContext.Instance.RegisterDestination(this);
		}
	}

    /// <summary>
    /// Meant for destinations with autoregister off. Each call asks DragContext to register again
    /// and keeps the newest ID.
    /// </summary>
    public uint Register()
    {
        dropDestinationID = DragContext.Instance.RegisterDestination(this);
        return dropDestinationID;
    }

	public virtual bool AcceptDrop(DroppableElement possibleDrop)
	{
        // With no validator set, every element is accepted.
        if (DropValidationFunction != null)
        {
            return DropValidationFunction(this, possibleDrop);
        }

        return true;
	}

    /// <summary>
    /// Scores how well a dropped element fits this destination. Inside the rect always wins with
    /// 1000; otherwise a score falling with distance (1 at the centre) is returned when it is within minimumDropDistance, and 0
    /// means not eligible.
    /// </summary>
    public virtual float AcceptanceRatio(DroppableElement possibleDrop)
    {
        bool inDropArea = RectTransformUtility.RectangleContainsScreenPoint(base.transform as RectTransform, possibleDrop.transform.position);
        if (inDropArea)
        {
            return 1000;
        }
        // Worked example: with minimumDropDistance 5, an element 3 units away scores 1/(1+3) =
        // 0.25 and one 6 units away scores 0. Any hit inside the rect outranks every distance
        // score.
        float dist = Vector3.Distance(possibleDrop.transform.position, base.transform.position);
        if (dist <= minimumDropDistance)
        {
            return 1f / (1f + dist);
        }
        else
        {
            return 0;
        }
    }

    public virtual void DropReceived(DroppableElement receivedDrop)
    {
        if (this.OnDropReceived != null)
        {
            this.OnDropReceived(this, receivedDrop);
        }
        // Destroy takes effect at the end of the frame, so OnDropReceived listeners can still read
        // the element during the callback.
        Destroy(receivedDrop.gameObject);
    }
}
