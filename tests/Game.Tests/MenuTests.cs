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
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class MenuTests : WorldTest
    {
        public MenuTests()
        {
            LocaleManager.SetLocale(AppLang.en);
            GameProgress.instance.Setup();
            SoundManager.Init();
            MainMenuManager.CurrentMode = MenuMode.INITIAL;
        }

        public override void Dispose()
        {
            PopupManager.CloseAll();
            Views.EndScene();
            base.Dispose();
        }

        /// <summary>
        /// The menu scene's objects that MainMenuManager reads while it wakes: the services it looks
        /// up, the MenuScreen with its buttons, and three worlds with markers L01..L20 for the level
        /// prefab Prefabs/MainMenu/level.
        /// </summary>
        private static MainMenuManager BuildMenu()
        {
            new GameObject("Gui").AddComponent<TextMeshScallerManager>();
            new GameObject("Input").AddComponent<InputManager>();
            new GameObject("TimeCounter").AddComponent<TimeCounter>();
            new GameObject("ResourceContainer").AddComponent<ResourceContainer>();
            new GameObject("Camera").AddComponent<CameraController>();
            var fader = new GameObject("Fader");
            fader.SetActive(false);
            fader.AddComponent<ModernUI>().fadeRenderer = Views.Child(fader.transform, "Fade").gameObject.AddComponent<MeshRenderer>();
            fader.SetActive(true);

            var level = new GameObject("level");
            level.SetActive(false);
            var item = level.AddComponent<LevelItem>();
            level.AddComponent<BoxCollider>();
            item.textMesh = Views.Text(level.transform, "Text");
            item.textMeshWhite = Views.Text(level.transform, "TextWhite");
            item.levelInfo = Views.Child(level.transform, "Info").gameObject;
            item.levelInfoWhite = Views.Child(level.transform, "InfoWhite").gameObject;
            item.stateModels = Enumerable.Range(0, 4).Select(i => Views.Child(level.transform, "State" + i).gameObject).ToArray();
            foreach (var model in item.stateModels)
                model.SetActive(false);
            Engine.RegisterPrefab("Prefabs/MainMenu/level", level);

            var screenGo = new GameObject("MenuScreen");
            screenGo.SetActive(false);
            var screen = screenGo.AddComponent<MenuScreen>();
            var t = screenGo.transform;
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
            Views.Button(screen.gemCounterGO.transform, "Add", screen.gemCounterGO, "OnAddButton");
            screen.tapText = Views.Button(t, "TapText").gameObject.AddComponent<TextMesh>();
            screen.downloadText = Views.Text(t, "DownloadText");
            screen.tapHand = Views.Child(t, "TapHand").gameObject;
            screen.tapHand.AddComponent<Animator>();
            screenGo.SetActive(true);

            var menuGo = new GameObject("MainMenu");
            menuGo.SetActive(false);
            var menu = menuGo.AddComponent<MainMenuManager>();
            menu.worldItems = Enumerable.Range(0, 3).Select(w =>
            {
                var world = new GameObject("World" + (w + 1)).AddComponent<WorldItem>();
                world.modelTransfom = Views.Child(world.transform, "Model");
                world.particles = new GameObject[0];
                for (var i = 1; i <= 20; i++)
                    Views.Child(world.transform, "L" + i.ToString("D2"));
                return world;
            }).ToArray();
            menu.WorldSounds = Enumerable.Range(0, 3).Select(w => new GameObject("Sounds" + w)).ToArray();
            menuGo.SetActive(true);
            return menu;
        }

        [Fact]
        public void StartUp_SelectsTheSavedWorld()
        {
            GameProgress.instance.SetCurrentLevel(1, 4);

            var menu = BuildMenu();

            Assert.Equal(1, menu.CurrentWorld);
        }

        [Fact]
        public void StartUp_ShowsLevelStatesFromTheSavedResults()
        {
            UserConfig.SaveLevelResult(0, 0, new LevelResult { levelState = LevelState.Completed, score = 350 });
            UserConfig.SaveLevelResult(0, 1, new LevelResult { levelState = LevelState.Skip, skip = true });
            GameProgress.instance.Setup();

            var menu = BuildMenu();
            var items = menu.worldItems[0].levelItems;

            Assert.True(items[0].stateModels[(int)LevelState.Completed].activeSelf);
            Assert.True(items[1].levelInfoWhite.activeSelf);
            Assert.True(items[2].stateModels[(int)LevelState.Opened].activeSelf);
            Assert.True(items[3].stateModels[(int)LevelState.Closed].activeSelf);
            Assert.Equal("3", items[2].textMesh.text);
        }

        [Fact]
        public void ResetCurrentWorld_ReadsTheSavedWorld()
        {
            var menu = BuildMenu();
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
            menu.OnResume();

            menu.worldItems[0].levelItems[2].OnTouchTaped(new iPhoneTouch(), new RaycastHit());

            Assert.Equal(1, LocalConfig.WorldNo);
            Assert.Equal(3, LocalConfig.LevelNo);
            Assert.True(Engine.StepUntil(() => Engine.LoadedLevels.Count > 0, 60));
            Assert.Equal(new[] { 1 }, Engine.LoadedLevels);
            Assert.Equal(new KeyValuePair<int, int>(0, 2), UserConfig.RestoreCurrentLevel());

            new GameObject("TimeLogger").AddComponent<GlobalTimeLogger>();
            Engine.Step();
            var loader = new GameObject("Loader");
            loader.SetActive(false);
            loader.AddComponent<SceneLoader>().LoadingText = Views.Text(loader.transform, "Loading");
            loader.SetActive(true);
            Engine.Step(3);

            Assert.Equal(new[] { 1, 3 }, Engine.LoadedLevels);
        }
    
        [Fact]
        public void Back_AtTheClosedBookQuits()
        {
            var menu = BuildMenu();
            menu.OnResume();

            Views.Back();

            Assert.True(Engine.QuitRequested);
        }

        private static string En(string key)
        {
            return Views.Locale("en", key);
        }

        private static T Find<T>() where T : Object
        {
            return Object.FindObjectOfType<T>();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GlobalMode_AWorldNotBoughtShowsItsOffer_ABoughtOneTheTapHand(bool bought)
        {
            GameProgress.instance.SetCurrentLevel(1, 0);
            if (bought)
                Seller.SetPurchased(Product.World2);
            MainMenuManager.CurrentMode = MenuMode.GLOBAL;
            var menu = BuildMenu();

            menu.OnResume();

            var screen = MenuScreen.instance;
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
            Views.GalleryView();
            var menu = BuildMenu();
            menu.OnResume();

            Views.Tap(MenuScreen.instance.galleryButton);

            Assert.False(menu.ControlsEnabled);
            Assert.Null(Find<Gallery>());
            Assert.True(Engine.StepUntil(() => Find<Gallery>() != null, 60));
            Assert.Equal(En("world_name1") + " " + En("world"), Find<Gallery>().Title.text);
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

            Assert.Equal("42", counter.GetComponent<GemCounter>().countText.text);

            Views.Tap(counter.transform.Find("Add").GetComponent<Eon.Gui.Button>());

            Assert.NotNull(Find<Purchase>());
            Assert.False(menu.ControlsEnabled);

            Views.Back();

            Assert.Null(Find<Purchase>());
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
            if (online)
                Engine.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
            Views.InfoView();
            var menu = BuildMenu();
            menu.OnResume();
            PSDKMgr.RequestedAds.Clear();

            Views.Tap(MenuScreen.instance.moreGamesButton);

            Assert.Equal(online ? new[] { PsdkLocation.Facebook.ToString() } : new string[0], PSDKMgr.RequestedAds);
            Assert.Equal(online, Find<Info>() == null);
        }

        [Fact]
        public void Settings_Restore_OkRestoresTheOwnedWorldAndShowsTheResult()
        {
            // As the launch does (EntryPoint): the store is set up before the menu.
            new GameObject("Events").AddComponent<UnityEventGeneration>();
            PurchaseManager.instance.Setup();
            UM_InAppPurchaseManager.StandInSetOwned(LocalConfig.Purchases.Ids[LocalConfig.Purchases.Id.World2]);
            Engine.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
            Views.SettingsPopups();
            Views.Popup<Waiting>((p, root) => p.Message = Views.Text(root, "Message"));
            var menu = BuildMenu();
            menu.OnResume();

            Views.Tap(MenuScreen.instance.settingsButton);
            Views.Tap(Find<Settings>(), "Restore");
            Views.Tap(Find<Confirm>(), "Ok");

            Assert.True(Engine.StepUntil(() => Find<Waiting>() != null, 60));
            // The store answers a frame after it is asked.
            Assert.True(Engine.StepUntil(() => Find<Waiting>() == null, 3));
            Assert.Equal(En("restore_success_title"), Find<Info>().Message.text);
            Assert.True(Seller.IsWorldPurchased(1));
        }
    }
}
