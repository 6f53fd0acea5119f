/*
 * Drives a light Animator from gameplay events by tracking a LightState alongside the current
 * PEXFSMState. Assigning ActualState maps the FSM state onto LightState by number and sets the
 * player-interactable animator flag. The event methods act only while the FSM state is
 * InProgressInteractable and only from particular light states; each sets an animator bool or
 * trigger and moves to the next light state. lightSummaryType remembers which summary bool ("p"
 * plus a number) is on, so it can be cleared later, and IsSandsPotionActive marks the sands
 * selection, which changes how summaries and activation behave. Calls that arrive in a state they
 * do not expect are ignored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class GameplayLightMixerController : MonoBehaviour
{
    public Animator lightAnimator;

    //Hardcoded layer index number
    private const int animatorLightLayer = 1;

    //Light logic class reference
    public PEXGameplayInteractions interactions;

    private PEXFSMState currentState;

    /// <summary>
    /// updateCurrentState casts PEXFSMState values into this enum by number, so a state numbered 1
    /// becomes Idle; the order here must stay in step with that enum.
    /// </summary>
    private enum LightState
    {
        WaitingStart = 0,
        Idle = 1,
        WaitOpponent = 2,
        GameOver = 3,
        ProbableRegularPick = 4,
        Explosion = 5,
        ProfessorActive = 6,
        ProfessorUsed = 7,
        PotionCompleting = 8,
        PotionSummary = 9,
        PotionActive = 10,
        PopupOpen = 11,
    }

    private LightState lightState;
    /// <summary>
    /// -1 means no summary bool is set; otherwise it is the number appended to "p".
    /// </summary>
    private int lightSummaryType;
    private int lightActivePotionType;

    public PEXFSMState ActualState
    {
        get { return currentState; }
        set
        {
            // Assigning the same state does nothing, so the animator flag is not rewritten.
            if (currentState != value)
            {
                updateCurrentState(value);
            }
        }
    }

    public string LightStateDescription
    {
        get { return lightState.ToString(); }
    }

    public bool IsSummaryLightState
    {
        // True whenever a summary potion type is recorded, including while sands is selected.
        get { return !(lightSummaryType == -1); }
    }

    public bool IsSandsPotionActive { get; private set; }
    /// <summary>
    /// Read straight from the animator; these are the summary bools PotionSummaryIsActive sets for
    /// potion types 2 and 4.
    /// </summary>
    public bool IsBlindLovePotionActive { get {return lightAnimator.GetBool("p2"); } }
    public bool IsPrismaticJoyPotionActive { get { return lightAnimator.GetBool("p4"); } }

    public bool IsPotionLightStateActive {
        get { return lightState == LightState.PotionActive; }
    }

    void Awake()
    {
        // Starts in WaitingStart for both trackers, with no summary recorded.
        currentState = PEXFSMState.WaitingStart;
        lightState = LightState.WaitingStart;
        lightSummaryType = -1;
        LinkToInteractions();
    }

    public void LinkToInteractions()
    {
    }

    private void updateCurrentState(PEXFSMState next)
    {
        // GameOver is mapped by name and leaves L_interactable_player as it was; every other state
        // maps by number and rewrites that bool.
        if (next != PEXFSMState.GameOver)
        {
            lightState = (LightState)((int)next);
            lightAnimator.SetBool("L_interactable_player", next == PEXFSMState.InProgressInteractable);
            currentState = next;
        }
        else
        {
            lightState = LightState.GameOver;
            currentState = next;
        }
    }

    public void Explosion()
    {
        // After a professor use, an explosion returns the light to Idle; in ProfessorActive
        // nothing fires, and in PotionActive potion_shot fires instead of explode.
        if (lightState == LightState.ProfessorUsed)
        {
            lightState = LightState.Idle;
            lightAnimator.SetTrigger("explode");
        }
        else if(lightState != LightState.ProfessorActive && lightState != LightState.PotionActive)
        {
            lightAnimator.SetTrigger("explode");
        }else if(lightState == LightState.PotionActive)
        {
            lightAnimator.SetTrigger("potion_shot");
        }
    }


    public void ProfessorIsActive(bool isActive)
    {
        // Moves only between Idle and ProfessorActive, so a repeated call with the same value
        // fails the state check and does nothing.
        if (currentState == PEXFSMState.InProgressInteractable)
        {
            if (lightState == LightState.Idle && isActive)
            {
                lightAnimator.SetBool("professor_active", true);
                lightState = LightState.ProfessorActive;
            }
            else if (lightState == LightState.ProfessorActive && !isActive)
            {
                lightAnimator.SetBool("professor_active", false);
                lightState = LightState.Idle;
            }
        }
    }
    public void ProfessorUsed()
    {
        // Allowed only from ProfessorActive; the ProfessorUsed state it sets is turned back to
        // Idle by Explosion.
        if (currentState == PEXFSMState.InProgressInteractable && lightState == LightState.ProfessorActive)
        {
            lightState = LightState.ProfessorUsed;
            StartCoroutine(professorUsedSequence());
        }
    }

    /// <summary>
    /// Fires the trigger, then polls once per frame until light layer 1 reaches Professor_pick, so
    /// professor_active stays true until the pick animation has started.
    /// </summary>
    IEnumerator professorUsedSequence()
    {
        lightAnimator.SetTrigger("professor_used");
        while (lightAnimator.GetCurrentAnimatorStateInfo(animatorLightLayer).shortNameHash != Animator.StringToHash("Professor_pick"))
        {
            yield return null;
        }
        lightAnimator.SetBool("professor_active", false);
    }

    public void IsCompletingPotion(bool completing)
    {
        if (currentState == PEXFSMState.InProgressInteractable)
        {
            // Completion is entered from Idle or PopupOpen and left only to Idle.
            if ((lightState == LightState.Idle || lightState == LightState.PopupOpen) && completing)
            {
                lightAnimator.SetBool("complete_potion", true);
                lightState = LightState.PotionCompleting;
            }
            else if (lightState == LightState.PotionCompleting && !completing)
            {
                lightAnimator.SetBool("complete_potion", false);
                lightState = LightState.Idle;
            }
        }

    }

    public void PotionSummaryIsActive(bool isActive, int potionType = -1)
    {
        
        if (currentState == PEXFSMState.InProgressInteractable)
        {
            // First summary, from Idle or PopupOpen with a type: sets p<type> and records it, and
            // moves to PotionSummary unless sands is selected, in which case the light state stays
            // as it is.
            if ((lightState == LightState.Idle || lightState == LightState.PopupOpen) && isActive && potionType != -1)
            {

                lightAnimator.SetBool("p" + potionType, true);
                lightSummaryType = potionType;
                if (!IsSandsPotionActive)
                {
                    lightState = LightState.PotionSummary;
                }
            }else if (!isActive && IsSandsPotionActive && lightState != LightState.PotionActive)
            {
                // Closing while sands is selected but the light is not in PotionActive clears the
                // recorded bool and p6 and ends sands mode, leaving the light state unchanged.
                lightAnimator.SetBool("p" + lightSummaryType, false);
                IsSandsPotionActive = false;
                lightAnimator.SetBool("p6", IsSandsPotionActive);
                lightSummaryType = -1;
            }
            else if (!isActive && lightSummaryType != -1)
            {
                // Normal close: clears the recorded bool, and returns to Idle only from
                // PotionSummary, so a close while PopupOpen stays PopupOpen.
                lightAnimator.SetBool("p" + lightSummaryType, false);
                lightSummaryType = -1;
                if (lightState == LightState.PotionSummary)
                {
                    lightState = LightState.Idle;
                }
            }
            else if (isActive && IsSandsPotionActive && potionType != -1) {
                // Switching summary during sands keeps p6 on; e.g. recorded 6 and new type 3
                // leaves p6 true, sets p3, and records 3.
                if (lightSummaryType != 6) {
                    lightAnimator.SetBool("p" + lightSummaryType, false);
                }
                lightSummaryType = potionType;
                lightAnimator.SetBool("p" + lightSummaryType, true);
            }else if(isActive && potionType != -1)
            {
                // Switching summary otherwise clears any previous bool and sets the new one
                // without changing the light state.
                if(lightSummaryType != -1)
                {
                    lightAnimator.SetBool("p" + lightSummaryType, false);
                }
                lightSummaryType = potionType;
                lightAnimator.SetBool("p" + lightSummaryType, true);
            }
        }
    }

    /// <summary>
    /// Forces the interactable FSM state and PotionSummary without touching L_interactable_player,
    /// and sets p&lt;pType&gt; without clearing any bool recorded earlier.
    /// </summary>
    public void ReloadToPotionActivationReady (int pType) {
        currentState = PEXFSMState.InProgressInteractable;
        lightState = LightState.PotionSummary;
        lightAnimator.SetBool("p" + pType, true);
        lightSummaryType = pType;
    }

    public void PotionIsActive(bool isActive, int potionType = -1, bool isSands = false)
    {
        if (currentState == PEXFSMState.InProgressInteractable)
        {
            if ((lightState == LightState.PotionSummary || lightState == LightState.PopupOpen) && isActive)
            {
                // While sands is selected, activating a non-sands potion is ignored and state and
                // bools stay as they are.
                if (IsSandsPotionActive && !isSands){//Cannot change potion
                    
                } else {
                    lightAnimator.SetBool("active_potion", true);
                    // sands_selection mirrors isSands, and the same value is stored in
                    // IsSandsPotionActive.
                    lightAnimator.SetBool("sands_selection", isSands);
                    lightState = LightState.PotionActive;
                    IsSandsPotionActive = isSands;
                }


            }
            else if (lightState == LightState.PotionActive && !isActive)
            {
                // Deactivating clears active_potion and p6 and returns to Idle;
                // IsSandsPotionActive and lightSummaryType keep their values.
                lightAnimator.SetBool("active_potion", false);
                lightAnimator.SetBool("p6", false);
                lightState = LightState.Idle;
            }else if(lightState == LightState.PotionActive && isActive && IsSandsPotionActive)
            {
                // A further activation while sands is active turns sands_selection off and stores
                // isSands, e.g. false when the chosen potion is not sands.
                lightAnimator.SetBool("sands_selection", false);//Just one time animation
                IsSandsPotionActive = isSands;
            }

        }
    }

    public void PotionShot()
    {
        // potion_shot fires only in PotionActive.
        if (currentState == PEXFSMState.InProgressInteractable && lightState == LightState.PotionActive)
        {
            lightAnimator.SetTrigger("potion_shot");
        }
    }

    public void PotionPickOut()
    {
        if (currentState == PEXFSMState.InProgressInteractable && lightState == LightState.PotionActive)
        {
            lightAnimator.SetTrigger("potion_pick_out");
            // The light state stays PotionActive after the trigger.
            lightState = LightState.PotionActive;
        }
    }

    public void SetCanRegularPick(bool canRegularPick)
    {
        // Written regardless of FSM or light state.
        lightAnimator.SetBool("can_pick", canRegularPick);
    }

    public void SetPopupOpened(bool opened)
    {
        if (currentState == PEXFSMState.InProgressInteractable)
        {
            // The popup can open only from Idle and closes back to Idle.
            if (lightState == LightState.Idle && opened)
            {
                lightAnimator.SetBool("popup_opened", true);
                lightState = LightState.PopupOpen;
            }
            else if (lightState == LightState.PopupOpen && !opened)
            {
                lightAnimator.SetBool("popup_opened", false);
                lightState = LightState.Idle;
            }
        }
    }
}
