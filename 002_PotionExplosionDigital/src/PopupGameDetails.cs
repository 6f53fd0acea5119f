using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Details of a saved offline match: each player's name, crest and score, whose turn it is, the skill tokens left and
/// the potion subset. Its buttons ask to resume the match, delete it or close the popup.
/// </summary>
public class PopupGameDetails : MonoBehaviour
{
	[Serializable]
	public class UI
	{
		[Header("Players, one row each")]
		public RectTransform[] playerRows;
		public TextMeshProUGUI[] playerNames;
		public TextMeshProUGUI[] playerScores;
		public Image[] playerCoatOfArms;
		public Image[] activePlayerMarks;

		[Header("Match")]
		public MetalSignGraphic signGraphic;
		public PotionSubsetSnapshotGraphic potionSubsetSnap;
	}

	public UI ui;

	public event Action PlayGameRequest;
	public event Action CloseRequest;
	public event Action DeleteGameRequest;

	public int Index { get; set; }

	public int PlayerNum
	{
		set
		{
			for (int i = 0; i < ui.playerRows.Length; i++)
				ui.playerRows[i].gameObject.SetActive(i < value);
		}
	}

	public int[] PlayersScores
	{
		set
		{
			for (int i = 0; i < value.Length; i++)
				ui.playerScores[i].text = value[i].ToString();
		}
	}

	public int ActivePlayer
	{
		set
		{
			for (int i = 0; i < ui.activePlayerMarks.Length; i++)
				ui.activePlayerMarks[i].enabled = i == value;
		}
	}

	public string[] PlayersNames
	{
		set
		{
			for (int i = 0; i < value.Length; i++)
				ui.playerNames[i].text = value[i];
		}
	}

	public CoatOfArms[] PlayersCoatOfArms
	{
		set
		{
			for (int i = 0; i < value.Length; i++)
				ui.playerCoatOfArms[i].sprite = DataManager.GraphicResources.GetCoatOfArmsImage(value[i], null);
		}
	}

	public int PotionConfiguration
	{
		set { ui.potionSubsetSnap.PotionConfiguration = value; }
	}

	public void SetActivePlayerCoatOfArms(CoatOfArms coa, string customCoaCacheId)
	{
		ui.signGraphic.SetDisplayedCoatOfArms(coa, customCoaCacheId);
	}

	/// <summary>
	/// The sign shows one cockade per token left; the tokens' value is not shown, as on the gameplay sign.
	/// </summary>
	public void SetRemainingTokens(int remainingTokens, int remainingValue)
	{
		ui.signGraphic.ResetRemainingTokens();
		ui.signGraphic.UpdateRemainingTokens(remainingTokens);
	}

	public void OnPlayInteractionOccurred()
	{
		if (PlayGameRequest != null)
			PlayGameRequest();
	}

	public void OnDeleteInteractionOccurred()
	{
		if (DeleteGameRequest != null)
			DeleteGameRequest();
	}

	public void OnCloseInteractionOccurred()
	{
		if (CloseRequest != null)
			CloseRequest();
	}
}
