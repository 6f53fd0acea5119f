using LSA.Logic.GenericInfrastructure;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Behavior of a player's score slot in the game over popup.
/// </summary>
public class PlayerScoreSlotGraphic : MonoBehaviour
{
	// Attributes.
	// Inspector.
	public Text playerNameLabel;
	public Text playerTotalScoreLabel;
	public Text completedPotionsScoreLabel;
	public Text skillTokensScoreLabel;
	public Text professorTokensScoreLabel;

	// Behavior methods.
	public void SyncToSnapshot(string playerName, PotionExplosionDigital.Rules.PlayerFinalScore finalScore)
	{
		playerNameLabel.text = playerName;
		// The total is the final score itself, not a sum of the three labels below.
		playerTotalScoreLabel.text = finalScore.finalScore.ToString();
		completedPotionsScoreLabel.text = finalScore.completedPotionsTotalScore.ToString();
		skillTokensScoreLabel.text = finalScore.skillTokenTotalScore.ToString();
		// This label shows professor token points lost, not gained.
		professorTokensScoreLabel.text = finalScore.professorTokenTotalScoreLost.ToString();
	}
}
