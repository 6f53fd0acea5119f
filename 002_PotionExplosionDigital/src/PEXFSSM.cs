using System;
using UnityEngine;

/// <summary>
/// Flow state subsystem
/// It is responsible to handle sequencing between the UI states.
/// </summary>

public abstract class PEXFSSM : MonoBehaviour  {

    public Animator flow;

    /// <summary>
    /// Subclasses raise Exit with a condition code when their flow ends.
    /// </summary>
    public Action<int> Exit;
    public abstract void Enter(int enterCondition);

    public virtual void ForceExit(int forcedExitCondition)
    {
       
    }
}
