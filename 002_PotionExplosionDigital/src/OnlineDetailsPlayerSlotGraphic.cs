using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One seat row of the online game details popup: turn highlight, presence dot, score and the "ready" tick.
/// </summary>
public class OnlineDetailsPlayerSlotGraphic : AddPlayerSlotGraphic
{
	public GameObject activePlayerHighlight;
	public Image presenceImage;
	public TextMeshProUGUI scoreLabel;
	public GameObject readyTick;

	public bool IsActivePlayer
	{
		set { activePlayerHighlight.SetActive(value); }
	}

	public PlayerProfileSlotGraphic.OnlineStatus PresenceStatus
	{
		set { presenceImage.sprite = DataManager.GraphicResources.GetPlayerPresenceStatusImage(value); }
	}

	public int SetScore
	{
		set { scoreLabel.text = value.ToString(); }
	}

	public bool IsReadyToPlay
	{
		get { return readyTick.activeSelf; }
		set { readyTick.SetActive(value); }
	}
}
