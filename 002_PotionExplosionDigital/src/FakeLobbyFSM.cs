/*
 * Drives a saved-games screen: it shows the save folder, builds one slot per saved game path from
 * a template, and answers slot requests. Slots and savedGamesList share indexes, so each slot's
 * Index picks the path it deletes or continues. A delete removes the file, the slot and its
 * object, then rereads the list and renumbers the remaining slots. Continuing a save or starting a
 * new game registers the game with LobbyPersistence and loads scene 4 asynchronously.
 */
using System;
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class FakeLobbyFSM : MonoBehaviour {

	public RectTransform scrollViewContent;
	public RectTransform savedGameSlotRef;

    public Text folderPathLabel;    

    private string[] savedGamesList;

	private List<SavedGameSlotGraphic> slots;

	private void Start() {
        folderPathLabel.text = DataManager.SavePath;

        slots = new List<SavedGameSlotGraphic>();
		reloadScrollContent();
	}

	private void reloadScrollContent() {
        while(slots.Count > 0) {
            SavedGameSlotGraphic disponsableElement = slots[slots.Count - 1];
            slots.Remove(disponsableElement);
            Destroy(disponsableElement.gameObject);
        }

        savedGamesList = DataManager.SavedGamesList();
        // Each save adds 150 units of content height while the width is kept, so three saves make
        // the content 450 tall.
        scrollViewContent.sizeDelta = new Vector2(scrollViewContent.sizeDelta.x, 150 * savedGamesList.Length);

		for (int i = 0; i < savedGamesList.Length; i++) {
            slots.Add(createSavedGameSlot(i));
        }
	}

    /// <summary>
    /// Assumes the slots already match the reread list in count and order; it only renumbers, so
    /// after index 1 of three is deleted, the old slot 2 becomes 1.
    /// </summary>
    private void reloadContentIndexes() {
        savedGamesList = DataManager.SavedGamesList();
        scrollViewContent.sizeDelta = new Vector2(scrollViewContent.sizeDelta.x, 150 * savedGamesList.Length);

        for (int i = 0; i < savedGamesList.Length; i++) {
            slots[i].Index = i;
        }
    }

	private SavedGameSlotGraphic createSavedGameSlot(int index) {
		RectTransform slotInstance = Instantiate(savedGameSlotRef);
		SavedGameSlotGraphic script = slotInstance.GetComponent<SavedGameSlotGraphic>();
		script.Index = index;
        
        // from real document wherever the name of the specific document stands
        string[] rawName = savedGamesList[index].Split('/');
        script.SavedGameName = rawName[rawName.Length - 1];
		
        slotInstance.SetParent(scrollViewContent);
		slotInstance.localScale = Vector3.one;

		script.DeleteGameRequest += deleteGameAtIndex;
		script.ContinueGameRequest += continueGameAtIndex;

		return script;
	}

    private void deleteGameAtIndex(Int32 index) {
        DataManager.DeleteMatch(savedGamesList[index]);
    
        SavedGameSlotGraphic disponsableElement = slots[index];
        slots.RemoveAt(index);
        Destroy(disponsableElement.gameObject);

        reloadContentIndexes();
    }

    private void continueGameAtIndex(SavedGameSlotGraphic slot) {
        SavedMatch lo = DataManager.LoadSavedMatchFromPath(savedGamesList[slot.Index]);
        
        GameInstance gi = LobbyPersistence.LoadGame(lo.instance);
        SceneManager.LoadSceneAsync(4);
    }

    public void StartNewGame() {
        // Both entries default to 0, so two players with id 0 are added.
        int[] userId = new int[2];

        GameInstance GlobalGameList = LobbyPersistence.CreateNewGame(userId.Length);
        foreach(int uId in userId) {
            GlobalGameList.AddPlayer(0, "HUMAN FROM MENU", uId, -1, false);
        }

        SceneManager.LoadSceneAsync(4);
    }
}
