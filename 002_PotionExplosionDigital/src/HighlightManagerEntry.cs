/*
 * Forwards group highlight on and off calls by tag to the HighlightManager in managerRef, which
 * must be assigned.
 */
using UnityEngine;

public class HighlightManagerEntry : MonoBehaviour
{
    public HighlightManager managerRef;

    public void TurnOnHighlights(int groupId)
    {
        managerRef.SetGroupHighlightEnabled(true, groupId);
    }

    public void TurnOfHighlights(int groupId)
    {
        managerRef.SetGroupHighlightEnabled(false, groupId);
    }
}
