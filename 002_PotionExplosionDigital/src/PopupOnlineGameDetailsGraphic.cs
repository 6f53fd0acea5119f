using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The details popup of one online game: its seats, ranked flag, potions and turn time, the join/start/resume
/// button, the leave/forfeit button and the minimize button.
/// </summary>
public class PopupOnlineGameDetailsGraphic : PopupNewGameGraphic
{
	[Serializable]
	public class DetailsUI
	{
		public TextMeshProUGUI titleLabel;
		public Button confirmButton;
		public TextMeshProUGUI confirmLabel;
		public TextMeshProUGUI waitingLabel;
		public Button deleteButton;
		public Button closeButton;
		public GameObject rankedIcon;
		public TextMeshProUGUI remainingTimeLabel;
	}

	public DetailsUI detailsUi;

	public event Action ConfirmRequest;
	public event Action DeleteRequest;

	private bool canBeMinimized;

	public bool CanBeDeleted
	{
		set { detailsUi.deleteButton.gameObject.SetActive(value); }
	}

	public bool CanBeMinimized
	{
		get { return canBeMinimized; }
		set { canBeMinimized = value; detailsUi.closeButton.interactable = value; }
	}

	public string Title
	{
		set { detailsUi.titleLabel.text = value; }
	}

	/// <summary>The button becomes usable with its label; the waiting label hides.</summary>
	public void SetConfirmButtonLabel(string label)
	{
		detailsUi.confirmLabel.text = label;
		detailsUi.confirmButton.interactable = true;
		detailsUi.waitingLabel.gameObject.SetActive(false);
	}

	/// <summary>The waiting label shows instead of a usable button.</summary>
	public void SetWaitingLabelValue(string label)
	{
		detailsUi.waitingLabel.text = label;
		detailsUi.waitingLabel.gameObject.SetActive(true);
		detailsUi.confirmButton.interactable = false;
	}

	public void PrepareDetailsAdditionalFeatures(bool ranked, int potionMask, int skillTokenCount)
	{
		detailsUi.rankedIcon.SetActive(ranked);
		ui.potionSubsetSnap.PotionConfiguration = potionMask;
		ui.signGraphic.ResetRemainingTokens();
		ui.signGraphic.UpdateRemainingTokens(skillTokenCount);
	}

	public void SetRemainingTime(int secondsPerTurn)
	{
		detailsUi.remainingTimeLabel.text = DataManager.Filters.GetTimeSpanDescription(secondsPerTurn);
	}

	public void OnConfirm()
	{
		if (ConfirmRequest != null)
			ConfirmRequest();
	}

	public void OnDelete()
	{
		if (DeleteRequest != null)
			DeleteRequest();
	}

	/// <summary>Drops the subscribers of the logic that prepared the popup; the next one subscribes again.</summary>
	public void Dispose()
	{
		ConfirmRequest = null;
		DeleteRequest = null;
	}
}
