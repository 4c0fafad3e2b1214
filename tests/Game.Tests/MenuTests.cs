/*
 * Tests the main menu built in code. BuildMenu creates every scene object MainMenuManager reads on
 * wake, so each test sets saved progress, purchases and the static menu mode before calling it.
 * BookOpened, PageTurned and ReturnToDetail replay with SendMessage the events the scene's clips
 * would send, in the order the manager needs. Engine steps frames and queues touches. The asserts
 * read the menu's CurrentWorld and ControlsEnabled, MenuScreen's buttons, popups found through
 * Views, LocalConfig and UserConfig values, and reported GameAnalytics events.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.PSDK;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Popups.Common;
using Assets.Scripts.Gui.Common;
using Assets.Scripts.MainMenu;
using Assets.Scripts.MainMenu.Camera;
using Eon;
using UnityEngine;
using TabTale.Plugins.PSDK;
using GameAnalyticsSDK;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class MenuTests : WorldTest
    {
        /// <summary>
        /// Sets the English locale, loads progress and sounds, and resets static state that
        /// outlives a test. CurrentMode starts in INITIAL unless a test changes it, and the puzzle
        /// info flag is cleared so its popup does not appear in unrelated tests.
        /// </summary>
        public MenuTests()
        {
            LocaleManager.SetLocale(AppLang.en);
            GameProgress.instance.Setup();
            SoundManager.Init();
            MainMenuManager.CurrentMode = MenuMode.INITIAL;
            UserConfig.NeedToShowPuzzleCollectInfo = false;
        }

        public override void Dispose()
        {
            // Open popups are closed before the scene ends, and the base cleanup runs last.
            PopupManager.CloseAll();
            Views.EndScene();
            base.Dispose();
        }

        /// <summary>
        /// The menu scene's objects that MainMenuManager reads while it wakes: the services it looks
        /// up, the MenuScreen with its buttons, the camera with its spline (one dummy pair), the book
        /// and page clips, and three worlds with markers L01..L20 for the level prefab
        /// Prefabs/MainMenu/level.
        /// </summary>
        private static MainMenuManager BuildMenu()
        {
            // The service objects come first so they already exist when MainMenuManager wakes and
            // looks them up.
            new GameObject("Gui").AddComponent<TextMeshScallerManager>();
            new GameObject("Input").AddComponent<InputManager>();
            new GameObject("TimeCounter").AddComponent<TimeCounter>();
            new GameObject("ResourceContainer").AddComponent<ResourceContainer>();
            var services = new GameObject("Services");
            services.AddComponent<GameServices>();
            services.AddComponent<Assets.Scripts.Common.Achievements>();
            var camera = new GameObject("Camera").AddComponent<CameraController>();
            // Borders at ±1000 keep the camera clear of them unless a test moves them, as the drag
            // test does with the right and top borders.
            camera.cameraSetup = new CameraSetup { borderLeft = -1000f, borderRight = 1000f, borderBottom = -1000f, borderTop = 1000f };
            camera.gameObject.tag = "MainCamera";
            var splineGo = new GameObject("CameraSpline");
            // The spline object stays inactive while its mover and controller are wired and is
            // activated afterwards, so they wake with their fields set. The fader, level template,
            // screen and menu below follow the same pattern.
            splineGo.SetActive(false);
            var mover = splineGo.AddComponent<CameraSplineMover>();
            mover.cam = camera.gameObject.AddComponent<UnityEngine.Camera>();
            // There is one spline, whose position and rotation dummies have proxies that answer a
            // Go clip.
            mover.splines = new[] { new SplineAnim { positionDummy = Views.Proxy(splineGo.transform, "Position", "Go"), rotationDummy = Views.Proxy(splineGo.transform, "Rotation", "Go") } };
            var camera2 = splineGo.AddComponent<CameraController2>();
            camera2.cameraMover = mover;
            splineGo.SetActive(true);
            var fader = new GameObject("Fader");
            // The fader gets its fade renderer before it wakes; ReturnToDetail later reaches it
            // through ModernUI.instance.
            fader.SetActive(false);
            fader.AddComponent<ModernUI>().fadeRenderer = Views.Child(fader.transform, "Fade").gameObject.AddComponent<MeshRenderer>();
            fader.SetActive(true);

            var level = new GameObject("level");
            // The level template stays inactive once registered; the menu makes one item from it
            // per marker.
            level.SetActive(false);
            var item = level.AddComponent<LevelItem>();
            level.AddComponent<BoxCollider>();
            item.textMesh = Views.Text(level.transform, "Text");
            item.textMeshWhite = Views.Text(level.transform, "TextWhite");
            item.levelInfo = Views.Child(level.transform, "Info").gameObject;
            item.levelInfoWhite = Views.Child(level.transform, "InfoWhite").gameObject;
            // Four state models are indexed by LevelState value and all start hidden, so a test
            // sees which one the menu turns on, such as stateModels[(int)LevelState.Completed].
            item.stateModels = Enumerable.Range(0, 4).Select(i => Views.Child(level.transform, "State" + i).gameObject).ToArray();
            foreach (var model in item.stateModels)
                model.SetActive(false);
            Engine.RegisterPrefab("Prefabs/MainMenu/level", level);

            var screenGo = new GameObject("MenuScreen");
            screenGo.SetActive(false);
            var screen = screenGo.AddComponent<MenuScreen>();
            var t = screenGo.transform;
            // Each button is bound by name to MenuScreen's handler, so Views.Tap calls the same
            // method a press would.
            screen.prevButton = Views.Button(t, "Prev", screenGo, "OnPrev");
            screen.nextButton = Views.Button(t, "Next", screenGo, "OnNext");
            screen.backButton = Views.Button(t, "Back", screenGo, "OnBack");
            screen.galleryButton = Views.Button(t, "Gallery", screenGo, "OnGallery");
            screen.downloadButton = Views.Button(t, "Download", screenGo, "OnDownloadWorld");
            screen.playButton = Views.Button(t, "Play", screenGo, "OnPlayGame");
            screen.settingsButton = Views.Button(t, "Settings", screenGo, "OnSettings");
            screen.moreGamesButton = Views.Button(t, "MoreGames", screenGo, "OnMoreGames");
            screen.PurchItems = Views.Child(t, "PurchItems").gameObject;
            screen.gemCounterGO = Views.Child(t, "GemCounter").gameObject;
            var counter = screen.gemCounterGO.AddComponent<GemCounter>();
            counter.countText = Views.Text(screen.gemCounterGO.transform, "Count");
            // The gem counter's Add button calls GemCounter's OnAddButton, which opens the shop in
            // the gem counter test.
            Views.Button(screen.gemCounterGO.transform, "Add", screen.gemCounterGO, "OnAddButton");
            // The TapText button's object also carries the TextMesh the screen writes its tap text
            // to.
            screen.tapText = Views.Button(t, "TapText").gameObject.AddComponent<TextMesh>();
            screen.downloadText = Views.Text(t, "DownloadText");
            screen.tapHand = Views.Child(t, "TapHand").gameObject;
            screen.tapHand.AddComponent<Animator>();
            screenGo.SetActive(true);

            var menuGo = new GameObject("MainMenu");
            // MainMenuManager wakes only at the SetActive(true) at the end, once the cameras,
            // clips, worlds and sounds are assigned.
            menuGo.SetActive(false);
            var menu = menuGo.AddComponent<MainMenuManager>();
            menu.camController = camera;
            menu.camController2 = camera2;
            menu.bookAnim = Views.Proxy(menuGo.transform, "Book", "Open");
            menu.pagesAnim = Views.Proxy(menuGo.transform, "Pages", "Open", "OpenQuick");
            // Three worlds each get a model, no particles, and an Anim proxy for open, close,
            // quick-open and idle clips. They also get markers L01 to L20, where D2 pads the
            // number, so 5 gives L05.
            menu.worldItems = Enumerable.Range(0, 3).Select(w =>
            {
                var world = new GameObject("World" + (w + 1)).AddComponent<WorldItem>();
                world.modelTransfom = Views.Child(world.transform, "Model");
                world.particles = new GameObject[0];
                world.animProxy = Views.Proxy(world.transform, "Anim", "Open", "Close", "OpenQuick", "Idle");
                for (var i = 1; i <= 20; i++)
                    Views.Child(world.transform, "L" + i.ToString("D2"));
                return world;
            }).ToArray();
            // One sound holder per world; ReturnToDetail hands them to Sound3DController.
            menu.WorldSounds = Enumerable.Range(0, 3).Select(w => new GameObject("Sounds" + w)).ToArray();
            menuGo.SetActive(true);
            return menu;
        }

        [Fact]
        public void StartUp_SelectsTheSavedWorld()
        {
            // World index 1, level index 4 is saved before the build, and the menu reads it on
            // wake.
            GameProgress.instance.SetCurrentLevel(1, 4);

            var menu = BuildMenu();

            Assert.Equal(1, menu.CurrentWorld);
        }

        [Fact]
        public void StartUp_ShowsLevelStatesFromTheSavedResults()
        {
            // In world 0, level 0 is completed and level 1 skipped; Setup reloads progress so the
            // menu sees both.
            UserConfig.SaveLevelResult(0, 0, new LevelResult { levelState = LevelState.Completed, score = 350 });
            UserConfig.SaveLevelResult(0, 1, new LevelResult { levelState = LevelState.Skip, skip = true });
            GameProgress.instance.Setup();

            var menu = BuildMenu();
            var items = menu.worldItems[0].levelItems;

            Assert.True(items[0].stateModels[(int)LevelState.Completed].activeSelf);
            // The skipped level shows its white info object.
            Assert.True(items[1].levelInfoWhite.activeSelf);
            // Level 2 opens after the two before it, and level 3 stays closed. Its text is its
            // one-based number, "3".
            Assert.True(items[2].stateModels[(int)LevelState.Opened].activeSelf);
            Assert.True(items[3].stateModels[(int)LevelState.Closed].activeSelf);
            Assert.Equal("3", items[2].textMesh.text);
        }

        [Fact]
        public void ResetCurrentWorld_ReadsTheSavedWorld()
        {
            var menu = BuildMenu();
            // The world is saved after the build, so CurrentWorld changes only once
            // ResetCurrentWorld reads it again.
            UserConfig.SaveCurrentLevel(new KeyValuePair<int, int>(2, 0));

            menu.ResetCurrentWorld();

            Assert.Equal(2, menu.CurrentWorld);
        }
    
        [Fact]
        public void TappingALevel_FadesSavesTheLevelAndLoadsItThroughTheLoaderScene()
        {
            UserConfig.SaveLevelResult(0, 0, new LevelResult { levelState = LevelState.Completed, score = 350 });
            UserConfig.SaveLevelResult(0, 1, new LevelResult { levelState = LevelState.Completed, score = 350 });
            GameProgress.instance.Setup();
            var menu = BuildMenu();
            // OnResume is called, as when the menu comes back, before any input is sent.
            menu.OnResume();

            // The tap goes to item 2, the first opened level, with an empty touch and hit.
            menu.worldItems[0].levelItems[2].OnTouchTaped(new iPhoneTouch(), new RaycastHit());

            // LocalConfig holds one-based numbers, world 1 and level 3, while UserConfig saves the
            // zero-based pair (0, 2).
            Assert.Equal(1, LocalConfig.WorldNo);
            Assert.Equal(3, LocalConfig.LevelNo);
            // Within 60 frames the fade ends and scene 1, the loader scene, is requested.
            Assert.True(Engine.StepUntil(() => Engine.LoadedLevels.Count > 0, 60));
            Assert.Equal(new[] { 1 }, Engine.LoadedLevels);
            Assert.Equal(new KeyValuePair<int, int>(0, 2), UserConfig.RestoreCurrentLevel());

            // The loader scene's objects are built by hand: a time logger, then a frame later an
            // inactive SceneLoader that gets its loading text before it wakes.
            new GameObject("TimeLogger").AddComponent<GlobalTimeLogger>();
            Engine.Step();
            var loader = new GameObject("Loader");
            loader.SetActive(false);
            loader.AddComponent<SceneLoader>().LoadingText = Views.Text(loader.transform, "Loading");
            loader.SetActive(true);
            // Within three frames the loader requests scene 3 after scene 1.
            Engine.Step(3);

            Assert.Equal(new[] { 1, 3 }, Engine.LoadedLevels);
        }
    
        [Fact]
        public void Back_AtTheClosedBookQuits()
        {
            var menu = BuildMenu();
            menu.OnResume();

            // Back with the book closed in INITIAL mode asks the engine to quit.
            Views.Back();

            Assert.True(Engine.QuitRequested);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GlobalMode_AWorldNotBoughtShowsItsOffer_ABoughtOneTheTapHand(bool bought)
        {
            // World index 1 is selected in GLOBAL mode; Product.World2 is the purchase for that
            // world.
            GameProgress.instance.SetCurrentLevel(1, 0);
            if (bought)
                Seller.SetPurchased(Product.World2);
            MainMenuManager.CurrentMode = MenuMode.GLOBAL;
            var menu = BuildMenu();

            menu.OnResume();

            var screen = MenuScreen.instance;
            // When the world is not bought, its offer shows and back, gallery and tap hand are
            // hidden; when it is bought, it is the reverse. The download button stays hidden
            // either way.
            Assert.Equal(!bought, screen.PurchItems.activeSelf);
            Assert.Equal(bought, screen.backButton.gameObject.activeSelf);
            Assert.Equal(bought, screen.galleryButton.gameObject.activeSelf);
            Assert.Equal(bought, screen.tapHand.activeSelf);
            Assert.False(screen.downloadButton.gameObject.activeSelf);
        }

        [Fact]
        public void Gallery_FadesThenOpensTheGalleryOfTheCurrentWorld()
        {
            GameProgress.instance.SetCurrentLevel(0, 5);
            MainMenuManager.CurrentMode = MenuMode.GLOBAL;
            // The gallery view is registered before the build so the tap can open the popup.
            Views.GalleryView();
            var menu = BuildMenu();
            menu.OnResume();

            Views.Tap(MenuScreen.instance.galleryButton);

            // Right after the tap the controls are off and no gallery exists yet; it opens only
            // after the fade, within 60 frames.
            Assert.False(menu.ControlsEnabled);
            Assert.Null(Views.Find<Gallery>());
            Assert.True(Engine.StepUntil(() => Views.Find<Gallery>() != null, 60));
            // The title for world 0 is the English world_name1 text, a space, then the world text.
            Assert.Equal(Views.En("world_name1") + " " + Views.En("world"), Views.Find<Gallery>().Title.text);
        }

        [Fact]
        public void GemCounter_ShowsTheGems_PlusOpensTheShop_ClosingItGivesBackTheControls()
        {
            UserConfig.SetGems(42);
            MainMenuManager.CurrentMode = MenuMode.GLOBAL;
            Views.PurchaseView();
            var menu = BuildMenu();
            menu.OnResume();
            var counter = MenuScreen.instance.gemCounterGO;

            // The counter shows the 42 gems set before the build.
            Assert.Equal("42", counter.GetComponent<GemCounter>().countText.text);

            Views.Tap(counter.transform.Find("Add").GetComponent<Eon.Gui.Button>());

            Assert.NotNull(Views.Find<Purchase>());
            // The shop takes the controls; Back closes it and gives them back.
            Assert.False(menu.ControlsEnabled);

            Views.Back();

            Assert.Null(Views.Find<Purchase>());
            Assert.True(menu.ControlsEnabled);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MoreGames_OpensTheAppShelf_OnlyOnline(bool online)
        {
            // The launch starts the PSDK; its More Games location (Facebook) reports that it has loaded.
            PsdkServices.Init();
            PSDKMgr.StandInSetAdReady(true, false);
            // Reachability is set only in the online case, and the engine's default is what this
            // test treats as offline.
            if (online)
                Engine.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
            Views.InfoView();
            var menu = BuildMenu();
            menu.OnResume();
            // Requests made while the menu starts are cleared, so only the tap's request is
            // counted.
            PSDKMgr.RequestedAds.Clear();

            Views.Tap(MenuScreen.instance.moreGamesButton);

            // Online, exactly one request goes to the More Games location and no Info popup
            // appears. Offline, nothing is requested and the Info popup opens instead.
            Assert.Equal(online ? new[] { PsdkLocation.Facebook.ToString() } : new string[0], PSDKMgr.RequestedAds);
            Assert.Equal(online, Views.Find<Info>() == null);
        }

        [Fact]
        public void Settings_Restore_OkRestoresTheOwnedWorldAndShowsTheResult()
        {
            // As the launch does (EntryPoint): the store is set up before the menu.
            new GameObject("Events").AddComponent<UnityEventGeneration>();
            // The store is set up once the event object exists, and World2's store id is marked
            // owned, so the restore finds it.
            PurchaseManager.instance.Setup();
            UM_InAppPurchaseManager.StandInSetOwned(LocalConfig.Purchases.Ids[LocalConfig.Purchases.Id.World2]);
            Engine.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
            // The settings, confirm, waiting and info views are registered before the taps that
            // open them.
            Views.SettingsPopups();
            Views.WaitingView();
            var menu = BuildMenu();
            menu.OnResume();

            Views.Tap(MenuScreen.instance.settingsButton);
            Views.Tap(Views.Find<Settings>(), "Restore");
            // Restore asks for confirmation, and Ok starts the restore.
            Views.Tap(Views.Find<Confirm>(), "Ok");

            // The waiting popup must appear within 60 frames.
            Assert.True(Engine.StepUntil(() => Views.Find<Waiting>() != null, 60));
            // The store answers a frame after it is asked.
            Assert.True(Engine.StepUntil(() => Views.Find<Waiting>() == null, 3));
            Assert.Equal(Views.En("restore_success_title"), Views.Find<Info>().Message.text);
            // Owning World2 makes world index 1 count as bought.
            Assert.True(Seller.IsWorldPurchased(1));
        }

        /// <summary>
        /// Back from a level into the menu's detail view: the screen is still faded when the world's
        /// page has opened and its clip's end event (OnWorldOpenEnd) reaches the menu.
        /// </summary>
        private static void ReturnToDetail(MainMenuManager menu)
        {
            // The 3D sound controller is built inactive and gets the world sound holders before it
            // wakes.
            var sounds = new GameObject("Sound3D");
            sounds.SetActive(false);
            sounds.AddComponent<Sound3DController>().rootWorldSoundGameObjects = menu.WorldSounds;
            sounds.SetActive(true);
            ModernUI.instance.SetFaded(true);
            // DontRequireReceiver lets the message go out without an error if no component handles
            // it.
            menu.gameObject.SendMessage("OnWorldOpenEnd", SendMessageOptions.DontRequireReceiver);
        }

        [Fact]
        public void AfterAWorldsLastLevel_TheMenuShowsWorldComplete_ShareSharesTheWorldAndIsReported()
        {
            // Level index 19 is the last of world 0's twenty, so completing it with 350 completes
            // the world.
            GameProgress.instance.SetCurrentLevel(0, 19);
            GameProgress.instance.CompleteCurrentLevel(350);
            MainMenuManager.CurrentMode = MenuMode.DETAIL;
            // The WorldComplete popup gets its texts, an image, one material and one share texture
            // per world, and a Share button bound to its Share method.
            Views.Popup<WorldComplete>((p, root) =>
            {
                p.TextMesh = Views.Text(root, "Text");
                p.ShareTextMesh = Views.Text(root, "ShareText");
                p.Image = Views.Child(root, "Image").gameObject.AddComponent<MeshRenderer>();
                p.ImageMaterials = Enumerable.Range(1, 3).Select(w => Resources.Load<Material>("World" + w)).ToArray();
                p.ShareImages = Enumerable.Range(1, 3).Select(w => Resources.Load<Texture2D>("World" + w)).ToArray();
                Views.Button(root, "Share", p.gameObject, "Share");
            });
            var menu = BuildMenu();

            ReturnToDetail(menu);

            // The popup must open within 120 frames of the page opening.
            Assert.True(Engine.StepUntil(() => Views.Find<WorldComplete>() != null, 120));
            var popup = Views.Find<WorldComplete>();
            Assert.Equal(Views.En("world1_congratulations"), popup.TextMesh.text);
            // World 0's message and its first material are used.
            Assert.Same(popup.ImageMaterials[0], popup.Image.material);
            // Showing the popup clears the saved level-award flag.
            Assert.False(UserConfig.RestoreLevelAwardNeedToShow(out _, out _));

            Views.Tap(popup, "Share");

            // There is exactly one share. It carries the awards title, world 1's post text
            // followed by a line break and the game's address, and world 0's share image.
            Assert.Equal((Views.En("awards_fb_title"), Views.En("Facebook.World1Post") + "\nhttp://www.game.example", popup.ShareImages[0]),
                Assert.Single(UM_ShareUtility.SharedMedia));
            var world = Assets.Scripts.Common.Analytics.Utils.GetWorldName(0);
            // Only Sharing events are compared, in order: Complete when the popup shows, then
            // Share after the tap.
            Assert.Equal(new[] { "Sharing:WorldCompleted:" + world + ":Complete", "Sharing:WorldCompleted:" + world + ":Share" },
                GameAnalytics.DesignEvents.Select(e => e.eventName).Where(e => e.StartsWith("Sharing")));
        }

        [Fact]
        public void BackFromALevelWithAPuzzleCollected_TheMenuShowsThePuzzleInfoOnce()
        {
            // The flag is set again after the constructor cleared it, and before the build.
            UserConfig.NeedToShowPuzzleCollectInfo = true;
            MainMenuManager.CurrentMode = MenuMode.DETAIL;
            Views.Popup<InfoWithPicture>((p, root) => p.Message = Views.Text(root, "Message"));
            var menu = BuildMenu();

            ReturnToDetail(menu);

            Assert.True(Engine.StepUntil(() => Views.Find<InfoWithPicture>() != null, 120));
            Assert.Equal(Views.En("rainbow_popup"), Views.Find<InfoWithPicture>().Message.text);
            // The flag is cleared once the popup shows, so it appears only once.
            Assert.False(UserConfig.NeedToShowPuzzleCollectInfo);
        }


        /// <summary>
        /// The messages that the scene's clips send (clip data, not in the repository) once the
        /// book has opened: the book clip calls CallWorldAnim (which opens the world's page in global
        /// mode; in the initial mode it waits for no action and so does nothing), the camera spline
        /// ends (Complete) and the page's clip ends (OnWorldOpenEnd). CallWorldAnim has to come before
        /// OnWorldOpenEnd, which ends the action.
        /// </summary>
        private static void BookOpened(MainMenuManager menu)
        {
            // RequireReceiver reports an error when no component has the method, unlike
            // ReturnToDetail's message.
            menu.gameObject.SendMessage("CallWorldAnim", SendMessageOptions.RequireReceiver);
            // Complete is sent to the camera spline's object, where the mover lives, not to the
            // menu.
            menu.camController2.cameraMover.gameObject.SendMessage("Complete", SendMessageOptions.RequireReceiver);
            menu.gameObject.SendMessage("OnWorldOpenEnd", SendMessageOptions.RequireReceiver);
        }

        /// <summary>
        /// A page turn's clip messages: the old page's clip ends (OnWorldCloseEnd hides it), the next
        /// page's clip is started (CallWorldAnim, which reads the direction while CurrentWorld is still
        /// the old one) and ends (OnWorldOpenEnd, which moves CurrentWorld).
        /// </summary>
        private static void PageTurned(MainMenuManager menu)
        {
            menu.gameObject.SendMessage("OnWorldCloseEnd", SendMessageOptions.RequireReceiver);
            menu.gameObject.SendMessage("CallWorldAnim", SendMessageOptions.RequireReceiver);
            menu.gameObject.SendMessage("OnWorldOpenEnd", SendMessageOptions.RequireReceiver);
        }

        /// <summary>The menu back from a level in global mode: it opens the book at its start.</summary>
        private static MainMenuManager OpenedInGlobalMode()
        {
            // GLOBAL is set before the build because the mode is read on wake. The menu then
            // starts opening the book itself and takes the controls within 10 frames.
            MainMenuManager.CurrentMode = MenuMode.GLOBAL;
            var menu = BuildMenu();
            Assert.True(Engine.StepUntil(() => !menu.ControlsEnabled, 10));
            BookOpened(menu);
            return menu;
        }

        /// <summary>A navigation button is switched by its model (Button_OFF), its object stays active.</summary>
        private static bool ModelShown(Component button)
        {
            return button.transform.Find("Button_OFF").gameObject.activeSelf;
        }

        [Fact]
        public void Play_OpensTheBook_NextAndPrevTurnTheWorlds_BackClosesIt()
        {
            // World2 is bought so the next page is an open world rather than its offer.
            Seller.SetPurchased(Product.World2);
            var menu = BuildMenu();
            var screen = MenuScreen.instance;
            var models = menu.worldItems.Select(w => w.modelTransfom.gameObject).ToArray();
            // The menu starts with its controls off and gives them back within 120 frames.
            Assert.True(Engine.StepUntil(() => menu.ControlsEnabled, 120));

            Views.Tap(screen.playButton);

            Assert.False(menu.ControlsEnabled);
            // The play tap took the controls, and they come back only after the book-opened
            // messages.
            BookOpened(menu);
            Assert.Equal(MenuMode.GLOBAL, MainMenuManager.CurrentMode);
            Assert.True(menu.ControlsEnabled);
            Assert.Equal(CameraController.State.ZoomOut, menu.camController.CurrentState);
            Assert.False(screen.playButton.gameObject.activeSelf);
            Assert.True(screen.backButton.gameObject.activeSelf);
            // At world 0 only Next shows its model.
            Assert.True(ModelShown(screen.nextButton));
            Assert.False(ModelShown(screen.prevButton));

            Views.Tap(screen.nextButton);

            // The tap only starts the turn; CurrentWorld stays 0 until PageTurned's
            // OnWorldOpenEnd.
            Assert.False(menu.ControlsEnabled);
            Assert.Equal(0, menu.CurrentWorld);
            PageTurned(menu);
            Assert.Equal(1, menu.CurrentWorld);
            Assert.True(models[1].activeSelf);
            Assert.True(ModelShown(screen.prevButton));

            Views.Tap(screen.prevButton);
            PageTurned(menu);

            Assert.Equal(0, menu.CurrentWorld);
            // Back at world 0 only its model shows, since OnWorldCloseEnd hid world 1's.
            Assert.Equal(new[] { true, false, false }, models.Select(m => m.activeSelf));

            Views.Tap(screen.backButton);

            Assert.False(menu.ControlsEnabled);
            // The page's reversed clip ends (hiding it) and starts the book's and the spline's
            // reversed clips; the spline's end sets the initial mode.
            menu.gameObject.SendMessage("OnWorldCloseEnd", SendMessageOptions.RequireReceiver);
            menu.gameObject.SendMessage("CallWorldAnim", SendMessageOptions.RequireReceiver);
            menu.camController2.cameraMover.gameObject.SendMessage("Complete", SendMessageOptions.RequireReceiver);
            // The spline's end returns the mode to INITIAL and gives back the controls.
            Assert.Equal(MenuMode.INITIAL, MainMenuManager.CurrentMode);
            Assert.True(menu.ControlsEnabled);
            // World 0's model is hidden and the play button is back.
            Assert.False(models[0].activeSelf);
            Assert.True(screen.playButton.gameObject.activeSelf);
            Assert.False(screen.backButton.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(2, true)]
        public void AtAnEndOfTheWorlds_ThatWaysButtonIsOff_AndTheMenuStays(int world, bool next)
        {
            // With three worlds, world 0 has no previous one and world 2 no next one.
            GameProgress.instance.SetCurrentLevel(world, 0);
            var menu = OpenedInGlobalMode();
            var screen = MenuScreen.instance;

            Assert.False(ModelShown(next ? screen.nextButton : screen.prevButton));
            // That button's icon is hidden as well.
            Assert.False((next ? screen.nextButton : screen.prevButton).transform.Find("Button_icon").gameObject.activeSelf);
            Assert.True(ModelShown(next ? screen.prevButton : screen.nextButton));

            // The handler is called directly; at the end it must neither take the controls nor
            // move the world.
            if (next)
                menu.OnNext();
            else
                menu.OnPrev();

            Assert.True(menu.ControlsEnabled);
            Assert.Equal(world, menu.CurrentWorld);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NextIntoAWorld_NotBoughtIsShownWithItsOffer_AndTheWorldsShopIsReported(bool bought)
        {
            // When World2 is not bought, turning to world 1 shows its offer and reports a
            // WorldsShop store opening for world 1.
            if (bought)
                Seller.SetPurchased(Product.World2);
            var menu = OpenedInGlobalMode();
            var screen = MenuScreen.instance;

            Views.Tap(screen.nextButton);
            PageTurned(menu);

            Assert.Equal(1, menu.CurrentWorld);
            Assert.Equal(!bought, screen.PurchItems.activeSelf);
            Assert.Equal(bought, screen.backButton.gameObject.activeSelf);
            // Any event whose name starts with the world-1 WorldsShop prefix counts.
            Assert.Equal(!bought, GameAnalytics.DesignEvents.Any(e => e.eventName.StartsWith("Monetization:StoreOpened:WorldsShop:1:")));
        }

        /// <summary>
        /// In the detail view the finger drags the camera (by drag, then by last) past the view's
        /// right or top border, set that far from where it stands, and lets go. Let go slowly, the
        /// camera is pulled back inside; flicked back in and across the other border, it stops on
        /// that border. The controls come back once it is inside.
        /// </summary>
        [Theory]
        [InlineData(-30f, 0f, -0.3f, 0f, 20f, 1000f)]
        [InlineData(0f, -30f, 0f, -0.3f, 1000f, 20f)]
        [InlineData(-30f, 0f, 30f, -30f, 20f, 40f)]
        [InlineData(0f, -30f, -30f, 30f, 40f, 20f)]
        public void ADetailDragPastTheBorder_EndsInside_ThenTheControlsComeBack(float dragX, float dragY, float lastX, float lastY, float right, float top)
        {
            // DETAIL is set before the build. After 5 frames, the spline's end and the return to
            // detail give back the controls.
            MainMenuManager.CurrentMode = MenuMode.DETAIL;
            var menu = BuildMenu();
            Engine.Step(5);
            // The book's spline clip ends before the page's.
            menu.camController2.cameraMover.gameObject.SendMessage("Complete", SendMessageOptions.RequireReceiver);
            ReturnToDetail(menu);
            Assert.True(Engine.StepUntil(() => menu.ControlsEnabled, 120));
            var camera = menu.camController.transform;
            // Input reads touches through the menu camera, for both its cameras.
            InputManager.instance.cam = InputManager.instance.guiCam = camera.GetComponent<UnityEngine.Camera>();
            var setup = menu.camController.cameraSetup;
            // The borders are set relative to the camera. A value of 20 puts the border 20 units
            // past where the camera stands, and 1000 puts it out of reach.
            setup.borderRight = camera.position.x + right;
            setup.borderTop = camera.position.y + top;
            setup.zPosZoomed = camera.position.z;

            var drag = new Vector2(dragX, dragY);
            // The finger starts at 640, 360.
            var finger = new Vector2(640f, 360f);
            Engine.AddTouch(new Touch { position = finger, phase = TouchPhase.Began });
            Engine.Step();
            // The moves are five drags at once, then eight single drags, then the last move. With
            // drag (-30, 0), x changes by -150, then -240 more, -390 in all, before the last move.
            foreach (var move in new[] { 5f * drag }.Concat(Enumerable.Repeat(drag, 8)).Concat(new[] { new Vector2(lastX, lastY) }))
            {
                finger += move;
                Engine.AddTouch(new Touch { position = finger, deltaPosition = move, phase = TouchPhase.Moved });
                Engine.Step();
            }
            // The finger lifts where the last move left it.
            Engine.AddTouch(new Touch { position = finger, phase = TouchPhase.Ended });
            Engine.Step();

            // Right after the release the controls are off while the camera settles, and they
            // return within 120 frames.
            Assert.False(menu.ControlsEnabled);
            Assert.True(Engine.StepUntil(() => menu.ControlsEnabled, 120));
            // A margin of 0.001 on the right and top borders allows for float error when the
            // camera stops on a border.
            Assert.InRange(camera.position.x, setup.borderLeft, setup.borderRight + 0.001f);
            Assert.InRange(camera.position.y, setup.borderBottom, setup.borderTop + 0.001f);
        }
    }
}
