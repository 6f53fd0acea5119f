/*
 * One row of a player list. Each setter writes both the private infos and its widget. The
 * PlayerInfos setter applies the name, rank and buddy flag through those setters, then takes the
 * whole value and loads the custom crest keyed by the player's DoW id. The crest comes from the
 * cache, from a download coroutine, or from the placeholder when there is no URL. The two button
 * handlers raise events that carry this row.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One player row of the buddy and online-player lists: name, rank score, crest, presence, the add/remove buddy
/// button and the row click. PlayerInfos reflects the values set one by one.
/// </summary>
public class PlayerSlotDescriptionGraphic : MonoBehaviour
{
	public TextMeshProUGUI playerNameLabel;
	public TextMeshProUGUI rankScoreLabel;
	public Image coatOfArmsImage;
	public Image presenceImage;
	public Button buddyButton;
	public Button selectButton;

	public event Action<PlayerSlotDescriptionGraphic> ChangeBuddyStateRequest;
	public event Action<PlayerSlotDescriptionGraphic> SelectionInteractionOccurred;

	private PlayerGraphicInfo infos;

	public int SlotIndex { get; set; }

	public string PlayerName
	{
		get { return infos.name; }
		set { infos.name = value; playerNameLabel.text = value; }
	}

	public double PlayerRankScore
	{
		// The label truncates while infos keeps the double: 1234.9 shows "1234".
		set { infos.rankScore = value; rankScoreLabel.text = ((int)value).ToString(); }
	}

	public bool CanBeAddedToBuddies
	{
		// The flag is inverted: true means not a buddy and shows the add button.
		set { infos.isBuddy = !value; buddyButton.gameObject.SetActive(value); }
	}

	public int DoWId
	{
		get { return infos.playerDoWId; }
		set { infos.playerDoWId = value; }
	}

	public bool CanBeSelected
	{
		set { selectButton.interactable = value; }
	}

	public PlayerProfileSlotGraphic.OnlineStatus PresenceStatus
	{
		// Only the sprite changes; infos stores no presence.
		set { presenceImage.sprite = DataManager.GraphicResources.GetPlayerPresenceStatusImage(value); }
	}

	public PlayerGraphicInfo PlayerInfos
	{
		get { return infos; }
		set
		{
			PlayerName = value.name;
			PlayerRankScore = value.rankScore;
			CanBeAddedToBuddies = !value.isBuddy;
			// The setters above wrote into the previous infos; this replaces it with the value as
			// a whole.
			infos = value;
			// The crest is always treated as custom, so a player without a URL gets the
			// placeholder.
			LoadCustomCoatOfArms(CoatOfArms.custom, value.playerDoWId.ToString(), value.customCoatOfArms);
		}
	}

	public void LoadCustomCoatOfArms(CoatOfArms coa, string cacheId, string url)
	{
		infos.customCoatOfArms = url;
		if (coa != CoatOfArms.custom || string.IsNullOrEmpty(url))
		{
			coatOfArmsImage.sprite = DataManager.GraphicResources.GetCoatOfArmsImage(coa == CoatOfArms.custom ? CoatOfArms.placeholder : coa, null);
			return;
		}
		Sprite cached = DataManager.GraphicResources.GetCustomCoatOfArmsImage(cacheId, false);
		if (cached != null)
			coatOfArmsImage.sprite = cached;
		else if (gameObject.activeInHierarchy)
			StartCoroutine(download(cacheId, url));
	}

	private System.Collections.IEnumerator download(string cacheId, string url)
	{
		yield return StartCoroutine(DataManager.GraphicResources.DownloadCustomCoatOfArmsImage(url, cacheId));
		Sprite downloaded = DataManager.GraphicResources.GetCustomCoatOfArmsImage(cacheId, true);
		// If PlayerInfos moved to another player during the download, that player's crest is left
		// untouched.
		if (downloaded != null && infos.playerDoWId.ToString() == cacheId)
			coatOfArmsImage.sprite = downloaded;
	}

	public void OnChangeBuddyState()
	{
		if (ChangeBuddyStateRequest != null)
			ChangeBuddyStateRequest(this);
	}

	public void OnSelect()
	{
		if (SelectionInteractionOccurred != null)
			SelectionInteractionOccurred(this);
	}
}
