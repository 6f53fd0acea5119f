using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The bubble that tells what an opponent does, opened on that opponent's profile card: the
/// professor's help, the ingredients it takes, the potions it completes, drinks or chooses.
/// </summary>
public class NotificationsGraphic : MonoBehaviour {
	public PlayersProfilesGraphic profiles;
	public RectTransform bubble;
	public Image icon;
	public TextMeshProUGUI label;
	public Sprite professorIcon;
	public Sprite choosingPotionIcon;
	public float flightTime = 0.5f;
	public float displayTime = 1.5f;

	private int owner = -1;

	/// <summary>
	/// The profile whose card shows the bubble, -1 when none does.
	/// </summary>
	public int CurrentNotificationOwner {
		get { return owner; }
	}

	public bool ShowNotification {
		set {
			if (value && owner != -1)
				open(owner);
			else if (!value)
				close();
		}
	}

	public void ProfessorPickNotification(int profile) {
		show(profile, professorIcon, "");
	}

	public void ChoosingPotionNotification(int localId) {
		show(localId, choosingPotionIcon, "");
	}

	public void HidePotionChoosingNotification() {
		close();
	}

	/// <summary>
	/// The ingredient flies from where it was taken into the bubble and is gone.
	/// </summary>
	public IEnumerator StockIngredient(int profile, RectTransform ingredient, Vector3 from) {
		if (owner != profile)
			open(profile);
		Vector3 to = bubble.position;
		for (float t = 0f; t < flightTime; t += Time.deltaTime) {
			ingredient.position = Vector3.Lerp(from, to, t / flightTime);
			yield return null;
		}
		Destroy(ingredient.gameObject);
	}

	public IEnumerator CompletedPotionNotification(int profile, int depotSlot, int potionType, int completed, int total) {
		show(profile, DataManager.GraphicResources.PotionTypeIcon(potionType), completed + "/" + total);
		yield return new WaitForSeconds(displayTime);
		close();
	}

	/// <summary>
	/// The bubble stays open: the effect that follows may still add to it.
	/// </summary>
	public IEnumerator PotionActivationNotification(int profile, int potionType) {
		show(profile, DataManager.GraphicResources.PotionTypeIcon(potionType), DataManager.GraphicResources.PotionTypeName(potionType));
		PEXGameplayAudio.Instance.PlayNotification_PotionActivation(potionType);
		yield return new WaitForSeconds(displayTime);
	}

	private void show(int profile, Sprite sprite, string text) {
		icon.sprite = sprite;
		label.text = text;
		open(profile);
	}

	private void open(int profile) {
		close();
		owner = profile;
		PlayerProfileSlotGraphic card = profiles[profile];
		bubble.SetParent(card.profileNotificationContentRoot);
		bubble.localPosition = Vector3.zero;
		bubble.gameObject.SetActive(true);
		card.ShowHeistNotification = true;
	}

	private void close() {
		if (owner == -1)
			return;
		profiles[owner].ShowHeistNotification = false;
		bubble.gameObject.SetActive(false);
		owner = -1;
	}
}
