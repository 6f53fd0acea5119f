using System;
using com.zenmerix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the online lobby's lists (open games and the player's own games): the players with their presence,
/// whose turn it is, ranked flag, turn time, tokens left and the crest of the player shown on the sign.
/// </summary>
public class OnlineGameListSlot : UnfinishedOfflineGameListSlot
{
	public MetalSignGraphic signGraphic;
	public Image[] presenceImages;
	public GameObject rankedIcon;
	public TextMeshProUGUI timeoutLabel;
	public GameObject myTurnIndicator;

	public IGameDetails GameDetails { get; set; }

	/// <summary>The seat index whose turn it is (-1 for none), as last set.</summary>
	public int ActiveIndex { get; private set; }

	public PlayerProfileSlotGraphic.OnlineStatus[] PlayersPresence
	{
		set
		{
			for (int i = 0; i < presenceImages.Length; i++)
			{
				presenceImages[i].gameObject.SetActive(i < value.Length);
				if (i < value.Length)
					presenceImages[i].sprite = DataManager.GraphicResources.GetPlayerPresenceStatusImage(value[i]);
			}
		}
	}

	public bool IsRanked
	{
		set { rankedIcon.SetActive(value); }
	}

	public int Timeout
	{
		set { timeoutLabel.text = DataManager.Filters.GetTimeSpanDescription(value); }
	}

	public void SetTurnIndicator(int activeIndex, bool isLocalTurn)
	{
		ActiveIndex = activeIndex;
		myTurnIndicator.SetActive(isLocalTurn);
	}

	public void SetActivePlayer(string url, string cacheId)
	{
		if (DataManager.GraphicResources.HasCachedCustomCoatOfArms(cacheId))
			signGraphic.SetDisplayedCoatOfArms(CoatOfArms.custom, cacheId);
		else if (gameObject.activeInHierarchy)
			StartCoroutine(download(url, cacheId));
	}

	private System.Collections.IEnumerator download(string url, string cacheId)
	{
		yield return StartCoroutine(DataManager.GraphicResources.DownloadCustomCoatOfArmsImage(url, cacheId));
		signGraphic.SetDisplayedCoatOfArms(CoatOfArms.custom, cacheId);
	}
}
