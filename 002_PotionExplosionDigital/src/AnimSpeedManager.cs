/*
 * Applies a stored speed to named groups of Animators. SetAnimatorSpeed only records the value; it
 * reaches the Animators when ChangeAnimatorSpeed writes it, as the float parameter named by
 * speedVariableName, to every Animator in the chosen group.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimSpeedManager : MonoBehaviour
{
    [System.Serializable]
    public class AnimatorTuple
    {
        public string groupName;
        public Animator anim;

        public AnimatorTuple(string s, Animator a)
        {
            groupName = s;
            anim = a;
        }
    }

    public string speedVariableName = "speedX";
    public float speedValue = 1f;
    public List<AnimatorTuple> animatorsList = new List<AnimatorTuple>();

    public void SetAnimatorSpeed(float nSpeed)
    {
        speedValue = nSpeed;
    }

    public void ChangeAnimatorSpeed(string groupName)
    {
        foreach (var item in animatorsList)
        {
            // Group names are compared exactly and case-sensitively, and every entry with that
            // name is updated.
            if (item.groupName == groupName)
            {
                item.anim.SetFloat(speedVariableName, speedValue);
            }
        }
    }
}
