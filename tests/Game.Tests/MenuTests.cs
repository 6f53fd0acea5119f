/*
 * Boots the main menu through the registered scene builders and checks its flows by clicking
 * buttons, typing into fields and flipping toggles, much as a player would. It then reads back
 * animator flags, labels, stored preferences and the match that the lobby hands to the gameplay
 * scene. The constructor wipes preferences and saved matches and fixes a landscape screen, so no
 * test depends on another. Script exceptions are rethrown so they fail the test. Two tests build
 * their subject without a scene: the recipes library, wired up by hand, and the sound queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LSA.Logic.GenericInfrastructure;
using PotionExplosionDigital.Rules;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The main menu as the host builds scene 1, driven through its buttons and the handlers the inspector wires.
/// </summary>
public class MenuTests : IDisposable
{
    public MenuTests()
    {
        EngineLoop.Reset();
        // Unlike the startup tests, an exception thrown inside a script should fail the test here
        // instead of only being logged.
        EngineLoop.RethrowExceptions = true;
        // All preferences and the saved-games folder are removed, so no stored language, audio
        // setting, tutorial flag or earlier match leaks into a test.
        PlayerPrefs.DeleteAll();
        if (Directory.Exists(DataManager.SavedGamesFolder))
            Directory.Delete(DataManager.SavedGamesFolder, true);
        // A landscape 1920x1080 screen is the default. The potion test switches to 1080x1920 to
        // get the tall gameplay scene.
        Screen.width = 1920;
        Screen.height = 1080;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        // The flag is static, so it is turned back off for test classes that expect exceptions to
        // be logged and the loop to go on.
        EngineLoop.RethrowExceptions = false;
    }

    static PEXMenuFSM Boot()
    {
        Scenes.Register();
        SceneManager.LoadSceneAsync(PEXScenes.MainMenu);
        // Three frames let the async load finish and the menu's start-up run before the state
        // machine is looked up.
        EngineLoop.Run(3);
        return UnityEngine.Object.FindObjectOfType<PEXMenuFSM>();
    }

    /// <summary>
    /// GameObject.Find returns null for an unknown path, so a wrong name fails here with a
    /// NullReferenceException.
    /// </summary>
    static T Find<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }

    static void Click(string name) { Find<Button>(name).onClick.Invoke(); }

    /// <summary>
    /// The search is limited to the part's own descendants, so a button name that repeats in every
    /// slot still resolves to this slot.
    /// </summary>
    static void Click(Component part, string name) { part.transform.Find(name).GetComponent<Button>().onClick.Invoke(); }

    // As a player types a name and leaves the field.
    static void Type(InputField field, string text)
    {
        field.text = text;
        field.onEndEdit.Invoke(text);
    }

    static PopupNewGameGraphic OpenOfflineLobby()
    {
        // The tutorial request is cleared before booting, so Play offline goes straight to the
        // lobby instead of the tutorial prompt.
        DataManager.Instance.ShowFirstUseTutorialRequest = false;
        Boot();
        Click("Play offline");
        return Find<PopupNewGameGraphic>("Offline lobby/New game");
    }

    static int LoadedScene()
    {
        // One frame lets the scene load requested by the last click complete before the active
        // scene's build index is read.
        EngineLoop.Step();
        return SceneManager.GetActiveScene().buildIndex;
    }

    [Fact]
    public void Host_boots_to_the_main_menu_with_its_flows_set_up()
    {
        PEXMenuFSM menu = Boot();

        // The menu holds five sub-flows. Two are checked by type and three by GameObject name.
        Assert.Equal(5, menu.subFSM.Length);
        Assert.All(menu.subFSM, f => Assert.NotNull(f));
        Assert.IsType<PEXOfflineLobbyFSSM>(menu.subFSM[1]);
        Assert.Equal(new[] { "Login", "Online lobby", "Buddy list" }, new[] { menu.subFSM[0].name, menu.subFSM[2].name, menu.subFSM[3].name });
        Assert.IsType<PEXAdditionalFeaturesFSSM>(menu.subFSM[4]);
        Assert.True(Find<Animator>("Play offline").GetBool("inOut_sx"));
        Assert.Equal("Play offline", Find<LocalizedTextMeshUI>("Play offline/Label").text);
        Assert.Equal("theme_menu", AudioManager.Instance.mainMusicSource.clip.name);
        Assert.True(AudioManager.Instance.mainMusicSource.isPlaying);
    }

    [Fact]
    public void The_back_key_on_the_menu_asks_to_quit_and_the_prompt_quits()
    {
        Boot();
        Input.PressKey(KeyCode.Escape);
        // A single frame lets the menu's update notice the key and open the quit prompt.
        EngineLoop.Step();

        GenericPopup prompt = UnityEngine.Object.FindObjectOfType<GenericPopup>();
        Assert.Equal("Close the game?", prompt.Message);
        prompt.popupButtons[0].onClick.Invoke();
        Assert.True(EngineLoop.QuitRequested);
    }

    [Fact]
    public void Play_offline_opens_the_lobby_and_with_no_saved_match_the_new_game_setup()
    {
        OpenOfflineLobby();

        Animator flow = Find<Animator>("Main menu");
        Assert.True(flow.GetBool("ACTION_playOffline"));
        Assert.True(flow.GetBool("ACTION_openNewGameConfig"));
        Assert.Equal("No saved games", Find<LocalizedTextMeshUI>("No saved games").text);
    }

    [Fact]
    public void A_new_game_with_a_local_player_and_a_hard_AI_is_set_up_and_started()
    {
        PopupNewGameGraphic popup = OpenOfflineLobby();
        AddPlayerSlotGraphic player = popup.Slot(0), second = popup.Slot(1);
        Assert.Equal("Player 1", player.SlotUi.inputField.text);
        // The second slot starts as an Add placeholder. With only one player, Play stays disabled.
        Assert.Equal(AddPlayerSlotGraphic.Configuration.Add, second.SlotConfiguration);
        Assert.False(popup.ui.playButton.interactable);

        // Button 1 turns the placeholder into an easy AI and opens the next slot as a new Add
        // placeholder.
        Click(second.SlotUi, "Button 1");
        Assert.Equal(AddPlayerSlotGraphic.Configuration.LocalAI, second.SlotConfiguration);
        Assert.Equal("Easy AI", second.SlotUi.labels[0].text);
        Assert.Equal(AddPlayerSlotGraphic.Configuration.Add, popup.Slot(2).SlotConfiguration);
        Click(second.SlotUi, "Button 0");                   // the AI's difficulty turns to hard
        Assert.True(popup.ui.playButton.interactable);

        // An empty name is refused: Play stays off until the player has a name again.
        Type(player.SlotUi.inputField, "");
        Assert.False(popup.ui.playButton.interactable);
        Type(player.SlotUi.inputField, "Alice");
        Assert.True(popup.ui.playButton.interactable);

        // The crest turns to the next free one of the pool (the AI took the fairy), and the sign shows it.
        Click(player.ui.avatarVisibilityRoot, "Change crest");
        Assert.Equal("coa_ogre", popup.ui.signGraphic.avatar.sprite.texture.name);

        Click("Offline lobby/New game/Play");
        GameInstance game = LobbyPersistence.GameInstance;
        Assert.Equal(new[] { "Alice", "Hard AI" }, Array.ConvertAll(game.GamePlayers, p => p.Name));
        Assert.Equal(new[] { 2, 5 }, Array.ConvertAll(game.GamePlayers, p => p.Type));
        Assert.Equal(new[] { CoatOfArms.ogre, CoatOfArms.fairy_ai }, Array.ConvertAll(game.GamePlayers, p => p.CoatOfArms));
        // The default pool is 0x3f, the low six bits set, matching six potions.
        Assert.Equal(0x3f, game.Configuration.availablePotions);
        Assert.Equal(GameInstance.GameType.singleplayer, game.Type);
        Assert.Equal(PEXScenes.GameplayLoading, LoadedScene());
    }

    [Fact]
    public void The_potion_subset_keeps_six_potions_and_a_tall_screen_loads_the_tall_gameplay()
    {
        PopupNewGameGraphic popup = OpenOfflineLobby();
        Click(popup.Slot(1).SlotUi, "Button 0");
        Click("Offline lobby/New game/Choose potions");
        // One frame lets the subset panel open before it is looked up.
        EngineLoop.Step();
        PopupPotionSubsetConfigGraphic subset = Find<PopupPotionSubsetConfigGraphic>("Offline lobby/Potion subset");
        Assert.Equal(0x3f, subset.PotionConfiguration);

        Click(subset, "Potion 7");                          // a seventh potion is refused
        Assert.Equal(0x3f, subset.PotionConfiguration);
        // Dropping Potion 1 clears the lowest bit, giving 0x3e. Confirm stays off until a sixth
        // potion is chosen again.
        Click(subset, "Potion 1");                          // five: confirm is off
        Assert.False(subset.ui.confirmButton.interactable);
        Click(subset, "Potion 7");
        Assert.True(subset.ui.confirmButton.interactable);
        Assert.Equal("Balm of Utter Stickiness", subset.ui.selectedPotionTitle.text);
        Click("Offline lobby/Potion subset/Confirm");
        // With Potion 7 added, the set becomes 0x7e, bits 1 to 6. Confirm stores this as the last
        // potion configuration.
        Assert.Equal(0x7e, DataManager.Instance.LastPotionConfiguration);

        // The portrait screen is set before Play, so the portrait gameplay scene is picked.
        Screen.width = 1080;
        Screen.height = 1920;
        Click("Offline lobby/New game/Play");
        Assert.Equal(0x7e, LobbyPersistence.GameInstance.Configuration.availablePotions);
        Assert.Equal(PEXScenes.GameplayLoading_916, LoadedScene());
    }

    [Fact]
    public void The_first_offline_play_offers_the_tutorial_which_starts_the_tutorial_match()
    {
        // No flag is cleared here, so the wiped preferences leave the tutorial request at its
        // first-use value.
        Boot();
        Click("Play offline");
        GenericPopup prompt = UnityEngine.Object.FindObjectOfType<GenericPopup>();
        Assert.Equal("Play the tutorial first?", prompt.Message);
        // The request is cleared as soon as the prompt shows, so the tutorial is offered only
        // once.
        Assert.False(DataManager.Instance.ShowFirstUseTutorialRequest);

        prompt.popupButtons[0].onClick.Invoke();
        Assert.True(LobbyPersistence.GameInstance.IsTutorial);
        Assert.Equal(PEXScenes.GameplayLoading, LoadedScene());
    }

    [Fact]
    public void A_saved_match_is_listed_and_its_details_open()
    {
        // A two-player match is started through the rules and saved to disk, giving the lobby one
        // unfinished game to list.
        GameInstance saved = new GameInstance(2);
        saved.AddPlayer(0, "Kit, Jr.", 2, 0, false).CoatOfArms = CoatOfArms.unicorn;
        saved.AddPlayer(1, "Hard AI", 5, 1, false).CoatOfArms = CoatOfArms.dragon_ai;
        PEDRulezConfiguration config = new PEDRulezConfiguration { randomSeed = 42, startingPlayer = 0, playerNum = 2, availablePotions = 0x3f, matchPotionList = DataManager.PotionDB() };
        saved.Configuration = config;
        PEDigitalRulez rules = new PEDigitalRulez(config);
        rules.StartGame();
        DataManager.SaveMatch(saved, rules.Snapshot, new List<GameEvent>(), config);

        OpenOfflineLobby();
        Animator flow = Find<Animator>("Main menu");
        // When a saved match exists, the lobby shows the list instead of opening the new game
        // setup on its own.
        Assert.False(flow.GetBool("ACTION_openNewGameConfig"));
        UnfinishedOfflineGameListSlot row = UnityEngine.Object.FindObjectOfType<UnfinishedOfflineGameListSlot>();
        // Names are joined with ", ", so the first name's own comma cannot be told apart from the
        // separator in the label.
        Assert.Equal("Kit, Jr., Hard AI", row.playersLabel.text);

        Click(row, "Select");
        PopupGameDetails details = Find<PopupGameDetails>("Offline lobby/Match details");
        Assert.True(flow.GetBool("ACTION_openMatchDetails"));
        Assert.Equal(new[] { "Kit, Jr.", "Hard AI" }, new[] { details.ui.playerNames[0].text, details.ui.playerNames[1].text });
        // Only two players were saved, so the third player row stays hidden.
        Assert.False(details.ui.playerRows[2].gameObject.activeSelf);
        Assert.Equal("coa_unicorn", details.ui.signGraphic.avatar.sprite.texture.name);

        Click("Offline lobby/Match details/Play");
        // Play on the details resumes the saved match instead of starting a new one.
        Assert.True(LobbyPersistence.GameInstance.ShouldResume);
        Assert.Equal(PEXScenes.GameplayLoading, LoadedScene());
    }

    [Fact]
    public void More_features_shows_the_account_leaderboard_credits_and_handbook_and_starts_the_tutorial()
    {
        Boot();
        Animator flow = Find<Animator>("Main menu");
        Click("More");
        Assert.Equal("Not logged in", Find<TextMeshProUGUI>("More features/Account").text);
        Assert.True(GameObject.Find("More features/Login").activeSelf);

        Click("More features/Leaderboards");
        // One frame lets the leaderboard request go out before its flag is checked.
        EngineLoop.Step();
        Assert.True(Find<Animator>("More features").GetBool("ACTION_openLeaderboard"));
        // Back closes the open panel and returns to the features section, so the next button can
        // be clicked.
        Click("More features/Back");
        Click("More features/Credits");
        Assert.True(flow.GetBool("ACTION_openCredits"));
        Click("More features/Back");                        // back to the section, where the handbook opens
        Click("More features/Handbook");
        Assert.True(flow.GetBool("ACTION_openHandbook"));
        Click("More features/Back");
        Click("More features/Tutorial");
        Assert.True(LobbyPersistence.GameInstance.IsTutorial);
        Assert.Equal(PEXScenes.GameplayLoading, LoadedScene());
    }

    [Fact]
    public void Changing_the_language_changes_the_texts()
    {
        Boot();
        LocalizedTextMeshUI label = Find<LocalizedTextMeshUI>("Play offline/Label");
        Assert.Equal("Play offline", label.text);

        // Turning on the options toggle opens the options panel that holds the language button.
        Find<Toggle>("Options button").isOn = true;
        Click("Options/Language/Change language");
        Assert.Equal("Gioca offline", label.text);
        // The new language is stored under PEXPRF_LANG. Strings read directly from the
        // localization manager change too, not only the labels on screen.
        Assert.Equal("Italian", PlayerPrefs.GetString("PEXPRF_LANG"));
        Assert.Equal("IA facile", LocalizationManager.LocalizedString("AI_NAME_EASY"));
    }

    [Fact]
    public void Options_switch_music_and_sound_in_the_settings()
    {
        Boot();
        Find<Toggle>("Options button").isOn = true;
        GameObject options = GameObject.Find("Options");
        Assert.NotNull(options);

        options.transform.Find("Music").GetComponent<Toggle>().isOn = false;
        options.transform.Find("Sound").GetComponent<Toggle>().isOn = false;
        // The default of 1 makes a missing key fail the test, so the toggles must actually store
        // 0.
        Assert.Equal(0, PlayerPrefs.GetInt("PEXSTT_MSX", 1));
        Assert.Equal(0, PlayerPrefs.GetInt("PEXSTT_SFX", 1));
        Assert.False(AudioManager.Instance.mainMusicSource.isPlaying);

        // Turning the options toggle off again hides the panel.
        Find<Toggle>("Options button").isOn = false;
        Assert.False(options.activeSelf);
    }

    [Fact]
    public void Music_switched_on_after_a_start_with_music_off_plays_the_theme_in_a_loop()
    {
        // Music is stored as off before booting, so the theme must not start on boot.
        PlayerPrefs.SetInt("PEXSTT_MSX", 0);
        Boot();
        Assert.False(AudioManager.Instance.mainMusicSource.isPlaying);

        Find<Toggle>("Options button").isOn = true;
        GameObject.Find("Options").transform.Find("Music").GetComponent<Toggle>().isOn = true;
        // One frame lets the audio manager start the source after the toggle changes.
        EngineLoop.Step();
        Assert.True(AudioManager.Instance.mainMusicSource.isPlaying);
    }

    [Fact]
    public void The_recipes_library_opens_on_the_loaded_recipes()
    {
        // The library is built by hand with every field its code reads assigned, including two
        // recipe pages.
        RecipesLibraryGraphic book = new GameObject("Recipes").AddComponent<RecipesLibraryGraphic>();
        book.interactionReceiver = book.gameObject.AddComponent<RecipesLibraryInteractions>();
        book.visibilityRoot = (RectTransform)new GameObject("Book", typeof(RectTransform)).transform;
        book.visibilityRoot.gameObject.SetActive(false);
        book.anima = book.gameObject.AddComponent<Animator>();
        book.inhibitor = (RectTransform)new GameObject("Inhibitor", typeof(RectTransform)).transform;
        book.peekButton = new GameObject("Peek").AddComponent<Toggle>();
        book.tipLabel = new GameObject("Tip").AddComponent<TextMeshProUGUI>();
        book.recipeSlots = new RecipePageGraphic[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject page = new GameObject("Page " + i);
            book.recipeSlots[i] = new RecipePageGraphic
            {
                activeRecipeRoot = (RectTransform)new GameObject("Active", typeof(RectTransform)).transform,
                currentRecipePageRoot = (RectTransform)new GameObject("Current", typeof(RectTransform)).transform,
                inactiveRecipeRoot = (RectTransform)new GameObject("Inactive", typeof(RectTransform)).transform,
                selector = page.AddComponent<Toggle>(),
                potionTypeLabel = new GameObject("Name").AddComponent<TextMeshProUGUI>(),
                potionTypeEffectLabel = new GameObject("Effect").AddComponent<TextMeshProUGUI>(),
                potionTypeIcon = new GameObject("Icon").AddComponent<Image>(),
                scoreLabel = new GameObject("Score").AddComponent<TextMeshProUGUI>(),
                recipeLabels = new[] { new GameObject("Count").AddComponent<TextMeshProUGUI>() },
                recipeImages = new[] { new GameObject("Ingredient").AddComponent<Image>() },
                recipeIngredientRoot = new[] { (RectTransform)new GameObject("Ingredient root", typeof(RectTransform)).transform },
                anima = page.AddComponent<Animator>(),
            };
        }

        // One frame runs before Load, so the components' start-up happens first.
        EngineLoop.Step();
        // Only one potion is loaded, so page 0 shows it and page 1 has no active recipe. The lone
        // non-zero ingredient count, 3, is expected on the count label.
        book.Load(new[] { new GraphicPotionInstance { potionType = 6, score = 4, shortRecipe = new[] { 0, 3, 0, 0 } } });
        // Open is a coroutine. Two frames let it finish showing the book before the checks.
        book.StartCoroutine(book.Open(false));
        EngineLoop.Run(2);

        Assert.True(book.IsVisible);
        Assert.True(book.interactionReceiver.isOpen);
        Assert.Equal("Tap to close", book.tipLabel.text);
        Assert.Equal("Sands of Time", book.recipeSlots[0].potionTypeLabel.text);
        Assert.Equal("3", book.recipeSlots[0].recipeLabels[0].text);
        Assert.False(book.recipeSlots[1].activeRecipeRoot.gameObject.activeSelf);
    }

    [Fact]
    public void A_random_sound_queue_reshuffles_each_round_and_keeps_the_last_sounds_for_the_end()
    {
        List<string> pool = new List<string> { "a", "b", "c", "d", "e", "f", "g", "h" };
        // Eight sounds with the arguments true and 3. The test reads the sounds in rounds of
        // eight.
        SoundQueue queue = new SoundQueue(pool, true, 3);
        HashSet<string> orders = new HashSet<string>();
        string[] last = null;
        for (int round = 0; round < 20; round++)
        {
            string[] order = new string[8];
            for (int i = 0; i < 8; i++)
                order[i] = queue.GetNext();
            if (last != null)
                for (int i = 0; i < 3; i++)
                    Assert.DoesNotContain(order[i], new[] { last[5], last[6], last[7] });
            // Each round plays every sound of the pool exactly once.
            Assert.Equal(pool.Count, new HashSet<string>(order).Count);
            orders.Add(string.Join("", order));
            last = order;
        }
        // Over 20 rounds, more than one order must appear, showing the rounds are reshuffled.
        Assert.True(orders.Count > 1);
    }
}
