using UnityEngine;
using UnityEngine.UI;

using PotionExplosionIngredient = PotionExplosionDigital.Rules.PotionExplosionIngredient;
using IngredientCount = PotionExplosionDigital.Rules.IngredientCount;
using GameRandom = PotionExplosionDigital.Rules.GameRandom;
using SpeciesSlot = PotionExplosionDigital.Rules.BrewingTable.SpeciesSlot;
using Species = PotionExplosionDigital.Rules.Species;
using SpeciesInlated = PotionExplosionDigital.Rules.Experimental.Species;
using PotionSlot = PotionExplosionDigital.Rules.BrewingTable.PotionSlot;

/// <summary>
/// Values are implicit from 0, so Idle is the value of a zero-initialised field and reordering
/// changes every later value.
/// </summary>
public enum DispenserState {
	Idle,
	WaitingRegular,
	ActiveProfessor,
	ActivePotion,
}
