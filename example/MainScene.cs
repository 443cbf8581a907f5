// Builds the game's main scene in code on the stand-in engine, as Unity would load it: objects
// named and tagged as the scripts find them, the fields the scripts use, prefabs under an inactive
// root, and each button's onClick wired to the handler it is meant for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Spine.Unity;
using UnityStandardAssets.ImageEffects;
using Dordevel;

public static class MainScene
{
    /// <summary>
    /// Sets how many cat sprites are named (cat1 to cat25) and how many cat shop rows are built,
    /// one row per cat.
    /// </summary>
    public const int CatCount = 25;
    /// <summary>
    /// Sets how many backgrounds (world1 to world5), world buttons and location sprites are built,
    /// so these always match one another.
    /// </summary>
    public const int WorldCount = 5;

    /// <summary>
    /// Set during Build to the one controller on the GameController object, so the host can read
    /// the game's state after Start.
    /// </summary>
    public static GameController Game;
    /// <summary>
    /// Every popup root that PopupRoot makes, in build order, whether shown or not. Start clears it
    /// first, so a second Start does not keep the roots of an earlier scene.
    /// </summary>
    public static readonly List<GameObject> Popups = new List<GameObject>();
    /// <summary>
    /// Used by the ShareButton handler and by the host's share command, so both share the same
    /// text.
    /// </summary>
    public const string ShareText = "My cats are evolving!";

    /// <summary>
    /// The root of the prefabs, which are not in the scene.
    /// </summary>
    public static Transform Prefabs { get; private set; }

    /// <summary>
    /// Resets the engine, builds the scene on the save folder and runs its first frame. Random is
    /// seeded, so the same commands play the same game.
    /// </summary>
    public static void Start(string saveFolder)
    {
        // The engine is reset before anything is built, so objects from an earlier Start do not
        // remain.
        Engine.Reset();
        // A fixed seed of 1 makes every random draw repeat from run to run.
        UnityEngine.Random.InitState(1);
        Popups.Clear();
        // CreateDirectory returns the folder even when it already exists, so an earlier save in
        // the same folder is picked up rather than replaced.
        Application.persistentDataPath = Directory.CreateDirectory(saveFolder).FullName;
        // UI positions in Build are given as pixels for this 1080 by 1920 portrait screen; (540,
        // 960) is its centre.
        Screen.SetResolution(1080, 1920, true);
        var scene = new GameObject("Scene");
        // The root stays inactive while Build adds components and sets their fields. Activating it
        // afterwards wakes every script with its references already in place.
        scene.SetActive(false);
        Build(scene.transform);
        scene.SetActive(true);
        // One frame runs here, so the scene has already started before the first command is read.
        Engine.Step();
    }

    /// <summary>
    /// The screen point of an object's 2D collider centre, where a tap reaches it.
    /// </summary>
    public static Vector2 TapPoint(GameObject go)
    {
        // An object without a 2D collider is tapped at its transform position.
        var collider = go.GetComponent<Collider2D>();
        var scale = go.transform.lossyScale;
        // The collider offset is in local units, so it is scaled per axis by lossyScale. For
        // example, an offset of (0.5, 0) at scale (2, 2) moves the tap point by (1, 0) in world
        // space.
        var offset = collider != null ? new Vector3(collider.offset.x * scale.x, collider.offset.y * scale.y) : Vector3.zero;
        return Camera.main.WorldToScreenPoint(go.transform.position + offset);
    }

    private static void Build(Transform scene)
    {
        // The prefab root has no parent, so it sits outside the scene root. It is made inactive
        // before any prefab is added, so prefab scripts never wake.
        Prefabs = Node("Prefabs", null).transform;
        Prefabs.gameObject.SetActive(false);
        var catSprites = Enumerable.Range(1, CatCount).Select(i => new Sprite { name = "cat" + i }).ToArray();

        // The camera's blur is added but turned off; the controller receives the component through
        // game.Blur.
        var camera = Node("Main Camera", scene, typeof(Camera), typeof(BlurOptimized));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        camera.GetComponent<BlurOptimized>().enabled = false;
        // Objects are given these names and tags because scripts find them by tag.
        var parentToObjects = Node("ParentToObjects", scene);
        parentToObjects.tag = "ParentToObjects";
        var gameObject = Node("GameController", scene);
        gameObject.tag = "GameController";
        // The controller is stored both in the static Game field and in the local game variable
        // used through the rest of Build.
        var game = Game = gameObject.AddComponent<GameController>();
        game.MainCamera = camera.GetComponent<Camera>();
        game.Blur = camera.GetComponent<BlurOptimized>();
        game.ParentToObjects = parentToObjects.transform;
        game.CatSprites = catSprites;
        game.Backgrounds = Enumerable.Range(1, WorldCount).Select(i => new Sprite { name = "world" + i }).ToArray();

        // Each clip below goes on its own AudioSource under the SoundsManager. Music gets a
        // 60-second clip, and the effects get one-second clips.
        var sounds = Node("SoundsManager", scene).AddComponent<SoundsManager>();
        game.boxBreaking = Audio("boxBreaking", sounds, 1);
        game.buttonClick = Audio("buttonClick", sounds, 1);
        game.catPickUp = Audio("catPickUp", sounds, 1);
        game.newCat = Audio("newCat", sounds, 1);
        game.shopBuy = Audio("shopBuy", sounds, 1);
        game.catBreeding = Audio("catBreeding", sounds, 1);
        game.magnetoSound = Audio("magnetoSound", sounds, 1);
        // The music source is not assigned to any controller field; it is reached only as a child
        // of the SoundsManager.
        Audio("music", sounds, 60);

        var purchaser = Node("Purchaser", scene).AddComponent<Purchaser>();
        purchaser.GameController = game;
        game.PurchaserObject = purchaser;
        // The offer timer shares the Purchaser's object.
        game.OfferTimer = purchaser.gameObject.AddComponent<OfferTimer>();
        var share = Node("ShareController", scene).AddComponent<ShareController>();

        var canvas = Node("Canvas", scene, typeof(RectTransform), typeof(Canvas));
        var ui = canvas.AddComponent<UICanvasController>();
        // canvasController is a private field, so it is set through reflection.
        Set(game, "canvasController", ui);
        game.BackGround = Ui("BackGround", canvas, 540, 960, typeof(Image));
        game.BackGroundNew = Ui("BackGroundNew", canvas, 540, 960, typeof(Image));
        // Both background images start on the first world's sprite. The second image stays hidden
        // until it is turned on.
        game.BackGround.GetComponent<Image>().sprite = game.BackGroundNew.GetComponent<Image>().sprite = game.Backgrounds[0];
        game.BackGroundNew.SetActive(false);
        // Only the GameArea's position is set by Ui; its size of 1000 by 1080 is set on the next
        // line through sizeDelta.
        game.GameAreaBounds = (RectTransform)Ui("GameArea", canvas, 540, 1110).transform;
        game.GameAreaBounds.sizeDelta = new Vector2(1000, 1080);
        Ui("CoinsHolder", canvas, 0, 0);
        var coinIcon = Ui("coinIcon", canvas, 100, 1850, typeof(Image));
        // Each amount text is a child of its icon, 80 pixels to the right, so it moves with the
        // icon.
        Ui("fishAmount", coinIcon, 80, 0, typeof(Text));
        var crystalIcon = Ui("crystallicon", canvas, 500, 1850, typeof(Image));
        Ui("crystallAmount", crystalIcon, 80, 0, typeof(Text));
        game.cps = Label("cps", canvas, 100, 1780);
        // The label is a child of UniverseLevel, at that object's position.
        game.UniverseLevelLabel = Label("UniverseLevelLabel", Ui("UniverseLevel", canvas, 800, 1780), 0, 0);
        game.Black = Ui("Black", canvas, 540, 960, typeof(Image));
        game.crateUI = Ui("crateUI", canvas, 540, 300);
        game.FilledCrate = Ui("FilledCrate", game.crateUI, 0, 0, typeof(Image)).GetComponent<Image>();
        game.full = Ui("full", game.crateUI, 0, 60);
        game.full.SetActive(false);

        // Buttons with a handler get that handler as their only onClick listener, added through
        // Button.
        ui.CatShopButton = Button("CatShopButton", canvas, 140, 150, game.OpenCatShop);
        Ui("CatShopSkeleton", ui.CatShopButton.gameObject, 0, 0, typeof(SkeletonGraphic));
        // The shop's attention badges are children of their buttons, up and to the right by 40
        // pixels.
        game.Attention = Ui("Attention", ui.CatShopButton.gameObject, 40, 40, typeof(Image));
        ui.UpgradeShopButton = Button("UpgradeShopButton", canvas, 340, 150, game.OpenUpgradeShop);
        game.AttentionUpgrade = Ui("AttentionUpgrade", ui.UpgradeShopButton.gameObject, 40, 40, typeof(Image));
        ui.CrystalShopButton = Button("CrystalShopButton", canvas, 740, 1850, game.OpenCrystalShop);
        ui.SettingsButton = Button("SettingsButton", canvas, 1000, 1850, game.ShowSettings);
        ui.MagnetoButton = Button("MagnetoButton", canvas, 940, 150, () => game.Magneto());
        ui.WikiButton = Button("WikiButton", canvas, 740, 150, game.ShowWiki);
        ui.ProgressButton = Button("ProgressButton", canvas, 540, 150, game.ProgressTap);
        // The progress button, its animation component and its images are all on one object, which
        // the controller holds directly.
        game.ProgressButton = ui.ProgressButton.gameObject;
        game.ProgressButton.AddComponent<ProgressAnim>();
        game.ProgressImage = Ui("ProgressImage", game.ProgressButton, 0, 0, typeof(Image)).GetComponent<Image>();
        game.ProgressAnim = Ui("ProgressAnimImage", game.ProgressButton, 0, 0, typeof(Image)).GetComponent<Image>();
        game.ProgressText = Label("ProgressText", game.ProgressButton, 0, -60);
        ui.MultiplierIcon = Button("MultiplierIcon", canvas, 1000, 1700, game.MultiTimerClick).gameObject;
        // The multiplier timer goes on the canvas itself and is linked to both the controller and
        // the canvas controller.
        var timer = game.MultiTimer = canvas.AddComponent<MultiplierTimer>();
        timer.GameController = game;
        timer.CanvasController = ui;
        game.RespawnButton = Button("RespawnButton", canvas, 1000, 1550, game.RespawnUniverse);
        Button("ComicsButton", canvas, 80, 1550, game.OnButtonComicsClick);
        game.SaleButton = Button("SaleButton", canvas, 80, 1400, game.OnSpecialOfferClick).gameObject;
        // The sale button and the magneto timer start hidden.
        game.SaleButton.SetActive(false);
        game.MagnetoTimer = Ui("MagnetoTimer", canvas, 80, 1300, typeof(Text));
        game.MagnetoTimer.SetActive(false);
        Button("ShareButton", canvas, 1000, 1400, () => share.Share(ShareText));
        // The world buttons sit in the row at y 1650, above the bottom buttons.
        BuildWorldButtons(game, ui, canvas);

        // The tutorial has its own Canvas. The hand and its blink image are nested under it, and
        // it starts inactive.
        var tutorial = Ui("Tutorial", canvas, 0, 0, typeof(Canvas));
        game.Tutorial = tutorial.AddComponent<TutorialController>();
        game.Tutorial.MainCamera = game.MainCamera;
        game.Tutorial.Hand = Ui("Hand", tutorial, 0, 0, typeof(Image)).transform;
        game.Tutorial.BlinkImage = Ui("Blink", game.Tutorial.Hand.gameObject, 0, 0, typeof(Image)).GetComponent<Image>();
        game.Tutor = tutorial;
        tutorial.SetActive(false);

        // Each popup built from here on goes through PopupRoot, so it starts hidden and is listed
        // in Popups.
        game.Popup = Popup("Popup", canvas, game);
        game.MagnetoPopup = Popup("MagnetoPopup", canvas, game);
        BuildNewCatPopup(game, canvas);
        BuildPopups(game, ui, canvas);
        BuildCatShop(game, ui, canvas);
        BuildUpgradeShop(game, ui, canvas);
        BuildPrefabs(game);
        // This step must come after BuildPopups, which creates the settings popup; before that,
        // ui.SettingsPopup is not set.
        ui.SettingsPopup.SoundsManager = sounds;
        var crystal = Node("BonusCrystall", scene, typeof(SpriteRenderer));
        game.BonusCrystall = crystal.AddComponent<BonusCrystallController>();
        // The bonus crystal's target is the crystal counter icon. The crystal is a scene object,
        // not a prefab, and it starts inactive.
        game.BonusCrystall.Target = crystalIcon.transform;
        crystal.SetActive(false);
    }

    private static void BuildWorldButtons(GameController game, UICanvasController ui, GameObject canvas)
    {
        // Half-transparent white and plain white are the two colours the canvas controller is
        // given for the world buttons.
        ui.AlphaColor = new Color(1, 1, 1, 0.5f);
        ui.NormalColor = Color.white;
        ui.LevelsButtons = new GameObject[WorldCount];
        // World 1 has no entry in these two arrays, so they hold WorldCount - 1 = 4 items. Index i
        // - 1 holds world i + 1.
        ui.LevelsButtonsImages = new Image[WorldCount - 1];
        ui.SkeletonButtons = new GameObject[WorldCount - 1];
        for (var i = 0; i < WorldCount; i++)
        {
            // The loop variable is copied because a C# for loop shares one variable across all
            // iterations. Without the copy, every button's lambda would see the final value, 5.
            var world = i;
            // Buttons are 200 pixels apart: World1 is at x 140 and World5 at x 940.
            var button = Button("World" + (i + 1), canvas, 140 + 200 * i, 1650, () => game.MoveToLevelButton(world)).gameObject;
            button.AddComponent<Animator>();
            Ui("New", button, 40, 40, typeof(Image)).SetActive(false);
            var fill = Ui("Fill", button, 0, 0, typeof(Image));
            var skeleton = Ui("Lock", button, 0, 0, typeof(SkeletonGraphic));
            var image = Ui("Image", button, 0, 0, typeof(Image));
            button.AddComponent<ButtonsController>().FillImage = fill.GetComponent<Image>();
            ui.LevelsButtons[i] = button;
            // For world 1, only the button itself is stored, not its lock or image.
            if (i == 0) continue;
            ui.LevelsButtonsImages[i - 1] = image.GetComponent<Image>();
            ui.SkeletonButtons[i - 1] = skeleton;
        }
        // The glow starts at World1's position.
        ui.LevelButtonGlow = Ui("LevelButtonGlow", canvas, 140, 1650, typeof(Image)).transform;
    }

    private static void BuildNewCatPopup(GameController game, GameObject canvas)
    {
        // The new-cat popup is both shown and stored on the controller. Its panel sits 116 pixels
        // above the centre.
        var popup = game.NewCatPopup = PopupRoot("NewCatPopup", canvas);
        var panel = Ui("NewCatPanel", popup, 0, 116);
        Label("NewCatTitle", panel, 0, 300).text = "New cat!";
        Ui("NewCatImage", panel, 0, 100, typeof(Image));
        Button("NewCatClose", panel, 0, -400, game.CloseUnlockedPopup);
        Label("NewCatName", panel, 0, -50);
        game.InfoText = Label("InfoText", panel, 0, -318.5f);
        game.NewCatPopupRegionButton = Ui("NewCatPopupRegionButton", panel, 0, -200, typeof(Button));
        Ui("RegionImage", game.NewCatPopupRegionButton, 0, 0, typeof(Image));
        // The region button and its image start hidden inside the panel.
        game.NewCatPopupRegionButton.SetActive(false);
    }

    private static void BuildPopups(GameController game, UICanvasController ui, GameObject canvas)
    {
        // Every popup root in this method gets a close button 400 pixels below its centre.
        var location = PopupRoot("LocationPopup", canvas);
        var locationController = location.AddComponent<PopupLocationController>();
        locationController.Game = game;
        locationController.LocationImage = Ui("LocationImage", location, 0, 100, typeof(Image)).GetComponent<Image>();
        locationController.NeedCatsText = Label("NeedCatsText", location, 0, -100);
        // The location sprites are named location1 to location5, one per world.
        locationController.LocationSprites = Enumerable.Range(1, WorldCount).Select(i => new Sprite { name = "location" + i }).ToArray();
        Button("LocationClose", location, 0, -400, game.CLoseLocationPopup);
        game.LocationPopup = location;

        var multiCoins = game.MultiCoinsPopup = PopupRoot("MultiCoinsPopup", canvas);
        Label("MultiCoinsText", Ui("MultiCoinsPanel", multiCoins, 0, 0), 0, 0);
        Button("MultiCoinsClose", multiCoins, 0, -400, game.OnCloseMultiCoinsPopup);

        var offer = game.OfferPopup = PopupRoot("OfferPopup", canvas);
        var offerScript = offer.AddComponent<OfferScript>();
        offerScript.CatImage = Ui("OfferCatImage", offer, 0, 100, typeof(Image)).GetComponent<Image>();
        offerScript.CatText = Label("OfferCatText", offer, 0, -50);
        Button("OfferBuy", offer, 0, -300, game.OnBuyOfferClick);
        Button("OfferClose", offer, 0, -400, offerScript.Close);

        var planet = game.PlanetPopup = PopupRoot("PlanetPopup", canvas);
        var planetPanel = Ui("PlanetPanel", planet, 0, 0);
        Label("PlanetTitle", planetPanel, 0, 300).text = "Progress";
        var bar = Ui("PlanetBar", planetPanel, 0, 0);
        Ui("PlanetBarBack", bar, 0, 0, typeof(Image));
        Ui("PlanetBarFill", bar, 0, 0, typeof(Image));
        Button("PlanetClose", planet, 0, -400, game.ProgressClose);

        var start = PopupRoot("StartPopup", canvas);
        game.StartPopup = start.AddComponent<StartPopupController>();
        Button("StartPopupClose", start, 0, -400, game.CloseStartPopup);

        // The crystal shop's reward ad is called with 0, and the upgrade shop's is called with 1.
        var crystalShop = ui.CrystalShopPopup = PopupRoot("CrystalShopPopup", canvas);
        var ads = crystalShop.AddComponent<UnityAdsReward>();
        ads.gamecontroller = game;
        Button("CrystalAd", crystalShop, 0, 0, () => ads.ShowRewardedAd(0));
        Button("CrystalShopClose", crystalShop, 0, -400, game.CloseCrystalShop);

        var settings = PopupRoot("SettingsPopup", canvas);
        ui.SettingsPopup = settings.AddComponent<SettingsController>();
        ui.SettingsPopup.GameController = game;
        Button("SoundToggle", settings, 0, 100, ui.SettingsPopup.ToggleSound);
        Button("MusicToggle", settings, 0, 0, ui.SettingsPopup.ToggleMusic);
        // The label and its ShowSliderValue are on one object.
        var sliderLabel = Ui("SliderLabel", settings, 0, -100, typeof(Text), typeof(ShowSliderValue)).GetComponent<ShowSliderValue>();
        // The slider passes each new float to the label's UpdateLabel.
        Ui("Slider", settings, 0, -200, typeof(Slider)).GetComponent<Slider>().onValueChanged.AddListener(sliderLabel.UpdateLabel);
        Button("SettingsClose", settings, 0, -400, ui.SettingsPopup.Close);

        var wiki = PopupRoot("Wiki", canvas);
        ui.Wiki = wiki.AddComponent<WikiController>();
        ui.Wiki.GameController = game;
        ui.Wiki.Container = Ui("WikiGrid", wiki, 0, 0).transform;
        // The wiki entry template is placed under the inactive Prefabs root, so it is never shown
        // itself. The host's look command skips anything under that root.
        ui.Wiki.EntryPrefab = Ui("WikiEntry", Prefabs.gameObject, 0, 0, typeof(Image));
        Label("WikiEntryName", ui.Wiki.EntryPrefab, 0, -60);
        Button("WikiClose", wiki, 0, -400, ui.Wiki.Close);
    }

    /// <summary>
    /// One ShopElem row a cat, in ShopElem's child order.
    /// </summary>
    private static void BuildCatShop(GameController game, UICanvasController ui, GameObject canvas)
    {
        var shop = PopupRoot("CatShopPopup", canvas);
        ui.CatShopPopup = shop.AddComponent<CatShopPopup>();
        ui.CatShopPopup.GameController = game;
        ui.CatShopPopup.Popup = game.Popup;
        // The rows go in a Grid under a ScrollRect that the controller holds for scrolling the
        // shop.
        var scroll = Ui("CatShopScroll", shop, 0, 0, typeof(ScrollRect));
        game.catShopScrollRect = scroll.GetComponent<ScrollRect>();
        var grid = ui.CatShopPopup.Grid = Ui("Grid", scroll, 0, 0);
        for (var i = 1; i <= CatCount; i++)
        {
            // Rows are 150 pixels apart, starting from 700 - 150 = 550 for cat 1 and ending at 700
            // - 3750 = -3050 for cat 25.
            var row = Ui("CatRow" + i, grid, 0, 700 - 150 * i, typeof(Image), typeof(ShopElem));
            var logo = Ui("Logo", row, -400, 0);
            Ui("LogoImage", logo, 0, 0, typeof(Image));
            Ui("Attention", logo, 40, 40, typeof(Image));
            Label("Title", row, -200, 30);
            Label("Produce", row, -200, -30);
            Label("Amount", row, 0, 0);
            // The buy buttons get null here, so Button adds no listener to them.
            Label("Price", Button("BuyCoins" + i, row, 150, 0, null).gameObject, 0, 0);
            Label("CrystalPrice", Button("BuyCrystals" + i, row, 300, 0, null).gameObject, 0, 0);
            Button("BuyAd" + i, row, 400, 0, null);
            Button("BuyFree" + i, row, 400, 0, null);
        }
        // The children of the first row are Logo, Title, Produce, Amount, BuyCoins1, BuyCrystals1
        // and so on. Child 5 is therefore cat 1's crystal button, so adding or reordering children
        // before it changes which object this picks.
        game.cat1crysButton = grid.transform.GetChild(0).GetChild(5).gameObject;
        // The cat shop's close button is 800 pixels below the popup's centre, lower than the other
        // popups' close buttons.
        game.closeCatShopButton = Button("CatShopClose", shop, 0, -800, game.CloseCatShop).gameObject;
    }

    /// <summary>
    /// The four upgrades with their price tables; the Magento one is also the game's magnet
    /// upgrade.
    /// </summary>
    private static void BuildUpgradeShop(GameController game, UICanvasController ui, GameObject canvas)
    {
        var shop = PopupRoot("UpgradeShopPopup", canvas);
        var popup = ui.UpgradeShopPopup = shop.AddComponent<UpgradeShopPopup>();
        popup.GameController = game;
        popup.CanvasController = ui;
        // Coin and crystal prices pair by index. For Crate time, index 4 costs 0 coins and 10
        // crystals. Money box and Magnet have empty crystal tables.
        popup.Upgrades = new[]
        {
            Upgrade(UpgradeInfo.Logic.CrateTime, "Crate time", new long[] { 500, 2000, 8000, 30000, 0 }, new long[] { 0, 0, 0, 0, 10 }),
            Upgrade(UpgradeInfo.Logic.MoneyBox, "Money box", new long[] { 1000, 5000, 25000, 100000 }, new long[0]),
            Upgrade(UpgradeInfo.Logic.CatInCrate, "Cat in crate", new long[] { 3000, 30000, 300000 }, new long[] { 0, 0, 0, 20 }),
            Upgrade(UpgradeInfo.Logic.Magento, "Magnet", new long[] { 1000, 10000, 100000, 1000000, 10000000 }, new long[0])
        };
        // This takes the entry at index 3, so the Magento entry must stay fourth in the array.
        Set(game, "magnetoUpgrade", popup.Upgrades[3]);
        // Four text slots per array, one per upgrade, to match the four entries above and the loop
        // below.
        popup.TitleTexts = new Text[4];
        popup.ProgressTexts = new Text[4];
        popup.PriceTexts = new Text[4];
        for (var i = 0; i < 4; i++)
        {
            // The index is copied so that each buy button's lambda keeps its own row number rather
            // than the shared loop variable.
            var index = i;
            // Upgrade rows are 200 pixels apart, from y 500 for Upgrade1 down to -100 for
            // Upgrade4.
            var row = Ui("Upgrade" + (i + 1), shop, 0, 500 - 200 * i);
            popup.TitleTexts[i] = Label("Title", row, -200, 30);
            popup.ProgressTexts[i] = Label("Progress", row, -200, -30);
            popup.PriceTexts[i] = Label("Price", Button("UpgradeBuy" + (i + 1), row, 300, 0, () => popup.Buy(index)).gameObject, 0, 0);
        }
        // This is a second UnityAdsReward, separate from the crystal shop's. It is also linked to
        // the upgrade popup.
        var ads = shop.AddComponent<UnityAdsReward>();
        ads.gamecontroller = game;
        ads.upgShopPopup = popup;
        Button("MultiplierAd", shop, 200, -300, () => ads.ShowRewardedAd(1));
        game.closeUpgradeShopButton = Button("UpgradeClose", shop, 0, -500, game.CloseUpgradeShop).gameObject;
    }

    private static UpgradeInfo Upgrade(UpgradeInfo.Logic type, string title, long[] coins, long[] crystals)
    {
        // Each upgrade is a new ScriptableObject instance made in code rather than loaded as an
        // asset.
        var info = ScriptableObject.CreateInstance<UpgradeInfo>();
        info.Type = type;
        info.Title = title;
        info.PriceInCoins = coins;
        info.PriceInCrystals = crystals;
        return info;
    }

    private static void BuildPrefabs(GameController game)
    {
        // All prefabs below are children of the inactive Prefabs root. Cats and crates are tagged
        // so they can be found by tag.
        var cat = Node("Cat", Prefabs, typeof(Cat));
        cat.tag = "cat";
        Node("Body", cat.transform, typeof(SpriteRenderer));
        Node("Outline", cat.transform, typeof(SpriteRenderer));
        var label = Node("Label", cat.transform, typeof(TextMesh), typeof(MeshRenderer), typeof(TextSortingLayer));
        // The label and the cat reference each other: the label's sorting component points to the
        // cat, and the cat's level label points to the label's TextMesh.
        label.GetComponent<TextSortingLayer>().CatObject = cat.GetComponent<Cat>();
        cat.GetComponent<Cat>().CatLevelLabel = label.GetComponent<TextMesh>();
        game.CatPrefab = cat;

        var crate = Node("Crate", Prefabs, typeof(Crate), typeof(BoxCollider2D));
        crate.tag = "crate";
        Node("CrateSpine", crate.transform, typeof(SkeletonAnimation), typeof(MeshRenderer));
        game.SpineCrate = crate;

        // The coin popup text is a UI object placed among the prefabs and handed to the fish
        // prefab.
        var coin = Ui("Coin", Prefabs.gameObject, 0, 0, typeof(Image));
        Label("CoinText", coin, 0, 0);
        var fish = Node("Fish", Prefabs, typeof(Fish), typeof(SkeletonAnimation));
        fish.GetComponent<Fish>().Coin = coin;
        Node("FishMesh", fish.transform, typeof(MeshRenderer));
        game.Fish = fish;

        var poof = Node("Poof", Prefabs, typeof(poof), typeof(SkeletonAnimation));
        var sparks = Node("Sparks", poof.transform, typeof(SparkCtrl));
        // The sparks parent gets three Spark children.
        for (var i = 0; i < 3; i++) Node("Spark", sparks.transform, typeof(Spark), typeof(SpriteRenderer));
        game.poof = poof;

        // The bubble cat and the wave are stored as their controller components, not as
        // GameObjects.
        game.BubbleCat = Node("BubbleCat", Prefabs, typeof(SpriteRenderer), typeof(BubbleCatController)).GetComponent<BubbleCatController>();
        game.wavePrefab = Node("Wave", Prefabs, typeof(SpriteRenderer), typeof(MagnetoWaveController)).GetComponent<MagnetoWaveController>();
    }

    /// <summary>
    /// Components are added once the object is in place, so under an inactive root none wakes.
    /// </summary>
    private static GameObject Node(string name, Transform parent, params Type[] components)
    {
        // Only RectTransform goes into the constructor, where it takes the place of the plain
        // Transform. Every other component is added after parenting. For example, Ui's
        // RectTransform plus Image becomes a constructor with RectTransform, then SetParent, then
        // AddComponent for Image.
        var go = new GameObject(name, components.Where(t => t == typeof(RectTransform)).ToArray());
        // Passing false keeps local values as they are, so the localPosition set later is relative
        // to the parent.
        go.transform.SetParent(parent, false);
        foreach (var type in components.Where(t => t != typeof(RectTransform))) go.AddComponent(type);
        return go;
    }

    /// <summary>
    /// A UI object at a pixel position in its parent.
    /// </summary>
    private static GameObject Ui(string name, GameObject parent, float x, float y, params Type[] components)
    {
        // RectTransform is always put first, so every UI object gets one even when no other
        // components are passed.
        var go = Node(name, parent.transform, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        // The position is local to the parent. For example, fishAmount at (80, 0) under coinIcon
        // at (100, 1850) ends up 80 pixels to the right of the icon.
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    private static Text Label(string name, GameObject parent, float x, float y)
    {
        return Ui(name, parent, x, y, typeof(Text)).GetComponent<Text>();
    }

    private static Button Button(string name, GameObject parent, float x, float y, UnityAction onClick)
    {
        var button = Ui(name, parent, x, y, typeof(Image), typeof(Button)).GetComponent<Button>();
        // Passing a null handler leaves the button with no listener.
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    private static GameObject PopupRoot(string name, GameObject canvas)
    {
        // Each popup root is a full-screen Image at the centre of the 1080 by 1920 screen, which
        // also serves as its background.
        var popup = Ui(name, canvas, 540, 960, typeof(Image));
        popup.SetActive(false);
        Popups.Add(popup);
        return popup;
    }

    private static PopupController Popup(string name, GameObject canvas, GameController game)
    {
        var root = PopupRoot(name, canvas);
        var popup = root.AddComponent<PopupController>();
        popup.GameController = game;
        popup.Background = root.GetComponent<Image>();
        // The panel and its children are named after the popup, so the generic Popup and
        // MagnetoPopup have distinct object names.
        var panel = Ui(name + "Panel", root, 0, 0);
        popup.Panel = (RectTransform)panel.transform;
        popup.Label = Label(name + "Label", panel, 0, 100);
        // Ok, on the left, calls OnClick; Cancel, 150 pixels to the right, calls Hide, and its
        // object is kept so the popup can use it.
        Button(name + "Ok", panel, -150, -200, popup.OnClick);
        popup.CancelButton = Button(name + "Cancel", panel, 150, -200, popup.Hide).gameObject;
        return popup;
    }

    private static AudioSource Audio(string name, SoundsManager manager, int seconds)
    {
        var source = Node(name, manager.transform, typeof(AudioSource)).GetComponent<AudioSource>();
        // The clip length is in samples: seconds times 44100 in one channel at 44100 Hz. The
        // music's 60 seconds is 2,646,000 samples.
        source.clip = AudioClip.Create(name, seconds * 44100, 1, 44100, false);
        return source;
    }

    /// <summary>
    /// Sets a private [SerializeField] field, as Unity's scene loading does.
    /// </summary>
    private static void Set(object target, string field, object value)
    {
        // GetField finds only instance fields that are not public. For a name it does not find, it
        // returns null, and SetValue then throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
