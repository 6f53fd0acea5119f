using UnityEngine;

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

	public RectTransform profileNotificationRoot;
	public RectTransform profileNotificationContentRoot;
	public Behaviour notificationMask;

	public RectTransform NotificationCurrentContent { get; set; }

	public bool NotificationHasContent {
		get { return NotificationCurrentContent != null; }
	}

	public bool MaskNotificationContent {
		set { notificationMask.enabled = value; }
	}

	public bool ShowHeistNotification {
		get { return profileNotificationRoot.gameObject.activeSelf; }
		set { profileNotificationRoot.gameObject.SetActive(value); }
	}

	public Vector2 NotificationArea {
		set { profileNotificationRoot.sizeDelta = value; }
	}
}
