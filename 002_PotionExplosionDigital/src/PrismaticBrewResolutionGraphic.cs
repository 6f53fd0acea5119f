/*
 * Runs the prismatic brew resolution panel. ConfigurePotions must be called first: it passes the
 * completion data to the interactions component and stores the table, flask, map and spline
 * references that the other methods read. Each interaction queues a pour on the flask, then a
 * coroutine plays the flask pour preview, a spline from the flask slot to the potion slot, and the
 * table's brew preview before invoking the callback.
 */
using System;
using System.Collections;
using UnityEngine;

public class PrismaticBrewResolutionGraphic : MonoBehaviour
{
    public RectTransform secondPotionDropArea;
    public PrismaticBrewResolutionInteractions interactions;

    GraphicRefs graphic;

    /// <summary>
    /// Uses activeSelf, so this follows Show and Hide even while a parent object is inactive.
    /// </summary>
    public bool IsVisible
    {
        get {  return gameObject.activeSelf; }
    }
    public void ConfigurePotions(int[][,] potionsCompletion, BrewingTableGraphic bTableGraphicRef, FlaskGraphic flaskGraphicRef, FlaskGraphicMap flaskMap, IngredientSplineBuilder splineBuilder)
    {
        interactions.ConfigureInteractions(potionsCompletion);

        graphic = new GraphicRefs()
        {
            table = bTableGraphicRef,
            flask = flaskGraphicRef,
            flaskMap = flaskMap,
            splineBuilder = splineBuilder,
        };
    }
    public void OnInteractionoccurred(int potionSlotIndex, int replacedIngredient, int flaskIngredient, int flaskSlotIndex, Action animationEndCallback)
    {
        graphic.flask.QueuePrismaticPour(flaskIngredient);
        StartCoroutine(brewPrismaticPreview(potionSlotIndex, replacedIngredient, flaskIngredient, flaskSlotIndex, animationEndCallback));
    }

    IEnumerator brewPrismaticPreview(int potionSlotIndex,int replacedIngredient, int flaskIngredient, int flaskSlotIndex, Action animationEndCallback)
    {
        // A slot index of -1 means none was given, so the map's Restore interaction is tried first
        // and the flask's pushed slot is the fallback.
        if (flaskSlotIndex == -1 && graphic.flaskMap != null)
        {
            flaskSlotIndex = graphic.flaskMap.CheckInteraction(FlaskGraphicMap.Interaction.Restore);
        }
        if (flaskSlotIndex == -1)
        {
            flaskSlotIndex = graphic.flask.GetPushedSlotIndex();
        }
        // This draggable instance is the item that FlaskBrew moves along the spline.
        var dragItem = graphic.flask.slots[flaskSlotIndex].DraggableIngredientInstance(false);
        // Each yield on StartCoroutine waits for that animation to finish, so the steps run in
        // order and the callback fires last.
        yield return StartCoroutine(graphic.flask.PourIngredientPreview(flaskIngredient, flaskSlotIndex));
        yield return StartCoroutine(graphic.splineBuilder.FlaskBrew(graphic.flask.slots[flaskSlotIndex].splineDrawStart, graphic.table.slots[potionSlotIndex].transform.position, dragItem, null));
        // The table previews one unit of the replaced ingredient, not the flask ingredient.
        yield return StartCoroutine(graphic.table.BrewPotionPreview(new BrewIterationGraphic()
        {
            brewSource = 1,
            brewingSlot = potionSlotIndex,
            pouredIngredient = replacedIngredient,
            pouredQuantity = 1
        }));
        animationEndCallback?.Invoke();
    }

    public void Hide()
    {
        interactions.DisableInteractions();
        gameObject.SetActive(false);
    }
    public void Show()
    {
        gameObject.SetActive(true);
    }
    public void SetGlowOnRecipeLabelEnabled(int potionSlot, int labelIndex, bool enabled)
    {
        graphic.table.slots[potionSlot].SetGlowOnRecipeLabelEnabled(labelIndex, enabled);
    }

    struct GraphicRefs
    {
        public BrewingTableGraphic table;
        public FlaskGraphic flask;
        public FlaskGraphicMap flaskMap;
        public IngredientSplineBuilder splineBuilder;
    }
}
