/*
 * Dispenser phases: idle, waiting for a regular pick, or active for a professor or a potion.
 */
using UnityEngine;
using UnityEngine.UI;

public enum DispenserState {
	Idle,
	WaitingRegular,
	ActiveProfessor,
	ActivePotion,
}
