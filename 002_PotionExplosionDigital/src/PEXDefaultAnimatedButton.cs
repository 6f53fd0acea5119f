/*
 * Serializable pair of an Animator and an entry side; ApplyEntryAnimation fires the trigger at the
 * side's enum index, so east fires "inOut_dx".
 */
using System;
using UnityEngine;

[Serializable]
public class PEXDefaultAnimatedButton {
    public enum EntryDirection { north, east, south, west }
    public static readonly String[] ButtonDefaultEntryToken = new String[] { "inOut_top", "inOut_dx", "inOut_bottom", "inOut_sx" };

    public Animator anima;
    public EntryDirection entryDirection;

    public void ApplyEntryAnimation() {
        anima.SetTrigger(ButtonDefaultEntryToken[(int)entryDirection]);
    }
}
