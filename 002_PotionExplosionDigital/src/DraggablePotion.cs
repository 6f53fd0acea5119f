/*
 * A DroppableElement holding two RectTransforms: the potion graphic and its hook.
 */
using UnityEngine;

public class DraggablePotion : DroppableElement 
{
    public RectTransform potionGraphic;
    public RectTransform potionHook;
}
