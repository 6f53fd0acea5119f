/*
 * Builds and maintains the offline lobby's scrollable list of unfinished saved games. Init must
 * run before RefreshSavedGameList or DeleteGameAtIndex, since it creates the slot list they both
 * use. RefreshSavedGameList destroys every slot and instantiates one per saved game name, loading
 * each game through DataManager. DeleteGameAtIndex removes one slot and renumbers the rest. Slot
 * selections are forwarded through SelectGameRequest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PEXOfflineLobbyGraphic : MonoBehaviour
{

    [Serializable]
    public class UI
    {
		[Header("Animated buttons")]
		public PEXDefaultAnimatedButton[] buttons;

        [Header("Game List")]
        public RectTransform scrollContent;
        public LocalizedTextMeshUI noOfflineGameInfoLabel;

		[Header("Dynamic elements ref")]
		public RectTransform gameSlotRef;
		public int gameSlotPreferredHeight;
	}


	private List<UnfinishedOfflineGameListSlot> slots;
	[Header("UI")] public UI ui;

	/// <summary>
	/// Raised with the chosen slot whenever any created slot reports a selection.
	/// </summary>
	public Action<UnfinishedOfflineGameListSlot> SelectGameRequest;

    public void Init()
	{
		slots = new List<UnfinishedOfflineGameListSlot>();
	}

	private void OnEnable()
	{
		StartCoroutine(Activate());
	}

	public IEnumerator Activate()
	{
		// Waits one frame before playing the button entry animations.
		yield return null;
		for (int i = 0; i < ui.buttons.Length; i++)
		{
			ui.buttons[i].ApplyEntryAnimation();
		}
	}

	public void RefreshSavedGameList(string[] offlineGameList)
	{
		// Taking the last item each time keeps removal simple until the list is empty.
		while (slots.Count > 0)
		{
			UnfinishedOfflineGameListSlot gameHistorySlot = slots[slots.Count - 1];
			slots.Remove(gameHistorySlot);
			Destroy(gameHistorySlot.gameObject);
		}

		bool hasGameInHistory = offlineGameList.Length > 0;

        // Forced child height expansion is on only while there are no saved games.
        ui.scrollContent.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = !hasGameInHistory;
		ui.noOfflineGameInfoLabel.gameObject.SetActive(!hasGameInHistory);

		if (hasGameInHistory)
		{
            for (int i = 0; i < offlineGameList.Length; i++)
            {
                slots.Add(createSavedGameSlot(i, DataManager.LoadSavedGame(offlineGameList[i])));
            }
        }

		// With games, the content is anchored to the top and sized to slot height times count,
		// e.g. 3 games at 120 gives 360; when empty, the height delta is 0.
		ui.scrollContent.anchorMin = hasGameInHistory ? Vector2.up : Vector2.zero;
		ui.scrollContent.sizeDelta = new Vector2(ui.scrollContent.sizeDelta.x, hasGameInHistory ? ui.gameSlotPreferredHeight * offlineGameList.Length : 0);
    }

	private UnfinishedOfflineGameListSlot createSavedGameSlot(int index, GameInstance game)
	{
		RectTransform slotInstance = Instantiate(ui.gameSlotRef);
		UnfinishedOfflineGameListSlot gameItemSlot = slotInstance.GetComponent<UnfinishedOfflineGameListSlot>();
		gameItemSlot.Index = index;
		slotInstance.SetParent(ui.scrollContent);
		slotInstance.localScale = Vector3.one;
		// Relays the slot's request to this lobby's listeners and is ignored if none are
		// subscribed.
		gameItemSlot.SelectGameRequest += delegate (UnfinishedOfflineGameListSlot gameSlot)
		{
			if (SelectGameRequest != null)
				SelectGameRequest(gameSlot);
		};
		gameItemSlot.Game = game;
		gameItemSlot.Players = Array.ConvertAll(game.GamePlayers, p => p.Name);
		gameItemSlot.RemainingTokens = game.GameDetails.remainingSkillTokens;
		// The active player value is used as an index into GamePlayers.
		gameItemSlot.SetActivePlayer(game.GamePlayers[game.GameDetails.activePlayer]);

		return gameItemSlot;
	}

	/// <summary>
	/// The updated list should already exclude the deleted game, because its length drives the
	/// layout and the renumbering.
	/// </summary>
	public void DeleteGameAtIndex(int index, string[] updatedOfflineGameList)
	{
		UnfinishedOfflineGameListSlot slot = slots[index];
		slots.RemoveAt(index);
		Destroy(slot.gameObject);

		reloadContentIndexes(updatedOfflineGameList);
	}

	private void reloadContentIndexes(string[] offlineGameList)
	{
		ui.scrollContent.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = offlineGameList.Length < 1;

		ui.noOfflineGameInfoLabel.gameObject.SetActive(offlineGameList.Length < 1);

		ui.scrollContent.anchorMin = offlineGameList.Length > 0 ? Vector2.up : Vector2.zero;
		ui.scrollContent.sizeDelta = new Vector2(ui.scrollContent.sizeDelta.x, offlineGameList.Length > 0 ? ui.gameSlotPreferredHeight * offlineGameList.Length : 0);

		// Renumbers the remaining slots, e.g. after deleting index 1 of 3, the former third slot
		// becomes Index 1.
		for (int i = 0; i < offlineGameList.Length; i++)
		{
			slots[i].Index = i;
		}
	}

}
