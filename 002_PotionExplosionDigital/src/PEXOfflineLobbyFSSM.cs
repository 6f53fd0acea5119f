/*
 * Runs the offline lobby screen as a small state machine. A private State value gates every popup
 * request, so only the action that fits the screen in front is carried out, and each transition
 * fires a named trigger on the inherited flow. Enter resets to Lobby, wires handlers once, reloads
 * the saved-game list in reversed order and opens new-game setup when no saved games exist. From a
 * game's details the player can resume, delete after a confirmation, or close; new-game setup can
 * branch to a potion subset popup before starting. Starting or leaving removes the Android back
 * handler and calls Exit with a condition code.
 */
using System;
using System.Collections;
using RentaBex.PlayReal.Plugin.Manager;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PEXOfflineLobbyFSSM : PEXFSSM
{
	/// <summary>
	/// Records which popup is in front; the back-button callback and every request handler switch
	/// on it.
	/// </summary>
	private enum State
	{
		Lobby,
		GameDetails,
		NewGameConfiguration,
		NewGameConfiguration_potions,
		PromptDeleteGame
	}

	[Serializable]
	public class UI
	{
		[Header("Game List")]
		public RectTransform scrollContent;
		public LocalizedTextMeshUI noOfflineGameInfoLabel;
		[Header("Dynamic elements ref")]
		public RectTransform gameSlotRef;
		public int gameSlotPreferredHeight;
		[Header("Popups")]
		public PopupGameDetails gameDetails;
		public PopupNewGameGraphic newGameConfiguration;
		public PopupPotionSubsetConfigGraphic potionSubsetConfiguration;
	}

	private class FlowAdditionalLogic
	{
		public PopupNewGameLogic newGameConfiguration;
	}

	/// <summary>
	/// Both codes go to Exit. Back passes (int)state, which is Lobby there, so it equals
	/// ExitCondition_Back.
	/// </summary>
	public const int ExitCondition_StartGame = 1;

	public const int ExitCondition_Back = 0;

	public UI ui;

	public PEXOfflineLobbyGraphic graphic;

	private FlowAdditionalLogic flowLogic;

	private State state;

	private bool initDone;

	private string[] offlineGameList;

	/// <summary>
	/// Holds the game shown in details or the one built by new-game setup; startGame and the delete
	/// handler read it.
	/// </summary>
	private GameInstance startCandidate;

	/// <summary>
	/// Reverses the array from DataManager. Slot indices and deleteGameAtIndex both index this
	/// reversed order, so both lists must come from this property.
	/// </summary>
	private string[] UpdatedSavedGameList
	{
		get
		{
			string[] array = DataManager.SavedGamesList();
			Array.Reverse(array);
			return array;
		}
	}

	public override void Enter(int enterCondition)
	{
		state = State.Lobby;
		Init();
		// With no saved games, new-game setup opens at once; state was just set to Lobby, so the
		// guard in CreateNewGame passes.
		if (offlineGameList == null || offlineGameList.Length == 0)
		{
			CreateNewGame();
		}
	}

	/// <summary>
	/// Prepare runs one frame after the trigger, which gives the flow a frame to act on it first.
	/// </summary>
	private IEnumerator lazyConfig()
	{
		flow.SetTrigger("ACTION_openPotionSubset");
		yield return null;
		ui.potionSubsetConfiguration.Prepare(flowLogic.newGameConfiguration.PotionConfiguration);
	}

	private void Init()
	{
		// Popup events are subscribed only on the first Enter, so re-entering never adds duplicate
		// handlers.
		if (!initDone)
		{
			// The popup callback tears down the PlayReal session and connection, then loads scene
			// 1. This happens only when an instance exists.
			OnlineExceptionWatchman.SetCurrentScreen(PEXAmplitude.Screens.OFFLINE_LOBBY, delegate (GenericPopup popup)
			{
				if (PlayRealManager.Instance != null)
				{
					if (PlayRealManager.Instance != null)
					{
						PlayRealManager.Instance.Persistence.ConnectedPlayer = null;
						PlayRealManager.Instance.Persistence.Session = null;
						PlayRealManager.Instance.ServerConnection.Disconnect();
						PlayRealManager.Instance.ServerConnection.Dispose();
						PlayRealManager.Instance = null;
					}
					SceneManager.LoadSceneAsync(1);
				}
			}, false);
			graphic.Init();
			graphic.SelectGameRequest += delegate (UnfinishedOfflineGameListSlot gameSlot)
			{
				this.openOfflineGameDetails(gameSlot);
			};
			flowLogic = new FlowAdditionalLogic();
			ui.gameDetails.PlayGameRequest += delegate
			{
				// Play is ignored unless details is in front, for example while the delete prompt
				// is open.
				if (state == State.GameDetails)
				{
					startCandidate.ShouldResume = true;
					startGame();
				}
			};
			ui.gameDetails.CloseRequest += delegate
			{
				this.closeOfflineGameDetails();
			};
			ui.gameDetails.DeleteGameRequest += deleteCandidate;
			ui.newGameConfiguration.FlowUpdateRequest += delegate (PopupNewGameGraphic.FlowUpdates requiredFlowState)
			{
				ManageNewGameFlowUpdate(requiredFlowState);
			};
			ui.potionSubsetConfiguration.FlowUpdateRequest += delegate (PopupPotionSubsetConfigGraphic.FlowUpdates requiredFlowState)
			{
				ManagePotionSubsetFlowUpdate(requiredFlowState);
			};
			initDone = true;
		}
		// Removed again in Back and in startGame, so each Enter adds it once.
		PEXAndroidBackButtonManager.Instance.BackButtonPressed += AndroidBackCallback;
		// The list and its graphic are rebuilt on every Enter, not only the first.
		offlineGameList = UpdatedSavedGameList;
		graphic.RefreshSavedGameList(offlineGameList);
	}

	private void deleteCandidate()
	{
		// While the prompt is open, the back-button callback does nothing. Both outcomes set state
		// back to GameDetails.
		state = State.PromptDeleteGame;
		GenericPopup deletePopup = DataManager.GraphicResources.InstantiateWarningPopup(ui.gameDetails.transform.parent.GetComponent<RectTransform>(), LocalizationManager.LocalizedString("POPUP_OFFLINE_DELETEGAME_TITLE"), LocalizationManager.LocalizedString("POPUP_OFFLINE_DELETEGAME_CONTENT"), true);
		deletePopup.ButtonPressed += delegate (int bIndex)
		{
			state = State.GameDetails;
			switch (bIndex)
			{
			// Button 0 confirms. State is already GameDetails at this point, which
			// deleteGameAtIndex requires, and the index stored on the details popup picks the
			// entry.
			case 0:
				PEXAmplitudeMatchSession.DeleteOffline(startCandidate);
				deleteGameAtIndex(ui.gameDetails.Index);
				deletePopup.Dispose();
				break;
			default:
				deletePopup.Dispose();
				break;
			}
		};
		deletePopup.AndroidBackPressed += delegate
		{
			state = State.GameDetails;
			deletePopup.Dispose();
		};
	}

	private void startGame()
	{
		// Resumed games register as a continue entry, all others as a start entry.
		PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.GAMEPLAY, (!startCandidate.ShouldResume) ? PEXAmplitude.ScreenEntry.OFFLINE_START_GAME : PEXAmplitude.ScreenEntry.OFFLINE_CONTINUE_GAME);
		GameInstance g = LobbyPersistence.LoadGame(startCandidate);
		PEXPlayer[] gamePlayers = startCandidate.GamePlayers;
		// Before leaving, every player is marked IsBuddy, the game becomes singleplayer and its
		// match id is reset to 0.
		foreach (PEXPlayer pEXPlayer in gamePlayers)
		{
			pEXPlayer.IsBuddy = true;
		}
		startCandidate.Type = GameInstance.GameType.singleplayer;
		startCandidate.PlayerMatchId = 0;
		// Removes the handler added in Init, so it does not outlive the screen.
		PEXAndroidBackButtonManager.Instance.BackButtonPressed -= AndroidBackCallback;
		Exit(ExitCondition_StartGame);
	}

	private void openOfflineGameDetails(UnfinishedOfflineGameListSlot game)
	{
		if (state == State.Lobby)
		{
			state = State.GameDetails;
			startCandidate = game.Game;
			ui.gameDetails.Index = game.Index;
			populateGameDetails();
			flow.SetTrigger("ACTION_openMatchDetails");
		}
	}

	private void closeOfflineGameDetails()
	{
		if (state == State.GameDetails)
		{
			flow.SetTrigger("ACTION_back");
			state = State.Lobby;
		}
	}

	private void populateGameDetails()
	{
		GameInstance gameInstance = startCandidate;
		PEXGameLoader pEXGameLoader = new PEXGameLoader();
		PEXGameDetails pEXGameDetails = pEXGameLoader.GameDetails(gameInstance);
		// The array is built once. It is indexed by activePlayer for the single crest and passed
		// whole as the player list.
		CoatOfArms[] array = Array.ConvertAll(gameInstance.GamePlayers, (PEXPlayer p) => p.CoatOfArms);
		ui.gameDetails.PlayerNum = gameInstance.PlayerNum;
		ui.gameDetails.PlayersScores = pEXGameDetails.scores;
		ui.gameDetails.ActivePlayer = pEXGameDetails.activePlayer;
		ui.gameDetails.SetActivePlayerCoatOfArms(array[pEXGameDetails.activePlayer], null);
		// The second value is four times the remaining count; 3 remaining skill tokens gives 12.
		ui.gameDetails.SetRemainingTokens(pEXGameDetails.remainingSkillTokens, pEXGameDetails.remainingSkillTokens * 4);
		ui.gameDetails.PotionConfiguration = pEXGameDetails.gameConfiguration.availablePotions;
		ui.gameDetails.PlayersNames = Array.ConvertAll(gameInstance.GamePlayers, (PEXPlayer p) => p.Name);
		ui.gameDetails.PlayersCoatOfArms = array;
	}

	private void ManageNewGameFlowUpdate(PopupNewGameGraphic.FlowUpdates requiredFlowState)
	{
		// All three branches require NewGameConfiguration; any request in another state is
		// dropped.
		if (requiredFlowState == PopupNewGameGraphic.FlowUpdates.PotionConfiguration && state == State.NewGameConfiguration)
		{
			state = State.NewGameConfiguration_potions;
			StartCoroutine(lazyConfig());
		}
		else if (requiredFlowState == PopupNewGameGraphic.FlowUpdates.StartGame && state == State.NewGameConfiguration)
		{
			// State returns to Lobby before startGame, so the screen is consistent if it is
			// entered again.
			startCandidate = flowLogic.newGameConfiguration.CreateGameInstance();
			state = State.Lobby;
			startGame();
		}
		else if (requiredFlowState == PopupNewGameGraphic.FlowUpdates.Close && state == State.NewGameConfiguration)
		{
			flow.SetTrigger("ACTION_back");
			state = State.Lobby;
		}
	}

	private void ManagePotionSubsetFlowUpdate(PopupPotionSubsetConfigGraphic.FlowUpdates requiredFlowState)
	{
		// Close and Cancel leave the configuration untouched. Confirm also stores it in
		// DataManager and in the new-game logic.
		if ((requiredFlowState == PopupPotionSubsetConfigGraphic.FlowUpdates.Close || requiredFlowState == PopupPotionSubsetConfigGraphic.FlowUpdates.Cancel) && state == State.NewGameConfiguration_potions)
		{
			state = State.NewGameConfiguration;
			flow.SetTrigger("ACTION_closePotionSubset");
		}
		else if (requiredFlowState == PopupPotionSubsetConfigGraphic.FlowUpdates.Confirm && state == State.NewGameConfiguration_potions)
		{
			DataManager.Instance.LastPotionConfiguration = ui.potionSubsetConfiguration.PotionConfiguration;
			flowLogic.newGameConfiguration.PotionConfiguration = ui.potionSubsetConfiguration.PotionConfiguration;
			state = State.NewGameConfiguration;
			flow.SetTrigger("ACTION_closePotionSubset");
		}
	}

	private void deleteGameAtIndex(int index)
	{
		if (state == State.GameDetails)
		{
			// Deletes by index, then reloads so the graphic gets the post-delete list; removing
			// index 2 of 5 passes a list of 4.
			DataManager.DeleteMatch(offlineGameList[index]);
			offlineGameList = UpdatedSavedGameList;
			graphic.DeleteGameAtIndex(index, offlineGameList);
			state = State.Lobby;
			flow.SetTrigger("ACTION_back");
		}
	}

	private void continueGameAtIndex(UnfinishedOfflineGameListSlot slot)
	{
		SavedMatch savedMatch = DataManager.LoadSavedMatchFromPath(offlineGameList[slot.Index]);
		GameInstance g = LobbyPersistence.LoadGame(savedMatch.instance);
	}

	public void CreateNewGame()
	{
		if (state == State.Lobby)
		{
			state = State.NewGameConfiguration;
			// Any earlier logic object is disposed before a new one is built, so only one
			// PopupNewGameLogic stays live.
			if (flowLogic.newGameConfiguration != null)
			{
				flowLogic.newGameConfiguration.Dispose();
			}
			flowLogic.newGameConfiguration = new PopupNewGameLogic(ui.newGameConfiguration);
			flowLogic.newGameConfiguration.Prepare();
			flow.SetTrigger("ACTION_openNewGameConfig");
		}
	}

	public void Back()
	{
		// Leaving is allowed only from Lobby and only when Exit has a subscriber.
		if (state == State.Lobby && Exit != null)
		{
			PEXAmplitudeSession.RegisterNextScreen(PEXAmplitude.Screens.MAIN_MENU, PEXAmplitude.ScreenEntry.BACK);
			PEXAndroidBackButtonManager.Instance.BackButtonPressed -= AndroidBackCallback;
			Exit((int)state);
		}
	}

	private void AndroidBackCallback()
	{
		// The back button calls the close or cancel method of the popup in front. The delete
		// prompt is skipped here because it handles its own back press.
		switch (state)
		{
		case State.Lobby:
			Back();
			break;
		case State.GameDetails:
			ui.gameDetails.OnCloseInteractionOccurred();
			break;
		case State.NewGameConfiguration:
			ui.newGameConfiguration.CloseRequest();
			break;
		case State.NewGameConfiguration_potions:
			ui.potionSubsetConfiguration.CancelSubsetRequest();
			break;
		case State.PromptDeleteGame:
			break;
		}
	}
}
