/*
 * Fills and shows a player profile popup: name, coat of arms, presence icon, buddy button, flask,
 * depot, brewing table potions and a score breakdown. LoadInfo records the profile index and
 * starts loadInfoSequence. That coroutine waits out any load already holding loadingData, then
 * writes every view from one PlayerDetailsSnapshot. The buddy button calls OnAddBuddy, which
 * raises AddAsBuddyRequest for whoever subscribed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using PEX.Extentions;

public class PlayerProfileDetailGraphic : MonoBehaviour {
	public System.Action AddAsBuddyRequest;

	public TextMeshProUGUI playerNameLabel;
	public Image coatOfArmsImage;
	public Image playerStatus;
	private PlayerProfileSlotGraphic.OnlineStatus currentStatus;
	public GameObject buddyButtonRoot;
	public StaticFlaskGraphic flaskGraphic;
	public StaticDepotGraphic depotGraphic;
	public float brewingTablePotionScale;
	public StaticBrewingTableSlotGraphic[] brewingTableSlots;
	public TextMeshProUGUI totalScoreLabel;
	public TextMeshProUGUI potionScoreLabel;
	public TextMeshProUGUI skillTokensScoreLabel;
	public TextMeshProUGUI profScoreLabel;

	public RectTransform popupDetailsRoot;

	private bool loadingData;
	private bool dirtyData;


	/*================================== PROPERTY ==================================*/

	public CoatOfArms CoatOfArms {
		set {
			// The standard sprite is set first and is then replaced by the per-profile custom
			// image only when the value is custom and a profile index other than -1 is stored.
			coatOfArmsImage.sprite = DataManager.GraphicResources.GetCoatOfArmsImage(value, null);			
			if (value == global::CoatOfArms.custom && LoadedProfileIndex != -1) {
				coatOfArmsImage.sprite = DataManager.GraphicResources.GetCustomCoatOfArmsImage(LoadedProfileIndex);
			}
		}
	}


	public PlayerProfileSlotGraphic.OnlineStatus Status {
		get {
			return currentStatus;
		}
		set {
			// Local players have no presence icon.
			currentStatus = value;
			// Local players get no presence icon, and the sprite is looked up only when the icon
			// is shown.
			playerStatus.gameObject.SetActive(value != PlayerProfileSlotGraphic.OnlineStatus.Local);
			if (playerStatus.gameObject.activeSelf) {
				playerStatus.sprite = DataManager.GraphicResources.GetPlayerPresenceStatusImage(value);
			}
		}
	}

	public bool IsBuddy {
		set {
			// The add-buddy button is hidden for players who are already buddies.
			buddyButtonRoot.gameObject.SetActive(!value);
		}
	}

	public bool IsVisible {
		get {
			return popupDetailsRoot.gameObject.activeSelf;
		}
	}
	public int LoadedProfileIndex { get; set; }


	/*=================================== METHODS ================================*/

	public void Open () {
		popupDetailsRoot.gameObject.SetActive(true);
	}

	private IEnumerator openSequence () {
		while (loadingData) {
			yield return null;
		}

		popupDetailsRoot.gameObject.SetActive(true);
	}

	public void Close () {
		popupDetailsRoot.gameObject.SetActive(false);
	}

	private IEnumerator EmptyFlasksThenClose () {
		yield return new WaitForEndOfFrame();

		popupDetailsRoot.gameObject.SetActive(false);
	}

	public void LoadInfo (PlayerDetailsSnapshot details, int loadedProfileIndex = -1) {
		// Passing -1 keeps the index from an earlier load. It must be stored before the coroutine
		// runs, because the CoatOfArms setter reads it.
		if (loadedProfileIndex != -1) {
			LoadedProfileIndex = loadedProfileIndex;
		}
		
		StartCoroutine(loadInfoSequence(details));
	}

	private IEnumerator loadInfoSequence (PlayerDetailsSnapshot details) {
		// Waits one frame at a time while another load holds the flag. The rest of the sequence
		// contains no yield, so once the flag clears, all views are written within a single frame.
		if (loadingData) {
			while (loadingData) {
				yield return null;
			}
		}

		loadingData = true;

		playerNameLabel.text = details.Name;
		CoatOfArms = details.CoatOfArms;
		IsBuddy = details.IsBuddy;
		
		loadScoreSnapshot(details.ScoreDetails);
		flaskGraphic.LoadSnapshots(details.FlaskSnapshot, false);
		depotGraphic.LoadSnapshots(details.DepotSnapshot, details.SkillTokens);
		loadBrewingTableSnapshot(details.BrewingTableSnapshot);

		loadingData = false;
	}

	private void loadBrewingTableSnapshot (GraphicPotionInstance[] potions) {
		// Records which slots receive a potion, so that any slot left out of the snapshot can be
		// emptied afterwards.
		bool[] brewingSlotLoaded = new bool[brewingTableSlots.Length];

		foreach (GraphicPotionInstance p in potions) {
			// Potions whose slot index falls outside the slot array are ignored.
			if (p.brewingSlot >= 0 && p.brewingSlot < brewingTableSlots.Length) {
				brewingSlotLoaded[p.brewingSlot] = true;

				// An occupied slot is cleared first, because PutPotion rebuilds the slot's state
				// for the new graphic.
				if (!brewingTableSlots[p.brewingSlot].IsFree) {
					brewingTableSlots[p.brewingSlot].DeletePotion();
				}
				RectTransform graphic = DataManager.GraphicResources.PotionTypeStaticBrewingTableInstance(p.potionType);
				RectTransform putGraphic = brewingTableSlots[p.brewingSlot].PutPotion(graphic, Vector3.one * brewingTablePotionScale, p);
			}
		}

		// Slots that the snapshot did not mention but that still hold a potion are emptied.
		for (int i = 0; i < brewingSlotLoaded.Length; i++) {
			if (!brewingSlotLoaded[i] && !brewingTableSlots[i].IsFree) {
				brewingTableSlots[i].DeletePotion(true);
			}
		}
	}

	private void loadScoreSnapshot (PlayerScoreInfoGraphic scoreSnap) {
		totalScoreLabel.text = scoreSnap.finalScore.ToString();
		potionScoreLabel.text = scoreSnap.potionsScores.SumValues().ToString();
		// Each three-in-a-row counts 4, and one-of-each adds another 4. For example, 2
		// three-in-a-rows plus one-of-each shows 12.
		skillTokensScoreLabel.text = (4 * (scoreSnap.skillTokensThreeInARowCount + System.Convert.ToInt32(scoreSnap.skillTokenOneOfEach))).ToString();
		// Each professor token costs 2 points, so 3 tokens show -6.
		profScoreLabel.text = (scoreSnap.professorTokenCount * -2).ToString();
	}

	public void OnAddBuddy () {
		if (AddAsBuddyRequest != null) {
			AddAsBuddyRequest();
		}
	}
}
