using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row of the offline lobby for one saved match: the players' names, the crest of the player whose turn it is and the
/// skill tokens left. A click on the row asks for the match's details.
/// </summary>
public class UnfinishedOfflineGameListSlot : ListSlot
{
	public TextMeshProUGUI playersLabel;
	public TextMeshProUGUI remainingTokensLabel;
	public Image activePlayerCoatOfArms;

	public Action<UnfinishedOfflineGameListSlot> SelectGameRequest;

	public GameInstance Game { get; set; }

	public string[] Players
	{
		set { playersLabel.text = string.Join(", ", value); }
	}

	public int RemainingTokens
	{
		set { remainingTokensLabel.text = value.ToString(); }
	}

	public void SetActivePlayer(PEXPlayer player)
	{
		activePlayerCoatOfArms.sprite = DataManager.GraphicResources.GetCoatOfArmsImage(player.CoatOfArms, null);
	}

	public void OnSelectInteractionOccurred()
	{
		if (SelectGameRequest != null)
			SelectGameRequest(this);
	}
}
