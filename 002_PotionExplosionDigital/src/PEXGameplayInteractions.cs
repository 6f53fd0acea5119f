/*
 * Routes pointer and UI input from the board's interactable pieces into gameplay callbacks, and
 * keeps the board's highlights and enabled state in step with it. LinkInteractionsToGraphic must
 * be called once, before anything else. It creates the internal button guards and the tap-tap
 * helper, then subscribes lambdas to every child component. Each lambda checks the shared
 * InteractionSemaphore and the graphic state, updates highlights, and raises one of the public
 * callbacks. InteractionEnabled, SetInteractionEnabledOnElement and the potion activation methods
 * then switch groups of elements on or off. The ignorePotionResolutionInteraction counter is
 * shared by both prismatic resolution paths and holds back NotifyInteractionResolvePotion while
 * their animations run.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Class that acts a module for the gameplay interactions with mouse events on all the interactable objects in a graphic instance.
/// All the elements that require special treatment are handled by having a dedicated class to breakdown the interactions in a more
/// granular manner. The rest of the interactions are handled though simple ugui System.Action events.
/// </summary>
[AddComponentMenu("PEX/Core/PEXGameplayInteractions")]
public class PEXGameplayInteractions : MonoBehaviour
{
    /// <summary>
    /// Raised through notifyMainInteraction with the element that was used.
    /// LinkInteractionsToGraphic adds its own handler here to reset tap-tap selection. This is a
    /// plain delegate field, so assigning it with = instead of += would drop that handler.
    /// </summary>
    public System.Action<PEXGameplayInteractions.InteractableElements> InteractionOccurred;

    /// <summary>
    /// Fires when a potion activation is requested, either from the potion summary or by completing a drag from a depot slot.
    /// </summary>
    public System.Action<int> ActivatePotionInteractionOccurred;

    /// <summary>
    /// Raised only after the resolution graphic's completion callback runs. The arguments are the
    /// potion slot, the replaced ingredient, the dropped or flask-used ingredient and the source
    /// flask slot.
    /// </summary>
    public event System.Action<int, int, int, int> PrismaticBrewResolutionInteractionOccurred;

    /// <summary>
    /// Carries the exitCondition passed to NotifyInteractionExitGame, unchanged.
    /// </summary>
    [HideInInspector]
    public System.Action<int> ExitGameInteractionOccurred;

    /// <summary>
    /// LinkInteractionsToGraphic subscribes its own toggle handler here, so external subscribers
    /// run alongside it, not instead of it.
    /// </summary>
    [HideInInspector]
    public System.Action ProfessorInteractionOccurred;

    /// <summary>
    /// Raised by NotifyInteractionEndTurn only when the end-turn guard is on and no animation is in
    /// play.
    /// </summary>
    [HideInInspector]
    public System.Action EndTurnInteractionOccurred;

    /// <summary>
    /// Suppressed while ignorePotionResolutionInteraction is above zero.
    /// </summary>
    [HideInInspector]
    public System.Action ResolvePotionInteractionOccurred;

    /// <summary>
    /// Receives the library slot index when the recipes library reports ConfirmSelection.
    /// </summary>
    [HideInInspector]
    public System.Action<int> RecipeSelectInteractionOccurred;

    /// <summary>
    /// Raised by NotifyInteractionAutofill only when its guard is on and no animation is in play.
    /// </summary>
    [HideInInspector]
    public System.Action PerformAutofillInteractionOccurred;

    /// <summary>
    /// Stock and Restore are forwarded only after they were enqueued on the graphic. A Stock that
    /// duplicates a queued one, or arrives while the opposite category is in play, is never
    /// forwarded. Other types are passed through as long as prismatic mode is off.
    /// </summary>
    [HideInInspector]
    public System.Action<FlaskInteractions.InteractionType, int, int> FlaskInteractionOccurred;

    /// <summary>
    /// Arguments are source type (0 storage, 1 flask), the ingredient actually brewed, and the
    /// destination brewing table slot.
    /// </summary>
    [HideInInspector]
    public System.Action<int, int, int> BrewInteractionOccurred;

    /// <summary>
    /// Arguments are source type, source slot and destination slot, as received from tap-tap, after
    /// the matching stock or restore was enqueued.
    /// </summary>
    [HideInInspector]
    public System.Action<int, int, int> ManipulationInteractionOccurred;

    /// <summary>
    /// Maps a depot potion type to its activation rule. When left null, depot taps and drags both
    /// behave as PotionActivationCondition.CantActivate.
    /// </summary>
    public System.Func<int, PotionActivationCondition> CanActivatePotion { get; set; }

    /// <summary>
    /// NotifyInteractionProfessor invokes this without a null check, so it has to be assigned
    /// before that method runs.
    /// </summary>
    public System.Func<bool> CanActivateProfessor { get; set; }

    /// <summary>
    /// Consulted only for a completed tap-tap brew, and only when BrewInteractionOccurred has a
    /// subscriber.
    /// </summary>
    public System.Func<bool> CanBrew { get; set; }

    /// <summary>
    /// If provided the interactions will be available only when the function will return <b>true</b>
    /// </summary>
    public System.Func<bool> TutorialInhibitor;
    /// <summary>
    /// These components are expected to be assigned in the inspector. Both
    /// LinkInteractionsToGraphic and the InteractionEnabled setter dereference them directly.
    /// </summary>
    public DispenserInteractions dispenserInteractions;
    public BrewingTableInteractions brewingTableInteractions;
    public DepotInteractions depotInteractions;
    public FlaskInteractions flaskInteractions;
    public StoragesInteractions storagesInteractions;
    public PotionActivationSummaryInteractions potionSummary;
    public RecipesLibraryInteractions recipesLibraryInteractions;
    public PlayerProfilesInteractions profilesInteractions;
    public PlayerProfileDetailsInteractions profileDetailsInteractions;
    /// <summary>
    /// Drop target that only becomes active while a depot potion drag is in progress.
    /// </summary>
    public DropDestination dragPotionActivationLanding;

    //sections
    public PrismaticBrewResolutionInteractions prismaticBrewResolutionInteractions;
    public BlindLoveResolutionInteractions blindLoveInteractions;

    //fake interaction elements
    private TapTapBrewingInteractions tapTapBrew;
    /// <summary>
    /// Plain flags standing in for buttons that have no component of their own. The Notify methods
    /// read them before acting, and LinkInteractionsToGraphic creates them.
    /// </summary>
    private ButtonInteractionGuard professorInteractions;
    private ButtonInteractionGuard autofillInteractions;
    private ButtonInteractionGuard endTurnInteractions;
    private ButtonInteractionGuard brewingTableSmallSummaryInteractions;
    /// <summary>
    /// Wraps the peek Toggle so that its state is the Toggle's own interactable flag.
    /// </summary>
    private RecipesLibraryPeekButtonInteractionGuard recipesLibraryPeekInteractions;

    /// <summary>
    /// Holds the last value given to InteractionEnabled. Individual elements can later diverge from
    /// it through SetInteractionEnabledOnElement or the potion activation methods.
    /// </summary>
    private bool mainInteractionEnabled;

    /// <summary>
    /// Enable or disable input on all the interactable elements.
    /// </summary>
    public bool InteractionEnabled
    {
        get
        {
            return mainInteractionEnabled;
        }

        set
        {
            // The setter writes to the guards and to tapTapBrew, which exist only after
            // LinkInteractionsToGraphic, so it must not run before that call. It leaves
            // potionSummary, the prismatic resolution section and the drag landing untouched.
            mainInteractionEnabled = value;
            professorInteractions.IsInteractable = mainInteractionEnabled;
            autofillInteractions.IsInteractable = mainInteractionEnabled;
            endTurnInteractions.IsInteractable = mainInteractionEnabled;
            dispenserInteractions.IsInteractable = mainInteractionEnabled;
            storagesInteractions.IsInteractable = mainInteractionEnabled;
            flaskInteractions.IsInteractable = mainInteractionEnabled;
            brewingTableInteractions.IsInteractable = mainInteractionEnabled;
            brewingTableSmallSummaryInteractions.IsInteractable = mainInteractionEnabled;
            depotInteractions.IsInteractable = mainInteractionEnabled;
            tapTapBrew.IsInteractable = mainInteractionEnabled;
            recipesLibraryInteractions.IsInteractable = mainInteractionEnabled;
            recipesLibraryPeekInteractions.IsInteractable = mainInteractionEnabled;
            profilesInteractions.IsInteractable = mainInteractionEnabled;
            profileDetailsInteractions.IsInteractable = mainInteractionEnabled;
        }
    }

    void Start()
    {
    }

    /// <summary>
    /// Skips the call when nobody is subscribed, so notifying with no listeners is harmless.
    /// </summary>
    void notifyMainInteraction(InteractableElements e)
    {
        if ( InteractionOccurred != null)
        {
            InteractionOccurred(e);
        }
    }

    /// <summary>
    /// Built lazily and holding the references that exist at build time. It therefore has to be
    /// first built after LinkInteractionsToGraphic has created the guards and tapTapBrew, or those
    /// entries would stay null.
    /// </summary>
    private Dictionary<InteractableElements, IPEXInteractable> iElementsMap;
    private void populateIElementsMap()
    {
        // Dictionary.Add throws on a duplicate key, so each element appears exactly once. There
        // are fourteen entries. Any, None, PotionSummary, ActivatePotion, ResolvePotion,
        // PrismaticBrewResolution and ExitGame are deliberately absent.
        iElementsMap = new Dictionary<InteractableElements, IPEXInteractable>();
        iElementsMap.Add(InteractableElements.Dispenser, dispenserInteractions);
        iElementsMap.Add(InteractableElements.Storages, storagesInteractions);
        iElementsMap.Add(InteractableElements.Flask, flaskInteractions);
        iElementsMap.Add(InteractableElements.Depot, depotInteractions);
        iElementsMap.Add(InteractableElements.BrewingTable, brewingTableInteractions);
        iElementsMap.Add(InteractableElements.Professor, professorInteractions);
        iElementsMap.Add(InteractableElements.BrewingTablePotionSmallSummary, brewingTableSmallSummaryInteractions);
        iElementsMap.Add(InteractableElements.TapTapBrew, tapTapBrew);
        iElementsMap.Add(InteractableElements.Autofill, autofillInteractions);
        iElementsMap.Add(InteractableElements.RecipesLibrary, recipesLibraryInteractions);
        iElementsMap.Add(InteractableElements.RecipesLibraryPeek, recipesLibraryPeekInteractions);
        iElementsMap.Add(InteractableElements.Profiles, profilesInteractions);
        iElementsMap.Add(InteractableElements.ProfileDetails, profileDetailsInteractions);
        iElementsMap.Add(InteractableElements.EndTurn, endTurnInteractions);
    }

    /// <summary>
    /// Passes the filter straight to the dispenser component, which decides how to apply it.
    /// </summary>
    public void SetDispenserInteractionFilter(SlotIndex[] filter)
    {
        dispenserInteractions.InteractionFilter = filter;
    }

    /// <summary>
    /// Passes the filter to the depot component as given.
    /// </summary>
    public void SetDepotInteractionFilter(int[] filter)
    {
        depotInteractions.InteractionFilter = filter;
    }

    /// <summary>
    /// Passes the filter to the recipes library component as given.
    /// </summary>
    public void SetRecipesLibraryInteractionFilter(int[] filter)
    {
        recipesLibraryInteractions.InteractionFilter = filter;
    }

    /// <summary>
    /// Any and None act as wildcards that ignore the enabled argument. For example, (Any, false)
    /// still turns every element on through InteractionEnabled. Elements missing from the map are
    /// silently ignored.
    /// </summary>
    public void SetInteractionEnabledOnElement(InteractableElements element, bool enabled = true)
    {
        if (iElementsMap == null)
        {
            populateIElementsMap();
        }

        if (element == InteractableElements.Any)
        {
            InteractionEnabled = true;
        }
        else if (element == InteractableElements.None)
        {
            InteractionEnabled = false;
        }
        else if (iElementsMap.ContainsKey(element))
        {
            iElementsMap[element].IsInteractable = enabled;
        }
    }

    /// <summary>
    /// The semaphore shared by all drag validators and Notify methods to refuse input while
    /// animations are queued or a category is in play.
    /// </summary>
    private InteractionSemaphore animationSemaphore;

    /// <summary>
    /// Initializes the object to handle interactions between the provide PEXGameplayGraphic instance.
    /// </summary>
    /// <param name="graphic">
    /// A PEXGameplayGraphic instance with the graphic introspection methods to be called during
    /// certain steps of the interaction handling.
    /// </param>
    public void LinkInteractionsToGraphic(PEXGameplayGraphic graphic, InteractionSemaphore semaphore)
    {
        // The guards must exist before any handler or the closing InteractionEnabled assignment
        // touches them, so they are created first.
        animationSemaphore = semaphore;
        professorInteractions = new ButtonInteractionGuard();
        autofillInteractions = new ButtonInteractionGuard();
        endTurnInteractions = new ButtonInteractionGuard();
        brewingTableSmallSummaryInteractions = new ButtonInteractionGuard();

        recipesLibraryPeekInteractions = new RecipesLibraryPeekButtonInteractionGuard(graphic.recipesLibrary.peekButton);
        
        // Any main interaction other than tap-tap or flask tells tap-tap that an outside
        // interaction happened. The handler reads the tapTapBrew field at call time, so creating
        // tapTapBrew later in this method is fine.
        InteractionOccurred += (InteractableElements e) => 
        {
            if(e != InteractableElements.TapTapBrew && e != InteractableElements.Flask)
            {
                tapTapBrew.ExternalInteractionOccurred();
            }
        };
        
        // The landing is configured before the depot loop, because each slot's drag handlers
        // toggle it.
        initDragPotionActivation(graphic);

        // With this on, a failed depot tap raises InteractionFailed, which hides the summary.
        // Type-6 activation turns it off, and DisablePotionInteractions turns it back on.
        depotInteractions.NotifyInteractionFailure = true;

        foreach(DepotSlotInteractions depotSlot in depotInteractions.slots) {
            registerDragPotionActivation(graphic, depotSlot);

            // The summary may only open for a depot slot that the current game-logic state reports
            // as used.
            depotSlot.OpenSummaryValidateRequest = delegate(DepotSlotInteractions slotRef, int slotIndex) 
            {
                return graphic.CurrentGLState.DepotSlotUsed(slotIndex);
            };

            depotSlot.InteractionOccurred += (DepotSlotInteractions slotRef, int slotIndex) =>
            {
                notifyMainInteraction(InteractableElements.Depot);
                // The rule is looked up from the potion type held in this slot, not from the slot
                // index.
                var canActivate = CanActivatePotion != null ? CanActivatePotion(graphic.CurrentGLState.DepotSlotContentType(slotIndex)) : PotionActivationCondition.CantActivate;
                
                // When a summary is already shown, the graphic reloads it for this slot or hides
                // it, and returns whether it stays interactable. Otherwise a coroutine shows it
                // and it is marked interactable straight away.
                if(graphic.IsPotionSummaryVisible) {
                    potionSummary.IsInteractable = graphic.ReloadOrHidePotionSummaryContent(slotIndex, canActivate);
                } else {
                    potionSummary.IsInteractable = true;
                    StartCoroutine(graphic.ShowPotionSummary(slotIndex, canActivate));
                }
                // The professor button is usable only while the summary is not interactable and no
                // potion is active.
                professorInteractions.IsInteractable = !potionSummary.IsInteractable && !graphic.IsAnyPotionActive;
            };

            // A failed tap closes an open summary with an animated hide and re-enables the
            // professor button. When no summary is open, nothing happens.
            depotSlot.InteractionFailed += delegate(DepotSlotInteractions slotRef, int slotIndex) {
				if(graphic.IsPotionSummaryVisible) {
					potionSummary.IsInteractable = false;
					StartCoroutine(graphic.HidePotionSummary(true));
				    professorInteractions.IsInteractable = !potionSummary.IsInteractable;
        		        }
            };
        }

        // Tap-tap links storages, brewing table and flask so that a tap on one and then a tap on
        // another completes a move without dragging.
        tapTapBrew = new TapTapBrewingInteractions(storagesInteractions, brewingTableInteractions, flaskInteractions);
        // A tap can start only when no future animations are queued. For source type 0, the
        // Restore category must be idle and the storage fill above zero. For type 1, the Stock
        // category must be idle and the flask slot's StockedType not 15. Anything else is refused.
        tapTapBrew.InteractionActivationValidation = (int sType, int slotIndex) =>
        {
            if(semaphore.FutureAnimationsCount > 0) {
                return false;
            }
            if(sType == 0 && !semaphore.IsCategoryInPlay(InteractionCategory.Restore)) {
                return graphic.storages.storages[slotIndex].ActualFill > 0;
            } else if(sType == 1 && !semaphore.IsCategoryInPlay(InteractionCategory.Stock)) {
                return graphic.flask.slots[slotIndex].StockedType != 15;
            }
            return false;
        };
        tapTapBrew.InteractionOccurred += (TapTapBrewingInteractions.InteractionType iType, int sourceType, int srcSlotIndex, int destSlotIndex) => 
        {
            ttInteractionOccurred(graphic, iType, sourceType, srcSlotIndex, destSlotIndex);
        };
        

        // Dragging from a storage is refused while animations are queued or Restore is in play. It
        // is also refused while tap-tap has a selection active.
        storagesInteractions.ValidateDragRequest += (int sIndex) => {
            if(semaphore.FutureAnimationsCount > 0 || semaphore.IsCategoryInPlay(InteractionCategory.Restore)) {
                return false;
            }
            return tapTapBrew.IsIdle;
        };
        storagesInteractions.InteractionOccurred += (StoragesInteractions.InteractionType type, int slotIndex, int element) =>
        {
            // Pressing a non-empty storage while no flask slot is pressed and tap-tap is idle
            // previews valid targets. The storage index is used as the ingredient for the flask
            // and table highlights. Group 110 and the depot highlights are dimmed, and the
            // storage's push state is enabled.
            if(type == StoragesInteractions.InteractionType.Pressed &&
               flaskInteractions.CurrentInteraction != FlaskInteractions.InteractionType.Pressed && tapTapBrew.IsIdle &&
                graphic.storages.storages[slotIndex].ActualFillPercentage > 0)
            {
                graphic.flask.HighlightElegible(slotIndex);
                graphic.brewingTable.highlightsController.SetHighlightEnableForIngredient(true, slotIndex, true);

                graphic.storages.HighlightElegible(slotIndex);
                graphic.highlightsManager.SetGroupHighlightEnabled(false, 110);
                graphic.depot.highlightsController.TurnOffAllSlots(false);

                graphic.storages.SetPushEnabledOnStorage(slotIndex);
            }
            else if(type == StoragesInteractions.InteractionType.Pressed && tapTapBrew.IsFlaskActive)
            {
                graphic.storages.storages[slotIndex].Glow = true;
            }
            else if(type != StoragesInteractions.InteractionType.Tap && type != StoragesInteractions.InteractionType.Pressed)
            {
                graphic.storages.SetPushEnabledOnStorage(-1);
                graphic.flask.SetPushEnabledOnSlot(-1);
                graphic.brewingTable.SetPushEnabledForIngredient(-1);
                graphic.flask.GlowOnElegible(-1);
                graphic.storages.GlowOnElegible(-1);

                graphic.highlightsManager.SetGroupHighlightEnabled(true, 110);
                graphic.depot.highlightsController.Highlighted = true;

                graphic.SetStartTurnHighlightsConfiguration();
            }
        };

        // Mirrors the storage drag rule, but blocks on the Stock category.
        flaskInteractions.ValidateDragRequest += (int sIndex) => {
            if(semaphore.FutureAnimationsCount > 0 || semaphore.IsCategoryInPlay(InteractionCategory.Stock)) {
                return false;
            }
            return tapTapBrew.IsIdle;
        };
        flaskInteractions.InteractionOccurred += (FlaskInteractions.InteractionType type, int flaskSlotIndex, int ingredientKind) =>
        {
            // Pressing a stocked flask slot, while no storage is pressed and tap-tap is idle,
            // previews targets for its stocked ingredient.
            if(type == FlaskInteractions.InteractionType.Pressed && 
                storagesInteractions.CurrentInteraction != StoragesInteractions.InteractionType.Pressed && 
                tapTapBrew.IsIdle && 
                graphic.flask.slots[flaskSlotIndex].StockedType != 15)
            {
                // In prismatic state, storage and table highlights for the ingredient are skipped,
                // and only the flask slot itself is emphasised.
                if(!graphic.flask.IsPrismaticStateActive) {
                    graphic.storages.HighlightElegible(graphic.flask.slots[flaskSlotIndex].StockedType);
                    graphic.brewingTable.highlightsController.SetHighlightEnableForIngredient(true, graphic.flask.slots[flaskSlotIndex].StockedType, true);
                }

                graphic.highlightsManager.SetGroupHighlightEnabled(false, 110);
                graphic.depot.highlightsController.TurnOffAllSlots(false);
                
                graphic.flask.SetPushEnabledOnSlot(flaskSlotIndex);
                graphic.flask.HighlightExclusivelySlot(flaskSlotIndex);
            }
            else if(type == FlaskInteractions.InteractionType.Pressed && tapTapBrew.IsStorageActive && graphic.flask.slots[flaskSlotIndex].IsFree) {
                var alt = graphic.flask.AcceptanceMap[tapTapBrew.CurrentActiveElementIndex];
                alt = alt && !graphic.CheckEqualsQueuedStockInteraction(graphic.flask.slots[flaskSlotIndex].StockedType, flaskSlotIndex);
                graphic.flask.slots[flaskSlotIndex].Glow = alt;
            }
            else if(type != FlaskInteractions.InteractionType.Tap && type != FlaskInteractions.InteractionType.Pressed)
            {
                graphic.storages.SetPushEnabledOnStorage(-1);
                graphic.flask.SetPushEnabledOnSlot(-1);
                graphic.brewingTable.SetPushEnabledForIngredient(-1);
                graphic.flask.GlowOnElegible(-1);
                graphic.storages.GlowOnElegible(-1);

                graphic.highlightsManager.SetGroupHighlightEnabled(true, 110);
                graphic.depot.highlightsController.Highlighted = true;

                graphic.SetStartTurnHighlightsConfiguration();                
            }            
        };
        // A second subscriber on the same multicast delegate runs after the visual handler above.
        // It carries the game-logic side and does nothing at all in prismatic mode, not even
        // notify.
        flaskInteractions.InteractionOccurred += (FlaskInteractions.InteractionType type, int flaskSlotIndex, int ingredientKind) =>
        {
            if(flaskInteractions.IsPrismaticActive) {
                return;
            }
            notifyMainInteraction(InteractableElements.Flask);
            
            if(type == FlaskInteractions.InteractionType.Stock)
            {
                // Stock is dropped while a restore is in play, and a duplicate of an already
                // queued stock is dropped without forwarding.
                if(animationSemaphore.IsCategoryInPlay(InteractionCategory.Restore)) {
                    return;
                }
                if(!graphic.CheckEqualsQueuedStockInteraction(ingredientKind, flaskSlotIndex)) {
                    graphic.EnqueueFlaskStockInteraction(ingredientKind, flaskSlotIndex);
                } else {
                    return;
                }
            }
            else if(type == FlaskInteractions.InteractionType.Restore)
            {
                // Restore is dropped while a stock is in play; otherwise it is queued before being
                // forwarded.
                if(animationSemaphore.IsCategoryInPlay(InteractionCategory.Stock)) {
                    return;
                }
                graphic.EnqueueFlaskRestoreInteraction(flaskSlotIndex);
            }

            if(FlaskInteractionOccurred != null) {
                FlaskInteractionOccurred(type, flaskSlotIndex, ingredientKind);
            }
        };

        // Prismatic resolution never blocks brewing on its own side.
        prismaticBrewResolutionInteractions.CanBrew = () => {
            return true;
        };
        prismaticBrewResolutionInteractions.DropInteractionOccurred += (int potionSlotIndex, int recipeSlotIndex, int droppedIngredient, int sourceFlaskSlotIndex) =>
        {
            notifyMainInteraction(InteractableElements.PrismaticBrewResolution);

            // The replaced ingredient is captured in the closure so that the completion callback
            // can report it after the animation.
            var replaced_ingredient = prismaticBrewResolutionInteractions.ReplacedIngredient(potionSlotIndex, recipeSlotIndex);
            prismaticBrewResolutionInteractions.ConfirmInteraction(potionSlotIndex, recipeSlotIndex);
            var resGraphic = graphic.prismaticBrew.GetComponent<PrismaticBrewResolutionGraphic>();

            // Counts resolution animations still running; each callback decrements it. For
            // example, two quick drops raise it to 2, and NotifyInteractionResolvePotion stays
            // ignored until both callbacks have brought it back to 0.
            ignorePotionResolutionInteraction ++;
            resGraphic.OnInteractionoccurred(potionSlotIndex, replaced_ingredient, droppedIngredient, sourceFlaskSlotIndex, () => {
                if(PrismaticBrewResolutionInteractionOccurred != null)
                {
                    PrismaticBrewResolutionInteractionOccurred(potionSlotIndex, replaced_ingredient, droppedIngredient, sourceFlaskSlotIndex);
                }
                ignorePotionResolutionInteraction --;
            });
        };        
        // Fetched once and shared by the press, release and drag-glow handlers, which only toggle
        // recipe label glow.
        var pbResGraphic = graphic.prismaticBrew.GetComponent<PrismaticBrewResolutionGraphic>();
        prismaticBrewResolutionInteractions.PressInteractionOccurred += (int pSlot, int ingSlot) => 
        {
            pbResGraphic.SetGlowOnRecipeLabelEnabled(pSlot, ingSlot, true);
        };
        prismaticBrewResolutionInteractions.ReleaseInteractionOccurred += (int pSlot, int ingSlot) => 
        {
            pbResGraphic.SetGlowOnRecipeLabelEnabled(pSlot, ingSlot, false);
        };
        prismaticBrewResolutionInteractions.DragGlowRequest += (int pSlot, int ingSlot, bool glowEnabled) => 
        {    
            pbResGraphic.SetGlowOnRecipeLabelEnabled(pSlot, ingSlot, glowEnabled);
        };
        // The tap-tap route to prismatic resolution runs through ttPrismaticInteractionOccurred,
        // which uses the same counter as the drop route.
        tapTapBrew.PrismaticInteractionOccurred += (TapTapBrewingInteractions.InteractionType iType, TapTapBrewingInteractions.PrismaticInteractionResults results) =>
        {
            ttPrismaticInteractionOccurred(graphic, iType, results);
        };


        // While tap-tap has a selection, pressing a table slot pushes it only if the slot accepts
        // the selected ingredient. A storage source's index is the ingredient itself, while a
        // flask source is resolved through its StockedType.
        brewingTableInteractions.InteractionOccurred += (BrewingTableInteractions.InteractionType type, int tableSlot, int srcId, int elementId) =>
        {
            if(type == BrewingTableInteractions.InteractionType.Pressed && !tapTapBrew.IsIdle) {
                if(tapTapBrew.IsStorageActive && graphic.brewingTable.IsValidIngredientForSlot(tableSlot, tapTapBrew.CurrentActiveElementIndex)){
                    graphic.brewingTable.SetPushEnabledForSlot(tableSlot, true);
                } else if(tapTapBrew.IsFlaskActive && graphic.brewingTable.IsValidIngredientForSlot(tableSlot, graphic.flask.slots[tapTapBrew.CurrentActiveElementIndex].StockedType)) {
                    graphic.brewingTable.SetPushEnabledForSlot(tableSlot, true);
                }
            }            
        };

        // Close hides the summary. In every case the professor button follows whether the summary
        // is still interactable.
        potionSummary.InteractionOccurred += (PotionActivationSummaryInteractions.Interaction iType) => {
            notifyMainInteraction(InteractableElements.PotionSummary);
            if(iType == PotionActivationSummaryInteractions.Interaction.Close) {
                potionSummary.IsInteractable = false;
                StartCoroutine(graphic.HidePotionSummary(true));
            }   
            professorInteractions.IsInteractable = !potionSummary.IsInteractable;
        };
        // The summary is locked after activation, and the depot slot index is forwarded.
        potionSummary.ActivatePotionInteractionOccurred += (int slot, RectTransform activatedPotionGraphic) => {
            notifyMainInteraction(InteractableElements.PotionSummary);
            potionSummary.IsInteractable = false;
            if(ActivatePotionInteractionOccurred != null) {
                ActivatePotionInteractionOccurred(slot);
            }
        };

        // Next and Prev produce only the main notification here. Open starts the library coroutine
        // with a null first argument and false.
        recipesLibraryInteractions.InteractionOccurred += (RecipesLibraryInteractions.InteractionType iType, int iSlot) =>
        {
            notifyMainInteraction(InteractableElements.RecipesLibrary);

            switch(iType)
            {
                case RecipesLibraryInteractions.InteractionType.Open:
                    StartCoroutine(graphic.ShowRecipesLibrary(null, false));
                    break;
                case RecipesLibraryInteractions.InteractionType.Close:
                    StartCoroutine(graphic.HideRecipesLibrary());
                    break;
                case RecipesLibraryInteractions.InteractionType.Next:
                    break;
                case RecipesLibraryInteractions.InteractionType.Prev:
                    break;
                case RecipesLibraryInteractions.InteractionType.ConfirmSelection:
                    if (RecipeSelectInteractionOccurred != null) {
                        RecipeSelectInteractionOccurred(iSlot);
                    }
                    break;
            }
        };

        // Opening or closing a profile only toggles the details panel on the graphic.
        profilesInteractions.OpenInteractionOccurred += (int profileIndex) =>
        {
            notifyMainInteraction(InteractableElements.Profiles);
            graphic.ShowProfileDetails(profileIndex);
        };
        profilesInteractions.CloseInteractionOccurred += (int profileIndex) =>
        {
            notifyMainInteraction(InteractableElements.Profiles);
            graphic.HideProfileDetails();
        };
        profileDetailsInteractions.CloseInteractionOccurred += ()=>
        {
            notifyMainInteraction(InteractableElements.ProfileDetails);
            graphic.HideProfileDetails();
        };


        // Toggles professor mode from the button's current state. When the professor becomes
        // active, everything is disabled except the dispenser and the professor button, which the
        // default enabled=true turns back on.
        ProfessorInteractionOccurred += () => {
            graphic.SetProfessorActive(! graphic.ProfessorButtonIsActive);
            InteractionEnabled = ! graphic.ProfessorButtonIsActive;
            if (!InteractionEnabled)
            {
                SetInteractionEnabledOnElement (InteractableElements.Dispenser);
                SetInteractionEnabledOnElement(InteractableElements.Professor);
            }
        };

        // Input starts disabled; the owner enables it later through InteractionEnabled or
        // ProfessorResovled.
        InteractionEnabled = false;
    }

    /// <summary>
    /// Re-enables all elements; this is the counterpart of the professor handler disabling them.
    /// </summary>
    public void ProfessorResovled()
    {
        InteractionEnabled = true;
    }

    public void NotifyInteractionExitGame(int exitCondition)
    {
        // The main notification is sent even when no exit handler is subscribed.
        notifyMainInteraction (InteractableElements.ExitGame);
        if (ExitGameInteractionOccurred != null)
        {
            ExitGameInteractionOccurred (exitCondition);
        }
    }

    public void NotifyInteractionProfessor()
    {
        // CanActivateProfessor is evaluated again below, so a delegate with side effects runs
        // twice per accepted call.
        if (!professorInteractions.IsInteractable || !CanActivateProfessor()) {
            return;
        }
        
        notifyMainInteraction(InteractableElements.Professor);
        if (CanActivateProfessor() && ProfessorInteractionOccurred != null)
        {
            ProfessorInteractionOccurred ();
        }
    }

    public void NotifyInteractionEndTurn()
    {
        // End turn is refused while the guard is off or any animation is in play, and then not
        // even the main notification is sent.
        if (!endTurnInteractions.IsInteractable || animationSemaphore.AnimationsInPlay) {
            return;
        }
        notifyMainInteraction(InteractableElements.EndTurn);
        if (EndTurnInteractionOccurred != null)
        {
            EndTurnInteractionOccurred ();
        }
    }

    private int ignorePotionResolutionInteraction;
    /// <summary>
    /// The main notification always fires; only the forward to ResolvePotionInteractionOccurred is
    /// held back by the counter.
    /// </summary>
    public void NotifyInteractionResolvePotion()
    {
        notifyMainInteraction (InteractableElements.ResolvePotion);
        if (ResolvePotionInteractionOccurred != null && ignorePotionResolutionInteraction == 0) {
            ResolvePotionInteractionOccurred ();
        }
    }

    /// <summary>
    /// Same gating as end turn, using the autofill guard.
    /// </summary>
    public void NotifyInteractionAutofill()
    {
        if (!autofillInteractions.IsInteractable || animationSemaphore.AnimationsInPlay) {
            return;
        }
        notifyMainInteraction (InteractableElements.Autofill);
        if (PerformAutofillInteractionOccurred != null)
        {
            PerformAutofillInteractionOccurred ();
        }
    }

    /// <summary>
    /// Narrows input to what the activated potion type needs. Elements not named in the chosen
    /// branch keep their current state. Profiles are disabled in every branch.
    /// </summary>
    public void ActivatePotionInteractions(int potionType, IPotionAttivationGraphicInfo additionalInfo)
    {
        notifyMainInteraction(InteractableElements.ActivatePotion);
 
        // Type 4 puts flask, prismatic resolution and tap-tap into prismatic mode and locks
        // storages, table and depot.
        if(potionType == 4) {
            storagesInteractions.IsInteractable = false;
            brewingTableInteractions.IsInteractable = false;
            depotInteractions.IsInteractable = false;
            
            flaskInteractions.IsInteractable = true;
            flaskInteractions.IsPrismaticActive = true;
            
            prismaticBrewResolutionInteractions.IsInteractable = true;
            tapTapBrew.SetPrismaticActive(prismaticBrewResolutionInteractions, true);
            tapTapBrew.IsInteractable = true;            
        } else if(potionType == 6) {
            storagesInteractions.IsInteractable = false;
            flaskInteractions.IsInteractable = false;
            depotInteractions.NotifyInteractionFailure = false;

            depotInteractions.IsInteractable = true;
            // For type 6, additionalInfo has to be a SandsOfTimeGraphicActivationAdditionalInfo;
            // with any other object the as-cast yields null and the loop throws.
            var sotScenarioInfo = additionalInfo as SandsOfTimeGraphicActivationAdditionalInfo;
            foreach(var i in sotScenarioInfo.depotSnapshot) {
                // Slots whose snapshot shows zero exhausted potions, or that hold type 6 itself,
                // are locked individually.
                if(i.exhaustedPotionCount == 0 || i.potionType == 6) {
                    depotInteractions.slots[i.slotIndex].IsInteractable = false;
                }
            }
        } else {
            dispenserInteractions.IsInteractable = true;
            storagesInteractions.IsInteractable = false;
            flaskInteractions.IsInteractable = false;
            depotInteractions.IsInteractable = false;
        }
        profilesInteractions.IsInteractable = false;
    }

    /// <summary>
    /// Prismatic state is always cleared first. When TutorialInhibitor returns false, the method
    /// stops there and leaves the rest of input disabled.
    /// </summary>
    public void DisablePotionInteractions()
    {
        flaskInteractions.IsPrismaticActive = false;
        prismaticBrewResolutionInteractions.IsInteractable = false;
        
        prismaticBrewResolutionInteractions.IsInteractable = false;
        tapTapBrew.SetPrismaticActive(prismaticBrewResolutionInteractions, false);
        if (TutorialInhibitor != null && !TutorialInhibitor())
        {
            return;
        }

        InteractionEnabled = true;
        depotInteractions.NotifyInteractionFailure = true;
    }

    /// <summary>
    /// Gives tap-tap a callback that decides whether a given source can still be used, and
    /// refreshes highlights from the snapshots as it checks.
    /// </summary>
    public void UpdateTapTapInteractionState(PEXGameplayGraphic graphic, StorageSlotSnapshot[] storages, FlaskSlotSnapshot[] flask, GraphicPotionInstance[] brewingTable)
    {
        tapTapBrew.UpdateInteractionState((int sType, int slotIndex) => 
        {
            if(sType == 0)
            {
                // Storage sources are matched by slotIndex in the snapshot. An index not present
                // falls through to the final false.
                foreach(var i in storages) 
                {
                    if(i.slotIndex == slotIndex)
                    {
                        if(i.fillLevel > 0)
                        {
                            // added stays true only if no table potion is missing this ingredient.
                            // For example, storage 2 with fill 3 and one potion missing 1 of
                            // ingredient 2 makes added false, so the callback returns true.
                            var added = true;
                            for(int j = 0; j < brewingTable.Length; j++)
                            {
                                added = added && brewingTable[j].GetMissingQuantity(slotIndex) <= 0;
                                graphic.brewingTable.SetPushEnabledForSlot(-1, false);
                                graphic.brewingTable.highlightsController.SetSlotHighlightEnable(brewingTable[j].GetMissingQuantity(slotIndex) > 0, j);
                            }

                            // addedToFlask stays true only if no flask slot has type 15. Those
                            // slots are highlighted only when added is true.
                            var addedToFlask = true;
                            for(int j = 0; j < flask.Length; j++)
                            {
                                addedToFlask = addedToFlask && flask[j].ingredientType != 15;
                                graphic.flask.GlowOnElegible(-1);
                                graphic.flask.highlightsController.SetHighlightEnable(added && (flask[j].ingredientType == 15), flask[j].slotIndex);
                            }
                            
                            // The storage is unusable only when both the table and the flask have
                            // nowhere to take it.
                            if(added && addedToFlask)
                                return false;
                            
                            return true;
                        }

                        // A matching storage with zero fill is unusable.
                        return false;
                    }
                }
                
            }
            else
            {
                foreach(var i in flask)
                {
                    if(i.slotIndex == slotIndex)
                    {
                        // A flask source is usable when its type is not 15. Group 4 highlights for
                        // that ingredient are enabled as a side effect.
                        if (i.ingredientType != 15)
                        {
                            graphic.storages.GlowOnElegible(-1);

                            graphic.highlightsManager.SetGroupElementsHighlightEnabled(true, 4, i.ingredientType);
                            return true;
                        }

                        return false;
                    }
                }
            }
            
            return false;
        });
    }

    /// <summary>
    /// Dispatches one tap-tap event. Source type 0 indexes storages, and 1 indexes flask slots.
    /// </summary>
    void ttInteractionOccurred(PEXGameplayGraphic graphic, TapTapBrewingInteractions.InteractionType iType, int sourceType, int srcSlotIndex, int destSlotIndex)
    {
        notifyMainInteraction(InteractableElements.TapTapBrew);

        if(iType == TapTapBrewingInteractions.InteractionType.Activated) {
            graphic.highlightsManager.SetGroupHighlightEnabled(false, 110);
            graphic.depot.highlightsController.TurnOffAllSlots(false);

            // Starts as the source index, which is the ingredient for storages. A flask source
            // replaces it with the slot's StockedType; for example, flask slot 1 holding 3 gives
            // ingType 3.
            var ingType = srcSlotIndex;
            if(sourceType == 0) {
                graphic.storages.HighlightElegible(srcSlotIndex);
                graphic.storages.SetPushEnabledOnStorage(srcSlotIndex);

                graphic.flask.HighlightElegible(srcSlotIndex);
            } else {
                

                graphic.flask.SetPushEnabledOnSlot(srcSlotIndex);
                graphic.flask.HighlightExclusivelySlot(srcSlotIndex);
                ingType = graphic.flask.slots[srcSlotIndex].StockedType;
                if(!tapTapBrew.IsPrismatic) {
                    graphic.storages.HighlightElegible(ingType);
                }
            }
            if(!tapTapBrew.IsPrismatic) {
                graphic.brewingTable.highlightsController.SetHighlightEnableForIngredient(true, ingType, true);             
            }
        }
        else if(iType == TapTapBrewingInteractions.InteractionType.Cancelled)
        {
            graphic.storages.SetPushEnabledOnStorage(-1);
            graphic.flask.SetPushEnabledOnSlot(-1);
            graphic.brewingTable.SetPushEnabledForIngredient(-1);
            graphic.flask.GlowOnElegible(-1);
            graphic.storages.GlowOnElegible(-1);

            if (!tapTapBrew.IsPrismatic) {
                graphic.UpdateStoragesHighlights(null);
                graphic.SetStartTurnHighlightsConfiguration();
            } else {
                graphic.flask.highlightsController.Highlighted = true;
            }

            graphic.highlightsManager.SetGroupHighlightEnabled(true, 110);
             graphic.depot.highlightsController.Highlighted = true;
        }
        else if(iType == TapTapBrewingInteractions.InteractionType.CompletedBrew && 
                    BrewInteractionOccurred != null && CanBrew())
        {   
            var brewIngredient = sourceType == 1 ? graphic.flask.slots[srcSlotIndex].StockedType : srcSlotIndex;
            
            // An invalid destination is ignored silently, and nothing is enqueued.
            if(graphic.brewingTable.IsValidIngredientForSlot(destSlotIndex, brewIngredient)) 
            {
                // A flask source is also emptied, so a restore is queued before the brew is
                // forwarded.
                if(sourceType == 1) {
                    graphic.EnqueueFlaskRestoreInteraction(srcSlotIndex);
                }
                BrewInteractionOccurred(sourceType, brewIngredient, destSlotIndex);
            }
                
        }
        else if(iType == TapTapBrewingInteractions.InteractionType.CompletedAlt &&
            ManipulationInteractionOccurred != null)
        {
            // A storage-to-flask move needs Restore idle, acceptance by the flask and a free
            // destination slot, and it must not duplicate a queued stock. A flask-to-storage move
            // needs Stock idle and the slot's StockedType to equal the destination storage index;
            // for example, a slot holding 2 can only go back to storage 2.
            var alt = true;
            if(sourceType == 0)
            {
                alt = !animationSemaphore.IsCategoryInPlay(InteractionCategory.Restore);
                alt = alt && graphic.flask.AcceptanceMap[srcSlotIndex] && graphic.flask.slots[destSlotIndex].IsFree
							&& !graphic.CheckEqualsQueuedStockInteraction(srcSlotIndex, destSlotIndex);
                if(alt) {
                    graphic.EnqueueFlaskStockInteraction(srcSlotIndex, destSlotIndex);
                }
            }
            else
            {
                alt = !animationSemaphore.IsCategoryInPlay(InteractionCategory.Stock);
                alt = alt && graphic.flask.slots[srcSlotIndex].StockedType == destSlotIndex;
                if(alt) {
                    graphic.EnqueueFlaskRestoreInteraction(srcSlotIndex);
                }
            }

            // Nothing is forwarded when the move was rejected.
            if(alt) {
                ManipulationInteractionOccurred(sourceType, srcSlotIndex, destSlotIndex);
                graphic.brewingTable.SetPushEnabledForIngredient(srcSlotIndex);
            }
        }
        else if(iType == TapTapBrewingInteractions.InteractionType.Rejected)
        {    
            // A rejected tap on an occupied table slot toggles its small summary, unless the
            // small-summary guard is off.
            if (!graphic.brewingTable.slots[srcSlotIndex].IsFree) {
                if(!brewingTableSmallSummaryInteractions.IsInteractable) {
                    return;
                }
                if (!graphic.brewingTable.IsSmallSummaryVisibleOnSlot(srcSlotIndex))
                {
                    graphic.brewingTable.SetSmallSummaryVisible(srcSlotIndex, true);
                }
                else
                {
                    graphic.brewingTable.SetSmallSummaryVisible(srcSlotIndex, false);
                }
            }
        }
    }

    /// <summary>
    /// The tap-tap route to prismatic resolution takes the ingredient from the flask slot and
    /// shares the same counter and completion event as the drop route.
    /// </summary>
    void ttPrismaticInteractionOccurred(PEXGameplayGraphic graphic, TapTapBrewingInteractions.InteractionType iType, TapTapBrewingInteractions.PrismaticInteractionResults results) 
    {
        prismaticBrewResolutionInteractions.ConfirmInteraction(results.potionSlot, results.recipeSlot);
        var replacedIngredient = prismaticBrewResolutionInteractions.ReplacedIngredient(results.potionSlot, results.recipeSlot);
        var flaskUsedIngredient = graphic.flask.slots[results.flaskSlotIndex].StockedType;

        notifyMainInteraction(InteractableElements.PrismaticBrewResolution);
        
        var resGraphic = graphic.prismaticBrew.GetComponent<PrismaticBrewResolutionGraphic>();

        ignorePotionResolutionInteraction ++;
        resGraphic.OnInteractionoccurred(results.potionSlot, replacedIngredient, flaskUsedIngredient, results.flaskSlotIndex, () => {
            if(PrismaticBrewResolutionInteractionOccurred != null)
            {
                PrismaticBrewResolutionInteractionOccurred(results.potionSlot, replacedIngredient, flaskUsedIngredient, results.flaskSlotIndex);
            }
            ignorePotionResolutionInteraction --;
        });
    }

    void initDragPotionActivation(PEXGameplayGraphic graphic) 
    {
        // Only elements whose sourceId is 3 are accepted; a drop queues the explosion for the
        // dragged potion's graphic.
        dragPotionActivationLanding.DropValidationFunction = (DropDestination dest, DroppableElement element) => 
        {
            return element.sourceId == 3;
        };
        dragPotionActivationLanding.OnDropReceived += (dest, element) => {
            var potion = element.GetComponent<DraggablePotion>();
            graphic.QueuePotionExplosionGraphic(potion.potionGraphic);
        };        
    }

    /// <summary>
    /// Wires drag-to-activate for one depot slot; it is called once per slot from
    /// LinkInteractionsToGraphic.
    /// </summary>
    void registerDragPotionActivation(PEXGameplayGraphic graphic, DepotSlotInteractions slot)
    {
        slot.InitDragPotionActivation();
        // ActivateIfAvailable needs a quantity above zero, ActivateAnyway always allows the drag,
        // and any other condition refuses it.
        slot.DragValidateRequest = (s, index) => {
            var canActivate = CanActivatePotion != null ? CanActivatePotion(graphic.CurrentGLState.DepotSlotContentType(index)) : PotionActivationCondition.CantActivate;
            if(canActivate == PotionActivationCondition.ActivateIfAvailable) {
                return graphic.CurrentGLState.DepotSlotContentQuantity(index) > 0;
            }
            return canActivate == PotionActivationCondition.ActivateAnyway;
        };
        slot.DragElementRequest = (s, index) => 
        {
            int potionType = graphic.CurrentGLState.DepotSlotContentType(index);
            // The draggable is parented to the slot and reset to unit scale and zero offset, so it
            // starts exactly over the slot.
            var pPrefab = Resources.Load<RectTransform>("GameplayPrefabs/Draggables/draggablePotion");
            var potionDraggable = UnityEngine.Object.Instantiate(pPrefab);
            potionDraggable.SetParent(slot.GetComponent<RectTransform>());
            potionDraggable.localScale = UnityEngine.Vector3.one;
            potionDraggable.localPosition = UnityEngine.Vector3.zero;

            var potionComponent = potionDraggable.GetComponent<DraggablePotion>();
            potionComponent.elementId = potionType;

            // The potion prefab is chosen by type name; for example, type 2 loads
            // GameplayPrefabs/BrewingTable/potion_2.
            var prefab = Resources.Load<RectTransform>("GameplayPrefabs/BrewingTable/potion_" + potionType);
            var rTransPot = UnityEngine.Object.Instantiate(prefab);
            rTransPot.SetParent(potionComponent.potionHook);
            rTransPot.localScale = UnityEngine.Vector3.one * 0.6f;
            rTransPot.localPosition = UnityEngine.Vector3.zero;

            potionComponent.potionGraphic = rTransPot;

            //fix layering
            var bhObject = rTransPot.GetComponent<BasicHighlightableObject>();
            bhObject.Highlighted = true;

            var animLayerBase = DataManager.GraphicResources.PotionAnimatorFirstTypeSpecificLayer;
            var animLayerTypeIndex = potionType - 1;
            var animCompon = rTransPot.GetComponent<Animator>();

            // Each type owns three consecutive animator layers starting at base + 3 × (type − 1);
            // for example, type 2 uses base+3, base+4 and base+5.
            animCompon.SetLayerWeight(animLayerBase + 3 * animLayerTypeIndex, 1);
            animCompon.SetLayerWeight(animLayerBase + 3 * animLayerTypeIndex + 1, 1);
            animCompon.SetLayerWeight(animLayerBase + 3 * animLayerTypeIndex + 2, 1);

            animCompon.SetTrigger("instaComplete");
            
            animLayerBase = DataManager.GraphicResources.PotionAnimatorFirstRecipeSpecificLayer;

            // The three recipe layers are zeroed and their clear triggers set, so the dragged copy
            // shows no recipe progress.
            animCompon.SetLayerWeight(animLayerBase + 0, 0);
            animCompon.SetLayerWeight(animLayerBase + 1, 0);
            animCompon.SetLayerWeight(animLayerBase + 2, 0);

            animCompon.SetTrigger("recipe0_clear");
            animCompon.SetTrigger("recipe1_clear");
            animCompon.SetTrigger("recipe2_clear");

            return potionDraggable;
        };
        slot.DragStateChanged += (s, index, state) => 
        {
            // Storages are locked and the landing is shown only for the length of the drag.
            if(state == IDragSource.DragState.Begin) {
                storagesInteractions.IsInteractable = false;
                dragPotionActivationLanding.isActive = true;
                graphic.SetDragPotionActivationLandingTargetEnabled(true);
            } else if (state == IDragSource.DragState.Ended) {
                storagesInteractions.IsInteractable = true;
                dragPotionActivationLanding.isActive = false;
                graphic.SetDragPotionActivationLandingTargetEnabled(false);
                // A completed drag activates through the same callback as the summary button,
                // passing the depot slot index.
                if(ActivatePotionInteractionOccurred != null) {
                    ActivatePotionInteractionOccurred(index);
                }
            } else if (state == IDragSource.DragState.Cancelled) {
                storagesInteractions.IsInteractable = true;
                dragPotionActivationLanding.isActive = false;
                graphic.SetDragPotionActivationLandingTargetEnabled(false);
                // The state-based cancel aborts with a null graphic, whereas DragCancelled below
                // passes the dragged potion's graphic.
                graphic.AbortPotionExplosion(s.GetComponent<RectTransform>().position, null);
            }
        };
        slot.DragCancelled += (s, index, draggedElement) =>
        {
            storagesInteractions.IsInteractable = true;
            dragPotionActivationLanding.isActive = false;
            graphic.SetDragPotionActivationLandingTargetEnabled(false);
            
            var potion = draggedElement.GetComponent<DraggablePotion>();
            graphic.AbortPotionExplosion(s.GetComponent<RectTransform>().position, potion.potionGraphic);
        };
    }

    /// <summary>
    /// Holds only a flag; nothing reacts when it changes, and its readers check it themselves.
    /// </summary>
    private class ButtonInteractionGuard : IPEXInteractable
    {
        public bool IsInteractable { get; set; }
    }

    /// <summary>
    /// No state is kept here; reads and writes go straight to the Toggle.
    /// </summary>
    private class RecipesLibraryPeekButtonInteractionGuard : IPEXInteractable
    {
        private Toggle toggle;

        public RecipesLibraryPeekButtonInteractionGuard(Toggle peekToggle)
        {
            toggle = peekToggle;
        }

        public bool IsInteractable
        {
            get
            {
                return toggle.interactable;
            }

            set
            {
                toggle.interactable = value;
            }
        }
    }

    /// <summary>
    /// Values follow declaration order from None = 0, so inserting a member renumbers every later
    /// one. Any and None serve as wildcards in SetInteractionEnabledOnElement.
    /// </summary>
    public enum InteractableElements
    {
        None = 0,
        Dispenser,
        Storages,
        Flask,
        BrewingTable,
        Depot,
        Professor,
        TapTapBrew,
        PotionSummary,
        RecipesLibrary,
        Profiles,
        ProfileDetails,
        EndTurn,
        Autofill,
        ActivatePotion,
        ResolvePotion,
        PrismaticBrewResolution,
        ExitGame,
        Any,
        RecipesLibraryPeek,
        BrewingTablePotionSmallSummary,
    }
}
