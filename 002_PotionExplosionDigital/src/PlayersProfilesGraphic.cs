using UnityEngine;

/// <summary>
/// The row of player profile cards, in turn order from the first player; the cards are reached
/// by the players' local ids.
/// </summary>
public class PlayersProfilesGraphic : MonoBehaviour {
	[System.Serializable]
	public class NotificationContents {
		public RectTransform flaskHeistRef;
	}

	public PlayerProfileSlotGraphic[] slots;
	public NotificationContents notificationContents;

	private int[] slotOfPlayer;

	/// <summary>
	/// The card of a player by local id (the card at that place until the players are loaded).
	/// </summary>
	public PlayerProfileSlotGraphic this[int localId] {
		get { return slots[slotOfPlayer != null ? slotOfPlayer[localId] : localId]; }
	}

	public int PlayerNum {
		get { return slotOfPlayer != null ? slotOfPlayer.Length : slots.Length; }
	}

	/// <summary>
	/// infos are by local id; the first player takes the first card, the others follow in turn
	/// order, and the cards left over are hidden.
	/// </summary>
	public void LoadPlayers(PlayerInfoGraphic[] infos, int firstPlayer) {
		slotOfPlayer = new int[infos.Length];
		for (int i = 0; i < infos.Length; ++i) {
			int player = (System.Math.Max(firstPlayer, 0) + i) % infos.Length;
			slotOfPlayer[player] = i;
			slots[i].Load(infos[player]);
		}
		for (int i = infos.Length; i < slots.Length; ++i)
			slots[i].gameObject.SetActive(false);
	}

	public int GetProfileIndexLocalId(int profileIndex) {
		return slots[profileIndex].LocalId;
	}

	/// <summary>
	/// updates are by local id.
	/// </summary>
	public void UpdateProfiles(PlayerGraphicUpdate[] updates) {
		for (int i = 0; i < updates.Length && i < PlayerNum; ++i)
			this[i].UpdateGraphic(updates[i]);
	}

	public void UpdateProfilesPresence(int[] statuses) {
		for (int i = 0; i < statuses.Length && i < PlayerNum; ++i)
			this[i].UpdatePresence((PlayerProfileSlotGraphic.OnlineStatus)statuses[i]);
	}
}
