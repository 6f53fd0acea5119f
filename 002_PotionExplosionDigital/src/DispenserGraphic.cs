/*
 * Lays out marbles as UI objects on a grid of tracks (columns) and rows inside the dispenser's
 * RectTransform, and animates them falling, being taken and being refilled. A private blueprint
 * turns the rect size and the inspector specifications into slot positions, and it is rebuilt
 * whenever the rect changes size. Each track is a list of DispenserSlot whose list position is the
 * row the marble belongs in. readyMarble spawns marbles above the grid, and coroutines such as
 * moveMarbleToSlot, updateTrackSlots and releaseTrack slide them down to that row. Highlighting
 * leaves some slots interactive and spinning and disables the rest, and the DispenserState setter
 * stops the spin when an active state is left. Start must run before any member that touches
 * tracks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using System.Linq;
using UnityEngine.UI;

/**

    DispenserGraphic.cs implements all the control methods for the marbles behaviour during the turns of the game.

    - marbles highlights on available interactions and are scrollables

 */
public class DispenserGraphic : MonoBehaviour {

	public DispenserInteractions interactions;
	public DispenserHighlightController highlightsController;

	public RectTransform slotInstanceRef;
	public RectTransform[] availableMarbleRefs;
	public Vector3 marbleScale;
	public AnimationCurve fallCurve;
	public float gravity;

	public DispenserBlueprintSpecifications dimensions;

	/// <summary>
	/// Grid settings edited in the inspector; width and height are hidden there because
	/// OnRectTransformDimensionsChange overwrites them from the rect.
	/// </summary>
	[System.Serializable]
	public struct DispenserBlueprintSpecifications
	{
		public int trackNum;
		public int rowNum;
		public Vector2 lateralPadding;
		public Vector2 verticalPadding;
		public int spawnRowGap;
		[HideInInspector]
		public float width;
		[HideInInspector]
		public float height;
				
		/// <summary>
		/// x and y of each padding vector are the two opposite sides, so width 500 with
		/// lateralPadding (10,10) leaves 480.
		/// </summary>
		public float EffectiveWidth {get {return width - (lateralPadding.x + lateralPadding.y);}}
		public float EffectiveHeight {get {return height - (verticalPadding.x + verticalPadding.y);}}
		/// <summary>
		/// Raw cell size before squaring, e.g. 480 wide over 4 tracks gives 120 per track.
		/// </summary>
		public float SlotGapWidth {get {return (EffectiveWidth / trackNum);}}
		public float SlotGapHeight {get {return (EffectiveHeight / rowNum);}}
	}
	/// <summary>
	/// Geometry derived from the specifications, kept in DispenserGraphic.blueprint and rebuilt on
	/// each size change.
	/// </summary>
	private struct DispenserBlueprint {

		public DispenserBlueprintSpecifications dimensions;
		public Vector2 slotGap; //this is the effecntive size of the slot, behind the stands the Contents
		public float trackSpacing;

		public DispenserBlueprint(DispenserBlueprintSpecifications dimensions){
			this.dimensions = dimensions;
			slotGap = new Vector2{x = dimensions.SlotGapWidth,y = dimensions.SlotGapHeight};
			// Slots are forced square by taking the smaller raw dimension for both sides, e.g. a
			// raw 120 by 90 cell becomes 90 by 90.
			float minimun = Mathf.Min(slotGap.x,slotGap.y);
			slotGap = new Vector2(minimun,minimun);
			// Leftover horizontal space is split into trackNum+1 equal gaps, one left of each
			// track plus one after the last, e.g. (480 - 90*4) / 5 = 24.
			trackSpacing = (dimensions.EffectiveWidth - (minimun * dimensions.trackNum))/(dimensions.trackNum + 1);
		}
			
		/// <summary>
		/// Returns the slot centre: track t sits past t slot widths, half a slot and t+1 gaps,
		/// while rows stack upward by slot height with no gaps or padding; with slot 90 and gap 24,
		/// track 1 row 2 gives x = 90+45+48 = 183 and y = 180+45 = 225.
		/// </summary>
		public Vector2 SlotPosition(SlotIndex slotIndex){
			return new Vector2{
				x = (slotIndex.track * slotGap.x) + (slotGap.x/2) + (trackSpacing * (slotIndex.track+1)),
				y = (slotIndex.row * slotGap.y) + (slotGap.y/2)};
		}
		
		public Vector2 SlotPosition(int slotTrack, int slotRow){
			return SlotPosition(new SlotIndex{track = slotTrack, row = slotRow});
		}
		
	/*         ...rng inf
			   ^
	rows	   |         |s0,4  |s1,4  |s2,4  |s3,4  |...
			   |     +   |s0,3  |s1,3  |s2,3  |s3,3  |...
		..10   |s0,2  		|s1,2  |s2,2 		|s3,2  |...
		..9    |			|s0,1  |s1,1         |s2,1  |...
		..8    |+     	|s0,0  |s1,0  |+     |      ....
		..7  (-1,0)     (0,0)  (1,0  (2,0)    (3,0) ...
		             ...tracks>
	 */

		//this is the most controlled way to scroll the tracks
		//specially usefull to demonstrate/animate track fills and flushes
		//consider too general loops e.g. in refreshment methods
		public IEnumerator<SlotIndex> ScrollTrackFirst(){
			// Walks every cell of the grid track by track, bottom row first, whether or not a
			// marble occupies it.
			for (int t = 0; t < dimensions.trackNum; ++t) {
				for (int r = 0; r < dimensions.rowNum; ++r) {
					yield return new SlotIndex{track = t, row = r};
				}
			}
		}
	}

//---

	public bool IsEmpty{ 
		// True only when every track list is empty.
		get{
			foreach(List<DispenserSlot> track in tracks){
				if(track.Count != 0)
					return false;
			}
			return true;
		}
	}
	/// <summary>
	/// Set by PreloadMarble and cleared by ReleasePreloadedTrack and UpdateTrack.
	/// </summary>
	public bool IsPreloaded{get; private set;}

	private DispenserState dispState;
	public DispenserState DispenserState
	{
		get{ return dispState; }
		set{
			if(dispState != value){
				
				// Leaving an active state turns the spin off, and that call also empties the
				// highlighted list.
				if(dispState == DispenserState.ActiveProfessor || dispState == DispenserState.ActivePotion){
					TurnOffSpin();
				}	
			}
			dispState = value;
			// The highlight controller is told the state on every assignment, even when it is
			// unchanged.
			highlightsController.DispenserState = value;
		}
	}
	/// <summary>
	/// Holds one saved value; SaveDispenserState overwrites it and RestoreDispenserState applies it
	/// through the DispenserState setter.
	/// </summary>
	public DispenserState SavedState{get; private set;}

	private RectTransform dispenserRect;
	private DispenserBlueprint blueprint;

	/// <summary>
	/// When true, marbles are scaled to the slot width; otherwise they get the fixed marbleScale
	/// and the slot size as sizeDelta.
	/// </summary>
	public bool autoscale = true;
	
	/// <summary>
	/// tracks[t][r] is the marble that belongs in row r; its index.row can lag behind the list
	/// position until updateTrackSlots renumbers it.
	/// </summary>
	private List<DispenserSlot>[] tracks;
	private List<DispenserSlot> highlightedSlot;
	private const int marbleAnimator_spinLayerIndex = 2;
	
	void Start ()
	{
		highlightedSlot = new List<DispenserSlot>();
		// rowNum is only the initial list capacity; tracks can grow past it while refills are
		// stacked above.
		tracks = new List<DispenserSlot>[dimensions.trackNum];
		for(int t = 0; t < tracks.Length; t++){
			tracks[t] = new List<DispenserSlot>(dimensions.rowNum);
		}
		// The controller is handed the same array object, so later changes to the track lists are
		// visible to it.
		highlightsController.Initialize(tracks);
		DispenserState=DispenserState.Idle;
	}
	private void OnRectTransformDimensionsChange(){
		// readyMarble parents new marbles to dispenserRect, which is first fetched here.
		if(dispenserRect == null)
			dispenserRect = this.GetComponent<RectTransform>();
		
		dimensions.height = dispenserRect.rect.height;
		dimensions.width = dispenserRect.rect.width;
		// Every slot position comes from this blueprint, so it must be rebuilt after width and
		// height change.
		blueprint = new DispenserBlueprint(dimensions);
	}
	
	private void setInverseMarblePosition(DispenserSlot slot){
		SlotIndex tempSlotIndex = slot.index;
		// Places the marble in the matching row above the grid, e.g. with rowNum 7 and spawnRowGap
		// 2 a marble for row 3 waits at row 12.
		tempSlotIndex.row += blueprint.dimensions.rowNum + dimensions.spawnRowGap;
		Vector3 inverseSpawnPoint = blueprint.SlotPosition(tempSlotIndex);
		slot.content.localPosition = inverseSpawnPoint;
	}
	
	/// <summary>
	/// Extra rows added to the spawn height so marbles created in one batch stack above each other
	/// instead of overlapping; every caller resets it to 0 afterward.
	/// </summary>
	private int readyMarbleOffset;
	/// <summary>
	/// Instantiates the prefab for the ingredient, tags it with an ElementIndex that copeTrackSlot
	/// later compares, positions it at the spawn height and appends a slot whose row is the track's
	/// current count; registerInteractions false skips interactions.RegisterMarble.
	/// </summary>
	private DispenserSlot readyMarble(int track, int ingredient, bool registerInteractions = true){
		RectTransform newMarble = Instantiate(availableMarbleRefs[ingredient]) as RectTransform;
		ElementIndex ei = newMarble.gameObject.AddComponent<ElementIndex>();
		ei.index = ingredient;
		newMarble.SetParent(dispenserRect);
		
		if(autoscale)
			newMarble.localScale = Vector3.one * (blueprint.slotGap.x / newMarble.sizeDelta.x);
		else{
			newMarble.localScale = marbleScale;
			newMarble.sizeDelta = blueprint.slotGap;
		}
		
		// The spawn row is rowNum + spawnRowGap + readyMarbleOffset, unless the track already
		// holds more marbles than that, in which case the marble starts at its own target row.
		newMarble.localPosition = blueprint.SlotPosition(track,Mathf.Max(dimensions.rowNum + dimensions.spawnRowGap + readyMarbleOffset,tracks[track].Count));
		
		DispenserSlot newSlot = new DispenserSlot{content = newMarble,
												  index = new SlotIndex{track = track, row = tracks[track].Count},
												  contentAnima = newMarble.GetComponent<Animator>(),
												  highlightController = newMarble.GetComponent<BasicHighlightableObject>(),
												  interactable = true,
												  button = newMarble.GetComponentInChildren<Button>()
												};

		tracks[track].Add(newSlot);
		highlightsController.UpdateSlot(newSlot);
		if(registerInteractions) interactions.RegisterMarble(newSlot);
		return newSlot;
	}
	
	private void copeDispenserSlotState(DispenserSlot original, DispenserSlot clone){
		clone.highlightController.Highlighted = original.highlightController.Highlighted;
		clone.contentAnima.speed = original.contentAnima.speed;
		clone.IsInteractable = original.IsInteractable; 
	}
	
	/// <summary>
	/// Fall time is the vertical distance divided by gravity and the path is shaped by fallCurve,
	/// e.g. a 600 drop with gravity 1200 takes 0.5 s; a marble already at or below its slot gets
	/// time ≤ 0, skips the loop and snaps.
	/// </summary>
	private IEnumerator moveMarbleToSlot(DispenserSlot slot, bool skipAnimation = false){
		
		Vector3 slotPosition = blueprint.SlotPosition(slot.index);
		Vector3 startPostion = slot.content.localPosition;
		
		if(skipAnimation){
			slot.content.localPosition = slotPosition;
			yield break;
		}
		
		//parabolic movement
		slot.contentAnima.SetFloat("rotationSpeed", 1);
		float time = (startPostion.y - slotPosition.y) / gravity;
		float delta = 0;
		while(delta < time){
			slot.content.localPosition = Vector3.Lerp(startPostion,slotPosition, fallCurve.Evaluate(delta/time));
			delta += Time.deltaTime;
			yield return null;
		}
		
		stopSpinningMarble(slot);
		// The last Lerp step uses a delta below time, so the final position is set exactly here.
		slot.content.localPosition = slotPosition;
		yield return null;
	}
	
	/// <summary>
	/// Starts the fall of every marble but the last one frame apart without waiting, then waits
	/// only for the last marble's fall.
	/// </summary>
	private IEnumerator releaseTrack(int trackIndex){
		for(int r = 0; r < tracks[trackIndex].Count; ++r){
			if(r+1 < tracks[trackIndex].Count){
				StartCoroutine(moveMarbleToSlot(tracks[trackIndex][r]));
				yield return null;
			}
			else
				yield return StartCoroutine(moveMarbleToSlot(tracks[trackIndex][r]));
		}
	}
	
	/// <summary>
	/// After removals, gives each slot whose stored row no longer matches its list position the new
	/// row and animates it there; slots already in place are skipped.
	/// </summary>
	private IEnumerator updateTrackSlots(int trackIndex, WaitForSeconds delay = null){
		
		if(delay != null)
			yield return delay;
		
		for(int r = 0; r < tracks[trackIndex].Count; ++r){
				if(tracks[trackIndex][r].index.row != r){
					tracks[trackIndex][r].index.row = r;
					// If the next marble must move as well, this fall runs in the background with
					// a two-frame stagger; otherwise the coroutine waits for it to land.
					if(r+1 < tracks[trackIndex].Count && tracks[trackIndex][r+1].index.row != r+1){
	                    StartCoroutine(moveMarbleToSlot(tracks[trackIndex][r]));
						yield return null;
                        yield return null;
					}
					else
						yield return StartCoroutine(moveMarbleToSlot(tracks[trackIndex][r]));
				}
		}
	}
	
	/// <summary>
	/// Makes the track match a list of ingredient types: a slot whose marble type differs gets its
	/// marble destroyed and a new one built in place at its row and registered again, and entries
	/// past the track's length are spawned through PutMarble, each one row higher; slots past the
	/// list's length are left untouched.
	/// </summary>
	private IEnumerator copeTrackSlot(int trackIndex, List<int> trackSnap){
		readyMarbleOffset = 0;
		int r;
		for(r = 0; r < trackSnap.Count; ++r){
				if(r < tracks[trackIndex].Count){
					if(tracks[trackIndex][r].content.GetComponent<ElementIndex>().index != trackSnap[r]){
						
						Destroy(tracks[trackIndex][r].content.gameObject);
						
						RectTransform marble = Instantiate(availableMarbleRefs[trackSnap[r]]) as RectTransform;
						ElementIndex ei = marble.gameObject.AddComponent<ElementIndex>();
						ei.index = trackSnap[r];
						marble.SetParent(dispenserRect);
						if(autoscale)
							marble.localScale = Vector3.one * (blueprint.slotGap.x / marble.sizeDelta.x);
						else{
							marble.localScale = marbleScale;
							marble.sizeDelta = blueprint.slotGap;
						}
						
						marble.localPosition = blueprint.SlotPosition(trackIndex,r);

						tracks[trackIndex][r].content = marble;
						tracks[trackIndex][r].contentAnima = marble.GetComponent<Animator>();
						tracks[trackIndex][r].highlightController = marble.GetComponent<BasicHighlightableObject>();
						tracks[trackIndex][r].button = marble.GetComponentInChildren<Button>();
						
						interactions.RegisterMarble(tracks[trackIndex][r]);
						
					}
					
				}
				else{
					PutMarble(trackIndex,trackSnap[r],false);
					++readyMarbleOffset;
					yield return null;//to avoid overdraw on colliding marbles
                    yield return null;
                    yield return null;
				}
				
		}
		yield return null;
		readyMarbleOffset = 0;
	}
	
	/// <summary>
	/// For a track in range, spawns pick.outsiders unregistered marbles of pick.storageIndex and
	/// then one registered marble per sliders entry, each a row higher; an out-of-range track
	/// spawns nothing and returns false.
	/// </summary>
	private bool readyContinuousPick(GraphicPick pick){
		if(pick.trackIndex < tracks.Length && pick.trackIndex >= 0){
			readyMarbleOffset = 0;
			for(int ei = 0; ei < pick.outsiders; ++ei){
				++readyMarbleOffset;
				readyMarble(pick.trackIndex,pick.storageIndex, false);
			}
			if(pick.sliders!=null)
			for(int i = 0; i < pick.sliders.Length; ++i){
				++readyMarbleOffset;
				readyMarble(pick.trackIndex,pick.sliders[i]);
			}			
			readyMarbleOffset = 0;
			return true;
		}
		return false;
	}
	
	public void PreloadMarble(int track,int marbleType, bool skipAnimation = false){
		// The new marble waits above the grid until ReleasePreloadedTrack drops it.
		setInverseMarblePosition(readyMarble(track,marbleType));
		IsPreloaded = true;
	}
	
	public void PutMarble(int track,int marbleType, bool skipAnimation = false){
		// skipAnimation true snaps the marble straight into its slot.
		DispenserSlot newSlot = readyMarble(track, marbleType);
		StartCoroutine(moveMarbleToSlot(newSlot,skipAnimation));
	}

	public RectTransform TakeMarble(GraphicPick pickInfo, bool updateTrack = true){
		return TakeMarble(new SlotIndex{track = pickInfo.trackIndex, row = pickInfo.marbleIndex},updateTrack);
	}
	/// <summary>
	/// Removes the slot from its track and returns its marble without destroying it, or null for an
	/// out-of-range index; the marbles above then settle unless updateTrack is false.
	/// </summary>
	public RectTransform TakeMarble(SlotIndex index, bool updateTrack = true){
		if(index.track < tracks.Length && index.track >= 0 && index.row < tracks[index.track].Count && index.row >= 0)
		{
			DispenserSlot slot = tracks[index.track][index.row];
			tracks[index.track].RemoveAt(index.row);
			if(updateTrack)
				StartCoroutine(updateTrackSlots(index.track));
			return slot.content;
		}
		return null;
	}

	/// <summary>
	/// Refills the track first, so the new marbles are appended above the picked run and do not
	/// move the indexes being removed; loot receives the marbles only after the glow/explode
	/// triggers and the optional one-second settle.
	/// </summary>
	public IEnumerator TakeMultipleConsecutiveMarbles(GraphicPick pick, List<RectTransform> loot, bool updateTrack = true){
		
		if(readyContinuousPick(pick)){
			
			RectTransform[] takenLoot = new RectTransform[pick.length];

			// Removal runs from the top of the run downward so RemoveAt never shifts rows still to
			// be taken, e.g. marbleIndex 2 and length 3 remove rows 4, 3 and 2, stored top-first.
			int from = pick.marbleIndex + pick.length - 1;
		
			for(int pickProgression = 0; pickProgression < pick.length; ++pickProgression){
				DispenserSlot slot = tracks[pick.trackIndex][from];
				tracks[pick.trackIndex].RemoveAt(from);
				takenLoot[pickProgression] = slot.content;
				slot.contentAnima.SetTrigger("glow");
				yield return null;
                yield return null;
				slot.contentAnima.SetTrigger("xplode");
                yield return null;//to avoid overloaded frames
                yield return null;//to avoid overloaded frames
				--from;
			}
			if(updateTrack)
				yield return StartCoroutine(updateTrackSlots(pick.trackIndex, new WaitForSeconds(1)));
			
			loot.AddRange(takenLoot);
			yield return null;
		}
		yield return null;
	}
	
	/// <summary>
	/// Same removal as the coroutine overload with no animation; the settle is started but not
	/// awaited, and an out-of-range track returns null.
	/// </summary>
	public DispenserSlot[] TakeMultipleConsecutiveMarbles(GraphicPick pick, bool updateTrack = true){
		
		if(readyContinuousPick(pick)){
			
			DispenserSlot[] removedDispensers = new DispenserSlot[pick.length];

			int from = pick.marbleIndex + pick.length - 1;
		
			for(int pickProgression = 0; pickProgression < pick.length; ++pickProgression){
				DispenserSlot slot = tracks[pick.trackIndex][from];
				tracks[pick.trackIndex].RemoveAt(from);
				removedDispensers[pickProgression] = slot;
				--from;
			}
			if(updateTrack)
				StartCoroutine(updateTrackSlots(pick.trackIndex,new WaitForSeconds(1)));
			return removedDispensers;
		}
		return null;
	}
	
	public void TriggerExplosion(){
	}
	
	public IEnumerator ReleasePreloadedTrack(int trackIndex){
		if(IsPreloaded){ IsPreloaded = false; }
		yield return StartCoroutine(releaseTrack(trackIndex));
	}
	
	public IEnumerator UpdateTrack(int trackIndex){
		if(IsPreloaded){ IsPreloaded = false; }
		yield return StartCoroutine(updateTrackSlots(trackIndex));
	}
	
	public IEnumerator UpdateTrackToSnapshot(int trackIndex, List<int> trackSnap){
		yield return StartCoroutine(copeTrackSlot(trackIndex, trackSnap));
	}
	
	/// <summary>
	/// Earlier highlights are cleared first, so a null argument just clears them; a row of -1
	/// selects every marble of that track whose stored row is below 8, then every slot not selected
	/// is made non-interactive.
	/// </summary>
	public void Highlight(IEnumerable<SlotIndex> highlights){
		TurnOffHighlights();
		if(highlights == null) return;
		
		foreach(SlotIndex hl in highlights){
			if(hl.track >= 0 && hl.track < tracks.Length){
				if(hl.row >= 0 && hl.row < tracks[hl.track].Count){
					DispenserSlot slot = tracks[hl.track][hl.row];
					highlightedSlot.Add(slot);
				}
				else if(hl.row == -1){ //case all (of this track)
					foreach(DispenserSlot slot in tracks[hl.track]){
						if(slot.index.row < 8)
							highlightedSlot.Add(slot);
					}
				}
            }
        }
        
		highlightsController.Highlight(highlightedSlot.ToArray(), true);
		beginInverseHighlight();
	}

    void beginInverseHighlight()
    {
        // Contains is a linear search of highlightedSlot for every marble.
        foreach (List<DispenserSlot> stack in tracks)     
        {
            foreach (DispenserSlot check in stack)
            {
                if (!highlightedSlot.Contains(check))
                {
                    check.IsInteractable = false;
					highlightsController.HighlightSlot(check, false);
				}
				else 
					check.contentAnima.SetFloat("rotationSpeed", 1);
            }
        }
    }
    public void TurnOffHighlights()
    {
        // Must run before Clear, because it reads highlightedSlot to tell which marbles to
        // re-enable.
        endInverseHighlight();
        highlightsController.Highlight(highlightedSlot.ToArray(), false);

        highlightedSlot.Clear();
	}

    void endInverseHighlight()
    {
        foreach (List<DispenserSlot> stack in tracks)     
        {
            foreach (DispenserSlot check in stack)
            {
                if (!highlightedSlot.Contains(check))
                {
                    check.IsInteractable = true;
                }
				else
					stopSpinningMarble(check);
			}
        }
    }
    
    /// <summary>
    /// Stops rotation and parks the spin layer at a random normalized time between 0.4 and 0.6, so
    /// resting marbles end in slightly different poses.
    /// </summary>
    private void stopSpinningMarble(DispenserSlot marbleSlot){
    	marbleSlot.contentAnima.SetFloat("rotationSpeed", 0f);
        marbleSlot.contentAnima.Play("spin", marbleAnimator_spinLayerIndex, UnityEngine.Random.Range(0.4f,0.6f));
    }
    
    public void TurnOffSpin(bool clearHighlights = true)
    {
        endInverseHighlight();
        foreach (DispenserSlot wasHlSlot in highlightedSlot)
        {stopSpinningMarble(wasHlSlot);}
        // With clearHighlights false the list is kept, so a later TurnOffHighlights still switches
        // those highlights off.
        if(clearHighlights) highlightedSlot.Clear();
	}
	
	public void SetDefaultInteractions(){
		TurnOffHighlights();
		TurnOffSpin();
		// After clearing, every marble is made interactive, including ones that were never
		// highlighted.
		foreach(List<DispenserSlot> stack in tracks){
			foreach(DispenserSlot slot in stack)
				slot.IsInteractable = true;
		}
	}

	public void SetAnimationEnabled(bool enabled){
		foreach(List<DispenserSlot> stack in tracks){
			foreach(DispenserSlot slot in stack)
				slot.contentAnima.speed = Convert.ToInt32(enabled);
		}
	}

	public void UpdateAnimationState(){
		foreach(List<DispenserSlot> stack in tracks){
			foreach(DispenserSlot slot in stack)
				slot.contentAnima.speed = Convert.ToInt32(slot.button.interactable);
		}
	}
	
	public void SaveDispenserState(){
		SavedState = DispenserState;
	}
	
	public void RestoreDispenserState(){
		DispenserState = SavedState;
	}
}
