/*
 * Forwards four fixed dispenser states to graphicRef: each parameterless method assigns one
 * DispenserState value, so callers with no arguments can switch the state.
 */
using UnityEngine;

public class DispenserAnimatorCallbacks : MonoBehaviour {

    /// <summary>
    /// Every method dereferences this without a check, so it must be assigned.
    /// </summary>
    public DispenserGraphic graphicRef;

    public void SetDispenserState_Idle() {
        graphicRef.DispenserState = DispenserState.Idle;
    }

    public void SetDispenserState_WaitingRegular() {
        graphicRef.DispenserState = DispenserState.WaitingRegular;
    }

    public void SetDispenserState_ActiveProfessor() {
        graphicRef.DispenserState = DispenserState.ActiveProfessor;
    }

    public void SetDispenserState_ActivePotion() {
        graphicRef.DispenserState = DispenserState.ActivePotion;
    }
}
