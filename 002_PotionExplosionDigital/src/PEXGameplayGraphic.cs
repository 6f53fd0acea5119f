/*
 * Drives the visuals of the gameplay screen. Game events such as dispenser picks, brews, completed
 * potions, potion activations, tokens, player switches and popups arrive as coroutines, and this
 * component stages them on its child graphics (dispenser, brewing table, storages, flask, depot,
 * profiles, notifications) with animator triggers, timed waits and spline flights. The
 * `interactablePlayerTurn` flag chooses between the full local animation and a compact opponent
 * notification. `CurrentGLState` holds the logic-side maps, flask queue and acceptance data for
 * the player on screen. The `potionsInCompleting` guard list lets `DepotTokenEarned` wait until
 * `CompletePotion` has stocked the same depot slot. Callers are expected to yield on the returned
 * coroutines so sequences play in order, while several sub-animations are started here without
 * being awaited.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Path = System.IO.Path;
using System.Linq;

[AddComponentMenu("PEX/Core/PEXGameplayGraphic")]
public class PEXGameplayGraphic : MonoBehaviour
{
	/// <summary>
	/// Underlying values are Off = 0, On = 1 and Keep = 2. `SetProfessorState` converts the int to
	/// bool, so Off gives false and both On and Keep give true.
	/// </summary>
	public enum State
	{
		Off,
		On,
		Keep
	}

	/// <summary>
	/// Raised with `profileDetails.LoadedProfileIndex` whenever the profile details panel raises
	/// its own request, as wired in `Awake`; it does nothing if no handler is attached.
	/// </summary>
	public System.Action<int> AddAsBuddyRequest;

	public int dispenserFillAnimation;
	public DispenserGraphic dispenser;
	public BrewingTableGraphic brewingTable;
	public StoragesGraphic storages;
	public PotionDepotGraphic depot;
	public FlaskGraphic flask;
	public PlayersProfilesGraphic profiles;
	public PlayerProfileDetailGraphic profileDetails;
	public NotificationsGraphic notifications;
	public TokensPostGraphic tokensPost;
	public RecipesLibraryGraphic recipesLibrary;
	public PotionActivationSummaryGraphic potionSummary;
	public GameOverSummaryGraphic gameOver;

	public Button professorButton;
	public Animator resolvePotionAnima;
	public Animator endTurnAnima;
	public Animator professorAnima;
	public Animator professorImageAnima;
	public Animator autofillAnima;
	public RectTransform prismaticBrew;
	public RectTransform blindLove;

	public GameplayLightMixerController lightController;
	public HighlightManager highlightsManager;
	public IngredientSplineBuilder splineBuilder;

	public RectTransform potionActivationRoot;
	public RectTransform potionMotionRoot;

	public Animator switchPlayerAnimator;

	public Animator popupSharedBackground;

	public Image professorHelpImage;
	/// <summary>
	/// Recolored in `PotionExplosion` with `colorMap.clouds[potionType - 1]`, together with
	/// `lighterClouds` below.
	/// </summary>
	public Image[] darkerClouds;
	public Image[] lighterClouds;
	/// <summary>
	/// Each root is deactivated while a type 6 potion explodes and reactivated for every other
	/// type.
	/// </summary>
	public RectTransform[] bottomCloudsRoots;

	public PEXColorMap colorMap;
	PEXGameplayAudio audio;

	/// <summary>
	/// True while the local player acts. Most coroutines branch on it to play either the full
	/// workbench animation or the opponent notification.
	/// </summary>
	bool interactablePlayerTurn;
	/// <summary>
	/// Mirrors the FSM state; every change goes through `updateCurrentState` so the lights and the
	/// switch animator stay in step.
	/// </summary>
	PEXFSMState gState;

	/// <summary>
	/// Built once in `LoadPlayerProfilesInfos`; `UpdatePlayerProfilesDetails` and
	/// `ShowProfileDetails` read it and need that call to have happened first.
	/// </summary>
	ProfileDetailsGraphicMap profilesDetailsMap;
	GraphicLogicState currentGL;

	/// <summary>
	/// When set, its result for each player index replaces the `onlineStatus` of profile updates
	/// before they are displayed.
	/// </summary>
	public System.Func<int, int> GetUpdatedPlayerPresence;

	public bool ProfessorHelpImageVisible
	{
		get{ return professorHelpImage.enabled; }
		set{ professorHelpImage.enabled = value; }
	}

	List<int> storageHighlightQueue;

	public bool CurrentPlayerIsInteractable
	{
		get
		{
			return interactablePlayerTurn;
		}
		// Outside WaitingStart and GameOver, this only swaps between InProgressInteractable and
		// InProgressSpectator. For example, Spectator with value true becomes Interactable and the
		// lights follow; any other state is left as is. The flag itself is stored in every case.
		set
		{
			if (gState != PEXFSMState.WaitingStart && gState != PEXFSMState.GameOver) {
				if (gState == PEXFSMState.InProgressInteractable && !value) {
					CurrentState = PEXFSMState.InProgressSpectator;
				} else if (gState == PEXFSMState.InProgressSpectator && value) {
					CurrentState = PEXFSMState.InProgressInteractable;
				}
			}
			interactablePlayerTurn = value;
		}
	}

	public PEXFSMState CurrentState
	{
		// The getter is private, so outside code can set the FSM state but not read it back.
		private get
		{
			return gState;
		}
		set
		{
			updateCurrentState(value);
		}
	}

	public GraphicLogicState CurrentGLState
	{
		get
		{
			return currentGL;
		}
		// Before the swap, the outgoing state's flask map saves its graphic state, so
		// `LoadPlayerSnapshots` can restore it with `LoadSavedGraphicState` when that player is
		// shown again.
		set
		{
			if (currentGL != null && currentGL.FlaskMap != null)
			{
				currentGL.FlaskMap.SaveGraphicState();
			}
			currentGL = value;
		}
	}

	/// <summary>
	/// Allocates the lists before any coroutine can touch them, caches the audio singleton, and
	/// forwards the details panel's buddy request with the index of the profile it shows.
	/// </summary>
	void Awake()
	{
		storageHighlightQueue = new List<int>();
		potionsInCompleting = new List<CompletingPotionInstance>();

		audio = PEXGameplayAudio.Instance;

		profileDetails.AddAsBuddyRequest += () => {
			if (AddAsBuddyRequest != null)
				AddAsBuddyRequest(profileDetails.LoadedProfileIndex);
		};
	}

	/// <summary>
	/// Sets `game_in_progress` only on the first move from WaitingStart into either in-progress
	/// state, and clears it on GameOver. The light controller receives every new state, repeats
	/// included.
	/// </summary>
	void updateCurrentState(PEXFSMState next)
	{
		if (gState == PEXFSMState.WaitingStart &&
		   (next == PEXFSMState.InProgressInteractable || next == PEXFSMState.InProgressSpectator))
		{
			switchPlayerAnimator.SetBool("game_in_progress", true);
		}
		if (next == PEXFSMState.GameOver)
		{
			switchPlayerAnimator.SetBool("game_in_progress", false);
		}
		lightController.ActualState = next;
		gState = next;
	}

	/// <summary>
	/// Returns false when the current logic state has no flask map yet, so a check made before any
	/// flask interaction never reports a duplicate.
	/// </summary>
	public bool CheckEqualsQueuedStockInteraction(int ing, int slot)
	{
		if (CurrentGLState.FlaskMap != null)
		{
			return CurrentGLState.FlaskMap.CheckDuplicate(FlaskGraphicMap.Interaction.Stock, ing, slot);
		}
		return false;
	}

	/// <summary>
	/// Creates the flask map lazily, bound to this flask, for the current logic state only. The
	/// queued stock slot is later taken by `StockIngredient` through `ActivateInteraction(Stock)`.
	/// </summary>
	public void EnqueueFlaskStockInteraction(int ing, int slot)
	{
		if (CurrentGLState.FlaskMap == null)
		{
			CurrentGLState.FlaskMap = new FlaskGraphicMap(flask);
		}
		CurrentGLState.FlaskMap.QueueStockInteraction(ing, slot);
	}

	/// <summary>
	/// The map is created even if the call then returns. While the flask holds a prismatic queue,
	/// restore interactions are not queued, and `BrewPotions`/`RestoreIngredient` then find their
	/// slot by polling the flask.
	/// </summary>
	public void EnqueueFlaskRestoreInteraction(int slot)
	{
		if (CurrentGLState.FlaskMap == null)
		{
			CurrentGLState.FlaskMap = new FlaskGraphicMap(flask);
		}
		if (flask.HasPrismaticQueue)
			return;
		CurrentGLState.FlaskMap.QueueRestoreInteraction(slot);
	}

	/// <summary>
	/// Works only on an empty dispenser before the game starts. It places every marble of a track
	/// at once and yields one frame per track, so three tracks take three frames. `UpdateDispenser`
	/// later releases these preloaded tracks.
	/// </summary>
	public IEnumerator PreloadDispenser(List<List<int>> tracks)
	{
		if (dispenser.IsEmpty && CurrentState == PEXFSMState.WaitingStart)
		{
			int trackIndex = 0;
			foreach (List<int> t in tracks)
			{
				foreach (int m in t)
				{
					dispenser.PreloadMarble(trackIndex, m);
				}
				yield return null;
				trackIndex++;
			}
		}
	}

	/// <summary>
	/// Chooses one of three paths: a timed marble-by-marble load for an empty dispenser before
	/// start, releasing preloaded tracks and then syncing them, or a plain sync of each track to
	/// its snapshot.
	/// </summary>
	public IEnumerator UpdateDispenser(List<List<int>> tracks)
	{
		if (dispenser.IsEmpty && CurrentState == PEXFSMState.WaitingStart)
		{
			yield return StartCoroutine(loadDispenser(tracks));
			yield return new WaitForSeconds(0.5f);
		}
		else if(dispenser.IsPreloaded)
		{
			// Releases are staggered 0.2 s apart, and only the last one is awaited. With three
			// tracks they start at 0, 0.2 and 0.4 s, and the loop ends when track 2 has finished.
			for (int i = 0; i < tracks.Count; i++)
			{
				if (i == tracks.Count - 1)
				{
					yield return StartCoroutine(dispenser.ReleasePreloadedTrack(i));
				}
				else
				{
					StartCoroutine(dispenser.ReleasePreloadedTrack(i));
					yield return new WaitForSeconds(0.2f);
				}
			}
			// After the release, each track is brought to its snapshot one after another, each
			// awaited before the next.
			for (int i = 0; i < tracks.Count; i++)
			{
				yield return StartCoroutine(dispenser.UpdateTrackToSnapshot(i, tracks[i]));
			}
		}
		else
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				yield return StartCoroutine(dispenser.UpdateTrackToSnapshot(i, tracks[i]));
			}
		}
	}

	/// <summary>
	/// Puts marbles one by one with 0.1 s between them, so two tracks of 8 marbles take 1.6 s.
	/// </summary>
	IEnumerator loadDispenser(List<List<int>> tracks)
	{
		int trackIndex = 0;
		foreach (List<int> t in tracks)
		{
			foreach (int m in t)
			{
				dispenser.PutMarble(trackIndex, m);
				yield return new WaitForSeconds(0.1f);
			}
			trackIndex++;
		}
	}

	/// <summary>
	/// Fills a single track the same way `loadDispenser` does, at 0.1 s per marble.
	/// </summary>
	IEnumerator fillTrack(List<int> t, int trackIndex)
	{
		foreach (int m in t)
		{
			dispenser.PutMarble(trackIndex, m);
			yield return new WaitForSeconds(0.1f);
		}
	}
			
	/// <summary>
	/// The logic state turns the snapshot into the acceptance map the flask uses, and then each
	/// potion is started on the brewing table without further waiting.
	/// </summary>
	public void LoadBrewingTableSnapshot(GraphicPotionInstance[] potions)
	{
		flask.AcceptanceMap = CurrentGLState.LoadBrewingTableSnapshot(potions);
		foreach (GraphicPotionInstance p in potions)
		{
			brewingTable.StartBrewPotion(p);
		}
	}

	/// <summary>
	/// Builds a bitmask of the slots to refill, skipping potions with slot -1 or a slot the table
	/// cannot replenish. Slot 0 gives 1, slot 1 gives 2, and both give 3, which picks the trigger
	/// and the wait (2 s for both, otherwise 1.5 s). A mask of 0, or one holding only higher bits
	/// (slot 2 gives 4), matches no case: nothing is brewed, but the 1.5 s wait still runs.
	/// </summary>
	public IEnumerator  ReplenishBrewingTable(GraphicPotionInstance[] potions, GraphicLogicState playerGLS = null)
	{
		if (playerGLS == null)
			playerGLS = CurrentGLState;
		
		flask.AcceptanceMap = playerGLS.LoadBrewingTableSnapshot(potions);
		var replenishConfig = 0;
		var slotsMap = new GraphicPotionInstance[brewingTable.slots.Length];
		foreach (GraphicPotionInstance p in potions)
		{
			if (p.brewingSlot == -1 || !brewingTable.CanReplenish (p.brewingSlot))
				continue;

			replenishConfig = replenishConfig | (1 << p.brewingSlot);
			slotsMap [p.brewingSlot] = p;
		}
		// Polls each end of frame until layer 0 of the switch animator reaches Gameplay_idle, so
		// the create trigger is set only once that state is reached.
		var idleHash = Animator.StringToHash("Gameplay_idle");
		while (switchPlayerAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != idleHash)
		{
			yield return new WaitForEndOfFrame();
		}
		var waitingTime = 1.5f;
		switch (replenishConfig)
		{
		case 1:
			brewingTable.StartBrewPotion (slotsMap [0]);
			switchPlayerAnimator.SetTrigger ("create_potion_sx");
			break;
		case 2:
			brewingTable.StartBrewPotion (slotsMap [1]);
			switchPlayerAnimator.SetTrigger ("create_potion_dx");
			break;
		case 3:
			brewingTable.StartBrewPotion (slotsMap [0]);
			brewingTable.StartBrewPotion (slotsMap [1]);
			waitingTime = 2f;
			switchPlayerAnimator.SetTrigger("create_potion_both");
			break;
		}
		yield return new WaitForSeconds (waitingTime);
	}

	/// <summary>
	/// Plays one dispenser pick sequence. Abyssal draft has its own two-phase routines, while
	/// lavamancing marbles explode without reaching a storage. Normal picks explode into the local
	/// storages or fly to the opponent's profile. At the end, the first pick's track is refreshed
	/// and the notification or the potion lights are reset.
	/// </summary>
	public IEnumerator ExecutePickSequence(int targetProfile, PickSequenceGraphic pickSequence, SpecialPicks pickType, AdditionalPickInfo additionalInfo)
	{
		if (pickSequence.sequence == null)
			yield break;

		// The professor notification is shown only when an opponent uses the professor; the local
		// player sees the dispenser directly.
		if (!CurrentPlayerIsInteractable && pickType == SpecialPicks.Professor)
			notifications.ProfessorPickNotification(targetProfile);

		if (pickType == SpecialPicks.AbyssalDraft)
		{
			if (CurrentPlayerIsInteractable)
			{
				yield return StartCoroutine(abyssalLoot(pickSequence));
			}
			else
			{
				yield return StartCoroutine(opponentAbyssalLoot(targetProfile, pickSequence));
			}
		}
		else
		{
			if (pickType == SpecialPicks.FilterOfLavamancing)
			{
				lightController.PotionShot();
			}
			foreach (GraphicPick pick in pickSequence.sequence)
			{
				// A null pick or a pick without sliders ends the whole coroutine at once, skipping
				// the final track update and the light and notification reset below.
				if (pick == null)
					yield break;
				if (pick.sliders == null)
					yield break;

				// A null loot skips just this pick, and the loop moves on to the next one.
				var loot = dispenser.TakeMultipleConsecutiveMarbles(pick);
				if (loot != null && pickType == SpecialPicks.FilterOfLavamancing)
				{
					yield return StartCoroutine(lavamancingLoot(pick, loot));
				}
				else if (loot != null)
				{
					prepareLootExplosion(loot, pick);
					// Locally, the glow runs in parallel while this waits 0.5 s. Each marble then
					// explodes 0.09 s after the previous one, flies to its storage and is
					// destroyed 1 s later. A final 0.03 s per marble (0.12 s for 4) passes before
					// the track is updated.
					if (CurrentPlayerIsInteractable)
					{
						StartCoroutine(highlightLoot(loot));
						yield return new WaitForSeconds(0.5f);

						updateBrewingTableHighlights(additionalInfo.StoragesSnap);
						updateFlaskHighlights(additionalInfo.StoragesSnap);

						foreach (DispenserSlot slot in loot)
						{
							lightController.Explosion();
							slot.contentAnima.SetTrigger("xplode");
							audio.PlayMarbleExplosion(pick.storageIndex);
							yield return new WaitForSeconds(0.09f);

							StoreSubroutine(slot, pick.storageIndex);

							Destroy(slot.content.gameObject, 1f);
						}
						yield return new WaitForSeconds(0.03f * pick.length);

						yield return StartCoroutine(dispenser.UpdateTrack(pick.trackIndex));
					}
					else
					{
						yield return StartCoroutine(stockOpponentLoot(targetProfile, pick, loot));
					}
				}
			}
		}
		// Refreshes the first pick's track again, which also covers sequences handled by the
		// abyssal routines.
		yield return StartCoroutine(dispenser.UpdateTrack(pickSequence.sequence[0].trackIndex));
		yield return new WaitForSeconds(0.5f);
		// After an opponent's pick the notification is hidden and 0.8 s is given for it to close.
		// For a local special pick, the potion lights are switched off instead.
		if (! CurrentPlayerIsInteractable)
		{
			if (pickType == SpecialPicks.Professor)
			{
				notifications.ShowNotification = false;
			}
			else
			{
				notifications.ShowNotification = false;
			}
			yield return new WaitForSeconds(0.8f);
		}
		else if (pickType != SpecialPicks.Professor &&
				 pickType != SpecialPicks.None)
		{
			if (lightController.IsSummaryLightState)
			{
				lightController.PotionSummaryIsActive(false);
			}
			// Potion of wisdom skips `PotionPickOut`, but it still leaves the summary and potion
			// light states.
			if (pickType != SpecialPicks.PotionOfWisdom)
				lightController.PotionPickOut();
			lightController.PotionIsActive(false);
		}
	}

	/// <summary>
	/// Starts a spline flight from the marble to the storage entry point without awaiting it. The
	/// storage count goes up only in the callback, once the ingredient has landed.
	/// </summary>
	void StoreSubroutine(DispenserSlot slot, int storeIndex)
	{
		StartCoroutine(splineBuilder.StoreIngredient(
			slot.content.position,
			storages.storages[storeIndex].storageEntryPoint.position,
			storages.DraggableParticles(slot.content.position, storeIndex),
			() => storages.StockIngredient(storeIndex)
		));
	}

	void prepareLootExplosion(DispenserSlot[] loot, GraphicPick pick)
	{
	}

	/// <summary>
	/// Each marble starts glowing with a sound, 0.09 s apart. Its highlight flag is set only after
	/// its own wait, so the last highlight comes 0.09 s after its glow.
	/// </summary>
	IEnumerator  highlightLoot(DispenserSlot[] loot)
	{
		foreach (DispenserSlot slot in loot)
		{
			slot.contentAnima.speed = 1f;
			slot.contentAnima.SetTrigger("glow");
			audio.PlayMarbleShine();
			yield return new WaitForSeconds(0.09f);
			slot.highlightController.Highlighted = true;
		}
	}

	/// <summary>
	/// Waits for the whole glow pass, then explodes each marble 0.09 s apart. A stockable copy,
	/// created at the marble's position, flies to the opponent's notification without being
	/// awaited, with two frames between marbles. The track is refreshed last.
	/// </summary>
	IEnumerator stockOpponentLoot(int targetProfile, GraphicPick pick, DispenserSlot[] loot)
	{
		yield return StartCoroutine(highlightLoot(loot));
		foreach (DispenserSlot slot in loot)
		{
			lightController.Explosion();
			RectTransform lootIngredient = storages.StockableIngredientInstance(slot.content.position, pick.storageIndex);
			lootIngredient.position = slot.content.position;
			slot.contentAnima.SetTrigger("xplode");
			audio.PlayMarbleExplosion(pick.storageIndex);
			yield return new WaitForSeconds(0.09f);
			Destroy(slot.content.gameObject, 1f);
			StartCoroutine(notifications.StockIngredient(targetProfile, lootIngredient, slot.content.position));

			yield return null;
			yield return null;
		}
		yield return StartCoroutine(dispenser.UpdateTrack(pick.trackIndex));
	}

	/// <summary>
	/// Lavamancing marbles glow for 0.1 s, explode with the lava sound and are destroyed after 0.5
	/// s. No ingredient is created, so nothing reaches any storage.
	/// </summary>
	IEnumerator lavamancingLoot(GraphicPick pick, DispenserSlot[] removed)
	{
		foreach (DispenserSlot slot in removed)
		{
			slot.contentAnima.SetTrigger("glow");
			yield return new WaitForSeconds(0.1f);
			slot.contentAnima.SetTrigger("xplode");
			audio.PlayMarbleLavaExplosion();
			yield return null;
			Destroy(slot.content.gameObject, 0.5f);
		}
		yield return new WaitForSeconds(0.03f * pick.length);
		yield return StartCoroutine(dispenser.UpdateTrack(pick.trackIndex));
	}

	/// <summary>
	/// Pairs a taken marble with the storage index of the pick it came from, so marbles gathered
	/// across several picks keep their own destination.
	/// </summary>
	struct AbyssalPickHelper
	{
		public DispenserSlot slot;
		public int storage;
	}

	/// <summary>
	/// Runs in three phases: take and highlight the marbles of every pick, then explode them all
	/// and create one ingredient instance each, then fly and stock them one at a time. `removed[i]`
	/// and `lootIngredients[i]` match because both lists are filled in the same order.
	/// </summary>
	IEnumerator abyssalLoot(PickSequenceGraphic pickSeq)
	{
		var removed = new List<AbyssalPickHelper>();
		foreach (GraphicPick pick in pickSeq.sequence)
		{
			if (pick == null)
				yield break;
			if (pick.sliders == null)
				yield break;

			var loot = dispenser.TakeMultipleConsecutiveMarbles(pick);
			if (loot != null)
			{
				var glootList = loot.Select(ds => new AbyssalPickHelper{ slot = ds, storage = pick.storageIndex}).ToList<AbyssalPickHelper>();
				removed.AddRange(glootList);
				foreach (var slot in loot)
				{
					slot.highlightController.Highlighted = true;
				}
				// Waits 0.05 s per marble before the track update, so a 4-marble pick waits 0.2 s.
				yield return new WaitForSeconds(0.05f * pick.length);

				yield return StartCoroutine(dispenser.UpdateTrack(pick.trackIndex));
			}
		}

		yield return new WaitForSeconds(0.25f);
		updateBrewingTableHighlights(null);
		updateFlaskHighlights(null);

		var lootIngredients = new List<RectTransform>();
		foreach (var data in removed)
		{
			lightController.Explosion();
			data.slot.contentAnima.SetTrigger("xplode");
			audio.PlayMarbleExplosion(data.storage);
			yield return new WaitForSeconds(0.09f);

			lootIngredients.Add(storages.StockableIngredientInstance(data.slot.content.position, data.storage));
		}
		yield return new WaitForSeconds(0.1f);
		for (int i = 0; i < lootIngredients.Count; i++) {
			var data = removed[i];
			var lootIngredient = lootIngredients[i];
			// The flight ends 40 units above the ingredient instance's current position, and the
			// instance is then stocked into its storage.
			var highlightOffset = lootIngredient.position + new Vector3(0f, 40f, 0f);

			yield return StartCoroutine(splineBuilder.SSpline(data.slot.content.position, highlightOffset, lootIngredient));

			storages.StockIngredient(data.storage, lootIngredient);

			Destroy(data.slot.content.gameObject, 1f);
		}
		yield return new WaitForSeconds(0.25f);
	}

	/// <summary>
	/// Follows the same three phases as `abyssalLoot`, but the ingredients are handed to the target
	/// profile's notification two frames apart instead of being stocked locally. No workbench
	/// highlights are refreshed.
	/// </summary>
	IEnumerator opponentAbyssalLoot(int targetProfile, PickSequenceGraphic pickSeq)
	{
		var removed = new List<AbyssalPickHelper>();
		foreach (GraphicPick pick in pickSeq.sequence)
		{
			if (pick == null)
				yield break;
			if (pick.sliders == null)
				yield break;

			var loot = dispenser.TakeMultipleConsecutiveMarbles(pick);
			if (loot != null)
			{
				var glootList = loot.Select(ds => new AbyssalPickHelper{ slot = ds, storage = pick.storageIndex}).ToList<AbyssalPickHelper>();
				removed.AddRange(glootList);
				foreach (var slot in loot)
				{
					slot.highlightController.Highlighted = true;
				}
				yield return new WaitForSeconds(0.05f * pick.length);

				yield return StartCoroutine(dispenser.UpdateTrack(pick.trackIndex));
			}
		}

		yield return new WaitForSeconds(0.25f);

		var lootIngredients = new List<RectTransform>();
		foreach (var data in removed)
		{
			lightController.Explosion();
			data.slot.contentAnima.SetTrigger("xplode");
			audio.PlayMarbleExplosion(data.storage);
			yield return new WaitForSeconds(0.09f);

			lootIngredients.Add(storages.StockableIngredientInstance(data.slot.content.position, data.storage));
		}
		yield return new WaitForSeconds(0.1f);
		for (int i = 0; i < lootIngredients.Count; i++) {
			var data = removed[i];
			var lootIngredient = lootIngredients[i];

			// The ingredient's own position is passed as the flight origin to the notification.
			var subD = lootIngredient.position;
			Destroy(data.slot.content.gameObject, 1f);

			StartCoroutine(notifications.StockIngredient(targetProfile, lootIngredient, subD));

			yield return null;
			yield return null;
		}
		yield return new WaitForSeconds(0.25f);
	}

	/// <summary>
	/// Clones the ribbon found through the `ElementIndex` child of the professor animator into the
	/// drag context, at the same world position and scale 1. The copy can then fly on its own while
	/// the professor graphic is switched off.
	/// </summary>
	RectTransform saveProfessorScoreRibbon()
	{
		var ribbon = professorAnima.GetComponentInChildren<ElementIndex>().GetComponent<RectTransform>();
		var position = ribbon.position;
		RectTransform returningRibbon = Instantiate (ribbon);
		returningRibbon.SetParent (DragContext.Instance.context);
		returningRibbon.localScale = Vector3.one;
		returningRibbon.position = position;
		return returningRibbon;
	}

	/// <summary>
	/// Waits until layer 0 of the professor animator reaches its "disabled" state. The ribbon then
	/// flies to the player's ribbon landing, and only after that is the score update applied.
	/// </summary>
	IEnumerator animateProfessorScoreRibbon(int currentPlayer, RectTransform ribbon, PlayerGraphicUpdate scoreUpdate)
	{
		var idleHash = Animator.StringToHash("disabled");
		while (professorAnima.GetCurrentAnimatorStateInfo(0).shortNameHash != idleHash)
		{
			yield return new WaitForEndOfFrame();
		}
		yield return StartCoroutine(splineBuilder.SSpline(ribbon.position, profiles[currentPlayer].ribbonLanding.position, ribbon));
		UpdateSinglePlayerProfile (currentPlayer, scoreUpdate);
	}

	/// <summary>
	/// The ribbon is cloned before the animator bools are cleared, so the copy starts where the
	/// original was shown.
	/// </summary>
	public void ProfessorUsed(int currentPlayer, PlayerGraphicUpdate scoreUpdate)
	{
		dispenser.TurnOffSpin(true);

		lightController.ProfessorUsed();

		var returningRibbon = saveProfessorScoreRibbon();
		professorAnima.SetBool("available", false);
		professorAnima.SetBool("inUse", false);
		professorImageAnima.SetBool("inUse", false);

		StartCoroutine(animateProfessorScoreRibbon(currentPlayer, returningRibbon, scoreUpdate));
	}

	public bool ProfessorButtonIsActive
	{
		get
		{
			return professorAnima.GetBool("inUse");
		}
	}

	/// <summary>
	/// When activated, it saves the dispenser state and switches to ActiveProfessor. It then
	/// highlights one `SlotIndex` per track, each with row -1. Deactivation restores the saved
	/// dispenser state.
	/// </summary>
	public void SetProfessorActive(bool active)
	{
		professorAnima.SetBool("inUse", active);
		professorImageAnima.SetBool("inUse", active);
		lightController.ProfessorIsActive(active);
		if (active)
		{
			audio.PlayProfessorSound();
			SlotIndex[] professorHighlight = new SlotIndex[dispenser.dimensions.trackNum];
			for (int i = 0; i < professorHighlight.Length; i++)
			{
				professorHighlight [i].track = i;
				professorHighlight [i].row = -1;
			}
			dispenser.SaveDispenserState();
			dispenser.DispenserState = DispenserState.ActiveProfessor;
			dispenser.Highlight(professorHighlight);
		}
		else
		{
			dispenser.RestoreDispenserState();
		}
	}

	public void SetProfessorState(State state)
	{
		professorButton.interactable = System.Convert.ToBoolean((int)state);
		professorAnima.SetBool("available", professorButton.interactable);
	}

	/// <summary>
	/// These guards keep the animator trigger from firing again when the same state is requested
	/// twice. They start at Off, so a first call with Off does nothing.
	/// </summary>
	State endTurnStateGuard;
	State resolvePotionGuard;
	State autofillStateGuard;

	/// <summary>
	/// Any change of state, in either direction, sets `inOut_dx` once; a repeat of the current
	/// state is ignored.
	/// </summary>
	public void SetEndTurnState(State active)
	{
		if (endTurnStateGuard != active)
		{
			endTurnStateGuard = active;
			if (active == State.On)
			{
				endTurnAnima.SetTrigger("inOut_dx");
			}
			else
			{
				endTurnAnima.SetTrigger("inOut_dx");
			}
		}
	}

	public void SetResolvePotionState(State active)
	{
		if (resolvePotionGuard != active)
		{
			resolvePotionGuard = active;
			if (active == State.On)
			{
				resolvePotionAnima.SetTrigger("inOut_dx");
			}
			else
			{
				resolvePotionAnima.SetTrigger("inOut_dx");
			}
		}
	}

	/// <summary>
	/// Has no guard and sets a bool rather than a trigger; both On and Keep give true.
	/// </summary>
	public void SetAutofillState(State active)
	{
		autofillAnima.SetBool("enterFromTop", active == State.Off ? false : true);
	}

	/// <summary>
	/// Runs only for the local player. A storage source pours the whole quantity in one flight. A
	/// flask source pours unit by unit, each from a slot chosen by the flask map or found by
	/// polling. After each iteration the acceptance map is updated and the brew is finalized before
	/// the next one starts.
	/// </summary>
	public IEnumerator BrewPotions(BrewIterationGraphic[] brewIterations)
	{
		if (!CurrentPlayerIsInteractable)
			yield break;
		
		brewingTable.PrepareBrew ();
		foreach (var brew in brewIterations)
		{
			// A replaced ingredient, when not -1, is the one taken from storage and recorded in
			// the brewing map.
			var pouredIng = brew.replacedIngredient != -1 ? brew.replacedIngredient : brew.pouredIngredient;
			if (brew.brewSource == 0)
			{//Brew from storage
				storages.PourIngredient (pouredIng, brew.pouredQuantity);
				audio.PlayDraggable (pouredIng);
				yield return StartCoroutine (splineBuilder.BrewIngredient (
					storages.storages [pouredIng].storageEntryPoint.position,
					brewingTable.slots [brew.brewingSlot].transform.position,
					storages.DraggableParticles (storages.storages [pouredIng].storageEntryPoint.position, pouredIng)
				));
			}
			else
			{//Brew from flask
				for (int i = 0; i < brew.pouredQuantity; ++i)
				{
					int flaskSlotIndex = -1;
					if (CurrentGLState.FlaskMap != null)
					{
						flaskSlotIndex = CurrentGLState.FlaskMap.ActivateInteraction(FlaskGraphicMap.Interaction.Restore);
					}
					var willPourPreview = flask.WillPourPreview(brew.pouredIngredient, flaskSlotIndex);
					var flaskSlotPos = Vector3.zero;
					// With no queued slot and no preview pour, this waits frame by frame until the
					// flask reports a slot holding the ingredient.
					if (flaskSlotIndex == -1 && !willPourPreview)
					{
						while (true)
						{
							if ((flaskSlotIndex = flask.IngredientSlotIndex (brew.pouredIngredient)) != -1)
								break;
							yield return null;
						}
						if (flaskSlotIndex != -1)
						{
							flaskSlotPos = flask.slots [flaskSlotIndex].transform.position;
						}
					}
					else if (!willPourPreview)
					{
						flaskSlotPos = flask.slots [flaskSlotIndex].transform.position;
					}
					// The flask pour starts without being awaited, so the slot empties while the
					// flight is playing; preview pours skip the flight.
					StartCoroutine(flask.PourIngredient (
						brew.pouredIngredient,
						flaskSlotIndex
					));
					if (!willPourPreview)
					{
						audio.PlayDraggable (brew.pouredIngredient);
						yield return StartCoroutine (splineBuilder.FlaskBrew (
							flaskSlotPos,
							brewingTable.slots [brew.brewingSlot].transform.position,
							storages.DraggableParticles (flaskSlotPos, pouredIng)
						));
					}
					// The active restore interaction is consumed with the slot actually used,
					// which may be -1.
					if (CurrentGLState.FlaskMap != null)
					{
						CurrentGLState.FlaskMap.ConsumeActiveInteraction(FlaskGraphicMap.Interaction.Restore, brew.pouredIngredient, flaskSlotIndex);
					}
				}
			}

			// The acceptance map is rebuilt after every iteration, so later flask pours see the
			// updated table.
			flask.AcceptanceMap = CurrentGLState.UpdateBrewingTableMap(brew.brewingSlot, pouredIng, brew.pouredQuantity);

			yield return StartCoroutine(finalizeBrew(pouredIng, brew));
		}
		brewingTable.FinalizeBrew ();
	}

	/// <summary>
	/// Hands the brewing table an iteration whose `pouredIngredient` is the ingredient actually
	/// used. That is the replaced ingredient when one was given, and the original iteration
	/// otherwise. Highlights are refreshed after the brew.
	/// </summary>
	IEnumerator finalizeBrew(int pouredIng, BrewIterationGraphic brew)
	{
		if (brew.pouredIngredient != pouredIng) {
			var corrected = brew;
			corrected.pouredIngredient = pouredIng;
			yield return StartCoroutine (brewingTable.BrewPotion (corrected));
		} else {
			yield return StartCoroutine (brewingTable.BrewPotion (brew));
		}
		updateBrewingTableHighlights();
		updateFlaskHighlights();
	}

	/// <summary>
	/// Guard for one local potion completion, matched by depot slot. `consumed` becomes true once
	/// the potion and its score ribbon have been handled.
	/// </summary>
	class CompletingPotionInstance
	{
		public int depotSlotIndex;
		public bool consumed;
	}
	List<CompletingPotionInstance> potionsInCompleting;

	/// <summary>
	/// For the local player it registers a guard, plays the table completion with potion-completion
	/// lights, updates the depot map and graphic, and flies the score ribbon (at scale 0.6) to the
	/// profile. The score update is applied only when that ribbon exists. Finally the guard is
	/// released for `DepotTokenEarned`. Opponents get a notification instead.
	/// </summary>
	public IEnumerator CompletePotion(int brewingTableSlotIndex, int profileIndex, DepotSlotSnapshot depotSlotSnap, PlayerGraphicUpdate updateScore)
	{
		if (CurrentPlayerIsInteractable)
		{
			var guard = new CompletingPotionInstance{
				depotSlotIndex = depotSlotSnap.slotIndex,
				consumed = false
			};
			potionsInCompleting.Add (guard);

			yield return StartCoroutine(brewingTable.CompletePotion (brewingTableSlotIndex, () => {
				lightController.IsCompletingPotion(true);
			}));
			lightController.IsCompletingPotion(false);

			CurrentGLState.UpdateDepotMap(depotSlotSnap.slotIndex, depotSlotSnap.potionType, 1);

			depot.StockPotion(depotSlotSnap.potionType, depotSlotSnap.slotIndex);

			var scoreAnimationContent = brewingTable.slots [brewingTableSlotIndex].LastPotionScoreRibbon;
			if (scoreAnimationContent != null)
			{
				scoreAnimationContent.localScale = 0.6f * Vector3.one;

				yield return StartCoroutine(splineBuilder.SSpline(scoreAnimationContent.position, profiles[profileIndex].ribbonLanding.position, scoreAnimationContent));
				UpdateSinglePlayerProfile(profileIndex, updateScore);
				audio.PlayScoreUpdate_Potion();
				Destroy(scoreAnimationContent.gameObject);
			}
			guard.consumed = true;
			potionsInCompleting.Remove (guard);
			yield return null;
		}
		else
		{
			yield return StartCoroutine(completeOpponentPotion(profileIndex, depotSlotSnap, updateScore));
		}
	}

	/// <summary>
	/// The notification receives the completed count and the total of completed plus exhausted
	/// potions, for example 2 and 3; the profile is updated after it ends.
	/// </summary>
	IEnumerator completeOpponentPotion(int profileIndex, DepotSlotSnapshot dSnap, PlayerGraphicUpdate updateScore)
	{
		yield return StartCoroutine(notifications.CompletedPotionNotification(profileIndex, dSnap.slotIndex, dSnap.potionType, dSnap.completedPotionCount, dSnap.completedPotionCount + dSnap.exhaustedPotionCount));

		UpdateSinglePlayerProfile(profileIndex, updateScore);
	}

	public void ResolveSandsOfTime(int depotSlotIndex)
	{
		depot.SandsOfTimePotionReuse (depotSlotIndex);
	}

	/// <summary>
	/// Hides the prismatic and blind love overlays and resets the dispenser interactions. If the
	/// potion light is still on and no sands state is active, the cleanup waits for the light to
	/// end. Otherwise it clears the active potion, the sands state and `potionActive` now, and
	/// re-enables highlight group 98.
	/// </summary>
	public void PotionResolved()
	{
		HideBlindLove ();
		HidePrismaticBrew ();
		dispenser.SetDefaultInteractions ();
		if (lightController.IsPotionLightStateActive && !lightController.IsSandsPotionActive)
		{
			StartCoroutine (waitPotionResolution ());
		}
		else
		{
			tokensPost.ActivePotion = 0;
			depot.DisableSandsOfTimeState ();
			highlightsManager.SetGroupHighlightEnabled(true, 98);
			potionActive = false;
		}
	}

	/// <summary>
	/// Polls every frame until the light controller leaves its potion light state, then clears the
	/// same state as the immediate branch, except the highlight group.
	/// </summary>
	IEnumerator waitPotionResolution()
	{
		while (lightController.IsPotionLightStateActive)
		{
			yield return null;
		}
		tokensPost.ActivePotion = 0;
		depot.DisableSandsOfTimeState ();
		potionActive = false;
	}

	/// <summary>
	/// Uses the queued explosion graphic when none is given and returns if there is neither. The
	/// graphic is reparented and scaled to 0.6, then slid and destroyed.
	/// </summary>
	public void AbortPotionExplosion(Vector3 abortPosition, RectTransform abortedGraphic = null)
	{
		if (abortedGraphic == null)
			abortedGraphic = QueuedPotionExplosionGraphic;
		if (abortedGraphic == null)
			return;

		abortedGraphic.SetParent(potionActivationRoot);
		abortedGraphic.localScale = 0.6f * Vector3.one;
		StartCoroutine(abortPotionExplosionSequence(abortedGraphic, abortPosition));
	}

	/// <summary>
	/// Slides the graphic 2 units below the abort position over 0.5 s, snaps it to the end point
	/// and destroys it. The clamp makes the loop end on the first frame where the elapsed time
	/// reaches 0.5 s.
	/// </summary>
	IEnumerator abortPotionExplosionSequence(RectTransform abortedGraphic, Vector3 abortPosition)
	{
		var endPosition = abortPosition + Vector3.down * 2f;
		Vector3 startPostion = abortedGraphic.position;
		float time = 0.5f;
		float delta = 0f;
		float value;
		while ((value = Mathf.Clamp(delta / time, 0f, 1f)) != 1f)
		{
			abortedGraphic.position = Vector3.Lerp(startPostion, endPosition, delta / time);
			delta += Time.deltaTime;
			yield return null;
		}
		abortedGraphic.position = endPosition;
		Destroy(abortedGraphic.gameObject);
	}

	/// <summary>
	/// Set by `QueuePotionExplosionGraphic` and cleared when `PotionExplosion` takes it;
	/// `AbortPotionExplosion` uses it when no graphic is passed.
	/// </summary>
	RectTransform QueuedPotionExplosionGraphic { get; set; }

	public void QueuePotionExplosionGraphic(RectTransform potionGraphic)
	{
		QueuedPotionExplosionGraphic = potionGraphic;
		potionGraphic.SetParent(potionActivationRoot);
		potionGraphic.localScale = 0.6f * Vector3.one;
		StartCoroutine(preapreQueuedPotionExplosion());
	}

	/// <summary>
	/// True while the queued graphic is sliding to the summary root; `PotionExplosion` waits on it
	/// before taking the graphic.
	/// </summary>
	bool preparingExplosion;
	IEnumerator preapreQueuedPotionExplosion()
	{
		preparingExplosion = true;
		Vector3 endPosition = potionSummary.summary.potionInstanceRoot.position;
		Vector3 startPostion = QueuedPotionExplosionGraphic.position;
		float time = 0.5f;
		float delta = 0f;
		float value;
		while ((value = Mathf.Clamp(delta / time, 0f, 1f)) != 1f)
		{
			QueuedPotionExplosionGraphic.position = Vector3.Lerp(startPostion, endPosition, delta / time);
			delta += Time.deltaTime;
			yield return null;
		}
		QueuedPotionExplosionGraphic.position = endPosition;
		preparingExplosion = false;
	}

	/// <summary>
	/// Moves the motion root 240 local units down over 0.5 s, for example from (0, 100) to (0,
	/// -140).
	/// </summary>
	IEnumerator movePotionToExplosionPoint()
	{
		Vector3 endPosition = new Vector3(potionMotionRoot.localPosition.x, potionMotionRoot.localPosition.y - 240f, 0f);
		Vector3 startPostion = potionMotionRoot.localPosition;
		float time = 0.5f;
		float delta = 0f;
		float value;
		while ((value = Mathf.Clamp(delta / time, 0f, 1f)) != 1f)
		{
			potionMotionRoot.localPosition = Vector3.Lerp(startPostion, endPosition, delta / time);
			delta += Time.deltaTime;
			yield return null;
		}
		potionMotionRoot.localPosition = endPosition;
	}

	/// <summary>
	/// Plays a potion activation. It picks the graphic to explode, sets the lights and hides the
	/// summary, waits for the cloud state, marks the potion active, colors the resolve button and
	/// clouds by type, moves the potion down and explodes it. After 2.5 s the depot activates the
	/// slot and type-specific resolution starts for types 4, 2 and 6.
	/// </summary>
	public IEnumerator PotionExplosion(int potionType, int depotSlotIndex, int[] potionDepotSlotSnapshot, IPotionAttivationGraphicInfo additionalInfos)
	{
		// Uses the queued graphic, after its slide has finished, or otherwise the summary's
		// current content; both may be null.
		var potionInstance = QueuedPotionExplosionGraphic;
		if (potionInstance == null)
		{
			potionInstance = potionSummary.summary.Content;
		}
		else
		{
			while (preparingExplosion)
			{
				yield return null;
			}
			QueuedPotionExplosionGraphic = null;
		}
		// The motion root is reset to the origin before the potion is reparented under it, so the
		// later 240-unit drop starts from a known point.
		potionMotionRoot.position = Vector3.zero;
		var activatingSandsOfTime = potionType == 6;

		// A graphic that exists is reparented, scaled to 0.6, given z = 0 and detached from the
		// summary. With no graphic, this waits until layer 1 of the switch animator is idle or in
		// regular pick idle, then reloads the activation light for this type.
		if (potionInstance != null)
		{
			potionInstance.SetParent(potionMotionRoot);
			potionInstance.localScale = 0.6f * Vector3.one;
			potionInstance.position = new Vector3(potionInstance.position.x, potionInstance.position.y, 0f);
			potionSummary.summary.ContentRemoved ();
		}
		else
		{
			var idleHash = Animator.StringToHash("Gameplay_idle");
			var regularPickHash = Animator.StringToHash("Regular_pick_idle");
			while (switchPlayerAnimator.GetCurrentAnimatorStateInfo(1).shortNameHash != idleHash &&
				switchPlayerAnimator.GetCurrentAnimatorStateInfo(1).shortNameHash != regularPickHash)
			{
				yield return null;
			}
			if (potionType == 6)
			{
				depot.OverrideSandsOfTimePresence ();
			}
			lightController.ReloadToPotionActivationReady(potionType);
		}
		lightController.PotionIsActive(true, potionType, activatingSandsOfTime);
		// The summary is hidden without waiting, and for type 6 the depot slot stays selected.
		StartCoroutine (HidePotionSummary(!activatingSandsOfTime));

		// `potionActive` is set only after the token post's cloud state has ended.
		while (tokensPost.IsCloudStateActive)
		{
			yield return null;
		}
		potionActive = true;

		SetPopupOpenState (false);
		tokensPost.ActivePotion = potionType;
		depot.SelectSlot(depotSlotIndex, potionType, true);

		// The first entry of the depot slot snapshot is used as the slot's quantity in the logic
		// map.
		currentGL.UpdateDepotMap (depotSlotIndex, potionType, potionDepotSlotSnapshot [0]);

		foreach (var bottomClouds in bottomCloudsRoots)
		{
			bottomClouds.gameObject.SetActive(potionType != 6);
		}

		var resolveButtonComponents = resolvePotionAnima.GetComponentsInChildren<ElementIndex>(true);
		foreach (var component in resolveButtonComponents)
		{
			// Colors are looked up by `potionType - 1` and by each child's `ElementIndex.index`,
			// so type 1 uses entry 0.
			component.GetComponent<Image>().color = colorMap.resolvePotionButton[potionType - 1].colors[component.index];
		}

		if (darkerClouds.Length > 0 && lighterClouds.Length > 0 && colorMap != null)
		{
			foreach (var cloud in darkerClouds)
			{
				cloud.color = colorMap.clouds [potionType - 1].darkerColor;
			}
			foreach (var cloud in lighterClouds)
			{
				cloud.color = colorMap.clouds [potionType - 1].lighterColor;
			}
		}

		yield return StartCoroutine(movePotionToExplosionPoint());

		// An activation effect is created only when a potion graphic exists; its animator layer
		// with the same number as `potionType` gets full weight before the shot.
		RectTransform activationEffect = null;
		if (potionInstance != null)
		{
			activationEffect = Instantiate (DataManager.GraphicResources.PotionTypeActivationEffect(potionType));
			activationEffect.SetParent(potionActivationRoot);
			activationEffect.localScale = Vector3.one;
			Animator anima = potionInstance.GetComponent<Animator> ();
			anima.SetTrigger ("xplode");
			activationEffect.gameObject.SetActive(true);
			var activationAnima = activationEffect.GetComponentInChildren<Animator>();
			if (activationAnima != null)
			{
				activationAnima.SetLayerWeight(potionType, 1f);
				activationAnima.SetTrigger("shot");
			}
		}
		lightController.PotionShot ();

		yield return new WaitForSeconds (2.5f);

		// After the 2.5 s wait the potion is destroyed 1 s later and the effect 6 s later, leaving
		// their animations time to finish.
		if (potionInstance != null)
		{
			Destroy (potionInstance.gameObject, 1f);
		}
		if (activationEffect != null)
		{
			Destroy (activationEffect.gameObject, 6f);
		}

		depot.ActivatePotion(depotSlotIndex, potionDepotSlotSnapshot);
		depot.DeselectSlot(true);
		// Type 4 is configured at once, types 2 and 6 are awaited, and every other type ends the
		// coroutine here.
		switch (potionType)
		{
		case 4:
			activatePrismaticBrew(additionalInfos);
			break;
		case 2:
			yield return StartCoroutine(activateBlindLove(additionalInfos));
			break;
		case 6:
			yield return StartCoroutine(activateSandsOfTime(depotSlotIndex, additionalInfos));
			break;
		default:
			yield break;
		}
	}

	/// <summary>
	/// With an exit time, the notification stays 1.5 s, is hidden, and 1 s more is given for it to
	/// close.
	/// </summary>
	public IEnumerator ActivateOpponentPotion(int profileIndex, int potionType, IPotionAttivationGraphicInfo additionalInfos, bool hasExitTime = false)
	{
		yield return StartCoroutine (notifications.PotionActivationNotification (profileIndex, potionType));

		if (hasExitTime)
		{
			yield return new WaitForSeconds (1.5f);
			notifications.ShowNotification = false;
			yield return new WaitForSeconds (1f);
		}
	}

	/// <summary>
	/// Goes through the flask slots in order. For each one it reads the stocked type and a
	/// draggable copy before emptying the slot with ingredient -1. If a copy existed, it flies to
	/// the thief's profile notification and is awaited before the next slot.
	/// </summary>
	public IEnumerator StoleActivePlayerFlask(int profileIndex)
	{
		for (int i = 0; i < flask.slots.Length; ++i)
		{
			var stolenIngKind = flask.slots [i].StockedType;
			var stolenIngredient = flask.FlaskSlotDraggableContentInstance(i);
			yield return StartCoroutine(flask.PourIngredient(-1, i));
			if (stolenIngredient != null)
			{
				audio.PlayDraggable(stolenIngKind);
				stolenIngredient.GetComponent<DraggableIngredient>().ingredientInstance.GetComponent<Animator>().SetTrigger("drag");
				yield return StartCoroutine(notifications.StockIngredient(profileIndex, stolenIngredient, flask.slots[i].transform.position));
			}
		}
	}

	/// <summary>
	/// When the local player is the victim, the flask is highlighted with configuration 1 while its
	/// contents are taken, then set to 15. Otherwise each ingredient flies from the target
	/// profile's notification root to the thief's profile, one after another. The notification is
	/// hidden at the end either way.
	/// </summary>
	public IEnumerator ResolveOpponentLovePotion(int profileIndex, int loveTarget, int[] ingredients, bool activePlayer)
	{
		yield return new WaitForSeconds (0.5f);
		if (activePlayer)
		{
			flask.highlightsController.HighlightsConfiguration = 1;
			flask.highlightsController.Highlighted = true;
			yield return StartCoroutine (StoleActivePlayerFlask (profileIndex));
			flask.highlightsController.HighlightsConfiguration = 15;
		}
		else
		{
			foreach(var loot in ingredients)
			{
				var sPos = profiles.slots[loveTarget].profileNotificationRoot.position;
				var lootIngredient = storages.StockableIngredientInstance(sPos, loot);
				audio.PlayDraggable(loot);
				yield return StartCoroutine(notifications.StockIngredient(profileIndex, lootIngredient, sPos));
			}
		}

		yield return new WaitForSeconds (1.5f);
		notifications.ShowNotification = false;
		yield return new WaitForSeconds (0.8f);
	}

	/// <summary>
	/// The additional info must be a prismatic brew info. An empty highlight list saves the
	/// dispenser state and puts it in ActivePotion with nothing lit. The resolution panel is
	/// configured with the table's completion state, the flask and the current flask map before it
	/// is shown.
	/// </summary>
	void activatePrismaticBrew(IPotionAttivationGraphicInfo prismaticAdditionalInfo)
	{
		var brews = (prismaticAdditionalInfo as PrismaticBrewGraphicActivationAdditionalInfo).brews;
		DispenserHighlights(new List<SlotIndex>{});
		brewingTable.IsActivePrismaticState = true;
		flask.highlightsController.HighlightsConfiguration = 15;
		flask.IsPrismaticStateActive = true;
		var totComp = brewingTable.GetCompletionState();
		var brewGraphic = prismaticBrew.GetComponent<PrismaticBrewResolutionGraphic>();
		brewGraphic.ConfigurePotions(totComp, brewingTable, flask, CurrentGLState.FlaskMap, splineBuilder);
		brewGraphic.Show ();
	}

	/// <summary>
	/// Acts only while the panel is visible. It leaves the prismatic states and, if the potion
	/// light is still on, fires the shot and turns it off before hiding.
	/// </summary>
	public void HidePrismaticBrew()
	{
		var brewGraphic = prismaticBrew.GetComponent<PrismaticBrewResolutionGraphic>();
		if (brewGraphic.IsVisible)
		{
			brewingTable.IsActivePrismaticState = false;
			flask.IsPrismaticStateActive = false;
			if (lightController.IsPotionLightStateActive)
			{
				lightController.PotionShot ();
				lightController.PotionIsActive (false);
			}
			brewGraphic.Hide ();
		}
	}

	IEnumerator activateBlindLove(IPotionAttivationGraphicInfo blindLoveAdditionalInfo)
	{
		DispenserHighlights(new List<SlotIndex>{});
		var blindLoveConfiguration = (blindLoveAdditionalInfo as BlindLoveGraphicActivationAdditionalInfo).opponentsFlasks;
		var bLove = blindLove.GetComponent<BlindLoveResolutionGraphic>();
		yield return StartCoroutine(bLove.ConfigureChoosingList(profiles, blindLoveConfiguration));
		bLove.Show();
	}

	/// <summary>
	/// Acts only while the panel is visible, turning the potion light off first if it is still on.
	/// </summary>
	public void HideBlindLove()
	{
		var bLove = blindLove.GetComponent<BlindLoveResolutionGraphic>();
		if (bLove.IsVisible)
		{
			if (lightController.IsPotionLightStateActive)
			{
				lightController.PotionIsActive (false);
			}
			bLove.Hide (profiles);
		}
	}

	/// <summary>
	/// The additional info must be a sands of time info; its depot snapshot and the activated slot
	/// set the depot's sands state.
	/// </summary>
	IEnumerator activateSandsOfTime(int activatedPotionSlot, IPotionAttivationGraphicInfo sandsAdditionalInfo)
	{
		DispenserHighlights(new List<SlotIndex>{});
		var depotSnap = (sandsAdditionalInfo as SandsOfTimeGraphicActivationAdditionalInfo).depotSnapshot;
		depot.SetSandsOfTimeState(activatedPotionSlot, depotSnap);
		yield return null;
	}

	void resolveSandsOfTime()
	{
	}

	public void PlayerChanged(bool interactable)
	{
		CurrentPlayerIsInteractable = interactable;
	}

	/// <summary>
	/// Highlights every depot slot plus the professor, and enables groups 3, 4 and 1 only when the
	/// local player is interactable.
	/// </summary>
	public void SetStartTurnHighlightsConfiguration()
	{
		depot.highlightsController.HighlightAllSlot(true);
		depot.highlightsController.SetProfessorHighlightEnabled(true);
		highlightsManager.SetGroupHighlightEnabled(CurrentPlayerIsInteractable, 3);
		highlightsManager.SetGroupHighlightEnabled(CurrentPlayerIsInteractable, 4);
		highlightsManager.SetGroupHighlightEnabled(CurrentPlayerIsInteractable, 1);
	}

	void setPotionExplosionHighlightsConfiguration()
	{
	}

	/// <summary>
	/// A null `gls` means the current logic state. Storages are drained first. The flask is loaded
	/// through the flask map when one exists, restoring its saved state and remapping the snapshot,
	/// or from the raw snapshot otherwise. Then come the depot logic and graphic, the storages and
	/// the brewing table, which also rebuilds the acceptance map; highlights are refreshed last.
	/// </summary>
	public void LoadPlayerSnapshots(GraphicLogicState gls, GraphicPotionInstance[] brewingTableSnapshot, DepotSlotSnapshot[] depotSnapshot, FlaskSlotSnapshot[] flaskSnapshot, StorageSlotSnapshot[] storagesSnapshot, DepotTokensInfo tokensSnapshot)
	{
		if (gls == null)
			gls = CurrentGLState;
		storages.DripAll();

		if (gls.FlaskMap != null)
		{
			gls.FlaskMap.LoadSavedGraphicState();
			flask.LoadSnapshots(gls.FlaskMap.MapFlaskSnapshot(flaskSnapshot, false), true);
		}
		else
		{
			flask.LoadSnapshots(flaskSnapshot, true);
		}

		gls.LoadDepotSnapshot(depotSnapshot);
		depot.LoadSnapshots(depotSnapshot, tokensSnapshot);
		storages.LoadSnapshots(storagesSnapshot);
		LoadBrewingTableSnapshot(brewingTableSnapshot);
		updateBrewingTableHighlights(storagesSnapshot);
		updateFlaskHighlights(storagesSnapshot);
		UpdateStoragesHighlights(storagesSnapshot);
	}
	
	public IEnumerator SwitchPlayerAvatar(int nextPlayer)
	{
		yield return StartCoroutine(tokensPost.AnimateAvatarChange(profiles[nextPlayer].GetAvatar()));
	}

	/// <summary>
	/// The out animation and the depot hide start together. After 2 s the snapshots are loaded into
	/// the current logic state, so `CurrentGLState` must already hold the next player's state. The
	/// in animation then gets 1 s.
	/// </summary>
	public IEnumerator SwitchPlayer(GraphicPotionInstance[] brewingTableSnapshot, DepotSlotSnapshot[] depotSnapshot, FlaskSlotSnapshot[] flaskSnapshot, StorageSlotSnapshot[] storagesSnapshot, DepotTokensInfo tokensSnapshot)
	{
		switchPlayerAnimator.SetTrigger("switch_player_out");
		StartCoroutine(depot.HideDepot());
		yield return new WaitForSeconds (2f);
		LoadPlayerSnapshots (null, brewingTableSnapshot, depotSnapshot, flaskSnapshot, storagesSnapshot, tokensSnapshot);
		depot.ShowDepot();
		switchPlayerAnimator.SetTrigger("switch_player_in");
		yield return new WaitForSeconds (1f);
	}

	public IEnumerator SwitchToOpponent(GraphicPotionInstance[] brewingTableSnapshot, DepotSlotSnapshot[] depotSnapshot, FlaskSlotSnapshot[] flaskSnapshot, StorageSlotSnapshot[] storagesSnapshot)
	{
		storages.DripAll ();
		yield break;
	}

	/// <summary>
	/// Runs only locally. The flask slot comes from the active stock interaction or, if there is
	/// none, from polling every frame for a free slot. The storage snapshot is loaded before the
	/// flight, so the storage shrinks first. The flask stock is awaited before the interaction is
	/// consumed.
	/// </summary>
	public IEnumerator StockIngredient(int ingredientKind, FlaskSlotSnapshot[] flaskSnap, int playerIndex, StorageSlotSnapshot[] storageSnap)
	{
		if (CurrentPlayerIsInteractable)
		{
			int flaskSlotIndex = -1;
			if (CurrentGLState.FlaskMap != null)
			{
				flaskSlotIndex = CurrentGLState.FlaskMap.ActivateInteraction(FlaskGraphicMap.Interaction.Stock);
			}
			UpdateStoragesHighlights(storageSnap);
			storages.LoadSnapshots(storageSnap);
			var flaskSlotPos = Vector3.zero;
			if (flaskSlotIndex == -1)
			{
				while (true)
				{
					if ((flaskSlotIndex = flask.GetFreeSlotIndex ()) != -1)
						break;
					yield return null;
				}
				flaskSlotPos = flask.slots [flaskSlotIndex].transform.position;
			}
			else
			{
				flaskSlotPos = flask.slots [flaskSlotIndex].transform.position;
			}
			audio.PlayDraggable(ingredientKind);
			yield return StartCoroutine (splineBuilder.BrewIngredient (
				storages.storages [ingredientKind].storageEntryPoint.position, 
				flaskSlotPos,
				storages.DraggableParticles(storages.storages[ingredientKind].storageEntryPoint.position, ingredientKind)
			));
			yield return StartCoroutine (flask.StockIngredient (ingredientKind, flaskSlotIndex));
			if (CurrentGLState.FlaskMap != null)
			{
				CurrentGLState.FlaskMap.ConsumeActiveInteraction(FlaskGraphicMap.Interaction.Stock, ingredientKind, flaskSlotIndex);
			}
			updateFlaskHighlights(storageSnap);
			updateBrewingTableHighlights();
		}
	}

	/// <summary>
	/// Builds a flask heist slot in the player's profile notification area, destroying any previous
	/// content, and stretches it horizontally. It then waits for the notification to settle and
	/// plays the flask snapshot sequence inside it, and finally hides the notification.
	/// </summary>
	IEnumerator stockOpponentIngredient(int ingredientKind, FlaskSlotSnapshot[] flaskSnap, int playerIndex)
	{
		RectTransform heistSlot = Instantiate(profiles.notificationContents.flaskHeistRef);
		var pGraphic = profiles [playerIndex];
		if (pGraphic.NotificationHasContent)
			Destroy (pGraphic.NotificationCurrentContent.gameObject);
		pGraphic.NotificationCurrentContent = heistSlot;
		var slotGraphic = heistSlot.GetComponent<BlindLoveResolutionFlaskSlotGraphic> ();
		heistSlot.SetParent (pGraphic.profileNotificationContentRoot);
		heistSlot.localScale = Vector3.one;
		heistSlot.localPosition = Vector3.zero;
		pGraphic.NotificationAreaHeight = heistSlot.sizeDelta.y;
		heistSlot.offsetMax = new Vector2 (0f, heistSlot.offsetMax.y);
		heistSlot.offsetMin = new Vector2 (0f, heistSlot.offsetMin.y);
		pGraphic.MaskNotificationContent = false;
		notifications.ShowNotification = false;
		yield return new WaitForSeconds (0.8f);
		yield return new WaitForEndOfFrame();
		slotGraphic.Index = 0;
		yield return StartCoroutine (slotGraphic.LoadConfigurationSequence (flaskSnap));
		yield return new WaitForSeconds (2f);
		notifications.ShowNotification = false;
		yield return new WaitForSeconds (0.8f);
	}

	/// <summary>
	/// Runs only locally. The flight starts from the queued restore slot or, failing that, from the
	/// first slot found holding the ingredient by polling each frame. The flask pour runs alongside
	/// the flight back to storage, and the storage snapshot is loaded only after the ingredient
	/// lands.
	/// </summary>
	public IEnumerator RestoreIngredient(int ingredientKind, FlaskSlotSnapshot[] flaskSnap, int playerIndex, StorageSlotSnapshot[] storageSnap)
	{
		if (CurrentPlayerIsInteractable)
		{
			int flaskSlotIndex = -1;
			if (CurrentGLState.FlaskMap != null)
			{
				flaskSlotIndex = CurrentGLState.FlaskMap.ActivateInteraction(FlaskGraphicMap.Interaction.Restore);
			}
			UpdateStoragesHighlights(storageSnap);
			updateBrewingTableHighlights(storageSnap);
			Vector3 flaskSlotPos = Vector3.zero;
			if (flaskSlotIndex == -1)
			{
				int fIndex = flask.IngredientSlotIndex (ingredientKind); ;
				while (true)
				{
					if ((fIndex = flask.IngredientSlotIndex (ingredientKind)) != -1)
						break;
					yield return null;
				}
				flaskSlotPos = flask.slots [fIndex].transform.position;
			}
			else
			{
				flaskSlotPos = flask.slots [flaskSlotIndex].transform.position;
			}
			audio.PlayDraggable(ingredientKind);
			StartCoroutine(flask.PourIngredient (ingredientKind, flaskSlotIndex));
			yield return StartCoroutine (splineBuilder.RestoreIngredient (
				flaskSlotPos,
				storages.storages [ingredientKind].storageEntryPoint.position,
				storages.DraggableParticles(ingredientKind)
			));
			if (CurrentGLState.FlaskMap != null)
			{
				CurrentGLState.FlaskMap.ConsumeActiveInteraction(FlaskGraphicMap.Interaction.Restore, ingredientKind, flaskSlotIndex);
			}
			storages.LoadSnapshots(storageSnap);
			updateFlaskHighlights(storageSnap);
		}
	}

	/// <summary>
	/// Adds one ingredient to the local storages per frame, then refreshes highlights.
	/// </summary>
	public IEnumerator StoleIngredient(int[] ingredients)
	{
		lightController.PotionShot();
		for (int i = 0; i < ingredients.Length; ++i)
		{
			storages.StockIngredient (ingredients [i]);
			yield return null;
		}
		UpdateStoragesHighlights(null);
		updateFlaskHighlights ();
		updateBrewingTableHighlights ();
	}

	/// <summary>
	/// If a local completion of this depot slot is still running, this waits until its guard is
	/// consumed, so the token lands on a potion that is already shown. The first matching guard is
	/// used. `isFiveKind` picks token point 1 when true and 0 when false.
	/// </summary>
	public IEnumerator DepotTokenEarned(int remainingTokens, int remainingValue, int depotSlot, bool isFiveKind)
	{
		var waitGuard = potionsInCompleting.FindIndex(guard => guard.depotSlotIndex == depotSlot);
		if (waitGuard != -1)
		{
			var guard = potionsInCompleting [waitGuard];
			while (!guard.consumed)
			{
				yield return null;
			}
		}
		// With tokens left, the counter is updated and 0.5 s follows; otherwise the counter is
		// left as is and the wait is 1.5 s.
		if (tokensPost.RemainingTokens > 0)
		{
			var tokenAnimationContent = tokensPost.GetAndHideNextToken();
			var actualToken = tokenAnimationContent.GetComponentInChildren<ElementIndex>().GetComponent<RectTransform>();
			actualToken.localScale = Vector3.one;
			actualToken.anchorMin = Vector2.one * 0.5f;
			actualToken.anchorMax = Vector2.one * 0.5f;
			actualToken.pivot = new Vector2(0f, 1f);
			actualToken.localPosition = Vector3.zero;
			var depotPos = depot.slots [depotSlot].tokenPoints [System.Convert.ToInt32(isFiveKind)].position;
			var landingTarget = depot.slots[depotSlot].tokenPoints[System.Convert.ToInt32(isFiveKind)].gameObject.GetComponentInChildren<ElementIndex>().GetComponent<RectTransform>();
			depotPos = landingTarget.position;
			yield return StartCoroutine(splineBuilder.SSpline(tokenAnimationContent.position, depotPos, tokenAnimationContent));
			audio.PlayScoreUpdate_Token();
			depot.AssignToken(depotSlot, isFiveKind);
			tokensPost.UpdateRemainingTokens(remainingTokens, remainingValue);
			yield return new WaitForSeconds(0.5f);
		}
		else
		{
			var tokenAnimationContent = tokensPost.GetAndHideNextToken();
			var actualToken = tokenAnimationContent.GetComponentInChildren<ElementIndex>().GetComponent<RectTransform>();
			actualToken.localScale = Vector3.one;
			actualToken.anchorMin = Vector2.one * 0.5f;
			actualToken.anchorMax = Vector2.one * 0.5f;
			actualToken.pivot = new Vector2(0f, 1f);
			actualToken.localPosition = Vector3.zero;
			var depotPos = depot.slots [depotSlot].tokenPoints [System.Convert.ToInt32(isFiveKind)].position;
			var landingTarget = depot.slots[depotSlot].tokenPoints[System.Convert.ToInt32(isFiveKind)].gameObject.GetComponentInChildren<ElementIndex>().GetComponent<RectTransform>();
			depotPos = landingTarget.position;
			yield return StartCoroutine(splineBuilder.SSpline(tokenAnimationContent.position, depotPos, tokenAnimationContent));
			audio.PlayScoreUpdate_Token();
			depot.AssignToken(depotSlot, isFiveKind);
			yield return new WaitForSeconds(1.5f);
		}
	}

	/// <summary>
	/// Flies the next token to the profile's ribbon landing; the remaining-token counter is updated
	/// only while tokens remain.
	/// </summary>
	public IEnumerator ProfileTokenEarned(int remainingTokens, int remainingValue, int profileIndex, bool isFiveKind)
	{
		if (tokensPost.RemainingTokens > 0)
		{
			var tokenAnimationContent = tokensPost.GetAndHideNextToken();
			yield return StartCoroutine(splineBuilder.SSpline(tokenAnimationContent.position, profiles [profileIndex].ribbonLanding.position, tokenAnimationContent));
			audio.PlayScoreUpdate_Token();
			tokensPost.UpdateRemainingTokens(remainingTokens, remainingValue);
		}
		else
		{
			var tokenAnimationContent = tokensPost.GetAndHideNextToken();
			yield return StartCoroutine(splineBuilder.SSpline(tokenAnimationContent.position, profiles [profileIndex].ribbonLanding.position, tokenAnimationContent));
			audio.PlayScoreUpdate_Token();
		}
	}

	public IEnumerator ShowOpponentChoosingPotionNotification(int localId)
	{
		notifications.ChoosingPotionNotification (localId);
		yield return new WaitForSeconds (2f);
	}

	public void HideOpponentChoosingPotionNotification()
	{
		notifications.HidePotionChoosingNotification ();
	}

	public bool IsRecipesLibraryVisible
	{
		get
		{
			return recipesLibrary.IsVisible;
		}
	}

	public bool IsShowingNotifications
	{
		get
		{
			return notifications.CurrentNotificationOwner != -1;
		}
	}

	/// <summary>
	/// Turns on the shared popup background and loads the library if one is given. When selection
	/// is allowed, the library is not yet open and depot slot 5 is in use, the depot's last slot
	/// display starts alongside.
	/// </summary>
	public IEnumerator ShowRecipesLibrary(GraphicPotionInstance[] library, bool canSelectRecipe)
	{
		SetPopupOpenState (true, true);
		if (library != null)
		{
			LoadRecipesLibrary (library);
		}
		if (canSelectRecipe && !recipesLibrary.IsVisible && CurrentGLState.DepotSlotUsed(5) )
		{
			StartCoroutine(depot.DisplayLastSlot());
		}
		yield return StartCoroutine (recipesLibrary.Open (canSelectRecipe));
	}

	public IEnumerator HideRecipesLibrary()
	{
		SetPopupOpenState (false, true);
		yield return StartCoroutine (recipesLibrary.Close ());
	}

	public bool IsPotionSummaryVisible
	{
		get
		{
			return potionSummary.IsVisible;
		}
	}

	/// <summary>
	/// Works only for a used depot slot. It is activable when the condition is ActivateAnyway, or
	/// when it is ActivateIfAvailable and the slot holds more than 0 potions; any other condition
	/// gives false.
	/// </summary>
	public IEnumerator ShowPotionSummary(int depotSlotIndex, PotionActivationCondition activationCondition)
	{
		if (CurrentGLState.DepotSlotUsed (depotSlotIndex))
		{
			depot.SelectSlot(depotSlotIndex, CurrentGLState.DepotSlotContentType(depotSlotIndex), true);
			SetPopupOpenState(true, true);
			lightController.PotionSummaryIsActive(true, CurrentGLState.DepotSlotContentType(depotSlotIndex));
			var activable = activationCondition == PotionActivationCondition.ActivateAnyway ||
				(activationCondition == PotionActivationCondition.ActivateIfAvailable &&
					CurrentGLState.DepotSlotContentQuantity(depotSlotIndex) > 0);
			yield return StartCoroutine(potionSummary.ShowPotionSummary(CurrentGLState.DepotSlotContentType(depotSlotIndex), depotSlotIndex, activable, activationCondition));
		}
		else
			yield break;
	}

	/// <summary>
	/// With `deselect` false, as `PotionExplosion` passes for type 6, the summary light and the
	/// depot selection are kept.
	/// </summary>
	public IEnumerator HidePotionSummary(bool deselect = true)
	{
		if (deselect)
		{
			lightController.PotionSummaryIsActive(false);
			depot.DeselectSlot(true);
		}
		SetPopupOpenState(false, true);
		yield return StartCoroutine(potionSummary.HidePotionSummary());
	}

	/// <summary>
	/// Tapping the slot already shown, or an empty slot, hides the summary and returns false. For
	/// example, with slot 2 open, tapping 2 closes it. Tapping another used slot reloads the
	/// content in place and returns true.
	/// </summary>
	public bool ReloadOrHidePotionSummaryContent(int depotSlotIndex, PotionActivationCondition activationCondition)
	{
		depot.DeselectSlot(false);
		if (depotSlotIndex == potionSummary.Index || !CurrentGLState.DepotSlotUsed(depotSlotIndex))
		{
			lightController.PotionSummaryIsActive(false);
			SetPopupOpenState(false, true);
			StartCoroutine(potionSummary.HidePotionSummary());
			return false;
		}
		else if (CurrentGLState.DepotSlotUsed(depotSlotIndex))
		{
			int newType = CurrentGLState.DepotSlotContentType(depotSlotIndex);
			lightController.PotionSummaryIsActive(true, newType);
			depot.SelectSlot(depotSlotIndex, newType, true);
			var activable = activationCondition == PotionActivationCondition.ActivateAnyway ||
				(activationCondition == PotionActivationCondition.ActivateIfAvailable && CurrentGLState.DepotSlotContentQuantity(depotSlotIndex) > 0);
			potionSummary.LoadUpdatedContent(newType, depotSlotIndex, activable, activationCondition);
		}
		return true;
	}
	/// <summary>
	/// Set in `PotionExplosion` after the cloud wait and cleared when the potion is resolved.
	/// </summary>
	bool potionActive;
	public bool IsAnyPotionActive
	{
		get
		{
			return potionActive;
		}
	}

	/// <summary>
	/// Explodes the potion 0.5 s after reparenting, fires particles 1.5 s and 1.8 s later, then
	/// destroys it 1 s after a final 0.5 s wait.
	/// </summary>
	IEnumerator activatePotionSequence(RectTransform activatedPotionInstance)
	{
		activatedPotionInstance.SetParent (potionActivationRoot);
		activatedPotionInstance.localScale = 0.6f * Vector3.one;
		Animator anima = activatedPotionInstance.GetComponent<Animator> ();
		yield return new WaitForSeconds (0.5f);
		anima.SetTrigger ("xplode");
		yield return new WaitForSeconds (1.5f);
		anima.SetTrigger ("xplode_particles");
		yield return new WaitForSeconds (0.3f);
		anima.SetTrigger ("xplode_particles");
		yield return new WaitForSeconds (0.5f);
		Destroy (activatedPotionInstance.gameObject, 1f);
	}

	/// <summary>
	/// Slides the graphic to local zero over 1 s, then snaps it there and waits one more frame.
	/// </summary>
	IEnumerator movePotionToAnchorZero(RectTransform potionGraphic)
	{
		Vector3 slotPosition = Vector3.zero;
		Vector3 startPostion = potionGraphic.localPosition;
		float time = 1f;
		float delta = 0f;
		float value;
		while ((value = Mathf.Clamp(delta / time, 0f, 1f)) != 1f)
		{
			potionGraphic.localPosition = Vector3.Lerp(startPostion, slotPosition, delta / time);
			delta += Time.deltaTime;
			yield return null;
		}
		potionGraphic.localPosition = slotPosition;
		yield return null;
	}

	public void LoadRecipesLibrary(GraphicPotionInstance[] library)
	{
		recipesLibrary.Load(library);
	}

	/// <summary>
	/// Hides only the listed profile indices when `bots` is given, and every profile's clock
	/// otherwise.
	/// </summary>
	public void HideClocks(int[] bots = null)
	{
		if (bots != null)
		{
			foreach (var b in bots)
			{
				profiles[b].Clock.Hidden = true;
			}
		}
		else
		{
			foreach (var player in profiles.slots)
			{
				player.Clock.Hidden = true;
			}
		}
	}

	/// <summary>
	/// The clock is fired the first time an update arrives unpaused. The paused flag is applied on
	/// every call, including the first.
	/// </summary>
	public void UpdateClockLabel(int profileIndex, long clockValue, bool paused)
	{
		PlayerProfileSlotGraphic pSlot = profiles [profileIndex];
		if (pSlot != null)
		{
			pSlot.Clock.UpdateClock(clockValue);
			if (!pSlot.Clock.Fired && !paused)
				pSlot.Clock.Fire();
			pSlot.Clock.Paused = paused;
		}
	}

	/// <summary>
	/// The details map is built only on the first call, while the profile list is reloaded on every
	/// call.
	/// </summary>
	public void LoadPlayerProfilesInfos(PlayerInfoGraphic[] profilesInfos, int firstPlayer)
	{
		if (profilesDetailsMap == null)
		{
			profilesDetailsMap = new ProfileDetailsGraphicMap (profilesInfos);
		}
		profiles.LoadPlayers(profilesInfos, firstPlayer);
	}

	/// <summary>
	/// If the details panel is open, its status and content are refreshed for the profile it shows.
	/// </summary>
	public void UpdatePlayerProfilesDetails(PlayerDetailsSnapshot[] details)
	{
		profilesDetailsMap.UpdateAllDetails (details);
		if (profileDetails.IsVisible)
		{
			profileDetails.Status = profiles[profileDetails.LoadedProfileIndex].Status;
			profileDetails.LoadInfo (profilesDetailsMap.Players[profileDetails.LoadedProfileIndex], -1);
		}
	}

	public void UpdatePlayerProfiles(PlayerGraphicUpdate[] updates)
	{
		if (GetUpdatedPlayerPresence != null)
		{
			// The array index is passed to the presence callback as the player index.
			for (int i = 0; i < updates.Length; ++i)
			{
				updates [i].onlineStatus = GetUpdatedPlayerPresence (i);
			}
		}
		profiles.UpdateProfiles(updates);
	}

	/// <summary>
	/// Overwrites the caller's array in place when the presence callback is set.
	/// </summary>
	public void UpdatePlayersPresence(int[] updates)
	{
		if (GetUpdatedPlayerPresence != null)
		{
			for (int i = 0; i < updates.Length; ++i)
			{
				updates[i] = GetUpdatedPlayerPresence (i);
			}
		}
		profiles.UpdateProfilesPresence(updates);
		if (profileDetails.IsVisible)
		{
			profileDetails.Status = profiles[profileDetails.LoadedProfileIndex].Status;
		}
	}

	public void UpdateSinglePlayerProfile(int playerLocalId, PlayerGraphicUpdate singleUpdate)
	{
		if (GetUpdatedPlayerPresence != null)
		{
			singleUpdate.onlineStatus = GetUpdatedPlayerPresence (playerLocalId);
		}
		profiles[playerLocalId].UpdateGraphic(singleUpdate);
	}

	public void UpdateRemainingTokensGraphic(int remainingTokens, int remainingTokensValue)
	{
		tokensPost.UpdateRemainingTokens (remainingTokens, remainingTokensValue);
	}

	public void UpdateDisplayedPlayerDepotTokensGraphics(DepotTokensInfo update)
	{
		depot.UpdateTokens (update);
	}

	public void UpdateProfilesTokensGraphics(DepotTokensInfo[] updates)
	{
	}

	/// <summary>
	/// Maps the profile index to a local id, which is used for the status, the details map lookup
	/// and the panel.
	/// </summary>
	public void ShowProfileDetails(int profileIndex)
	{
		int localId = profiles.GetProfileIndexLocalId (profileIndex);
		profileDetails.Status = profiles[localId].Status;
		SetPopupOpenState (true, true);
		profileDetails.Open ();
		profileDetails.LoadInfo (profilesDetailsMap.Players[localId], localId);
	}

	public void HideProfileDetails()
	{
		if (profileDetails.IsVisible)
		{
			profileDetails.Close ();
			SetPopupOpenState (false, true);
		}
	}

	public IEnumerator ShowGameOverSummary(PlayerScoreInfoGraphic[] results, HashSet<int> localPlayers)
	{
		lightController.SetPopupOpened (true);
		yield return StartCoroutine (gameOver.Show (results, localPlayers));
	}

	void updateFlaskHighlights(StorageSlotSnapshot[] storageSnap = null, FlaskSlotSnapshot[] flaskSnap = null)
	{
	}

	public void UpdateStoragesHighlights(StorageSlotSnapshot[] storageSnap)
	{
	}

	void updateBrewingTableHighlights(StorageSlotSnapshot[] storageSnap = null, FlaskSlotSnapshot[] flaskSnap = null)
	{
	}

	/// <summary>
	/// Calls without `useCommonBackground` leave the shared background as is.
	/// </summary>
	void SetPopupOpenState(bool open, bool useCommonBackground = false)
	{
		if (useCommonBackground)
			popupSharedBackground.gameObject.SetActive (open);
	}

	/// <summary>
	/// Saves the current dispenser state before switching to ActivePotion.
	/// `TurnOffDispenserHighlights` restores it.
	/// </summary>
	public void DispenserHighlights(IEnumerable<SlotIndex> highlights)
	{
		dispenser.SaveDispenserState ();
		dispenser.DispenserState = DispenserState.ActivePotion;
		dispenser.Highlight (highlights);
	}

	public void TurnOffDispenserHighlights(bool canRegularPick)
	{
		dispenser.RestoreDispenserState ();
	}

	/// <summary>
	/// Passes only `canRegularPick` on to the lights; the other two flags are not read here.
	/// </summary>
	public void UpdateWorkbenchHighlights(bool canRegularPick, bool canProfessor, bool canActivatePotions)
	{
		lightController.SetCanRegularPick(canRegularPick);
		updateFlaskHighlights();
	}

	public void SetDragPotionActivationLandingTargetEnabled(bool enabled)
	{
		switchPlayerAnimator.SetBool("drag_potion_active", enabled);
	}

	public void Debug_FlaskGraphicSnapshot()
	{
		var snap = flask.AcceptanceMap;
	}

	class FlushExplosion
	{
		public FlushExplosion(DispenserSlot[] loot, GraphicPick pick)
		{
		}
	}
}
