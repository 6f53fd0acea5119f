/*
 * A DroppableElement that keeps a reference to the RectTransform of its ingredient instance.
 */
using UnityEngine;
using PotionExplosionDigital.Rules;
using PEX.Extentions;

public class DraggableIngredient : DroppableElement 
{
    public RectTransform ingredientInstance;
}
