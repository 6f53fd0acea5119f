using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using LSA.Logic.GenericInfrastructure;

/// <summary>
/// This class acts as a middleware between the editor UI (with showing and hiding popup window with buttons
/// such as Start Multiplayer Game, Start Tutorial etc.)
/// and the actual game logic
/// </summary>
public class PEXDevGameLoader : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Reference to the offline lobby graphic object
    /// </summary>
    public PEXOfflineLobbyGraphic graphic;

	/// <summary>
	/// Reference to the start game black popup to activate/deactivate after pressing a start button
	/// </summary>
	public RectTransform editorGameStartPopup;

	// Reference to the singleton game logic.
	public PEXGameplayFSM gameLogicRef = null;

    #endregion

    #region Lifecycle

    void Awake ()
    {
		// Show popup if no gameplay loading is present
		PEXGameplayLoading loadController = FindObjectOfType<PEXGameplayLoading>();
		// Shows the start popup only when no gameplay loading object exists in the scene.
		if(( loadController == null) && (this.editorGameStartPopup != null) && ! this.editorGameStartPopup.gameObject.activeSelf) 
		{	
			this.editorGameStartPopup.gameObject.SetActive( true);
		}
	}

	// Use this for initialization
	void Start ()
	{
		Init();
	}

	bool initDone = false;
	string[] offlineGameList = null;

	private string[] UpdatedSavedGameList
	{
		get
		{
			// Reads the saved game list again on every access.
			string[] data = DataManager.SavedGamesList();
			return data;
		}
	}

	void Init()
	{
		// The handler is registered only once, but the list is refreshed with the cached data on
		// every call.
		if(!initDone)
		{
			graphic.Init();

			// The wrapper keeps the handler private to this loader.
			graphic.SelectGameRequest += delegate(UnfinishedOfflineGameListSlot gameSlot)
			{
				openOfflineGameDetails(gameSlot);
			};

			// Update data.
			offlineGameList = UpdatedSavedGameList;

			initDone = true;
		}
		graphic.RefreshSavedGameList(offlineGameList);
	}

	private void openOfflineGameDetails(UnfinishedOfflineGameListSlot game)
	{
		GameInstance gameInstance = game.Game;

		// Force type to be an offline game.
		gameInstance.Type = GameInstance.GameType.singleplayer;
		// Forces single player with match id 0, so any saved game is resumed as an offline game.
		gameInstance.PlayerMatchId = 0;

		LobbyPersistence.LoadGame(gameInstance);

		if(this.editorGameStartPopup != null)
		{
			this.editorGameStartPopup.gameObject.SetActive( false);
		}

		// Start game at loading.
		gameLogicRef.StartCoroutine(gameLogicRef.Preload());
        // Both coroutines start in the same frame, so any waiting between them is up to the
        // coroutines themselves.
        gameLogicRef.StartCoroutine(gameLogicRef.LoadAndStart());
	}

	void continueGameAtIndex(UnfinishedOfflineGameListSlot slot)
	{
		// The slot index must be valid within the cached saved game list.
		SavedMatch match = DataManager.LoadSavedMatchFromPath(offlineGameList[slot.Index]);
		GameInstance instance = LobbyPersistence.LoadGame(match.instance);
	}

	#endregion

	#region local game methods
	public void StartNewGame ()
    {
        // Does nothing when no game logic reference is set, and the popup is then left open.
        if (gameLogicRef != null)
        {
            // Close the editor start game popup
            if (this.editorGameStartPopup != null)
            {
                this.editorGameStartPopup.gameObject.SetActive(false);
            }

			gameLogicRef.StartCoroutine(gameLogicRef.Preload());
            gameLogicRef.StartCoroutine(gameLogicRef.LoadAndStart());
        }
    }
    #endregion

    #region Tutorial Methods

    public void StartTutorial ()
    {
        if (gameLogicRef != null)
        {
            // Close the editor start game popup
            if (this.editorGameStartPopup != null)
            {
                this.editorGameStartPopup.gameObject.SetActive(false);
            }

			// Tutorial data has to be loaded before the combined preload, load and start coroutine
			// begins.
			TutorialManager.LoadTutorialGame();

            gameLogicRef.StartCoroutine(gameLogicRef.Editor_PreLoad_Load_Start ());
        }
    }
    #endregion

    #region Global Editor Methods
    public void ShowLoadPopup () 
	{
		// Active if it is not active.
		if ((this.editorGameStartPopup != null) && ! this.editorGameStartPopup.gameObject.activeSelf) 
		{	
			this.editorGameStartPopup.gameObject.SetActive( true);
		}
	}
    #endregion
}
