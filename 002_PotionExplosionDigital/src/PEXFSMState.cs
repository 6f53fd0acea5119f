/*
 * Match states from waiting for the start to game over, with in-progress split into interactable
 * and spectator.
 */
using LSA.Logic.GenericInfrastructure;
using PotionExplosionDigital.Rules;

using UnityEngine;

public enum PEXFSMState {
	WaitingStart,
	InProgressInteractable,
	InProgressSpectator,
	GameOver,
}
