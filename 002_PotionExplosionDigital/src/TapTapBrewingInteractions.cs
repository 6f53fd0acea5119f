using UnityEngine;
using System;

/*
Once activated by:
-		ele tab --> mortar
-		  mortar tab --> mortar
-		flask tab --> flask
-		  flask tab --> flask
resolution is performed on the corresponding tap event or release on invalid slots

using this schema, with less interactions per event and more contextual rulez

I. Eleposo active, storage eventId (1)
II. Flask active, slot (2)
*/
public class TapTapBrewingInteractions : IPEXInteractable
{
	/// <summary>
	/// The numeric values are passed to listeners and validators as the source type: 0 for a
	/// storage, 1 for a flask.
	/// </summary>
	enum InteractionState
	{
        StorageActive = 0,
    	FlaskActive = 1,
    	Idle = 99
	}
    
    public enum InteractionType
    {
        Cancelled = 0,  //Deactivated
        Activated = 1,  //Active
        CompletedBrew = 2, //Valid interaction, action during the battle
        CompletedAlt = 3,  //Valid interaction, activation/deactivation
        Rejected = 4    //Invalid interaction, action during the battle
    }
    
    /// <summary>
    /// Stands for no active element; activeElementIndex is NONE exactly when iState is Idle.
    /// </summary>
    private const int NONE = -1;

    private bool interactionEnabled;
    public Action<InteractionType, int, int, int> InteractionOccurred; //iType, ActiveElement, Element, intType = { 0: Cancel, 1: Activate, 2: CompleteBrewing, 3: CompleteAlt }
    public Action<InteractionType, PrismaticInteractionResults> PrismaticInteractionOccurred;

    /// <summary>
    /// Called as (source type, index) with the numeric value of StorageActive or FlaskActive; taps
    /// only take effect while this is set.
    /// </summary>
    public Func<int, int, bool> InteractionActivationValidation; //int source type (potion/storage), int index of the interacting element, returns true if the interaction will activate the tap brewing
    
    private InteractionState iState;
    private int activeElementIndex;

    public struct PrismaticInteractionResults
    {
        public int potionSlot;
        public int recipeSlot;
        public int flaskSlotIndex;
    }

    public bool IsPrismatic { get; private set; }
    
    /// <summary>
    /// Has no MonoBehaviour lifecycle; the handlers are subscribed here and never removed.
    /// </summary>
    public TapTapBrewingInteractions(StoragesInteractions sInteractions, BrewingTableInteractions bInteractions, FlaskInteractions fInteractions)
    {
        iState = InteractionState.Idle;
        activeElementIndex = NONE;
        sInteractions.InteractionOccurred += storageInteractionOccurred;
        bInteractions.InteractionOccurred += brewingTableInteractionOccurred;
        fInteractions.InteractionOccurred += flaskInteractionOccurred;
    }
    
    public bool IsIdle
    {
        get
        {
            return iState == InteractionState.Idle;
        }
    }

    public bool IsFlaskActive
    {
        get
        {
            return iState == InteractionState.FlaskActive;
        }
    }

    public bool IsStorageActive
    {
        get
        {
            return iState == InteractionState.StorageActive;
        }
    }
    
    public bool IsInteractable
    {
        get
        {
            return interactionEnabled;
        }
        set
        {   
            //if the interaction is disabled from outside, the current interaction should be cancelled!
            if (!value && interactionEnabled && iState != InteractionState.Idle)
                ExternalInteractionOccurred();
            interactionEnabled = value;
        }
    }

    public int CurrentActiveElementIndex { get { return activeElementIndex; } }
    
    public void SetPrismaticActive(PrismaticBrewResolutionInteractions prismaticInteractions, bool active)
    {
        IsPrismatic = active;
        // Each call with true adds another subscription, so two in a row make one tap deliver
        // twice.
        if (active)
            prismaticInteractions.TapInteractionOccurred += prismaticInteractionOccurred;
        else
            prismaticInteractions.TapInteractionOccurred -= prismaticInteractionOccurred;
    }

    private void prismaticInteractionOccurred(int potionSlot, int recipeSlot, int replacedIngredient)
    {
        // Prismatic taps only complete while a flask is active; flaskSlotIndex is that flask.
        if (iState == InteractionState.FlaskActive && IsPrismatic)
            PrismaticInteractionOccurred(InteractionType.CompletedBrew, new PrismaticInteractionResults() { potionSlot = potionSlot, recipeSlot = recipeSlot, flaskSlotIndex = activeElementIndex });
    }
    
    private void storageInteractionOccurred(StoragesInteractions.InteractionType iType, int storageIndex, int elementIndex)
    {
        if (iType == StoragesInteractions.InteractionType.Tap && InteractionActivationValidation != null)
        {
            if (iState == InteractionState.FlaskActive)//flask active -> play element
            {
                // A storage tap while a flask is active completes without resetting the state, so
                // the flask stays active.
                InteractionOccurred(InteractionType.CompletedAlt, (int)iState, activeElementIndex, storageIndex);
            }
            else if (activeElementIndex == NONE && iState == InteractionState.Idle && InteractionActivationValidation((int)InteractionState.StorageActive, storageIndex))//no active element & idle -> enable element
            {
                activeElementIndex = storageIndex;
                iState = InteractionState.StorageActive;

                if(InteractionOccurred != null)
                    InteractionOccurred(InteractionType.Activated, (int)iState, activeElementIndex, -1);
            }
            else if (iState == InteractionState.StorageActive)      //toggle element activation & back to idle
            {
                if (storageIndex == activeElementIndex)//toggle off
                {
                    if(InteractionOccurred != null)
                        InteractionOccurred(InteractionType.Cancelled, (int)iState, activeElementIndex, -1);
                    activeElementIndex = NONE;
                    iState = InteractionState.Idle;
                }
                else if (InteractionOccurred != null && InteractionActivationValidation((int)InteractionState.StorageActive, storageIndex))
                {
                    InteractionOccurred(InteractionType.Cancelled, (int)iState, activeElementIndex, -1);
                    activeElementIndex = storageIndex;
                    InteractionOccurred(InteractionType.Activated, (int)iState, activeElementIndex, -1);
                }
                else
                    CancelInteraction();
            }
            else
            {
                if(InteractionOccurred != null)
                    InteractionOccurred(InteractionType.Cancelled, (int)iState, activeElementIndex, -1);
                iState = InteractionState.Idle;
                activeElementIndex = NONE;
            }
        }
        else if(iType == StoragesInteractions.InteractionType.DropReceived && iState != InteractionState.Idle)
            CancelInteraction();
    }
    
    private void brewingTableInteractionOccurred(BrewingTableInteractions.InteractionType iType, int tableSlotIndex, int receivedElementSourceIndex, int receivedElementIndex)
    {
        if (iType == BrewingTableInteractions.InteractionType.Tap)
        {
            // Tapping a table slot completes a brew from whichever element is active; with nothing
            // active the tap is reported as Rejected with the table slot index.
            if (activeElementIndex != NONE && iState != InteractionState.Idle && InteractionOccurred != null)
                InteractionOccurred(InteractionType.CompletedBrew, (int)iState, activeElementIndex, tableSlotIndex);
            else if (InteractionOccurred != null)
                InteractionOccurred(InteractionType.Rejected, (int)iState, tableSlotIndex, -1);
        }
        else if (iType == BrewingTableInteractions.InteractionType.DropReceived || iType == BrewingTableInteractions.InteractionType.Released)
        {//invalid interaction, always invalid since the activation process is interrupted, the interaction should move it to a valid position!
            if (iState != InteractionState.Idle)
                CancelInteraction();
        }
    }

    private void flaskInteractionOccurred(FlaskInteractions.InteractionType iType, int flaskSlotIndex, int interactedElement)
    {
        if (iType == FlaskInteractions.InteractionType.Tap && InteractionActivationValidation != null)
        {
            // Like the storage case, this completes and leaves the storage active.
            if (iState == InteractionState.StorageActive)//storage active -> play element into the flask
                InteractionOccurred(InteractionType.CompletedAlt, (int)iState, activeElementIndex, flaskSlotIndex);
            else if (activeElementIndex == NONE && iState == InteractionState.Idle && InteractionActivationValidation((int)InteractionState.FlaskActive, flaskSlotIndex))//no active element & idle -> enable element
            {
                activeElementIndex = flaskSlotIndex;
                iState = InteractionState.FlaskActive;

                if (InteractionOccurred != null)
                    InteractionOccurred(InteractionType.Activated, (int)iState, activeElementIndex, -1);
            }
            else if (iState == InteractionState.FlaskActive)//same as above!
            {//toggle eIndex activation
                if (flaskSlotIndex == activeElementIndex)//toggle off
                    CancelInteraction();
                else if (InteractionOccurred != null && InteractionActivationValidation((int)InteractionState.FlaskActive, flaskSlotIndex))
                {
                    InteractionOccurred(InteractionType.Cancelled, (int)iState, activeElementIndex, -1);
                    activeElementIndex = flaskSlotIndex;
                    InteractionOccurred(InteractionType.Activated, (int)iState, activeElementIndex, -1);
                }
                else
                    CancelInteraction();
            }
            else
            {
                if (InteractionOccurred != null)
                    InteractionOccurred(InteractionType.Cancelled, (int)iState, activeElementIndex, -1);
                iState = InteractionState.Idle;
                activeElementIndex = NONE;
            }
        }
        else if (iType == FlaskInteractions.InteractionType.Stock || iType == FlaskInteractions.InteractionType.Released)
        {//invalid interaction, always invalid since the activation process is interrupted, the interaction should move it to a valid position!
            if (iState != InteractionState.Idle)
                CancelInteraction();
        }
    }

    private void CancelInteraction()
    {
        if (InteractionOccurred != null)
            InteractionOccurred(InteractionType.Cancelled, (int)iState, activeElementIndex, -1);
        activeElementIndex = NONE;
        iState = InteractionState.Idle;
    }

    /// <summary>
    /// Runs the cancel only when an element is active, so calling it while idle raises nothing.
    /// </summary>
    public void ExternalInteractionOccurred()
    {
        //invalid interaction, always invalid since the activation process is blocked
        if (iState != InteractionState.Idle && activeElementIndex != NONE)
            CancelInteraction();
    }

    //time based effect, the damage completes while the source element is active and makes the battle ends
    public void UpdateInteractionState(Func<int, int, bool> revalidationFunction = null)
    {
        if (iState != InteractionState.Idle)
        {
            if (revalidationFunction == null)
                revalidationFunction = InteractionActivationValidation;

            // With no function passed and no validation assigned, this throws on a null delegate.
            if (!revalidationFunction((int)iState, activeElementIndex))
            {
                CancelInteraction();
            }
        }
    }
}
