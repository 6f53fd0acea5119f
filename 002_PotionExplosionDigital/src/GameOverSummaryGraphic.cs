using System.Collections;
using System.Collections.Generic;
using PEX.Extentions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The end-of-match scoreboard: one row per player in the order given (best first), each score
/// counted up from its parts (potions, skill tokens at 4 points, professor help at -2), the
/// winners and the local players marked. Its exit button leaves the match.
/// </summary>
public class GameOverSummaryGraphic : MonoBehaviour {
	[System.Serializable]
	public class Row {
		public RectTransform root;
		public TextMeshProUGUI nameLabel;
		public TextMeshProUGUI scoreLabel;
		public Image avatar;
		public GameObject winnerMark;
		public GameObject localMark;
	}

	public RectTransform visibilityRoot;
	public Row[] rows;
	public float countStepTime = 0.4f;

	public bool IsVisible {
		get { return visibilityRoot.gameObject.activeSelf; }
	}

	public IEnumerator Show(PlayerScoreInfoGraphic[] results, HashSet<int> localPlayers) {
		visibilityRoot.gameObject.SetActive(true);
		for (int i = 0; i < rows.Length; ++i) {
			rows[i].root.gameObject.SetActive(i < results.Length);
			if (i < results.Length) {
				rows[i].nameLabel.text = results[i].name;
				rows[i].avatar.sprite = DataManager.GraphicResources.GetCoatOfArmsImage(results[i].coatOfArms, null);
				rows[i].scoreLabel.text = "0";
				rows[i].winnerMark.SetActive(false);
				rows[i].localMark.SetActive(localPlayers != null && localPlayers.Contains(results[i].localId));
			}
		}

		PEXGameplayAudio audio = PEXGameplayAudio.Instance;
		for (int i = 0; i < results.Length && i < rows.Length; ++i) {
			PlayerScoreInfoGraphic r = results[i];
			int[] parts = {
				r.potionsScores != null ? r.potionsScores.SumValues() : 0,
				4 * (r.skillTokensThreeInARowCount + (r.skillTokenOneOfEach ? 1 : 0)),
				-2 * r.professorTokenCount
			};
			int shown = 0;
			audio.Loop_ScoreCount(true);
			foreach (int part in parts) {
				shown += part;
				rows[i].scoreLabel.text = shown.ToString();
				audio.PlayPlayerScorePartialResult();
				yield return new WaitForSeconds(countStepTime);
			}
			audio.Loop_ScoreCount(false);
			// The final score is the rules' own, whatever the parts add up to.
			rows[i].scoreLabel.text = r.finalScore.ToString();
			rows[i].winnerMark.SetActive(r.isWinner);
			audio.PlayPlayerScoreLastPartialResult();
		}
	}
}
