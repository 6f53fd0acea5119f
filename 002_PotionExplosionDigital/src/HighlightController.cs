/*
 * Broadcasts highlight requests without acting on them. The Turn methods raise
 * UpdateHighlightsOccurred with On or Off and a group name, and UpdateHighlights raises a mark
 * string that HighlightManager re-raises.
 */
using System;
using UnityEngine;

public class HighlightController : MonoBehaviour
{
    public enum State
    {
        Off, On
    }

    public event Action<State, string> UpdateHighlightsOccurred;
    public event Action<string> UpdateHighlightsMarkOccurred;

    public void TurnOnHighlights(string groupName)
    {
        UpdateHighlightsOccurred?.Invoke(State.On, groupName);
    }

    public void TurnOffHighlights(string groupName)
    {
        UpdateHighlightsOccurred?.Invoke(State.Off, groupName);
    }

    public void UpdateHighlights(string mark)
    {
        UpdateHighlightsMarkOccurred?.Invoke(mark);
    }
}
