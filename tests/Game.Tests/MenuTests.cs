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
        EngineLoop.RethrowExceptions = true;
        PlayerPrefs.DeleteAll();
        if (Directory.Exists(DataManager.SavedGamesFolder))
            Directory.Delete(DataManager.SavedGamesFolder, true);
        Screen.width = 1920;
        Screen.height = 1080;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        EngineLoop.RethrowExceptions = false;
    }

    [Fact]
    public void The_recipes_library_opens_on_the_loaded_recipes()
    {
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

        EngineLoop.Step();
        book.Load(new[] { new GraphicPotionInstance { potionType = 6, score = 4, shortRecipe = new[] { 0, 3, 0, 0 } } });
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
            Assert.Equal(pool.Count, new HashSet<string>(order).Count);
            orders.Add(string.Join("", order));
            last = order;
        }
        Assert.True(orders.Count > 1);
    }
}
