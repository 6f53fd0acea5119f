using System;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The board's components joined as the gameplay screen joins them, driven by the engine stand-in's loop.
/// Screen space is world space in the stand-in; the drag context sits at the origin.
/// </summary>
[Collection("EngineLoop")]
public class BoardTests : IDisposable
{
    /// <summary>
    /// EngineLoop is static and shared by every test in the "EngineLoop" collection, which xUnit
    /// does not run in parallel. Resetting it here and again in Dispose keeps one test's objects
    /// and loop state out of the next test.
    /// </summary>
    public BoardTests()
    {
        EngineLoop.Reset();
        EngineLoop.RethrowExceptions = true;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        EngineLoop.RethrowExceptions = false;
    }

    /// <summary>
    /// Passing typeof(RectTransform) to the GameObject constructor makes its transform a
    /// RectTransform, so the cast holds. Parenting with worldPositionStays false keeps
    /// anchoredPosition at (0,0). The element therefore sits on its anchor point inside the
    /// parent's rect until At or other code moves it.
    /// </summary>
    static RectTransform UI(string name, Transform parent, params Type[] components)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        if (parent != null)
            rt.SetParent(parent, false);
        foreach (var c in components)
            rt.gameObject.AddComponent(c);
        return rt;
    }

    /// <summary>
    /// With the default anchors (min = max = 0.5) and pivot 0.5, the rect is (-50,-50,100,100), a
    /// 100x100 square centred on (x,y) when nothing above it is scaled or rotated. For example,
    /// At(rt, 500, 500) covers 450..550 on both axes, so the drop point (510,490) used later falls
    /// inside it.
    /// </summary>
    static RectTransform At(RectTransform rt, float x, float y)
    {
        rt.sizeDelta = new Vector2(100, 100);
        rt.position = new Vector3(x, y, 0);
        return rt;
    }

    // ---- dispenser: 2 tracks x 4 rows on a 200x400 rect, so row r of a track lies at y = 100r + 50

    static DispenserGraphic Dispenser()
    {
        // This single template fills all four entries of availableMarbleRefs below. Its child
        // Button is what the tap tests find with GetComponentInChildren<Button> and invoke.
        var marble = UI("marble", null, typeof(Animator), typeof(BasicHighlightableObject));
        marble.sizeDelta = new Vector2(100, 100);
        UI("button", marble, typeof(Image), typeof(Button));

        var d = UI("dispenser", null, typeof(CanvasGroup), typeof(DispenserHighlightController), typeof(DispenserInteractions));
        // The object stays inactive while DispenserGraphic is added and its references are filled.
        // It is activated at the end, once nothing it reads is still null.
        d.gameObject.SetActive(false);
        var g = d.gameObject.AddComponent<DispenserGraphic>();
        g.interactions = d.GetComponent<DispenserInteractions>();
        g.highlightsController = d.GetComponent<DispenserHighlightController>();
        g.highlightsController.interactionHighlightsController = d.GetComponent<CanvasGroup>();
        g.availableMarbleRefs = new[] { marble, marble, marble, marble };
        g.fallCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        g.gravity = 3000;
        g.dimensions = new DispenserGraphic.DispenserBlueprintSpecifications { trackNum = 2, rowNum = 4, spawnRowGap = 1 };
        d.gameObject.SetActive(true);
        // The size is set after activation because RectTransform.Changed only sends
        // OnRectTransformDimensionsChange to an active object. Setting the size earlier would skip
        // that message.
        d.sizeDelta = new Vector2(200, 400);
        EngineLoop.Step();
        return g;
    }

    /// <summary>The ingredient and row of each marble on the track, bottom first.</summary>
    static List<(int ingredient, float row)> Track(DispenserGraphic g, int track)
    {
        // A marble is assigned to a track when its local x is within 0.01 of the track centre,
        // 100*track+50. Its row is computed as (y-50)/100; for example, y = 250 gives row 2. Rows
        // stay floats, so a marble still falling shows a fractional row and fails an exact
        // comparison.
        return g.GetComponentsInChildren<ElementIndex>()
            .Where(e => Math.Abs(e.transform.localPosition.x - (100 * track + 50)) < 0.01f)
            .OrderBy(e => e.transform.localPosition.y)
            .Select(e => (e.index, (e.transform.localPosition.y - 50) / 100))
            .ToList();
    }

    [Fact]
    public void TapOnADispenserMarbleRaisesThePickWithItsSlot()
    {
        var g = Dispenser();
        g.PutMarble(0, 1);
        g.PutMarble(0, 2);
        g.PutMarble(1, 3);
        EngineLoop.Run(60);
        var taps = new List<SlotIndex>();
        g.interactions.IsInteractable = true;
        g.interactions.InteractionOccurred += (t, s) => { if (t == DispenserInteractions.InteractionType.Tap) taps.Add(s); };

        // The marble of ingredient 2 was the second one put on track 0, so the test expects its
        // tap to report track 0, row 1.
        g.GetComponentsInChildren<ElementIndex>().First(e => e.index == 2).GetComponentInChildren<Button>().onClick.Invoke();

        Assert.Equal(new[] { new SlotIndex { track = 0, row = 1 } }, taps);
    }

    [Fact]
    public void TutorialFilterLetsOnlyTheListedMarblesBeTapped()
    {
        var g = Dispenser();
        g.PutMarble(0, 1);
        g.PutMarble(1, 2);
        g.PutMarble(1, 3);
        EngineLoop.Run(60);
        var taps = new List<SlotIndex>();
        g.interactions.IsInteractable = true;
        // Row -1 stands for any row of track 1. The assertions expect both track 1 marbles to
        // report taps, and the track 0 marble to report none.
        g.interactions.InteractionFilter = new[] { new SlotIndex { track = 1, row = -1 } };
        g.interactions.InteractionOccurred += (t, s) => taps.Add(s);

        foreach (var marble in g.GetComponentsInChildren<Button>())
            marble.onClick.Invoke();

        Assert.Equal(new[] { 0, 1 }, taps.Where(s => s.track == 1).Select(s => s.row).OrderBy(r => r));
        Assert.Equal(2, taps.Count);
    }

    [Fact]
    public void DispenserShowsASnapshotRemovesPickedAndExplodedMarblesAndDropsTheRest()
    {
        var g = Dispenser();
        g.StartCoroutine(g.UpdateTrackToSnapshot(0, new List<int> { 0, 1, 2, 1, 3 }));
        EngineLoop.Run(120);
        // The five values of the snapshot fill rows 0 to 4 of track 0, bottom first, in the order
        // they were given.
        Assert.Equal(new[] { (0, 0f), (1, 1f), (2, 2f), (1, 3f), (3, 4f) }, Track(g, 0));

        // The pick takes the 2, the two 1s then meet and explode.
        var picked = g.TakeMultipleConsecutiveMarbles(new GraphicPick { trackIndex = 0, marbleIndex = 2, length = 1, sliders = new int[0] });
        // After the 2 at index 2 is taken, the two 1s sit next to each other at indices 1 and 2.
        // This second call takes both of them, so the concatenated result reads 2, 1, 1.
        var exploded = g.TakeMultipleConsecutiveMarbles(new GraphicPick { trackIndex = 0, marbleIndex = 1, length = 2, sliders = new int[0] });
        Assert.Equal(new[] { 2, 1, 1 }, picked.Concat(exploded).Select(s => s.content.GetComponent<ElementIndex>().index));
        // The taken marbles are destroyed so that Track, which collects every ElementIndex below
        // the dispenser, sees only the marbles left behind. These are the 0, still in row 0, and
        // the 3, which the assertion below expects to have fallen from row 4 to row 1.
        foreach (var slot in picked.Concat(exploded))
            UnityEngine.Object.Destroy(slot.content.gameObject);
        EngineLoop.Run(120);

        Assert.Equal(new[] { (0, 0f), (3, 1f) }, Track(g, 0));
    }

    // ---- brewing table, storages, flask and drag context, as the gameplay scene holds them

    class Board
    {
        public BrewingTableGraphic table;
        public BrewingTableInteractions tableInteractions;
        public SingleStorageGraphic storage;
        public FlaskGraphic flask;
        public FlaskInteractions flaskInteractions;
        /// <summary>
        /// Records each InteractionOccurred of the table in the order it is raised; BuildBoard
        /// subscribes it.
        /// </summary>
        public List<(BrewingTableInteractions.InteractionType type, int slot, int source, int element)> tableEvents = new();
    }

    /// <summary>
    /// Table slot 0 at (500,500) brewing potion 2, which needs two of ingredient 2; jar of ingredient 2 at (100,100);
    /// flask of three slots at (100,300..500).
    /// </summary>
    static Board BuildBoard()
    {
        // The prefab is registered under a path ending in potion_2, matching potionType 2, which
        // StartBrewPotion brews at the end of BuildBoard.
        Resources.RegisterPrefab("GameplayPrefabs/BrewingTable/potion_2", go =>
        {
            go.AddComponent<Animator>();
            var step = UI("recipe0", go.transform, typeof(ElementIndex));
            step.GetComponent<ElementIndex>().index = 100;
            UI("icon", step, typeof(Image));
            UI("label", step, typeof(TextMeshProUGUI));
        });
        var b = new Board();
        var root = new GameObject("board", typeof(RectTransform));
        // The whole board is wired while this root is inactive, then activated and stepped once
        // before any interaction is switched on.
        root.SetActive(false);
        // The MainCamera tag is what Camera.main looks up, so the object needs no variable.
        new GameObject("camera", typeof(Camera)) { tag = "MainCamera" };
        var context = UI("context", root.transform, typeof(DragContext));

        var tableSlot = At(UI("tableSlot0", root.transform, typeof(DropDestination), typeof(EventTrigger), typeof(BrewingTableSlotGraphic)), 500, 500);
        var table = UI("table", root.transform, typeof(BrewingTableGraphic), typeof(TableHighlightController), typeof(BrewingTableInteractions));
        b.table = table.GetComponent<BrewingTableGraphic>();
        b.table.brewingSpots = new[] { tableSlot };
        b.table.slots = new[] { tableSlot.GetComponent<BrewingTableSlotGraphic>() };
        b.table.slots[0].brewingPosition = tableSlot;
        b.table.potionScale = Vector3.one;
        b.table.highlightsController = table.GetComponent<TableHighlightController>();
        b.table.highlightsController.graphicRef = b.table;
        b.tableInteractions = table.GetComponent<BrewingTableInteractions>();
        b.tableInteractions.slots = new[] { tableSlot.GetComponent<DropDestination>() };

        // The drag tests expect element 2 for a drag that starts at this jar, which is why eventId
        // is set to 2.
        var jar = At(UI("storage2", root.transform, typeof(DropDestination), typeof(DefaultDragSource), typeof(Animator), typeof(AnimationCallbackListener)), 100, 100);
        jar.GetComponent<DefaultDragSource>().eventId = 2;
        // The spline, brush and draggable templates are built with no parent, outside the board
        // root; the drawer only keeps references to them.
        var spline = UI("spline", null, typeof(CurvyUISpline), typeof(SplineController), typeof(IngredientSplineInstance));
        spline.GetComponent<IngredientSplineInstance>().buildedSpline = spline.GetComponent<CurvyUISpline>();
        var drawer = UI("drawer", jar, typeof(IngredientSplineDrawer)).GetComponent<IngredientSplineDrawer>();
        drawer.context = context;
        drawer.splineInstanceRef = spline;
        drawer.brushRef = UI("brush", null, typeof(Animator));
        drawer.drawMode = IngredientSplineDrawer.DrawMode.Free;
        b.storage = jar.gameObject.AddComponent<SingleStorageGraphic>();
        b.storage.anima = b.storage.liquidAnima = jar.GetComponent<Animator>();
        b.storage.countText = UI("count", jar, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        b.storage.splineDrawer = drawer;
        b.storage.draggableElementRef = UI("draggable", null, typeof(DraggableIngredient));
        b.storage.maxStorageCapacity = 5;

        var flask = UI("flask", root.transform, typeof(FlaskGraphic), typeof(FlaskInteractions));
        b.flask = flask.GetComponent<FlaskGraphic>();
        b.flask.slots = new FlaskSlotGraphic[3];
        for (int i = 0; i < 3; ++i)
        {
            // The flask slots are placed at (100,300), (100,400) and (100,500). Each slot's source
            // carries sourceId 1, the source value the drag theory expects from a flask slot.
            var slot = At(UI("flaskSlot" + i, flask, typeof(DropDestination), typeof(EventTrigger), typeof(DefaultDragSource), typeof(Animator)), 100, 300 + 100 * i);
            slot.GetComponent<DropDestination>().autoregister = false;
            slot.GetComponent<DefaultDragSource>().sourceId = 1;
            var fs = b.flask.slots[i] = slot.gameObject.AddComponent<FlaskSlotGraphic>();
            fs.anima = fs.liquidAnima = slot.GetComponent<Animator>();
            fs.draggableElementRef = UI("draggable", null, typeof(DraggableIngredient));
            fs.draggableIngredientRef = UI("particles", null, typeof(Animator));
        }
        b.flaskInteractions = flask.GetComponent<FlaskInteractions>();
        // These three arrays share the flask slots' order, so index i in each refers to the same
        // slot.
        b.flaskInteractions.slots = b.flask.slots.Select(s => s.GetComponent<DropDestination>()).ToArray();
        b.flaskInteractions.slotsSources = b.flask.slots.Select(s => (IDragSource)s.GetComponent<DefaultDragSource>()).ToArray();
        b.flaskInteractions.gSlotsRefs = b.flask.slots;

        root.SetActive(true);
        EngineLoop.Step();
        b.tableInteractions.IsInteractable = true;
        b.flaskInteractions.IsInteractable = true;
        b.tableInteractions.InteractionOccurred += (t, slot, source, element) => b.tableEvents.Add((t, slot, source, element));
        // shortRecipe is indexed by ingredient: the value 2 at index 2 asks for two of ingredient
        // 2, while completion starts with none delivered.
        b.table.StartBrewPotion(new GraphicPotionInstance { brewingSlot = 0, potionType = 2, shortRecipe = new[] { 0, 0, 2, 0 }, completion = new int[4] });
        // The jar is filled to 3 of its capacity of 5, and the following 60 frames let the brew
        // and fill settle before the board is returned.
        b.storage.FillTo(3);
        EngineLoop.Run(60);
        return b;
    }

    static void Drag(Component source, Vector3 to)
    {
        var data = new PointerEventData(EventSystem.current) { delta = new Vector2(10, 0), pressPosition = source.transform.position };
        Input.mousePosition = source.transform.position;
        ExecuteEvents.Execute(source.gameObject, data, ExecuteEvents.beginDragHandler);
        EngineLoop.Step();
        Input.mousePosition = to;
        ExecuteEvents.Execute(source.gameObject, data, ExecuteEvents.dragHandler);
        EngineLoop.Step();
        ExecuteEvents.Execute(source.gameObject, data, ExecuteEvents.endDragHandler);
        EngineLoop.Run(2);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void DragFromAStorageOrTheFlaskOntoATablePotionRaisesTheBrew(int source)
    {
        var b = BuildBoard();
        Component from = b.storage;
        if (source == 1)
        {
            // StockIngredient(2, 1) puts ingredient 2 into flask slot 1. That slot then becomes
            // the drag source, so the expected element is still 2.
            b.flask.StartCoroutine(b.flask.StockIngredient(2, 1));
            EngineLoop.Run(60);
            from = b.flask.slots[1];
        }

        // (510,490) lies inside the 450..550 square around table slot 0. The expected event
        // therefore names slot 0, the source value, and element 2.
        Drag(from, new Vector3(510, 490, 0));

        Assert.Equal(new[] { (BrewingTableInteractions.InteractionType.DropReceived, 0, source, 2) }, b.tableEvents);
    }

    [Fact]
    public void DropAwayFromAnyTargetIsCancelled()
    {
        var b = BuildBoard();
        bool cancelled = false;
        b.storage.GetComponent<DefaultDragSource>().OnDropCancelled += (s, e) => cancelled = true;

        // (900,900) is about 566 from the table slot and over 800 from every flask slot, outside
        // every target square.
        Drag(b.storage, new Vector3(900, 900, 0));

        Assert.True(cancelled);
        Assert.Empty(b.tableEvents);
        Assert.False(b.storage.Push);
    }

    [Fact]
    public void DropNearTwoTargetsGoesToTheNearerOne()
    {
        var b = BuildBoard();
        var stocks = new List<(int slot, int ingredient)>();
        b.flaskInteractions.InteractionOccurred += (t, slot, element) => { if (t == FlaskInteractions.InteractionType.Stock) stocks.Add((slot, element)); };
        foreach (var slot in b.flaskInteractions.slots)
            slot.minimumDropDistance = 150;

        // Outside every slot's rect: slot 0 is about 100 away, slot 1 about 135.
        Drag(b.storage, new Vector3(200, 310, 0));

        Assert.Equal(new[] { (0, 2) }, stocks);
    }

    [Fact]
    public void DisablingTapTapBrewingCancelsAFlaskSelection()
    {
        var b = BuildBoard();
        b.flask.StartCoroutine(b.flask.StockIngredient(3, 0));
        EngineLoop.Run(60);
        var storagesHolder = new GameObject("storages");
        // The StoragesInteractions is only needed by the constructor; its holder stays inactive,
        // and the test never touches it.
        storagesHolder.SetActive(false);
        var tapTap = new TapTapBrewingInteractions(storagesHolder.AddComponent<StoragesInteractions>(), b.tableInteractions, b.flaskInteractions);
        tapTap.InteractionActivationValidation = (type, index) => true;
        tapTap.IsInteractable = true;
        var events = new List<(TapTapBrewingInteractions.InteractionType type, int source, int active)>();
        tapTap.InteractionOccurred += (t, source, active, target) => events.Add((t, source, active));
        var data = new PointerEventData(EventSystem.current);
        // A pointer down followed by a pointer up on flask slot 0, which holds ingredient 3,
        // produces the Activated event. Turning interaction off afterwards produces the matching
        // Cancelled event with the same source and slot.
        ExecuteEvents.Execute(b.flask.slots[0].gameObject, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(b.flask.slots[0].gameObject, data, ExecuteEvents.pointerUpHandler);

        tapTap.IsInteractable = false;

        Assert.Equal(new[] { (TapTapBrewingInteractions.InteractionType.Activated, 1, 0), (TapTapBrewingInteractions.InteractionType.Cancelled, 1, 0) }, events);
        Assert.True(tapTap.IsIdle);
    }

    [Fact]
    public void FlaskMapAnimatesThePlayersStockOnTheSlotTheyChoseAndKeepsItThere()
    {
        var b = BuildBoard();
        var map = new FlaskGraphicMap(b.flask);
        map.QueueStockInteraction(2, 2);

        // The stock queued above is handed out once, returning 2; a second activation finds none
        // and returns -1.
        Assert.Equal(2, map.ActivateInteraction(FlaskGraphicMap.Interaction.Stock));
        Assert.Equal(-1, map.ActivateInteraction(FlaskGraphicMap.Interaction.Stock));
        map.ConsumeActiveInteraction(FlaskGraphicMap.Interaction.Stock, 2, 2);
        var logic = new[] { new FlaskSlotSnapshot { slotIndex = 0, ingredientType = 2 }, new FlaskSlotSnapshot { slotIndex = 1, ingredientType = 15 }, new FlaskSlotSnapshot { slotIndex = 2, ingredientType = 15 } };
        // The logical slot 0 holds the queued ingredient 2, but the map places it on graphic slot
        // 2, the slot chosen when it was queued. The two other logical entries fill graphic slots
        // 0 and 1.
        Assert.Equal(new[] { 15, 15, 2 }, map.MapFlaskSnapshot(logic, false).Select(f => f.ingredientType));
    }

    [Fact]
    public void DepotTapOutsideTheFilterIsReportedAsFailure()
    {
        var depot = new GameObject("depot", typeof(RectTransform));
        depot.SetActive(false);
        var interactions = depot.AddComponent<DepotInteractions>();
        interactions.slots = new DepotSlotInteractions[2];
        for (int i = 0; i < 2; ++i)
        {
            interactions.slots[i] = UI("chest" + i, depot.transform, typeof(Button), typeof(DepotSlotInteractions)).GetComponent<DepotSlotInteractions>();
            interactions.slots[i].button = interactions.slots[i].GetComponent<Button>();
        }
        depot.SetActive(true);
        EngineLoop.Step();
        var taps = new List<string>();
        foreach (var slot in interactions.slots)
        {
            slot.InteractionOccurred += (s, i) => taps.Add("open " + i);
            slot.InteractionFailed += (s, i) => taps.Add("refused " + i);
        }
        interactions.NotifyInteractionFailure = true;
        interactions.IsInteractable = true;
        // With only slot 1 in the filter and NotifyInteractionFailure on, the tap on slot 0 raises
        // InteractionFailed and the tap on slot 1 raises InteractionOccurred, in tap order.
        interactions.InteractionFilter = new[] { 1 };

        interactions.slots[0].button.onClick.Invoke();
        interactions.slots[1].button.onClick.Invoke();

        Assert.Equal(new[] { "refused 0", "open 1" }, taps);
    }

    [Fact]
    public void SpriteHighlightableAlsoLightsItsInheritedLabels()
    {
        var glow = Resources.Load<Material>("glow");
        var plain = Resources.Load<Material>("plain");
        var holder = new GameObject("potion", typeof(RectTransform));
        holder.SetActive(false);
        var label = UI("label", holder.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        var h = holder.AddComponent<HighlightableTMPTextAndSprites>();
        h.labels = new[] { new HighlightableTMPText.HighlightableTextComponent { images = new Image[0], labels = new[] { label }, highlightedMaterial = glow, regularMaterial = plain } };
        // sprites is set to an empty array so that only the inherited labels entry takes part in
        // the highlight.
        h.sprites = new HighlightableTMPTextAndSprites.HighlightableSpriteComponent[0];
        holder.SetActive(true);

        h.Highlighted = true;

        Assert.Same(glow, label.fontMaterial);
    }

    // ---- potion-effect screens

    [Fact]
    public void BlindLoveReturnsTheChosenFlask()
    {
        var profiles = UI("profiles", null, typeof(PlayersProfilesGraphic)).GetComponent<PlayersProfilesGraphic>();
        profiles.slots = new PlayerProfileSlotGraphic[2];
        for (int i = 0; i < 2; ++i)
        {
            var card = UI("profile" + i, profiles.transform, typeof(Image), typeof(PlayerProfileSlotGraphic));
            var p = profiles.slots[i] = card.GetComponent<PlayerProfileSlotGraphic>();
            p.profileNotificationRoot = UI("notification", card);
            p.profileNotificationContentRoot = UI("content", card);
            p.notificationMask = card.GetComponent<Image>();
        }
        var heist = UI("heist", null, typeof(Button), typeof(BlindLoveResolutionFlaskSlotGraphic));
        var shown = UI("flask", heist, typeof(StaticFlaskGraphic)).GetComponent<StaticFlaskGraphic>();
        shown.liquids = new Image[3];
        shown.liquidAnimas = new Animator[3];
        for (int i = 0; i < 3; ++i)
        {
            var liquid = UI("liquid" + i, shown.transform, typeof(Image), typeof(Animator));
            shown.liquids[i] = liquid.GetComponent<Image>();
            shown.liquidAnimas[i] = liquid.GetComponent<Animator>();
        }
        heist.GetComponent<BlindLoveResolutionFlaskSlotGraphic>().graphic = shown;
        var screen = UI("blindLove", null, typeof(BlindLoveResolutionInteractions), typeof(BlindLoveResolutionGraphic)).GetComponent<BlindLoveResolutionGraphic>();
        screen.interactions = screen.GetComponent<BlindLoveResolutionInteractions>();
        screen.heistSlotRef = heist;
        var choices = new List<int>();
        screen.interactions.InteractionOccurred += choices.Add;

        // One row per opponent flask: ingredient counts, then the profile it belongs to.
        screen.StartCoroutine(screen.ConfigureChoosingList(profiles, new[] { new[] { 1, 0, 1, 0, 0 }, new[] { 0, 2, 0, 0, 1 } }));
        EngineLoop.Run(30);
        // Selecting the flask shown in profile 1's notification reports 1 and hides that profile's
        // heist notification, while profile 0 keeps its notification.
        profiles[1].NotificationCurrentContent.GetComponent<BlindLoveResolutionFlaskSlotGraphic>().OnSelection();

        Assert.Equal(new[] { 1 }, choices);
        Assert.False(profiles[1].ShowHeistNotification);
        Assert.True(profiles[0].ShowHeistNotification);
    }

    [Fact]
    public void PrismaticReturnsTheRecipeSlotAndTheFlaskIngredientDroppedOnIt()
    {
        var b = BuildBoard();
        // StockIngredient(3, 2) puts ingredient 3 into flask slot 2. The Run(60) below lets it
        // finish before the drag.
        b.flask.StartCoroutine(b.flask.StockIngredient(3, 2));
        var screen = UI("prismatic", null, typeof(PrismaticBrewResolutionInteractions), typeof(PrismaticBrewResolutionGraphic));
        var interactions = screen.GetComponent<PrismaticBrewResolutionInteractions>();
        interactions.potions = new PrismaticBrewResolutionInteractions.PotionSlots[2];
        for (int p = 0; p < 2; ++p)
        {
            interactions.potions[p].slots = new DropDestination[3];
            // Recipe slot r of potion p is placed at (700+100p, 300+100r), so potion 0's slots sit
            // at y = 300, 400 and 500 on x = 700.
            for (int r = 0; r < 3; ++r)
                interactions.potions[p].slots[r] = At(UI("recipe" + p + r, screen, typeof(EventTrigger), typeof(GlowableDropDestination)), 700 + 100 * p, 300 + 100 * r).GetComponent<DropDestination>();
        }
        var graphic = screen.GetComponent<PrismaticBrewResolutionGraphic>();
        graphic.interactions = interactions;
        EngineLoop.Run(60);
        var drops = new List<(int potion, int recipeSlot, int ingredient, int flaskSlot)>();
        interactions.DropInteractionOccurred += (p, r, i, f) => drops.Add((p, r, i, f));

        // Potion 0 still needs one of ingredient 1 (recipe slot 1) and two of ingredient 0 (recipe slot 2).
        graphic.ConfigurePotions(new[] { new int[,] { { 2, 0 }, { 1, 1 }, { 0, 2 } }, null }, b.table, b.flask, new FlaskGraphicMap(b.flask), null);
        interactions.IsInteractable = true;
        // (705,395) lies inside the square of potion 0's recipe slot 1, centred at (700,400). The
        // drop is therefore reported as potion 0, recipe slot 1, ingredient 3, flask slot 2.
        Drag(b.flask.slots[2], new Vector3(705, 395, 0));

        Assert.Equal(new[] { (0, 1, 3, 2) }, drops);
    }
}
