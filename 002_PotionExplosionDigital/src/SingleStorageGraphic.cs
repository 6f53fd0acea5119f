/*
 * Animates one ingredient storage: a count label, a liquid level and, when the object also has an
 * IDragSource, the drag-out gestures. The fill methods change the logical count (logicFill) at
 * once and set a target fill clamped to the capacity. executeStirFillProcess then scrubs the
 * "fill" animation from the last shown fraction to the target over dev_animationDuration. The
 * label either changes at once or when the animator's callback fires after the "update" trigger.
 * Start creates the fill state with maxStorageCapacity and hooks up drop validation and the drag
 * handlers, so it must run before any fill or pour call.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;

public class SingleStorageGraphic : MonoBehaviour, IGlowableElementGraphic {
	private const int FILL_LAYER_INDEX   = 2;
	private const int BUBBLE_LAYER_INDEX = 2;

	public RectTransform storageEntryPoint;
	public RectTransform draggableElementRef;
	public RectTransform draggableIngredientRef;
	public Animator anima;
	public Animator liquidAnima;
	public TextMeshProUGUI countText;

    public int maxStorageCapacity;

	public BasicHighlightableObject highlightController;
	public IngredientSplineDrawer splineDrawer;
	
	[CodyV3Parameter (false)]
	public Vector3 splineDrawStart;
    public float dev_animationDuration = 0.5f;
    /// <summary>
    /// Raised on a successful drop with the drawn spline; whether anything is subscribed also
    /// decides the argument passed to ReadyForNewDraw.
    /// </summary>
    public Action<SingleStorageGraphic, IngredientSplineInstance> BrewInteractionCompleted;

	FillProcess fProcess;
	IDragSource dragSrc;
    AnimationCallbackListener callbackListener;
	public bool Glow {
		get {
			return anima.GetBool ("pull");
		}
		set {
			anima.SetBool("pull", value);
		}
	}

	public bool Push {
		get {
			return anima.GetBool ("push");
		}
		set {
			anima.SetBool("push", value);
		}
	}

	/// <summary>
	/// Uses the target fill, not the count: a target of 3 with capacity 4 gives 75.
	/// </summary>
	public int ActualFillPercentage {
		get {
			return (int) (fProcess.FillPercentage * 100);
		}
	}

    public int ActualFill
    {
        get
        {
            return fProcess.logicFill;
        }
    }

	void Start () {
        callbackListener = anima.gameObject.GetComponent<AnimationCallbackListener>();
        // Writing the label from the animation's mark lets the number change in step with the
        // "update" animation that updateCountLabel triggers.
        callbackListener.MarkOccurred += () =>
        {
            countText.text = fProcess.logicFill.ToString();
        };

		fProcess = new FillProcess {
			active          = false,
			maximumCapacity = maxStorageCapacity,
			logicFill       = 0,
			currentFill     = 0
		};

		DropDestination destination = base.GetComponent<DropDestination>();
		// Rejects null. With a drag source, ValidationFunction decides. Without one, any element
		// whose sourceId is nonzero is accepted. dragSrc is read when a drop is checked, so
		// assigning it after this registration still takes effect.
		destination.DropValidationFunction += delegate(DropDestination dest, DroppableElement element) {
			if (element == null) {
				return false;
			}

			if (dragSrc != null) {
				return ValidationFunction(element.sourceId, element.elementId);
			} else {
				return element.sourceId != 0;
			}
		};

		dragSrc = base.GetComponent<IDragSource>();
		if (dragSrc != null) {
			initDragAndDropFeedbacks ();
		}
	}

	private void initDragAndDropFeedbacks() {
		dragSrc.GetDraggedElement += delegate(IDragSource src) {
			// Builds the dragged visual: a draggableElementRef copy with a copy of the spline
			// brush as its child, centred, at scale one, with its "drag" trigger set.
			RectTransform instance = Instantiate (draggableElementRef) as RectTransform;
            DraggableIngredient ingredientInstance = instance.GetComponent<DraggableIngredient>();
            
            ingredientInstance.ingredientInstance   = Instantiate(splineDrawer.brushRef) as RectTransform;
            Animator animaI                         = ingredientInstance.ingredientInstance.GetComponent<Animator>();
            animaI.SetTrigger("drag");

            ingredientInstance.ingredientInstance.SetParent(instance);
            ingredientInstance.ingredientInstance.localPosition = Vector3.zero;
            ingredientInstance.ingredientInstance.localScale = Vector3.one;
			
			return instance;
		};

		dragSrc.OnDragBegin += delegate(IDragSource src, Vector3 pos) {
			Push = true;
			splineDrawer.StartDraw (Camera.main.WorldToScreenPoint(splineDrawStart));
		};

		// Shared by the handlers below; holds the destination that is currently glowing, and a
		// drop counts as a brew only when it is set.
		DropDestination dropDestinationRef = null;
		dragSrc.OnDragEnded += delegate(IDragSource src, IDragSource.DragEndResult result, Vector3 pos) {
			Push = false;
			
			if(dropDestinationRef != null) {
				IGlowableElementGraphic glow = dropDestinationRef.GetComponent<IGlowableElementGraphic>();
				glow.Glow = false;
				dropDestinationRef = null;

				splineDrawer.FinalizeDraw(pos);

				if(BrewInteractionCompleted != null) {
					BrewInteractionCompleted(this, splineDrawer.SplineInstance);
				}
                
				// Passes true only when no BrewInteractionCompleted handler is subscribed.
				splineDrawer.ReadyForNewDraw(BrewInteractionCompleted == null);
			} else {
				splineDrawer.CancelDraw();
			}
		};

		dragSrc.OnDropCancelled += delegate(IDragSource src, DroppableElement element) {
            Push = false;
			if(dropDestinationRef != null) {
				IGlowableElementGraphic glow = dropDestinationRef.GetComponent<IGlowableElementGraphic>();
				glow.Glow = false;
				dropDestinationRef = null;
			}
			splineDrawer.CancelDraw();
		};

		dragSrc.OnDragging += delegate(IDragSource src, Vector3 pos) {
			splineDrawer.Draw (pos);

			DropDestination dest = DragContext.Instance.CheckCurrentLandingTarget();
			// On a target change, the previous target stops glowing. The new target is tracked
			// only if it has an IGlowableElementGraphic. Losing the target clears the reference;
			// it must be non-null here, because dest is null and differs from it.
			if(dest != dropDestinationRef) {
				if(dest != null) {
					IGlowableElementGraphic glow = null;
					if(dropDestinationRef != null) {
						glow = dropDestinationRef.GetComponent<IGlowableElementGraphic>();
						glow.Glow = false;
					}
					
					glow = dest.GetComponent<IGlowableElementGraphic>();
					if(glow != null) {
						glow.Glow = true;
						dropDestinationRef = dest;
					}
				} else {
					IGlowableElementGraphic glow = dropDestinationRef.GetComponent<IGlowableElementGraphic>();
					glow.Glow = false;
					dropDestinationRef = null;
				}
			} 
		};
	}

	/// <summary>
	/// A struct held in a field, so the methods change fProcess in place.
	/// </summary>
	struct FillProcess {
		public float maximumCapacity;

		public bool active;

		public int logicFill;
		public float currentFill;

		float tagetFill;
        public float DesiredFill
		{
			get
			{
				return tagetFill;
			}
			set
			{
				// Clamps to [0, maximumCapacity]; with capacity 5, setting 7 stores 5 and setting
				// -1 stores 0.
				tagetFill = Mathf.Max (Mathf.Min (value, maximumCapacity), 0);
			}
		}

		public float FillPercentage {
			get {
				return tagetFill / maximumCapacity;
			}
		}
	}

	public bool ValidationFunction(int source, int ingredient) {
		// Source 0 and 3 are refused, and the ingredient must equal the drag source's eventId. The
		// cast requires the drag source to be a DefaultDragSource.
		return source != 0 && source != 3 && ingredient == (dragSrc as DefaultDragSource).eventId;
	}

	public void FillOneNotch() {
		fProcess.logicFill ++;
        updateCountLabel(true, true);

        fProcess.DesiredFill += 1;
		
		// A running stir coroutine reads FillPercentage every frame, so it takes up the new target
		// rather than starting a second pass.
		if(!fProcess.active) {
			StartCoroutine (executeStirFillProcess());
		}
	}

    public void FillTo(int finalFillLevel)
    {
        // The sound plays only when the level rises. The label animates only when the count
        // changes and is written at once otherwise.
        bool gain = 1 == 1 && finalFillLevel > fProcess.logicFill;
        bool countUpdateRequired = finalFillLevel != fProcess.logicFill;

        fProcess.logicFill = finalFillLevel;
        updateCountLabel(gain, countUpdateRequired);

        fProcess.DesiredFill = finalFillLevel;
        
        if (!fProcess.active)
        {
            StartCoroutine(executeStirFillProcess());
        }
    }

	public void PourOneNotch() {
		fProcess.logicFill --;
        updateCountLabel(false, true);

		// The count has no lower clamp here. The visible level drops only while the count is below
		// capacity: with capacity 5, going from 7 to 6 leaves it full.
		if (fProcess.logicFill < maxStorageCapacity) {

			fProcess.DesiredFill -= 1;
			
			if(!fProcess.active) {
				StartCoroutine (executeStirFillProcess());
			}
		}
	}

	public void Pour(int pouredQuantity) {
		// The count never goes below zero, and DesiredFill is set to the new count and then
		// clamped itself.
		fProcess.logicFill = Mathf.Max (fProcess.logicFill - pouredQuantity, 0);
        updateCountLabel(false, true);

		if (fProcess.logicFill < maxStorageCapacity) {

			fProcess.DesiredFill = fProcess.logicFill;
			
			if(!fProcess.active) {
				StartCoroutine (executeStirFillProcess());
			}
		}
	}

    public void Drip()
    {
        // Goes through FillTo, so emptying never plays the increase sound.
        FillTo(0);
    }

	/// <summary>
	/// Blends the normalized time from currentFill toward FillPercentage. At half the duration,
	/// going from 0.2 to 0.6 shows 0.4. The active flag keeps these passes from overlapping.
	/// </summary>
	IEnumerator executeStirFillProcess() {
		fProcess.active = true;
		
		float actualWeight = fProcess.currentFill;
		liquidAnima.SetFloat ("stir_speed", 1);

        float time = dev_animationDuration;
		float delta = 0;

        while (Mathf.Clamp(delta / time, 0, 1) != 1)
        {
            liquidAnima.Play ("fill", FILL_LAYER_INDEX, Mathf.Lerp (actualWeight, fProcess.FillPercentage, delta/time));
			delta += Time.deltaTime;
			yield return null;
		}
		
		liquidAnima.Play ("fill", FILL_LAYER_INDEX, fProcess.FillPercentage);
		fProcess.currentFill = fProcess.FillPercentage;
		liquidAnima.SetFloat ("stir_speed", 0);
		
		fProcess.active = false;
	}

	public void SetEligibleHighlightEnabled(bool enable) {
		// Turning on always applies. Turning off applies only to a highlighted storage whose count
		// is zero, so non-empty storages stay highlighted.
		if ( enable || (!enable && highlightController.Highlighted && fProcess.logicFill == 0)) {
			highlightController.Highlighted = enable;
		}
	}

    /// <summary>
    /// playSound picks the increase sound. animate leaves the label to the "update" animation's
    /// callback, and otherwise writes it now.
    /// </summary>
    private void updateCountLabel(bool playSound, bool animate = true)
    {
        if (playSound)
            PEXGameplayAudio.Instance.PlayStorageIncrease();

        if (animate)
        {
            anima.SetTrigger("update");
        } else
        {
            countText.text = fProcess.logicFill.ToString();
        }
    }
}
