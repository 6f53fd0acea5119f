/*
 * A player's profile card. Load fills its name and crest from a PlayerInfoGraphic and shows the
 * card. Each PlayerGraphicUpdate then sets the score, the current-turn marker and the presence.
 * The notification properties show, mask and resize the bubble root, and the hosted content is
 * tracked through NotificationCurrentContent.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One player profile card, with a notification bubble that can host any content (the Blind Love
/// heist flask, an opponent's flask).
/// </summary>
public class PlayerProfileSlotGraphic : MonoBehaviour {
	/// <summary>
	/// Cast from PlayerPresenceMonitor.GetPlayerPresenceState: 1 absent, 3 present.
	/// </summary>
	public enum OnlineStatus {
		Local = 0,
		AFK = 1,
		Inactive = 2,
		Online = 3
	}

	public TextMeshProUGUI nameLabel;
	public TextMeshProUGUI scoreLabel;
	public Image avatarImage;
	public Image presenceImage;
	public GameObject currentPlayerMarker;
	public Transform ribbonLanding;
	public PlayerClockGraphic clock;
	public RectTransform profileNotificationRoot;
	public RectTransform profileNotificationContentRoot;
	public Behaviour notificationMask;

	public RectTransform NotificationCurrentContent { get; set; }

	public OnlineStatus Status { get; private set; }

	public PlayerClockGraphic Clock {
		get { return clock; }
	}

	public int LocalId { get; private set; }

	public void Load(PlayerInfoGraphic info) {
		LocalId = info.localId;
		nameLabel.text = info.name;
		avatarImage.sprite = DataManager.GraphicResources.GetCoatOfArmsImage(info.avatar, null);
		// Cards are shown only here, so a card that never gets Load keeps whatever active state it
		// had.
		gameObject.SetActive(true);
	}

	public Sprite GetAvatar() {
		return avatarImage.sprite;
	}

	public void UpdateGraphic(PlayerGraphicUpdate update) {
		// A skipped update leaves the score, the marker and the presence exactly as they were.
		if (update.shouldSkipUpdate)
			return;
		scoreLabel.text = update.score.ToString();
		currentPlayerMarker.SetActive(update.isCurrent);
		UpdatePresence((OnlineStatus)update.onlineStatus);
	}

	/// <summary>
	/// Local players show no presence icon.
	/// </summary>
	public void UpdatePresence(OnlineStatus status) {
		Status = status;
		presenceImage.gameObject.SetActive(status != OnlineStatus.Local);
		// The sprite is changed only while the icon is visible, so a card switched to Local keeps
		// its last presence sprite, hidden.
		if (status != OnlineStatus.Local)
			presenceImage.sprite = DataManager.GraphicResources.PresenceIndicatorSprite(status);
	}

	public bool NotificationHasContent {
		// Nothing in this class assigns the content; the code that puts content in the bubble sets
		// and clears it.
		get { return NotificationCurrentContent != null; }
	}

	public bool MaskNotificationContent {
		set { notificationMask.enabled = value; }
	}

	public bool ShowHeistNotification {
		// activeSelf reads the bubble's own flag, so this can be true while the whole card is
		// inactive.
		get { return profileNotificationRoot.gameObject.activeSelf; }
		set { profileNotificationRoot.gameObject.SetActive(value); }
	}

	public Vector2 NotificationArea {
		set { profileNotificationRoot.sizeDelta = value; }
	}

	public float NotificationAreaHeight {
		// Only the height changes; for example, a 200×80 area set to 120 becomes 200×120.
		set { profileNotificationRoot.sizeDelta = new Vector2(profileNotificationRoot.sizeDelta.x, value); }
	}
}
