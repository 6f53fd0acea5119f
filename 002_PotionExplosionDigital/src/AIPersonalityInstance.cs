/*
 * Holds tunable settings for an AI player as a Unity asset, plus helpers that read them. The four
 * weight getters blend each start_ value toward its end_ counterpart as the match's
 * SkillTokenCountdown falls from 6 to 0, so the weights shift over a match. GetRankedPotionTypes
 * turns potionPreferences into a list of potion type ids ordered by effectBias, highest first.
 */
using System.Collections.Generic;
using PotionExplosionDigital.Rules;
using UnityEngine;
using System;
using System.Linq;

public class AIPersonalityInstance : ScriptableObject {

    [Header("Phases")]
    public bool alwaysEndTurnAfterRegularPick = false;

    [Header("Difficulty")]

    [Range(0, 1)]
    public float aiTargetGoal = 1f;

    [Header("Picks")]
    public bool simulateRegularsOnlyIfExploding = true;

    public bool canDrink = true;
    public bool canProf = true;

    [Range(0,1)]
    public float potionMalus = 0.1f;
    [Range(0, 1)]
    public float profMalus = 0.25f;
    public bool profBeforeRegular = true;
    
    [Header("Optimization")]

    public bool stopSearchWhenWeReachGoal = true;
    
    public int maxActionListsPerPotion = 500;
    public int maxProfActionLists = 500;
    [Range(0, 1)]
    public float ignoredActionThreshold = 0.3f; //if none of our choices reach this chance to explode, ignore it outright

    [Header("Potion Selection")]
    [Range(0, 1)]
    public float start_scorePotionWeight = 0.5f;
    [Range(0,1)]
    public float start_effectPotionWeight = 0.5f;
    [Range(0, 1)]
    [HideInInspector]
    public float start_neededMarblesPotionWeight = 0.5f;
    [Range(0, 1)]
    public float start_potionSameWeight = 0.5f;
    [Range(0, 1)]
    public float start_potionDifferentWeight = 0.5f;
    [Range(0, 1)]
    public float end_scorePotionWeight = 0.5f;
    [Range(0, 1)]
    public float end_effectPotionWeight = 0.5f;
    [Range(0, 1)]
    [HideInInspector]
    public float end_neededMarblesPotionWeight = 0.5f;
    [Range(0, 1)]
    public float end_potionSameWeight = 0.5f;
    [Range(0, 1)]
    public float end_potionDifferentWeight = 0.5f;

    [Header("Personality flavours")]
	public PotionFlavour[] potionPreferences = new PotionFlavour[8];
    
    [Serializable]
    public class PotionFlavour {
        /// <summary>
        /// Upper end of the effectBias inspector slider, which runs from 1 to this value.
        /// </summary>
        public const int MAX_EFFECT_WEIGHT = 8;

        public PEPotionType.Description pType;
        public bool neverUse;
        [Header("DEBUG")]
        public bool neverPick = false;
        public bool alwaysPick = false;
        public bool drinkOnlyWithRegular = false;
        [Range(1, PotionFlavour.MAX_EFFECT_WEIGHT)]
		public int effectBias = 1;

        [Header("Sequence")]
        public bool drinkBeforeRegular = true;
    }

	public float GetScoreWeight( PEMatchStateSnapshot state ) {
		// A countdown of 6 gives t = 0 (start weight), 3 gives 0.5 (midpoint) and 0 gives 1 (end
		// weight); Mathf.Lerp clamps t, so a countdown above 6 still yields the start weight.
		float normT = 1.0f - (state.SkillTokenCountdown / 6.0f);
		return Mathf.Lerp (start_scorePotionWeight, end_scorePotionWeight, normT);
	}

	public float GetEffectWeight( PEMatchStateSnapshot state ) {
		float normT = 1.0f - (state.SkillTokenCountdown / 6.0f);
		return Mathf.Lerp (start_effectPotionWeight, end_effectPotionWeight, normT);
	}

	public float GetSameWeight( PEMatchStateSnapshot state ) {
		float normT = 1.0f - (state.SkillTokenCountdown / 6.0f);
		return Mathf.Lerp (start_potionSameWeight, end_potionSameWeight, normT);
	}

	public float GetDifferentWeight( PEMatchStateSnapshot state ) {
		float normT = 1.0f - (state.SkillTokenCountdown / 6.0f);
		return Mathf.Lerp (start_potionDifferentWeight, end_potionDifferentWeight, normT);
	}

	/// <summary>
	/// Builds the ranking by insertion: each flavour goes before the first already-placed type with
	/// a strictly lower effectBias, so ties keep array order. Biases A=2, B=5, C=2 give B, A, C.
	/// </summary>
	public int[] GetRankedPotionTypes() {
		List<int> returnValue = new List<int> ();
		//rough sort
		for (int i = 0; i < potionPreferences.Length; ++i) {
			bool inserted = false;
			// Array.Find returns the first flavour with a matching pType, so duplicate types are
			// compared using the earliest entry's bias.
			for (int j = 0; j < returnValue.Count; ++j) {
				// List entries are pType values: the flavour of that type is compared.
				if (potionPreferences [i].effectBias > Array.Find (potionPreferences, f => (int)f.pType == returnValue [j]).effectBias) {
					returnValue.Insert (j, (int)potionPreferences [i].pType);
					inserted = true;
					break;
				}
			}
			// Reached when no placed type has a lower bias, including for the very first flavour,
			// so it goes to the end.
			if (!inserted) {
				returnValue.Add ((int)potionPreferences [i].pType);
			}
		}

		return returnValue.ToArray ();
	}
}
