/*
 * A popup for one received invitation. Prepare fills the host, the players, the ranked icon, the
 * turn time and the potion subset from an IGameDetails, then shows the popup. Each button hides
 * the popup and raises FlowUpdateRequest with Accept, Cancel or Close.
 */
using System;
using com.zenmerix;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows one received invitation (who invites, the players, ranked, turn time, potions) with Accept and Decline.
/// Closing it answers nothing: it raises Close.
/// </summary>
public class PopupInvitationGraphic : MonoBehaviour
{
	public enum FlowUpdates
	{
		Accept,
		/// <summary>
		/// Raised by the Decline button.
		/// </summary>
		Cancel,
		Close
	}

	public RectTransform popupRoot;
	public TextMeshProUGUI invitedByLabel;
	public TextMeshProUGUI playersLabel;
	public GameObject rankedIcon;
	public TextMeshProUGUI timeLimitLabel;
	public PotionSubsetSnapshotGraphic potionSubsetSnap;

	public event Action<FlowUpdates> FlowUpdateRequest;

	public IGameDetails DisplayedInvitation { get; private set; }

	public void Prepare(IGameDetails invitation)
	{
		DisplayedInvitation = invitation;
		com.zenmerix.async.StatusReport report = invitation as com.zenmerix.async.StatusReport;
		// Only StatusReport invitations name a host; any other invitation, or a missing inviter,
		// leaves the label empty.
		Player host = report == null ? null : invitation.players.Find(p => p.id == report.invitation.invited_by);
		invitedByLabel.text = host == null ? string.Empty : host.name;
		playersLabel.text = string.Join(", ", invitation.players.ConvertAll(p => p.name));
		rankedIcon.SetActive(invitation.configuration.rated);
		timeLimitLabel.text = DataManager.Filters.GetTimeSpanDescription(invitation.configuration.timeout);
		// The potion mask is read from bytes 4 to 7 in platform byte order. Shorter or null data
		// keeps the snapshot's previous configuration.
		if (invitation.configuration.data != null && invitation.configuration.data.Length >= 8)
			potionSubsetSnap.PotionConfiguration = BitConverter.ToInt32(invitation.configuration.data, 4);
		popupRoot.gameObject.SetActive(true);
	}

	public void OnAccept() { answer(FlowUpdates.Accept); }

	public void OnDecline() { answer(FlowUpdates.Cancel); }

	public void OnClosePopup() { answer(FlowUpdates.Close); }

	private void answer(FlowUpdates update)
	{
		// The popup is hidden before the event, so a handler that calls Prepare again leaves it
		// shown.
		popupRoot.gameObject.SetActive(false);
		if (FlowUpdateRequest != null)
			FlowUpdateRequest(update);
	}
}
