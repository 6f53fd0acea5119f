using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using LSA.Logic.GenericInfrastructure;
using RentaBex.PlayReal.Plugin.Manager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The gameplay screen as PEXGameplayFSM.Preload and LoadAndStart join it: the FSM, its graphic and interactions
/// and the board they drive, over an offline match run by the real bridge. The scene's layout is not written, so
/// the screen's objects are made here: each serialized reference the screen uses gets an object of its type (a
/// child of its owner), with the sizes and links the scene would give.
/// </summary>
public class GameplayScreenTests : IDisposable
{
	PEXGameplayFSM fsm;
	PEXGameplayGraphic graphic;
	PEXGameplayInteractions interactions;
	GameInstance game;
	int seed = 11;

	public GameplayScreenTests()
	{
		EngineLoop.Reset();
		EngineLoop.RethrowExceptions = true;
		foreach (string save in DataManager.SavedGamesList())
			File.Delete(save);
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		EngineLoop.RethrowExceptions = false;
		LobbyPersistence.UnloadCurrentGame();
	}

	// ---- the scene

	/// <summary>Array sizes the scene gives (5 dispenser tracks of marbles of 4 ingredients, 3 flask slots...).</summary>
	static readonly Dictionary<string, int> sizes = new Dictionary<string, int>
	{
		{ "DispenserGraphic.availableMarbleRefs", 4 }, { "StoragesGraphic.storages", 4 }, { "FlaskGraphic.slots", 3 },
		{ "BrewingTableGraphic.slots", 2 }, { "BrewingTableGraphic.brewingSpots", 2 }, { "PotionDepotGraphic.slots", 6 },
		{ "DepotInteractions.slots", 6 }, { "PlayersProfilesGraphic.slots", 4 }, { "GameTurnOrderGraphic.slots", 4 },
		{ "TokensPostGraphic.cockades", 12 }, { "RecipePageGraphic.recipeLabels", 4 }, { "RecipePageGraphic.recipeImages", 4 },
		{ "RecipePageGraphic.recipeIngredientRoot", 4 }, { "StaticFlaskGraphic.slots", 3 }, { "StaticDepotGraphic.slots", 6 },
		{ "PlayerProfileDetailGraphic.brewingTableSlots", 2 }, { "DepotHighlightController.chests", 6 },
		{ "RecipePageGraphic.colouredImages", 1 }, { "RecipesLibraryGraphic.recipeSlots", 6 }, { "GameOverSummaryGraphic.rows", 4 },
	};

	/// <summary>The parts the scene holds once, at its top, which every reference to them shares.</summary>
	static readonly Type[] singletons =
	{
		typeof(PEXGameplayGraphic), typeof(PEXGameplayInteractions), typeof(DispenserGraphic), typeof(DispenserInteractions),
		typeof(BrewingTableGraphic), typeof(BrewingTableInteractions), typeof(StoragesGraphic), typeof(StoragesInteractions),
		typeof(FlaskGraphic), typeof(FlaskInteractions), typeof(PotionDepotGraphic), typeof(DepotInteractions),
		typeof(PlayersProfilesGraphic), typeof(PlayerProfilesInteractions), typeof(PlayerProfileDetailsInteractions),
		typeof(PotionActivationSummaryInteractions), typeof(RecipesLibraryInteractions), typeof(PrismaticBrewResolutionInteractions),
		typeof(BlindLoveResolutionInteractions), typeof(HighlightManager), typeof(IngredientSplineBuilder),
		typeof(GameplayLightMixerController), typeof(TokensPostGraphic), typeof(NotificationsGraphic),
	};

	/// <summary>
	/// The components the scene puts beside a component of a type (Animator, ...), or on the prefab a reference of
	/// that name points at.
	/// </summary>
	static readonly Dictionary<string, Type[]> parts = new Dictionary<string, Type[]>
	{
		{ "Animator", new[] { typeof(AnimationCallbackListener) } },
		{ "SingleStorageGraphic", new[] { typeof(DropDestination), typeof(DefaultDragSource), typeof(EventTrigger) } },
		{ "FlaskSlotGraphic", new[] { typeof(DropDestination), typeof(DefaultDragSource), typeof(EventTrigger) } },
		{ "BrewingTableSlotGraphic", new[] { typeof(DropDestination), typeof(EventTrigger), typeof(AnimationCallbackListener) } },
		{ "draggableIngredientRef", new[] { typeof(Animator) } }, { "brushRef", new[] { typeof(Animator) } },
		{ "draggableElementRef", new[] { typeof(DraggableIngredient) } },
	};

	static readonly Dictionary<Type, Component> scene = new Dictionary<Type, Component>();
	static Transform sceneRoot;

	/// <summary>
	/// Gives every empty serialized reference of o an object of its type, made under parent: components on a new
	/// child object, arrays with the scene's size, serializable classes with their own references filled.
	/// </summary>
	static void Fill(object o, Transform parent)
	{
		for (Type t = o.GetType(); t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetCustomAttribute<NonSerializedAttribute>() != null || f.GetValue(o) != null && !f.FieldType.IsValueType)
					continue;
				object value = Make(f.FieldType, t.Name + "." + f.Name, f.Name, parent);
				if (value != null)
					f.SetValue(o, value);
			}
		}
	}

	static object Make(Type type, string key, string name, Transform parent)
	{
		if (type == typeof(GameObject))
			return Child(name, parent).gameObject;
		if (typeof(ScriptableObject).IsAssignableFrom(type))
			return Resources.Load("ScriptableObjects/" + type.Name, type);
		if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
		{
			if (type.Assembly != typeof(Component).Assembly)
			{
				for (Transform p = parent; p != null; p = p.parent)
				{
					Component owner = p.GetComponent(type);
					if (owner != null && owner.GetType() == type)
						return owner;
				}
			}
			if (scene.TryGetValue(type, out Component shared))
				return shared;
			bool single = Array.IndexOf(singletons, type) >= 0;
			RectTransform rt = Child(name, single ? sceneRoot : parent);
			Component c = type == typeof(RectTransform) || type == typeof(Transform) ? rt : rt.gameObject.AddComponent(type);
			foreach (string kind in new[] { type.Name, name })
			{
				if (parts.TryGetValue(kind, out Type[] others))
				{
					foreach (Type other in others)
						Fill(rt.gameObject.AddComponent(other), rt);
				}
			}
			if (single)
				scene[type] = c;
			Fill(c, rt);
			return c;
		}
		if (type.IsArray)
		{
			Array a = Array.CreateInstance(type.GetElementType(), sizes.TryGetValue(key, out int n) ? n : 0);
			for (int i = 0; i < a.Length; i++)
				a.SetValue(Make(type.GetElementType(), key, name + i, parent), i);
			return a;
		}
		if (type.IsClass && type.IsSerializable && !type.IsArray && type != typeof(string) && type.Assembly != typeof(Component).Assembly
			&& type.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(type))
		{
			object o = Activator.CreateInstance(type);
			Fill(o, parent);
			return o;
		}
		return null;
	}

	static void Place(Component c, float x, float y)
	{
		var rt = (RectTransform)c.transform;
		rt.sizeDelta = new Vector2(100, 100);
		rt.position = new Vector3(x, y, 0);
	}

	static RectTransform Tagged(Transform parent, int index)
	{
		RectTransform part = Child("part" + index, parent);
		part.gameObject.AddComponent<ElementIndex>().index = index;
		return part;
	}

	static RectTransform Child(string name, Transform parent)
	{
		var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
		rt.SetParent(parent, false);
		return rt;
	}

	/// <summary>
	/// The potion prefabs: a depot potion has an animator and glows; a brewing-table potion has its animator and,
	/// tagged by ElementIndex, its three recipe steps (100-102), score ribbon (110), layer surfaces (150-152), fill
	/// animator (200) and prismatic press (300).
	/// </summary>
	static void RegisterPotionPrefabs()
	{
		for (int t = 1; t <= 8; t++)
		{
			Resources.RegisterPrefab("GameplayPrefabs/BrewingTable/potion_" + t, go =>
			{
				go.AddComponent<Animator>();
				go.AddComponent<BasicHighlightableObject>();
				go.AddComponent<AnimationCallbackListener>();
				for (int i = 0; i < 3; i++)
				{
					RectTransform step = Child("recipe" + i, go.transform);
					step.gameObject.AddComponent<ElementIndex>().index = 100 + i;
					Child("icon", step).gameObject.AddComponent<Image>();
					Child("label", step).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
					Tagged(go.transform, 150 + i).gameObject.AddComponent<Image>();
				}
				Tagged(Child("ribbon", go.transform), 110).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
				Tagged(go.transform, 200).gameObject.AddComponent<Animator>();
				Tagged(go.transform, 300).gameObject.AddComponent<Animator>();
			});
			Resources.RegisterPrefab("GameplayPrefabs/Depot/potionDepot_" + t, go =>
			{
				go.AddComponent<Animator>();
				go.AddComponent<BasicHighlightableObject>();
			});
		}
	}

	/// <summary>The flight of an ingredient: a spline and the controller that moves the ingredient along it.</summary>
	static RectTransform SplinePrefab()
	{
		RectTransform prefab = Child("spline", null);
		prefab.gameObject.SetActive(false);
		var spline = prefab.gameObject.AddComponent<CurvyUISpline>();
		var controller = prefab.gameObject.AddComponent<SplineController>();
		var instance = prefab.gameObject.AddComponent<IngredientSplineInstance>();
		instance.buildedSpline = spline;
		controller.Spline = spline;
		instance.ingredientController = controller;
		instance.contentRoot = prefab;
		controller.Speed = 3000;
		controller.OnEndReached.AddPersistentListener(instance.Track_OnEndPointReached);
		return prefab;
	}

	/// <summary>What the scene sets beyond references: the dispenser's layout and marbles, the links between parts.</summary>
	void Configure(RectTransform context)
	{
		DispenserGraphic d = graphic.dispenser;
		for (int i = 0; i < d.availableMarbleRefs.Length; i++)
		{
			RectTransform marble = Child("marble" + i, null);
			marble.gameObject.AddComponent<Animator>();
			marble.gameObject.AddComponent<BasicHighlightableObject>();
			marble.sizeDelta = new Vector2(100, 100);
			Child("button", marble).gameObject.AddComponent<Image>().gameObject.AddComponent<Button>();
			d.availableMarbleRefs[i] = marble;
		}
		d.fallCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		d.gravity = 3000;
		d.dimensions = new DispenserGraphic.DispenserBlueprintSpecifications { trackNum = 5, rowNum = 9, spawnRowGap = 1 };
		d.interactions = interactions.dispenserInteractions;
		RectTransform spline = SplinePrefab();
		graphic.splineBuilder.splineInstanceRef = spline;
		graphic.splineBuilder.context = context;
		foreach (SingleStorageGraphic storage in graphic.storages.storages)
		{
			storage.splineDrawer.splineInstanceRef = spline;
			storage.splineDrawer.context = context;
			storage.splineDrawer.drawMode = IngredientSplineDrawer.DrawMode.Free;
		}

		// The board's inputs are its pieces' drop targets and drag sources: storages (source 0) and flask slots (1).
		interactions.brewingTableInteractions.slots = graphic.brewingTable.slots.Select(s => s.GetComponent<DropDestination>()).ToArray();
		interactions.storagesInteractions.slots = graphic.storages.storages.Select(s => s.GetComponent<DropDestination>()).ToArray();
		interactions.storagesInteractions.slotsSources = graphic.storages.storages.Select(s => (IDragSource)s.GetComponent<DefaultDragSource>()).ToArray();
		interactions.storagesInteractions.gSlotsRefs = graphic.storages.storages;
		interactions.flaskInteractions.slots = graphic.flask.slots.Select(s => s.GetComponent<DropDestination>()).ToArray();
		interactions.flaskInteractions.slotsSources = graphic.flask.slots.Select(s => (IDragSource)s.GetComponent<DefaultDragSource>()).ToArray();
		interactions.flaskInteractions.gSlotsRefs = graphic.flask.slots;
		for (int i = 0; i < graphic.storages.storages.Length; i++)
		{
			graphic.storages.storages[i].GetComponent<DefaultDragSource>().eventId = i;
			graphic.storages.storages[i].maxStorageCapacity = 20;
		}
		// The flask registers its slots' drops itself, and the professor carries its score ribbon.
		foreach (FlaskSlotGraphic f in graphic.flask.slots)
		{
			f.GetComponent<DefaultDragSource>().sourceId = 1;
			f.GetComponent<DropDestination>().autoregister = false;
		}
		Tagged(graphic.professorAnima.transform, 0);
		// Where they lie on the screen: storages along the bottom, the two potions above them, the flask beside.
		for (int i = 0; i < graphic.storages.storages.Length; i++)
			Place(graphic.storages.storages[i], 100 + 100 * i, 100);
		for (int i = 0; i < graphic.flask.slots.Length; i++)
			Place(graphic.flask.slots[i], 800, 100 + 150 * i);
		for (int i = 0; i < graphic.brewingTable.slots.Length; i++)
			Place(graphic.brewingTable.slots[i], 300 + 200 * i, 500);

		Fill(graphic.blindLove.gameObject.AddComponent<BlindLoveResolutionGraphic>(), graphic.blindLove);
		Fill(graphic.prismaticBrew.gameObject.AddComponent<PrismaticBrewResolutionGraphic>(), graphic.prismaticBrew);
		graphic.blindLove.gameObject.SetActive(false);
		graphic.prismaticBrew.gameObject.SetActive(false);
		var recipes = graphic.recipesLibrary.gameObject.AddComponent<ToggleGroup>();
		foreach (RecipePageGraphic page in graphic.recipesLibrary.recipeSlots)
			page.selector.group = recipes;

		// Popups and notifications start hidden.
		foreach (Component hidden in new Component[] { graphic.profileDetails.popupDetailsRoot, graphic.potionSummary.visibilityRoot,
			graphic.gameOver.visibilityRoot, graphic.notifications.bubble, graphic.recipesLibrary.visibilityRoot })
			hidden.gameObject.SetActive(false);
		foreach (PlayerProfileSlotGraphic p in graphic.profiles.slots)
			p.profileNotificationRoot.gameObject.SetActive(false);
	}

	static GameInstance NewGame(int seed, params int[] types)
	{
		var g = new GameInstance(types.Length, GameInstance.GameType.singleplayer);
		g.Configuration = new PotionExplosionDigital.Rules.PEDRulezConfiguration { randomSeed = seed, availablePotions = 63, playerNum = types.Length, startingPlayer = 1 };
		for (int i = 0; i < types.Length; i++)
			g.AddPlayer(types[i] == 2 ? 0 : i, "P" + i, types[i], i, false).CoatOfArms = (CoatOfArms)i;
		g.OfflineMatchId = DataManager.GenerateOfflineMatchId(g.Configuration);
		return g;
	}

	/// <summary>Builds the screen, preloads it and starts the match (player 1 first); returns once the first player may act.</summary>
	void StartMatch(params int[] playerTypes)
	{
		game = LobbyPersistence.LoadGame(NewGame(seed, playerTypes));
		new GameObject("Play Real Manager").AddComponent<PlayRealManager>();
		new GameObject("camera", typeof(Camera)) { tag = "MainCamera" };
		scene.Clear();
		RegisterPotionPrefabs();
		var root = new GameObject("Gameplay", typeof(RectTransform));
		root.SetActive(false);
		sceneRoot = root.transform;
		RectTransform context = Child("context", root.transform);
		context.gameObject.AddComponent<DragContext>();
		fsm = Child("fsm", root.transform).gameObject.AddComponent<PEXGameplayFSM>();
		Fill(fsm, fsm.transform);
		graphic = fsm.graphic;
		interactions = fsm.interactions;
		Configure(context);
		root.SetActive(true);
		((RectTransform)graphic.dispenser.transform).sizeDelta = new Vector2(500, 900);
		EngineLoop.Step();
		fsm.StartCoroutine(fsm.Editor_PreLoad_Load_Start());
		if (Array.IndexOf(playerTypes, 2) >= 0)
			Assert.True(Settle(() => interactions.InteractionEnabled, 6000));
	}

	/// <summary>The causes of the match as its save holds them.</summary>
	static IEnumerable<GameEvent> Causes
	{
		get { return DataManager.SavedGamesList().SelectMany(save => DataManager.LoadSavedGame(save).MatchState).Where(e => e.type == LSA.Logic.GenericInfrastructure.MatchManager.GameEventType.CAUSE); }
	}

	int Stored { get { return graphic.storages.storages.Sum(s => s.ActualFill); } }

	/// <summary>The dispenser's marbles: ingredient, track and row (from their places), and the button that taps them.</summary>
	List<(int ingredient, int track, int row, Button button)> Marbles()
	{
		var marbles = graphic.dispenser.GetComponentsInChildren<Button>().Select(b => (b, b.transform.parent)).ToList();
		var tracks = marbles.Select(m => (float)Math.Round(m.parent.localPosition.x)).Distinct().OrderBy(x => x).ToList();
		return marbles.GroupBy(m => tracks.IndexOf((float)Math.Round(m.parent.localPosition.x)))
			.SelectMany(t => t.OrderBy(m => m.parent.localPosition.y).Select((m, row) => (m.parent.GetComponent<ElementIndex>().index, t.Key, row, m.b)))
			.ToList();
	}

	/// <summary>Taps the lowest marble of an ingredient a brewing-table potion needs (any, if none is needed).</summary>
	int TapNeededMarble()
	{
		bool[] flaskTakes = graphic.flask.AcceptanceMap;
		var marble = Marbles().OrderBy(m => flaskTakes[m.ingredient] ? 1 : 0).ThenBy(m => m.row).First();
		marble.button.onClick.Invoke();
		return marble.ingredient;
	}

	/// <summary>A pointer drag from a piece of the board to a point of the screen, through the middle of the way.</summary>
	static void Drag(Component source, Vector3 to)
	{
		var drag = source.GetComponent<DefaultDragSource>();
		var pointer = new PointerEventData(EventSystem.current) { delta = new Vector2(10, 0), pressPosition = source.transform.position };
		Input.mousePosition = pointer.pressPosition;
		drag.OnBeginDrag(pointer);
		for (float way = 0.5f; way <= 1f; way += 0.5f)
		{
			EngineLoop.Step();
			Input.mousePosition = Vector3.Lerp(pointer.pressPosition, to, way);
			drag.OnDrag(pointer);
		}
		drag.OnEndDrag(pointer);
	}

	/// <summary>
	/// Lets the screen play what the last input caused (600 frames, 10 s). The token post's animation reaches its
	/// mark (where the avatar is swapped) once it has taken its trigger.
	/// </summary>
	bool Settle(Func<bool> until = null, int frames = 600)
	{
		for (int i = 0; i < frames; i++)
		{
			if (until != null && until())
				return true;
			EngineLoop.Step();
			Animator post = graphic.tokensPost.tokenPostAnima;
			if (post.GetBool("update"))
			{
				post.ResetTrigger("update");
				post.GetComponent<AnimationCallbackListener>().OnMark();
			}
		}
		return until == null || until();
	}

	[Fact]
	public void TappingAMarbleMakesTheRegularPickThatFillsTheStoragesAndTheDispenserFollowsTheRules()
	{
		StartMatch(2, 2);
		// A marble between two of another colour: those explode when it is taken, on a track longer than the screen.
		var marbles = Marbles();
		int At(int track, int row) => marbles.Where(m => m.track == track && m.row == row).Select(m => m.ingredient).DefaultIfEmpty(-1).Single();
		var exploding = marbles.First(m => At(m.track, m.row - 1) >= 0 && At(m.track, m.row - 1) == At(m.track, m.row + 1) && At(m.track, m.row - 1) != m.ingredient);

		exploding.button.onClick.Invoke();

		Assert.True(EngineLoop.RunUntil(() => Stored > 0, 3000));
		Assert.True(graphic.storages.storages[exploding.ingredient].ActualFill > 0);
		Cause pick = Causes.Select(c => new Cause(c.id, c.parameters)).Single(c => c.id == 21);
		Assert.Equal(1, pick.parameters[0]);
		Settle();
		var rules = new PotionExplosionDigital.Rules.PEDigitalRulez(game.Configuration);
		rules.StartGame();
		Assert.Contains(rules.GenerateCauseConsequences(pick), c => c.id == 36);   // marbles exploded
		Assert.Equal(string.Join(" ", rules.Snapshot.DispenserSnapshot.Tracks.Select(Concat)),
			string.Join(" ", Marbles().GroupBy(m => m.track).OrderBy(t => t.Key).Select(t => string.Concat(t.Select(m => m.ingredient)))));
	}

	static string Concat(IEnumerator<int> track)
	{
		string marbles = "";
		while (track.MoveNext())
			marbles += track.Current;
		return marbles;
	}

	[Fact]
	public void DraggingAStoredIngredientOntoAPotionThatNeedsItBrewsIt()
	{
		StartMatch(2, 2);
		int ingredient = TapNeededMarble();
		Settle();
		int stored = graphic.storages.storages[ingredient].ActualFill;
		int slot = Enumerable.Range(0, 2).First(s => graphic.brewingTable.IsValidIngredientForSlot(s, ingredient));

		Drag(graphic.storages.storages[ingredient], graphic.brewingTable.slots[slot].transform.position);
		Settle();

		Assert.Equal(new[] { 1, 1, ingredient, 0, slot }, Causes.Single(c => c.id == 23).parameters);
		Assert.Equal(stored - 1, graphic.storages.storages[ingredient].ActualFill);
	}

	[Fact]
	public void AStoredMarbleDraggedIntoTheFlaskAndBackIsStockedThenRestored()
	{
		seed = 2;   // the first potions leave an ingredient free for the flask
		StartMatch(2, 2);
		var marble = Marbles().Where(m => graphic.flask.AcceptanceMap[m.ingredient]).OrderBy(m => m.row).First();
		marble.button.onClick.Invoke();
		Settle();
		SingleStorageGraphic storage = graphic.storages.storages[marble.ingredient];
		int stored = storage.ActualFill;

		Drag(storage, graphic.flask.slots[0].transform.position);
		Settle();
		Assert.Equal(marble.ingredient, graphic.flask.slots[0].StockedType);
		Assert.Equal(stored - 1, storage.ActualFill);
		Drag(graphic.flask.slots[0], storage.transform.position);
		Settle();

		Assert.Equal(new[] { "25:1,1," + marble.ingredient, "26:1,1," + marble.ingredient + ",0" },
			Causes.Skip(1).Select(c => c.id + ":" + string.Join(",", c.parameters)));
		Assert.True(graphic.flask.slots[0].IsFree);
		Assert.Equal(stored, storage.ActualFill);
	}

	[Fact]
	public void AutofillBrewsTheStoredIngredientsThePotionsNeed()
	{
		StartMatch(2, 2);
		int ingredient = TapNeededMarble();
		Settle();
		int stored = graphic.storages.storages[ingredient].ActualFill;

		interactions.NotifyInteractionAutofill();
		Settle();

		Assert.Contains(Causes, c => c.id == 23 && c.parameters[2] == ingredient);
		Assert.True(graphic.storages.storages[ingredient].ActualFill < stored);
	}

	[Fact]
	public void EndingTheTurnHandsTheBoardToTheNextPlayer()
	{
		StartMatch(2, 2);
		TapNeededMarble();
		Settle();

		interactions.NotifyInteractionEndTurn();
		Settle();

		Assert.Equal(new[] { 1 }, Causes.Single(c => c.id == 30).parameters);
		// The cards follow the turn order from the first player: player 0 has the second one.
		Assert.Same(graphic.profiles.slots[1], graphic.profiles[0]);
		Assert.Equal(graphic.profiles[0].GetAvatar(), graphic.tokensPost.winnerAvatar.sprite);
		Assert.True(interactions.InteractionEnabled);
	}

	[Fact]
	public void ASecondRegularPickInOneTurnIsNotSent()
	{
		StartMatch(2, 2);
		TapNeededMarble();
		Settle();

		TapNeededMarble();
		Settle();

		Assert.Single(Causes);
	}

	[Fact]
	public void LeavingTheMatchKeepsItsSave()
	{
		StartMatch(2, 2);
		TapNeededMarble();
		Settle();

		interactions.NotifyInteractionExitGame(0);
		Settle(null, 120);

		Assert.True(fsm == null);
		Assert.Equal(21, Causes.Single().id);
	}

	[Fact]
	public void TheGameOverScreenShowsTheFinalScores()
	{
		StartMatch(4, 5);

		Assert.True(Settle(() => graphic.gameOver.IsVisible, 200000));
		Settle();

		var rows = graphic.gameOver.rows.Take(2).ToList();
		Assert.All(rows, r => Assert.True(r.root.gameObject.activeSelf));
		Assert.Equal(new[] { "P0", "P1" }, rows.Select(r => r.nameLabel.text).OrderBy(n => n));
		Assert.True(rows[0].winnerMark.activeSelf);
		Assert.True(int.Parse(rows[0].scoreLabel.text) >= int.Parse(rows[1].scoreLabel.text));
		// The scores counted up are the ones the profile cards ended the match with.
		Assert.All(rows, r => Assert.Equal(graphic.profiles[r.nameLabel.text == "P0" ? 0 : 1].scoreLabel.text, r.scoreLabel.text));
	}

	/// <summary>
	/// Plays turns through the screen (a pick, autofill, end of turn, the first potion offered) until the player
	/// on turn holds a completed potion of one of the kinds that the screen lets them drink; returns its depot slot.
	/// </summary>
	int PlayUntilAPotionIsCompleted(params int[] kinds)
	{
		for (int turn = 0; turn < 60; turn++)
		{
			TapNeededMarble();
			Settle();
			interactions.NotifyInteractionAutofill();
			Settle();
			for (int slot = 0; slot < 6; slot++)
			{
				int kind = graphic.CurrentGLState.DepotSlotContentType(slot);
				if (graphic.CurrentGLState.DepotSlotContentQuantity(slot) > 0 && Array.IndexOf(kinds, kind) >= 0 && interactions.CanActivatePotion(kind) != PotionActivationCondition.CantActivate)
					return slot;
			}
			interactions.NotifyInteractionEndTurn();
			Settle();
			if (graphic.recipesLibrary.IsVisible)
			{
				var choice = new GameObject("recipe", typeof(Toggle), typeof(ElementIndex)).GetComponent<Toggle>();
				choice.isOn = true;
				interactions.recipesLibraryInteractions.Select(choice);
				interactions.recipesLibraryInteractions.ConfirmSelection();
				Settle();
			}
		}
		throw new Exception("no potion completed");
	}

	/// <summary>Drinks the potion of a depot slot through its summary.</summary>
	void Drink(int slot)
	{
		interactions.depotInteractions.slots[slot].button.onClick.Invoke();
		Settle();
		Assert.True(graphic.potionSummary.IsVisible);
		interactions.potionSummary.OnActivatePotion(graphic.potionSummary.summary);
		Settle();
	}

	/// <summary>Taps the marbles the effect may take, from the bottom, until the effect is sent.</summary>
	void TapMarblesForTheEffect()
	{
		int effects = Causes.Count(c => c.id == 27);
		foreach (var marble in Marbles().Where(m => m.row < 8))
		{
			if (Causes.Count(c => c.id == 27) > effects)
				break;
			marble.button.onClick.Invoke();
			Settle(null, 60);
		}
		Settle();
	}

	[Fact]
	public void DrinkingAPotionActivatesItsEffectOnTheMarblesTappedAndSandsOfTimeActivatesItAgain()
	{
		StartMatch(2, 2);
		int slot = PlayUntilAPotionIsCompleted(1, 3, 5, 7, 8);
		int player = Causes.Last().parameters[0];
		int stored = Stored;

		Drink(slot);
		TapMarblesForTheEffect();

		Assert.Equal(new[] { player, slot }, Causes.Single(c => c.id == 24).parameters);
		GameEvent effect = Causes.Single(c => c.id == 27);
		Assert.True(effect.parameters.Length > 2);
		Assert.Equal(0, graphic.CurrentGLState.DepotSlotContentQuantity(slot));
		Assert.True(Stored > stored);

		// Sands of Time, which the screen offers once a potion is drunk, brings that potion back.
		int sands = PlayUntilAPotionIsCompleted(6);
		stored = Stored;
		Drink(sands);
		Drink(slot);
		TapMarblesForTheEffect();

		Assert.Equal(new[] { player, sands }, Causes.Last(c => c.id == 24).parameters);
		Assert.Equal(new[] { player, 2, slot }, Causes.Single(c => c.id == 27 && c.parameters[1] == 2).parameters);
		Assert.Equal(effect.parameters[1], Causes.Last(c => c.id == 27).parameters[1]);
		Assert.True(Stored > stored);
	}

	// ---- PEXCauseMaker on its own: the interactions it listens to, over the rules of a started match

	readonly List<Cause> sent = new List<Cause>();

	(PEXCauseMaker maker, PEXGameplayInteractions input, PotionExplosionDigital.Rules.PEDigitalRulez rules) CauseMaker(params int[] possibleCauses)
	{
		var config = NewGame(11, 2, 2).Configuration;
		config.matchPotionList = DataManager.PotionDB();
		var rules = new PotionExplosionDigital.Rules.PEDigitalRulez(config);
		rules.StartGame();
		var go = new GameObject("interactions");
		var input = go.AddComponent<PEXGameplayInteractions>();
		input.dispenserInteractions = go.AddComponent<DispenserInteractions>();
		input.brewingTableInteractions = go.AddComponent<BrewingTableInteractions>();
		input.blindLoveInteractions = go.AddComponent<BlindLoveResolutionInteractions>();
		var maker = new PEXCauseMaker(input) { Helper = new PEXCauseMakerHelper { Rulebook = rules } };
		maker.CauseAvailable += sent.Add;
		maker.CauseBatchAvailable += sent.AddRange;
		maker.ActivePlayer = 0;
		maker.PossibleCauses = possibleCauses;
		return (maker, input, rules);
	}

	static void Tap(PEXGameplayInteractions input, int track, int row)
	{
		input.dispenserInteractions.InteractionOccurred(DispenserInteractions.InteractionType.Tap, new SlotIndex { track = track, row = row });
	}

	[Fact]
	public void AMagneticalAttractionLeftAtOneMarbleIsClosedUnusedAndOtherMarblesAreIgnored()
	{
		var (maker, input, _) = CauseMaker(27, 8);
		SlotIndex first = maker.DispenserHighlights.First();
		// A marble two rows away is not next to the first one.
		Tap(input, first.track, first.row);
		Tap(input, first.track, first.row + 2);
		Tap(input, (first.track + 1) % 5, 0);
		Assert.Empty(sent);

		input.ResolvePotionInteractionOccurred();

		Assert.Equal(new[] { 0, 8 }, sent.Single().parameters);
	}

	[Fact]
	public void SandsOfTimeSendsTheDepotReuseAndTheEffectOfTheChosenPotionTogether()
	{
		var (maker, input, _) = CauseMaker(27, 2);
		Assert.Equal(PotionActivationCondition.CantActivate, input.CanActivatePotion(6));

		input.ActivatePotionInteractionOccurred(3);

		Assert.Equal(new[] { (1001, "3"), (27, "0,2,3") }, sent.Select(c => (c.id, string.Join(",", c.parameters))));
	}

	[Fact]
	public void BlindLoveCannotRobAnOpponentWithAnEmptyFlask()
	{
		var (maker, input, _) = CauseMaker();
		maker.AdditionalPotionActivationInfo = new PEXGraphicEventActivateElixirOfBlindLovePotion(0, false, 2, new[] { new[] { 0, 0, 0, 0, 1 }, new[] { 1, 0, 2, 0, 2 } });
		maker.PossibleCauses = new[] { 27, 4 };

		input.blindLoveInteractions.InteractionOccurred(0);
		input.blindLoveInteractions.InteractionOccurred(1);

		Assert.Equal(new[] { 0, 4, 1 }, sent.Single().parameters);
	}
}
