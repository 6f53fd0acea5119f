/*
 * Shows the game-over popup when a snapshot reports the game as over, filling one score slot per
 * player and hiding the remaining slots. Any other snapshot, including null, hides the popup.
 */
using LSA.Logic.GenericInfrastructure;
using PotionExplosionDigital.Rules;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Behavior of the full screen game over popup.
/// </summary>
public class GameOverGraphic : MonoBehaviour
{
	// Attributes.
	// Inspector.
	public RectTransform popup;

	public PlayerScoreSlotGraphic[] slots;

	// Constructors and Init.
	public void Initialize()
	{
	}

	// Behavior methods.
	public void SyncToSnapshot(PEMatchStateSnapshot snapshot)
	{
		if (snapshot != null && snapshot.IsGameOver)
		{
			popup.gameObject.SetActive(true);

			PEPlayerSnapshot[] players = snapshot.Players;
			PlayerFinalScore[] detailedScores = snapshot.DetailedScores;

			// DetailedScores is read by the same index as Players, so it needs at least as many
			// entries.
			for (int i = 0; i < players.Length; i++)
			{
				slots[i].gameObject.SetActive(true);
				slots[i].SyncToSnapshot(string.Format("PLAYER {0}", players[i].LocalId), detailedScores[i]);
			}

			// Hides unused slots up to the fourth, so slots needs at least four entries.
			for (int i = players.Length; i < 4; i++)
			{
				slots[i].gameObject.SetActive(false);
			}
		}
		else
		{
			popup.gameObject.SetActive(false);
		}
	}
}
