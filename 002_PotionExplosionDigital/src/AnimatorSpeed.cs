/*
 * Exposes an editable speed value on an Animator's GameObject.
 */
using UnityEngine;

public class AnimatorSpeed : MonoBehaviour
{
    public float speed = 1;

    private void Update()
    {
        Animator anim = GetComponent<Animator>();
    }
}
