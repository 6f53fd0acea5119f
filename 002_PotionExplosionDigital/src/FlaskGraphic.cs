/*
 * Drives the flask's slot graphics: finding free or matching slots, animating a slot's liquid up
 * when an ingredient is stocked and down when it is poured, and saving or restoring slot contents
 * as snapshots. Slots are reserved through IsLocked: GetFreeSlotIndex and IngredientSlotIndex lock
 * a slot, and StockIngredient or pourProcess unlock it when its animation ends. QueuePrismaticPour
 * raises a per-ingredient preview count; PourIngredientPreview consumes the queue and plays the
 * pour, and once the queue is empty each PourIngredient of a previewed type uses up one count
 * instead of animating again. Glow and highlight helpers mark slots through each slot's
 * ValidationFunction.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public struct FlaskSlotSnapshot
{
	public int slotIndex;
	public int ingredientType;

	public override string ToString()
	{
		// The ingredient number is cast to a debug enum only for readable output.
		return string.Format("( FS {0} | {1} )",slotIndex,(PEXDebug.PEXIngredientsDescriptions)ingredientType);
	}
}

public class FlaskGraphic : MonoBehaviour
{
	public FlaskSlotGraphic[] slots;
	
	public Animator anima;
	public FlaskHighlightController highlightsController;
	
	/// <summary>
	/// True only when no slot is free; a free slot that is locked still makes the flask not full,
	/// and an empty slots array counts as full.
	/// </summary>
	public bool IsFull
	{
		get
		{
			bool isFull = false;
			foreach(FlaskSlotGraphic f in slots){
				isFull = isFull || f.IsFree;
			}
			return !isFull;
		}
	}


		
	/// <summary>
	/// Per-ingredient count of pours already shown ahead of time; it is created by the first
	/// QueuePrismaticPour.
	/// </summary>
	int[] previews;
	int prismaticQueue;
	public bool HasPrismaticQueue{
		get{
			return prismaticQueue > 0;
		}
	}
	
	bool prismaActive;
	public bool IsPrismaticStateActive{
		get{ return prismaActive; }
		set{
			// The flask highlight is switched on whether the state is being turned on or off.
			highlightsController.Highlighted = true;
			prismaActive = value;
			for(int f = 0; f < slots.Length; f++){
				slots[f].IsPrismaticStateActive = prismaActive;
			}
		}
	}
	
	public bool[] AcceptanceMap{
		// Reads the first slot's map only; the setter hands the same array to every slot and
		// ignores null.
		get{ return slots[0].AcceptanceMap; }
		set{
			if(value == null)
				return;
			foreach(FlaskSlotGraphic f in slots)
				f.AcceptanceMap = value;
		}
	}

	//GETTORS
	public RectTransform FlaskSlotDraggableContentInstance(int flaskSlotIndex)
	{
		// Null for an out-of-range index or a free slot.
		if(flaskSlotIndex >= 0 && flaskSlotIndex < slots.Length && !slots[flaskSlotIndex].IsFree)
		{
			RectTransform dragContent = slots[flaskSlotIndex].DraggableIngredientInstance(false);
			return dragContent;
		}
		else
			return null;
	}
	
	//SPAWNERS
	public int GetFreeSlotIndex()
	{
		// The slot found is locked before it is returned, so it stays reserved until
		// StockIngredient is called with that index; -1 when none is free.
		for(int f = 0; f<slots.Length; ++f)
		{
			if(slots[f].IsFree && !slots[f].IsLocked)
			{
				slots[f].IsLocked = true;
				return f;
			}
		}
		return -1;
	}
	
	//ANIMATIONS
	const int FILL_LAYER_INDEX = 2;
	public IEnumerator StockIngredient(int ingredientType,int slotIndex = -1)
	{
		// A given index fills that slot; -1 fills the first free unlocked slot, and nothing
		// happens if there is none.
		if(slotIndex != -1){
			slots[slotIndex].StockIngredient(ingredientType);
			yield return StartCoroutine(liquidVariationStirProcess(slotIndex,0,1));
			slots[slotIndex].IsLocked = false;
		}
		else{
			int f = 0;
			foreach (FlaskSlotGraphic flaskSlot in slots)
			{
				if(flaskSlot.IsFree && !flaskSlot.IsLocked)
				{
					flaskSlot.StockIngredient(ingredientType);
					yield return StartCoroutine(liquidVariationStirProcess(f,0,1));
					flaskSlot.IsLocked = false;
					break;
				}
				++f;
			}
		}
	}
	
	/// <summary>
	/// Scrubs the "fill" state's normalized time from startFill to finalFill over 0.5 s while
	/// stirring, playing the increase sound only when the level rises, then sets the exact final
	/// level.
	/// </summary>
	private IEnumerator liquidVariationStirProcess(int flaskSlotIndex, float startFill, float finalFill)
	{
		if(finalFill > startFill){
			PEXGameplayAudio.Instance.PlayFlaskIncrease();
		}
		slots[flaskSlotIndex].liquidAnima.SetFloat("stir_speed",1);
		float time = 0.5f;
		float delta = 0;
		while(Mathf.Clamp(delta/time,0,1) != 1){
			slots[flaskSlotIndex].liquidAnima.Play("fill",FILL_LAYER_INDEX,Mathf.Lerp(startFill,finalFill,delta/time));
			delta += Time.deltaTime;
			yield return null;
		}
		
		slots[flaskSlotIndex].liquidAnima.Play("fill",FILL_LAYER_INDEX,finalFill);
		slots[flaskSlotIndex].liquidAnima.SetFloat("stir_speed",0);

	}
	
	private void snapToEmpty(int flaskSlotIndex)
	{
		slots[flaskSlotIndex].liquidAnima.Play("fill",FILL_LAYER_INDEX,0);
	}

	private void snapToFull(int flaskSlotIndex)
	{
		slots[flaskSlotIndex].liquidAnima.Play("fill",FILL_LAYER_INDEX,1);
	}

	/// <summary>
	/// Locks and returns the first unlocked slot holding that type, or -1.
	/// </summary>
	public int IngredientSlotIndex(int ingredientType)
	{
		for(int f = 0; f < slots.Length; ++f)
		{
			FlaskSlotGraphic fs = slots[f];
			if(!fs.IsLocked && fs.StockedType == ingredientType){
				fs.IsLocked = true;
				return f;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Mirrors the early exit in PourIngredient: true when that call would use up a preview count
	/// instead of animating.
	/// </summary>
	public bool WillPourPreview(int ingredientType, int slotIndex = -1)
	{
		if( prismaticQueue > 0 )
			return false;
		if(previews != null)
		{
			if(ingredientType != -1)
			{
				if(previews[ingredientType] > 0)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	public IEnumerator PourIngredient(int ingredientType, int slotIndex = -1)
	{
		// While the prismatic queue is empty, a previewed type uses up one count and returns
		// without pouring.
		if(prismaticQueue <= 0 && previews != null){
			if(ingredientType != -1){
				if(previews[ingredientType] > 0){
					--previews[ingredientType];
					yield break;
				}
			}
		}
		for(int f = 0; f < slots.Length; ++f)
		{
			FlaskSlotGraphic fs = slots[f];
			// With slotIndex -1 the first slot holding the type is poured; otherwise that exact
			// slot.
			if((fs.StockedType == ingredientType && slotIndex == -1) || slotIndex == f){
				yield return StartCoroutine(pourProcess(f));
				yield break;
			}
		}
	}
	
	public void QueuePrismaticPour(int ingredientType)
	{
		if(previews == null){
			previews = new int[4];
		}
		// ingredientType must be 0 to 3 to fit the four-entry array.
		++previews[ingredientType];
		++prismaticQueue;
	}
	
	public IEnumerator PourIngredientPreview(int ingredientType, int slotIndex = -1)
	{
		// The queue drops by one even when no pour is played below.
		if(prismaticQueue > 0) --prismaticQueue;
		if(previews != null){
			if(ingredientType != -1){
				if(previews[ingredientType] > 0){
					for(int f = 0; f < slots.Length; ++f)
					{
						FlaskSlotGraphic fs = slots[f];
						if((fs.StockedType == ingredientType && slotIndex == -1) || slotIndex == f){
							yield return StartCoroutine(pourProcess(f));
							yield break;
						}
					}
				}
			}
		}
	}
	
	public void PourAll(){
				for(int f = 0; f < slots.Length; ++f)
				{
					// Starts every drain at once without waiting for any of them.
					StartCoroutine(pourProcess(f));
				}
	}


	
	
	private IEnumerator pourProcess(int flaskSlotIndex)
	{
		// The slot stays locked during the drain, so the lookups that skip locked slots pass it
		// over, and it is emptied with PourContent only once the level reaches zero.
		slots[flaskSlotIndex].IsLocked = true;
		
		yield return StartCoroutine(liquidVariationStirProcess(flaskSlotIndex,1,0));
		slots[flaskSlotIndex].PourContent();
		slots[flaskSlotIndex].IsLocked = false;
	}
	
	//SNAPSHOT

	public void LoadSnapshots(FlaskSlotSnapshot[] snapshots, bool animate = true)
	{
		foreach(FlaskSlotSnapshot s in snapshots)
		{
			// Type 15 snaps the level to empty before being stored; any other type is stored and
			// filled, animated or snapped.
			if(s.ingredientType != 15){
				slots[s.slotIndex].StockIngredient(s.ingredientType);
				if(animate)
				{
					StartCoroutine(liquidVariationStirProcess(s.slotIndex,0,1));
				}
				else
					snapToFull(s.slotIndex);
			}
			else{
				snapToEmpty(s.slotIndex);
				slots[s.slotIndex].StockIngredient(s.ingredientType);
			}
			
		}
	}
	
	public FlaskSlotSnapshot[] CreateSnapshot()
	{
		FlaskSlotSnapshot[] snapshot = new FlaskSlotSnapshot[slots.Length];
		for(int f = 0; f < snapshot.Length; ++f)
		{
			// One entry per slot, in slot order.
			snapshot[f] = new FlaskSlotSnapshot{slotIndex = f, ingredientType = slots[f].StockedType};
		}
		return snapshot;
	}

	
	//HELPING
	public void SetPushEnabledOnSlot(int slotIndex){
		for(int f = 0; f < slots.Length; ++f){
			// Exactly one slot is pushed, or none when the index is out of range.
			slots[f].Push = (f == slotIndex);
		}
	}
	public int GetPushedSlotIndex()
	{
		for(int f = 0; f < slots.Length; ++f)
		{
			if(slots[f].Push)
				return f;
		}
		return -1;
	}
	
	public void GlowOnElegible(int ingredient)
	{
		for(int f = 0; f < slots.Length; ++f){
			// An ingredient of -1 turns glow off on every slot.
			slots[f].Glow = (ingredient != -1) && slots[f].ValidationFunction(-1,ingredient);
		}
	}
	
	 public void HighlightExclusivelySlot(int slotIdnex)
    {
        for (int f = 0; f < slots.Length; ++f)
        {
            // Only the given slot keeps its highlight; an out-of-range index leaves none.
            highlightsController.SetHighlightEnable(f == slotIdnex, f);
        }
    }

    public void HighlightElegible(int ingredient)
    {
        for (int f = 0; f < slots.Length; ++f)
        {
            highlightsController.SetHighlightEnable((ingredient != -1) && slots[f].ValidationFunction(-1, ingredient), f);
        }
    }
	public void GlowEnabledOnSlot(int slotIndex, bool glow)
	{
		if(slotIndex >= 0 && slotIndex < slots.Length)
			slots[slotIndex].Glow = glow;
	}
	
	//DEVELOPMENT
	public void DEV_Fill()
	{
		StartCoroutine(StockIngredient(0));
		StartCoroutine(StockIngredient(1));
		StartCoroutine(StockIngredient(2));
	}
	
	public void DEV_Drip()
	{
		PourAll();
	}
	
	public void DEV_Clean()
	{
		snapToEmpty(0);
		snapToEmpty(1);
		snapToEmpty(2);
	}
}
