/*
 * Turns calls to the four OnMark methods into C# events and passes each argument on unchanged, so
 * listeners can subscribe in code. With no subscribers a call does nothing.
 */
using System;
using UnityEngine;

public class AnimationCallbackListener : MonoBehaviour
{
    public int Index { get; set; }

    public event Action MarkOccurred;
    public event Action<int> MarkIntOccurred;
    public event Action<float> MarkFloatOccurred;
    public event Action<string> MarkStringOccurred;

    public void OnMark()
    {
        MarkOccurred?.Invoke();
    }
    public void OnMarkInt(int markArg)
    {
        MarkIntOccurred?.Invoke(markArg);
    }
    public void OnMarkFloat(float markArg)
    {
        MarkFloatOccurred?.Invoke(markArg);
    }
    public void OnMarkString(string markArg)
    {
        MarkStringOccurred?.Invoke(markArg);
    }
}
