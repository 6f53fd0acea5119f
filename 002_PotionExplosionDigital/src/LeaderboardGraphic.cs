using System.Collections;
using RentaBex.PlayReal.Plugin.Manager;
using TMPro;
using UnityEngine;

/// <summary>
/// Leaderboard panel of the more-features section: the connected player's name and rank, or empty when nobody is
/// logged in.
/// </summary>
public class LeaderboardGraphic : MonoBehaviour
{
	public TextMeshProUGUI playerNameLabel;
	public TextMeshProUGUI rankLabel;

	public IEnumerator Show()
	{
		com.zenmerix.Player player = PlayRealManager.Instance != null ? PlayRealManager.Instance.Persistence.ConnectedPlayer : null;
		playerNameLabel.text = player != null ? player.name : string.Empty;
		rankLabel.text = player != null ? player.rank.ToString() : string.Empty;
		yield return null;
	}
}
