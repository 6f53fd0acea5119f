/*
 * Shows a panel of recipe slots filled from an array of potions and drives its opening, closing,
 * selection and peek animations. Load copies the potions into the slots and must run before Open,
 * which reads the stored array's length to decide which slots can be selected. OnSelect toggles a
 * slot and shows the confirm button the first time a slot becomes selected. OnConfirmSelection
 * locks every slot and confirms the selected ones, then notifies interactionReceiver after a short
 * delay. Close brings hidden slots back, puts all slots out, plays the exit animation and hides
 * the panel, clearing interactionReceiver.isOpen last.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class RecipesLibraryGraphic : MonoBehaviour
{
    public RecipesLibraryInteractions interactionReceiver;

    public RectTransform visibilityRoot;
    public Animator anima;
    public Animator peekAnima;
    public RectTransform inhibitor;
    public Animator confirmSelectionButtonAnima;
    public Toggle peekButton;

    public TextMeshProUGUI tipLabel;

    public RecipePageGraphic[] recipeSlots;
    
    /// <summary>
    /// Set only by Load; Open dereferences it, so calling Open first throws a
    /// NullReferenceException.
    /// </summary>
    GraphicPotionInstance[] library;
    /// <summary>
    /// Makes OnSelect fire the confirm button's "inOut_bottom" trigger at most once per opening;
    /// Open resets it.
    /// </summary>
    bool confirmIsShown    = false;

    public bool IsVisible {
        get {
            return visibilityRoot.gameObject.activeSelf;
        }
        private set {
            visibilityRoot.gameObject.SetActive( value );
        }
    }

    public bool CanSelectRecipes { get; private set; }

    public void Load( GraphicPotionInstance[] library ) {
        this.library = library;

        // Every slot gets its index, and slots past the end of the array are deactivated; with 5
        // slots and 3 potions, slots 3 and 4 are hidden.
        for ( int i = 0; i < recipeSlots.Length; i++ ) {
            recipeSlots[i].Index = i;
            if ( i < library.Length ) {
                recipeSlots[i].PotionType  = library[i].potionType;
                recipeSlots[i].PotionScore = library[i].score;
                recipeSlots[i].Recipe      = library[i].shortRecipe;
                recipeSlots[i].IsSelectable = true;
                recipeSlots[i].IsActive     = true;
            } else {
                recipeSlots[i].IsActive = false;
            }
        }
    }

    public IEnumerator Open( bool selectable ) {
        for ( int i = 0; i < recipeSlots.Length; i++ ) {
            if ( i < library.Length ) {
                recipeSlots[i].IsSelectable = selectable;
            } else {
                recipeSlots[i].IsSelectable = false;
            }
        }

        interactionReceiver.isOpen = true;

        CanSelectRecipes = selectable;
        if ( selectable ) {
            tipLabel.text = LocalizationManager.LocalizedString( "RECIPES_HINT_DRAW" );
            // Stops the toggle group reached through slot 0 from switching off, while selection is
            // possible; OnConfirmSelection re-enables switch-off on the selected slot's group.
            recipeSlots[0].selector.group.allowSwitchOff = false;
            peekButton.interactable = true;
        } else {
            tipLabel.text = LocalizationManager.LocalizedString( "RECIPES_CLOSE" );
        }

        confirmIsShown = false;
        tipLabel.enabled = true;

        // The inhibitor is active only in view-only mode, and the peek button only in selection
        // mode.
        inhibitor.gameObject.SetActive( !selectable );
        peekButton.gameObject.SetActive( selectable );

        // An already visible panel restores only slots in the disabled graphic state. A hidden one
        // is activated and waits one frame before the peek animator is set.
        if ( IsVisible ) {
            for ( int i = 0; i < recipeSlots.Length; i++ ) {
                if ( recipeSlots[i].IsDisableGraphicState ) {
                    recipeSlots[i].BringIn();
                }
            }
        } else {
            IsVisible = true;
            yield return null;
            if ( peekAnima ) {
                peekAnima.SetBool("onOff", true);
            }
        }

        yield return null;
    }

    public IEnumerator Close() {
        CanSelectRecipes = false;

        bool broughtIn = false;
        peekButton.interactable = false;
        foreach ( RecipePageGraphic recipe in recipeSlots ) {
            if ( recipe.IsDisableGraphicState ) {
                recipe.BringIn();
                broughtIn = true;
                
                // Yields one frame per restored slot, so the slots animate in one after another.
                yield return null;
            }
        }

        // The 0.75 s pause happens only when at least one slot was brought back in.
        if ( broughtIn ) {
            yield return new WaitForSeconds( 0.75f );
        }

        foreach ( RecipePageGraphic recipe in recipeSlots ) {
            recipe.PutOut();

            yield return null;
        }

        anima.SetTrigger( "out" );

        if ( peekAnima ) {
            peekAnima.SetBool("onOff", false);
        }
        inhibitor.gameObject.SetActive( false );
        
        // Waits for the "out" animation before deactivating the root.
        yield return new WaitForSeconds( 0.75f );

        IsVisible = false;

        interactionReceiver.isOpen = false;

        yield return null;
    }

    public void OnSelect( int index ) {
        // CanSelectRecipes is set only by Open(true) and is cleared by Close and by confirming, so
        // selections are ignored at all other times.
        if ( !CanSelectRecipes ) {
            return;
        }

        recipeSlots[index].ToggleInteraction();

        // Only the first selection since Open shows the confirm button and hides the hint; later
        // selections change just the slot.
        if ( recipeSlots[index].IsSelected && !confirmIsShown ) {
            confirmIsShown = true;
            confirmSelectionButtonAnima.SetTrigger( "inOut_bottom" );
            tipLabel.enabled = false;
        }
    }

    public void OnConfirmSelection() {
        peekButton.interactable = false;

        for ( int i = 0; i < recipeSlots.Length; i++ ) {
            recipeSlots [i].IsSelectable = false;
        }

        // For each selected slot this confirms it and fires the confirm button trigger again,
        // which takes the button back out.
        for ( int i = 0; i < recipeSlots.Length; i++ ) {
            if ( recipeSlots[i].IsSelected ) {
                recipeSlots[i].selector.group.allowSwitchOff = true;
                recipeSlots[i].ConfirmSelection();
                confirmSelectionButtonAnima.SetTrigger( "inOut_bottom" );
                CanSelectRecipes = false;
            }
        }

        StartCoroutine(waitForDraw());
    }
    
    /// <summary>
    /// Waits 0.8 s after confirming before the receiver is told, giving the slot confirmation
    /// animation time to play.
    /// </summary>
    public IEnumerator waitForDraw()
    {
        yield return new WaitForSeconds (0.8f) ;
        interactionReceiver.ConfirmSelection();
    }

    /// <summary>
    /// The peek animator gets the inverse of visible, while the panel and every slot get "look" set
    /// to visible.
    /// </summary>
    public void TogglePeek( bool visible ) {
        if ( peekAnima ) {
            peekAnima.SetBool( "onOff", !visible );
        }
        anima.SetBool( "look"   , visible );

        for ( int i = 0; i < recipeSlots.Length; i++ ) {
            recipeSlots[i].anima.SetBool( "look", visible );
        }
    }
}
