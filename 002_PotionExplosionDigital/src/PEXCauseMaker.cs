using System;
using System.Collections.Generic;
using LSA.Logic.GenericInfrastructure;

/// <summary>
/// Turns the player's interactions into the causes the rules take, in the screen's numbering
/// (brewing-table slots, depot slots, list indices: the bridge maps them): picks, brews, flask
/// moves, drinking a potion and resolving its effect, choosing a potion, autofill, end of turn.
/// Only the causes the last wait allows are sent; a cause that ends the wait (a pick, a drink, an
/// effect, a choice, the end of the turn) closes the others until the next wait.
/// </summary>
public class PEXCauseMaker
{
	private const int CHOOSE = 20;
	private const int REGULAR_PICK = 21;
	private const int PROFESSOR = 22;
	private const int BREW = 23;
	private const int DRINK = 24;
	private const int ASSIGN = 25;
	private const int RESTORE = 26;
	private const int EFFECT = 27;
	private const int END_TURN = 30;
	private const int SANDS_REUSE = 1001;

	private const int WISDOM = 1;
	private const int SANDS = 2;
	private const int BLIND_LOVE = 4;
	private const int PRISMATIC = 5;
	private const int EFFECT_ROWS = 8;
	private const int MAX_LAVA_MARBLES = 5;

	private const int STATE_DIRTY = 0;
	private const int STATE_RESOLVING_POTION = 3;
	private const int STATE_RESOLVING_POTION_WITH_PICK = 4;

	public Action<Cause> CauseAvailable;
	public Action<Cause[]> CauseBatchAvailable;
	public Action<int> CurrentBuildStateChanged;

	private int[] possibleCauses = new int[0];
	private int activeEffect;
	private int effectPicks;
	private bool professorActive;
	private bool canActivateSands, canActivatePrismatic, canActivateBlindLove;
	private PrismaticPotionResolutionBuilt prismaticBuild;
	private GraphicPotionInstance[] availablePotions;
	private PEXGraphicEventActivatePotion activationInfo;

	public PEXCauseMaker(PEXGameplayInteractions interactions)
	{
		ActivePlayer = -1;
		interactions.CanActivatePotion = activationCondition;
		interactions.CanActivateProfessor = () => activeEffect == 0 && CanPerformCause(PROFESSOR);
		interactions.CanBrew = () => activeEffect == 0 && CanPerformCause(BREW);

		interactions.dispenserInteractions.InteractionOccurred += (DispenserInteractions.InteractionType type, SlotIndex slot) => {
			if (type == DispenserInteractions.InteractionType.Tap)
				marbleTapped(slot);
		};
		interactions.brewingTableInteractions.InteractionOccurred += (BrewingTableInteractions.InteractionType type, int tableSlot, int source, int ingredient) => {
			if (type == BrewingTableInteractions.InteractionType.DropReceived && (source == 0 || source == 1))
				brew(source, ingredient, tableSlot);
		};
		interactions.BrewInteractionOccurred += (int source, int ingredient, int tableSlot) => brew(source, ingredient, tableSlot);
		interactions.FlaskInteractionOccurred += (FlaskInteractions.InteractionType type, int flaskSlot, int ingredient) => {
			if (type == FlaskInteractions.InteractionType.Stock)
				manipulate(ASSIGN, ingredient, flaskSlot);
			else if (type == FlaskInteractions.InteractionType.Restore)
				manipulate(RESTORE, ingredient, flaskSlot);
		};
		// Tap-tap: a storage (0) stocks its ingredient in a flask slot; a flask slot (1) restores
		// its ingredient to the storage of that ingredient.
		interactions.ManipulationInteractionOccurred += (int source, int from, int to) => {
			if (source == 0)
				manipulate(ASSIGN, from, to);
			else
				manipulate(RESTORE, to, from);
		};
		interactions.ProfessorInteractionOccurred += () => { professorActive = !professorActive; };
		interactions.EndTurnInteractionOccurred += () => send(END_TURN);
		interactions.PerformAutofillInteractionOccurred += autofill;
		interactions.ActivatePotionInteractionOccurred += potionActivated;
		interactions.ResolvePotionInteractionOccurred += () => {
			if (activeEffect != 0)
				finishEffect();
		};
		interactions.RecipeSelectInteractionOccurred += (int listIndex) => {
			if (availablePotions != null && listIndex >= 0 && listIndex < availablePotions.Length && ActivePlayer != -1) {
				availablePotions = null;
				emit(CHOOSE, listIndex);
			}
		};
		interactions.PrismaticBrewResolutionInteractionOccurred += (int potionSlot, int replaced, int ingredient, int flaskSlot) => {
			if (activeEffect != PRISMATIC || prismaticBuild == null)
				return;
			prismaticBuild.Build(potionSlot, replaced, ingredient);
			if (!prismaticBuild.CanContinueBuild)
				finishEffect();
			else
				raiseState(STATE_RESOLVING_POTION);
		};
		interactions.blindLoveInteractions.InteractionOccurred += (int opponent) => {
			var blindLove = activationInfo as PEXGraphicEventActivateElixirOfBlindLovePotion;
			if (activeEffect == BLIND_LOVE && blindLove != null && opponent >= 0 && opponent < blindLove.opponentsFlasks.Length
				&& hasIngredients(blindLove.opponentsFlasks[opponent]))
				finishEffect(opponent);
		};
	}

	public PEXCauseMakerHelper Helper { private get; set; }

	/// <summary>
	/// The player the screen acts for while a wait is open, -1 when nobody may act.
	/// </summary>
	public int ActivePlayer { get; set; }

	/// <summary>
	/// The cause ids the last wait allows. {27, effect} opens the resolution of that effect.
	/// </summary>
	public int[] PossibleCauses
	{
		set
		{
			possibleCauses = value ?? new int[0];
			availablePotions = null;
			if (Array.IndexOf(possibleCauses, PROFESSOR) < 0)
				professorActive = false;
			if (possibleCauses.Length > 1 && possibleCauses[0] == EFFECT)
				startEffect(possibleCauses[1]);
			else if (activeEffect != 0)
				endEffect();
		}
	}

	public bool CanPerformCause(int causeId)
	{
		return ActivePlayer != -1 && Array.IndexOf(possibleCauses, causeId) >= 0;
	}

	public bool CanPerformAutofill { get; set; }

	public bool CanEndTurn
	{
		get { return CanPerformCause(END_TURN); }
	}

	/// <summary>
	/// The effect being resolved can be closed now with what was chosen so far (or nothing).
	/// </summary>
	public bool CanCloseActivePotionInAdvance
	{
		get { return activeEffect != 0 && (activeEffect != PRISMATIC || prismaticBuild == null || prismaticBuild.IsFinalizeReady); }
	}

	public bool CanActivateSands { set { canActivateSands = value; } }
	public bool CanActivatePrismatic { set { canActivatePrismatic = value; } }
	public bool CanActivateBlindLove { set { canActivateBlindLove = value; } }

	/// <summary>
	/// The activation event of Prismatic Joy or Blind Love, set before the effect opens.
	/// </summary>
	public PEXGraphicEventActivatePotion AdditionalPotionActivationInfo { set { activationInfo = value; } }

	/// <summary>
	/// The potions offered by a potion choice; a selection is sent only while they are offered.
	/// </summary>
	public GraphicPotionInstance[] AvailablePotions { set { availablePotions = value; } }

	public IEnumerable<SlotIndex> DispenserHighlights
	{
		get { return Helper.Highlights ?? new SlotIndex[0]; }
	}

	private PotionActivationCondition activationCondition(int potionType)
	{
		bool usable = (potionType != 6 || canActivateSands) && (potionType != 4 || canActivatePrismatic) && (potionType != 2 || canActivateBlindLove);
		// Sands of Time brings back an exhausted potion, other than another Sands of Time.
		if (activeEffect == SANDS)
			return usable && potionType != 6 && potionType != 0 ? PotionActivationCondition.ActivateAnyway : PotionActivationCondition.CantActivate;
		return activeEffect == 0 && usable && CanPerformCause(DRINK) ? PotionActivationCondition.ActivateIfAvailable : PotionActivationCondition.CantActivate;
	}

	private void marbleTapped(SlotIndex slot)
	{
		if (activeEffect == WISDOM)
			finishEffect(slot.track, slot.row);
		else if (activeEffect != 0)
			effectPick(slot);
		else if (professorActive && CanPerformCause(PROFESSOR))
		{
			professorActive = false;
			emit(PROFESSOR, slot.track, slot.row);
		}
		else if (!professorActive && CanPerformCause(REGULAR_PICK))
			emit(REGULAR_PICK, slot.track, slot.row);
	}

	/// <summary>
	/// One more marble of a pick effect, if the build offers it; the effect is sent once nothing
	/// more can be picked.
	/// </summary>
	private void effectPick(SlotIndex slot)
	{
		if (Helper == null || !Helper.IsBuilding || slot.row >= EFFECT_ROWS || !highlighted(slot) || !Helper.Build(slot))
			return;
		++effectPicks;
		if (!Helper.CanContinueBuild || effectPicks == MAX_LAVA_MARBLES)
			finishEffect();
		else
			raiseState(STATE_RESOLVING_POTION_WITH_PICK);
	}

	private bool highlighted(SlotIndex slot)
	{
		foreach (SlotIndex h in Helper.Highlights)
		{
			if (h.track == slot.track && (h.row == -1 || h.row == slot.row))
				return true;
		}
		return false;
	}

	private void brew(int source, int ingredient, int tableSlot)
	{
		if (activeEffect == 0 && CanPerformCause(BREW))
			CauseAvailable(new Cause(BREW, ActivePlayer, 1, ingredient, source, tableSlot));
	}

	/// <summary>
	/// Storage to flask: [player, 1, ingredient]; flask to storage: [player, 1, ingredient, flask slot].
	/// </summary>
	private void manipulate(int causeId, int ingredient, int flaskSlot)
	{
		if (activeEffect != 0 || !CanPerformCause(causeId))
			return;
		int[] parameters = causeId == ASSIGN ? new int[] { ActivePlayer, 1, ingredient } : new int[] { ActivePlayer, 1, ingredient, flaskSlot };
		CauseAvailable(new Cause(causeId, parameters));
	}

	private void send(int causeId)
	{
		if (activeEffect == 0 && CanPerformCause(causeId))
			emit(causeId);
	}

	private void autofill()
	{
		if (!CanPerformAutofill || activeEffect != 0 || Helper == null)
			return;
		Cause[] batch = Helper.GenerateAutofill();
		CanPerformAutofill = false;
		if (batch.Length > 0)
			CauseBatchAvailable(batch);
	}

	private void potionActivated(int depotSlot)
	{
		if (activeEffect == SANDS)
		{
			int player = ActivePlayer;
			endEffect();
			closeWait();
			CauseBatchAvailable(new Cause[] { new Cause(SANDS_REUSE, depotSlot), new Cause(EFFECT, player, SANDS, depotSlot) });
		}
		else
			send(DRINK, depotSlot);
	}

	private void send(int causeId, int parameter)
	{
		if (activeEffect == 0 && CanPerformCause(causeId))
			emit(causeId, parameter);
	}

	private void startEffect(int effect)
	{
		activeEffect = effect;
		effectPicks = 0;
		prismaticBuild = null;
		if (effect == PRISMATIC)
		{
			var prismatic = activationInfo as PEXGraphicEventActivatePrismaticJoyPotion;
			prismaticBuild = Helper.MakePrismaticPotionResolutionBuild();
			prismaticBuild.StartBuild(ActivePlayer, prismatic != null ? prismatic.availableInteractions : new PrismaticBrewAvailableInteractionStep[0]);
		}
		bool withPick = effect != WISDOM && Helper.MakePotionWithPickResolutionBuild(effect) != null;
		raiseState(withPick ? STATE_RESOLVING_POTION_WITH_PICK : STATE_RESOLVING_POTION);
	}

	/// <summary>
	/// Sends the effect with the choices made, or with none when they do not make a valid effect
	/// yet (a single marble of Magnetical Attraction or Uttermost Stickiness): the potion is then
	/// closed unused.
	/// </summary>
	private void finishEffect(params int[] data)
	{
		int effect = activeEffect;
		if (Helper.IsBuilding && Helper.IsValid)
			data = Helper.Finalize();
		else if (prismaticBuild != null)
		{
			List<int> prismatic = prismaticBuild.Finalize();
			data = prismatic.Count > 5 ? prismatic.ToArray() : new int[0];
		}
		int player = ActivePlayer;
		endEffect();
		int[] parameters = new int[data.Length + 2];
		parameters[0] = player;
		parameters[1] = effect;
		data.CopyTo(parameters, 2);
		closeWait();
		CauseAvailable(new Cause(EFFECT, parameters));
	}

	private void endEffect()
	{
		activeEffect = 0;
		prismaticBuild = null;
		if (Helper != null && Helper.IsBuilding)
			Helper.MakePotionWithPickResolutionBuild(0);
		raiseState(STATE_DIRTY);
	}

	/// <summary>
	/// A cause that ends the wait: no other cause is sent until the next one.
	/// </summary>
	private void emit(int causeId, params int[] parameters)
	{
		int[] all = new int[parameters.Length + 1];
		all[0] = ActivePlayer;
		parameters.CopyTo(all, 1);
		closeWait();
		CauseAvailable(new Cause(causeId, all));
	}

	private void closeWait()
	{
		possibleCauses = new int[0];
		professorActive = false;
	}

	private void raiseState(int state)
	{
		if (CurrentBuildStateChanged != null)
			CurrentBuildStateChanged(state);
	}

	private static bool hasIngredients(int[] opponentFlask)
	{
		for (int i = 0; i < opponentFlask.Length - 1; ++i)
		{
			if (opponentFlask[i] > 0)
				return true;
		}
		return false;
	}
}
