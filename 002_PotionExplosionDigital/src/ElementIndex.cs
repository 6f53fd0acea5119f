/*
 * Attaches an editable integer index to a GameObject.
 */
using UnityEngine;

public class ElementIndex : MonoBehaviour
{
    public int index;
}
