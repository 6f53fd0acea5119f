/*
 * Shows one saved game in a list: its properties read and write UI label text, and two button
 * handlers pass clicks to subscribers. Continue passes the slot itself while delete passes only
 * its Index, so whoever sets Index decides which entry a click means. A click with no subscriber
 * does nothing.
 */
using System;


using UnityEngine;
using UnityEngine.UI;

using com.zenmerix;
using com.playreal.game;

public class SavedGameSlotGraphic : MonoBehaviour {
    public Text savedGameNameLabel;
    public Text savedGameStatusLabel;
    public Text otherInfoLabel;

    /// <summary>
    /// I know, a dinamic array may be only one text and the spected status for each players inside it,
    /// but hardcoding this single one is debug suitable and much faster to modify in case of necessity
    /// </summary>
    public Text[] playerNameLabel;

    public Button continueGameButton;
    public Button deleteGameButton;

    /// <summary>
    /// Position in the owner's list, set by the owner and sent with delete requests.
    /// </summary>
    public int Index {
        get;
        set;
    }
    public string SavedGameName {
        get {
            return savedGameNameLabel.text;
        }
        set {
            savedGameNameLabel.text = value;
        }
    }
    public string Status {
        get {
            return savedGameStatusLabel.text;
        }
        set {
            savedGameStatusLabel.text = value;
        }
    }
    public string OtherInfo {
        get {
            return otherInfoLabel.text;
        }
        set {
            otherInfoLabel.text = value;
        }
    }
    /// <summary>
    /// Reading copies each label's text into a new array. Writing fills the labels in order and
    /// blanks the rest, so two names on four labels clear labels 2 and 3. Passing more names than
    /// there are labels throws.
    /// </summary>
    public String[] Players {
        get {
            String[] names = new string[playerNameLabel.Length];
            for (int i = 0; i < names.Length; i++) {
                names[i] = playerNameLabel[i].text;
            }
            return names;
        }
        set {
            for (int i = 0; i < value.Length; i++) {
                playerNameLabel[i].text = value[i];
            }
            for (int i = value.Length; i < playerNameLabel.Length; i++) {
                playerNameLabel[i].text = string.Empty;
            }
        }
    }

    public IGameDetails GameDetails { get; set; }
    public Boolean Refreshed { get; set; }

    public Action<SavedGameSlotGraphic> ContinueGameRequest;
    public Action<Int32> DeleteGameRequest;

    void Start() {
        
    }

    public void OnContinueGameButtonInteraction() {
        if (ContinueGameRequest != null) {
            ContinueGameRequest(this);
        }
    }

    public void OnDeleteGameButtonInteraction() {
        if (DeleteGameRequest != null) {
            DeleteGameRequest(Index);
        }
    }
}
