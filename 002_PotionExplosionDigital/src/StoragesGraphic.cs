/*
 * Coordinates a row of SingleStorageGraphic instances by index. The stock and pour calls check the
 * index against the array and forward to the storage's fill methods. Ingredient particles are
 * spawned from a storage's draggableIngredientRef and moved to its entry point at stockSpeed
 * before one notch is added. The row can be set from saved snapshots or used to build modified
 * copies of them. It also switches push, glow and tutorial highlight across storages by ingredient
 * eligibility.
 */
using UnityEngine;
using System.Collections;

public class StoragesGraphic : MonoBehaviour {
	public SingleStorageGraphic[] storages;

	public HighlightManager hManager;
    
    /// <summary>
    /// Local units per second: 300 units of travel at 200 takes 1.5 s.
    /// </summary>
    public float stockSpeed = 200;
	void Start () {
	
	}

	/// <summary>
	/// Returns null for an index outside the array.
	/// </summary>
	public RectTransform StockableIngredientInstance(Vector3 explosionPosition, int storageIndex) {
		if(storageIndex < 0 || storageIndex >= storages.Length) {
			return null;
		}

		return readyParticles (storageIndex, explosionPosition);
	}

	public void StockIngredient(Vector3 explosionPosition, int storageIndex) {
		if(storageIndex < 0 || storageIndex >= storages.Length) {
			return;
		}

		StartCoroutine(moveParticlesToStorage (readyParticles (storageIndex, explosionPosition), storageIndex));
	}

	/// <summary>
	/// Neither DraggableParticles overload checks the index.
	/// </summary>
	public RectTransform DraggableParticles(Vector3 explosionPosition, int storageIndex) {
		return readyParticles (storageIndex, explosionPosition);
	}

	public RectTransform DraggableParticles(int storageIndex) {
		return readyParticles (storageIndex);
	}

	/// <summary>
	/// Checks no index; the given ingredient is moved and then destroyed by moveParticlesToStorage.
	/// </summary>
	public void StockIngredient(int storageIndex, RectTransform ingredient) {
		StartCoroutine(moveParticlesToStorage(ingredient, storageIndex));
	}

	public void StockIngredient(int storageIndex) {
		if(storageIndex < 0 || storageIndex >= storages.Length) {
			return;
		}

		storages[storageIndex].FillOneNotch();
	}

	public void PourIngredient(int storageIndex, int pouredQuantity) {
		if(storageIndex < 0 || storageIndex >= storages.Length) {
			return;
		}

		storages[storageIndex].Pour (pouredQuantity);
	}

	public void PourIngredient(int storageIndex) {
		if(storageIndex < 0 || storageIndex >= storages.Length) {
			return;
		}

		storages[storageIndex].PourOneNotch();
	}

	/// <summary>
	/// Plays the ingredient along the spline from position 0 and polls a flag set by
	/// SplineEndReached. It then destroys the spline object before invoking doneCallback.
	/// </summary>
	IEnumerator brewSpline(IngredientSplineInstance spline, RectTransform ingredient, System.Action doneCallback) {
		spline.ControllerContent = ingredient;
		spline.ingredientController.Prepare();
		spline.ingredientController.AbsolutePosition = 0;
		spline.ingredientController.InitialPosition = 0;

		bool brewEnded = false;

		spline.SplineEndReached += delegate(IngredientSplineInstance s) {
			brewEnded = true;
		};

		spline.ingredientController.Play();
		while (!brewEnded) {
			yield return null;
		}

		Destroy (spline.gameObject);

		if (doneCallback != null) {
			doneCallback();
		}
	}

	/// <summary>
	/// Parents the copy under the storage and sets its world position; the overload without a
	/// position leaves it unparented.
	/// </summary>
	RectTransform readyParticles(int storageIndex, Vector3 position) {
		RectTransform particles = Instantiate (storages [storageIndex].draggableIngredientRef) as RectTransform;
		particles.SetParent (storages [storageIndex].GetComponent<RectTransform>());
		particles.localScale = Vector3.one;
		particles.position = position;

		Animator particlesAnimator = particles.GetComponent<Animator> ();
		particlesAnimator.SetTrigger ("drag");

		return particles;
	}

	RectTransform readyParticles(int storageIndex) {
		RectTransform particles = Instantiate (storages [storageIndex].draggableIngredientRef) as RectTransform;

		Animator particlesAnimator = particles.GetComponent<Animator> ();
		particlesAnimator.SetTrigger ("drag");

		return particles;
	}

	IEnumerator moveParticlesToStorage(RectTransform ingredientRoot, int storageIndex) {
		Vector3 slotPosition  = storages [storageIndex].storageEntryPoint.localPosition;
		Vector3 startPostion  = ingredientRoot.localPosition;
		// Duration comes from the distance between local positions divided by stockSpeed, so every
		// ingredient travels at the same speed.
		float time            = Vector3.Distance (slotPosition, startPostion) / stockSpeed;
		
		float delta = 0;
		while (Mathf.Clamp(delta / time, 0, 1) != 1) {
			ingredientRoot.localPosition = Vector3.Lerp (startPostion, slotPosition, delta/time);
			delta += Time.deltaTime;
			yield return null;
		}
		// Snaps to the exact slot position, because the loop may stop just short of it.
		ingredientRoot.localPosition = slotPosition;

		Animator anima = ingredientRoot.GetComponent<Animator> ();
		
		anima.SetTrigger ("stop");
		storages [storageIndex].FillOneNotch ();

		// Removal is delayed one second, leaving time for the "stop" animation.
		Destroy (ingredientRoot.gameObject, 1);
	}

    public void DripAll()
    {
        foreach (SingleStorageGraphic storageGraphic in storages)
        {
            storageGraphic.Drip();
        }
    }

    public void LoadSnapshots(StorageSlotSnapshot[] snapshots)
    {
        foreach (StorageSlotSnapshot snap in snapshots)
        {
            // Each snapshot names its own slot, so order does not matter, but slotIndex is not
            // range-checked.
            storages[snap.slotIndex].FillTo(snap.fillLevel);
        }
    }

    /// <summary>
    /// Builds snapshots without changing any storage: fill is the current count plus mods[i], so 3
    /// and -2 give 1. mods needs at least one entry per storage.
    /// </summary>
    public StorageSlotSnapshot[] CreateTempModifiedSnapshot(int[] mods)
    {
        StorageSlotSnapshot[] snaps = new StorageSlotSnapshot[storages.Length];
        for (int i = 0; i < snaps.Length; i++)
        {
            snaps[i] = new StorageSlotSnapshot()
            {
                slotIndex   = i,
                fillLevel   = mods[i] + storages[i].ActualFill
            };
        }

        return snaps;
    }

	public void SetPushEnabledOnStorage(int storageIndex) {
		for (int i = 0; i < storages.Length; i++) {
            // Exactly the storage at storageIndex pushes; an index out of range turns push off on
            // all.
            storages[i].Push = i == storageIndex;
		}
	}

    public void GlowOnElegible(int ingredient)
    {
        for (int i = 0; i < storages.Length; i++)
        {
            // Passing -1 as the source always passes the source check, so only the ingredient
            // match counts; ingredient -1 turns off every glow.
            storages[i].Glow = (ingredient != -1 && storages[i].ValidationFunction(-1, ingredient));
        }
    }

	public void HighlightElegible(int ingredient) {
		for (int i = 0; i < storages.Length; i++) {
			hManager.SetGroupElementsHighlightEnabled((ingredient != -1 && storages[i].ValidationFunction(-1, ingredient)), (int) TutorialHighlightGroupTags.HG_STORAGES, i);
		}
	}

	public void DEV_FillOneNotchOnAll() {
		foreach (SingleStorageGraphic storage in storages) {
			storage.FillOneNotch ();
		}
	}
}
