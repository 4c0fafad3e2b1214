/*
 * Drives the main menu, which moves between an initial closed-book view, a global view of one
 * world and a detail view of that world's levels. It turns touches and GUI buttons into camera
 * zooms, world switches, popups and level loads. Awake runs StartScene to configure the world
 * items and restore the saved world; Start then enables every world model for a frame before
 * either fading in or reopening the book. Most transitions call BlockControls with a MenuAction,
 * start a camera move or clip, and finish in a callback that calls ApplyMode or UnblockControls.
 * The animation callbacks read _currentAction and _nextWorld to choose which clips to play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Analytics.Events;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.PSDK;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Popups.Common;
using Assets.Scripts.MainMenu.Camera;
using Assets.Scripts.Managers;
using Eon;
using UnityEngine;

namespace Assets.Scripts.MainMenu
{
    /// <summary>
    /// Public fields are serialized, so they can be set in the Unity inspector; StartCoroutine and
    /// Invoke below come from the MonoBehaviour base.
    /// </summary>
    public class MainMenuManager : Singleton<MainMenuManager>
    {
        /// <summary>
        /// Indexed by zero-based world number, and each item receives its index through Configure
        /// in StartScene. OnNext and ShowWorldOpenedPopup assume at most three worlds.
        /// </summary>
        public WorldItem[] worldItems;
		public CameraController camController;
		public CameraController2 camController2;
		public AnimationProxy bookAnim;
        public AnimationProxy pagesAnim;
		/// <summary>
		/// One object per world, indexed like worldItems. Enable3DSound leaves at most the current
		/// world's entry active.
		/// </summary>
		public GameObject[] WorldSounds;

		/// <summary>
		/// This field is static, so the mode survives a reload of this scene. Returning from a
		/// level in DETAIL or GLOBAL makes WaitingForPrecache reopen the book instead of running
		/// the initial fade.
		/// </summary>
		private static MenuMode _curMode = MenuMode.INITIAL;
		/// <summary>
		/// False until InitialLaunch or UnblockControls runs. Most button and touch handlers check
		/// it, but OnNext, OnPrev, OnDownload, OnOpenAllLevel, OnResume and StartGame do not.
		/// </summary>
		public bool ControlsEnabled { get; private set; }
		
        public static MenuMode CurrentMode
        {
            get { return _curMode; }
            set { _curMode = value; }
        }

		/// <summary>
		/// Zero-based index into worldItems and WorldSounds. It holds -1 only between Awake and the
		/// read in StartScene.
		/// </summary>
		public int CurrentWorld { get; private set; }

        /// <summary>
        /// BlockControls sets this together with ControlsEnabled, and UnblockControls resets it to
        /// NONE. The touch handlers and animation callbacks branch on it.
        /// </summary>
        private MenuAction _currentAction;
		/// <summary>
		/// Target world of a switch or book opening. CurrentWorld takes this value only in
		/// OnWorldOpenEnd, so during a page flip CurrentWorld still names the world being left.
		/// </summary>
		private int _nextWorld;
        /// <summary>
        /// Set when a pinch begins and cleared when a single touch begins or OnPlay runs. This
        /// stops a finger left over from a pinch from dragging the detail camera.
        /// </summary>
        private bool _wasMultiTouch;

        /// <summary>
        /// Order matters here: CurrentWorld must hold the saved world before Enable3DSound indexes
        /// WorldSounds with it.
        /// </summary>
        private void StartScene()
        {
            SoundManager.PlayMusic("MenuTheme", false, true);

            Singleton<MenuScreen>.instance.Setup();
            Singleton<MenuScreen>.instance.HideGui();

            for (int i = 0; i < worldItems.Length; i++)
            {
            	WorldItem item = worldItems[i];
            	item.Configure(i);
            	item.UpdateProgress();
            }

			_nextWorld = UserConfig.RestoreCurrentLevel().Key;

            // The stored world key is zero-based, as GameProgress writes it, like CurrentWorld.
            CurrentWorld = _nextWorld;

            Subscribe();

            Enable3DSound(CurrentMode == MenuMode.DETAIL);

            // A pending level award hides the back button. The award itself is played by
            // AwardLevelCompleted once the detail view has faded in.
            if (UserConfig.RestoreLevelAwardNeedToShow(out int world, out int level))
            {
	            Singleton<MenuScreen>.instance.ShowBackButton(false);
            }

            Singleton<TimeCounter>.instance.ActivateConsumer("Menu", true);
        }

        /// <summary>
        /// Switches every world's sounds off, then turns the current world's back on only when
        /// state is true and SoundManager allows sounds. Example: CurrentWorld 1, state true,
        /// sounds allowed: entries 0, 1 and 2 go off, then entry 1 goes on. With sounds muted, all
        /// stay off.
        /// </summary>
        private void Enable3DSound(bool state)
        {
	        state &= SoundManager.CanPlaySounds;
	        for (int i = 0; i < WorldSounds.Length; i++)
	        {
		        Enable3DSoundsInWorld(i, false);
	        }
	        
	        if(state)
		        Enable3DSoundsInWorld(CurrentWorld, true);
		 }

        private void Enable3DSoundsInWorld(int worldNum, bool state)
        {
	        // CurrentWorld is -1 until StartScene reads the saved world. Clamping to
	        // 0 keeps WorldSounds from being indexed with a negative value; in that case the first
	        // world's sounds are switched instead.
	        if(worldNum < 0)
		        worldNum = 0;
			WorldSounds[worldNum].SetActive(state);
		}

		/// <summary>
		/// Refreshes every world item, for example after OnOpenAllLevel changes progress.
		/// </summary>
		public void UpdateProgress()
        {
	        foreach (var worldItem in worldItems)
	        {
		        worldItem.UpdateProgress();
	        }
        }

        /// <summary>
        /// Sets both fields, so a later CallWorldAnim and OnWorldOpenEnd act on the saved world. It
        /// touches no animation, particles or mode.
        /// </summary>
        public void ResetCurrentWorld()
        {
			_nextWorld = UserConfig.RestoreCurrentLevel().Key;

            CurrentWorld = _nextWorld;
        }

        /// <summary>
        /// Every mode change passes through here, and it always re-enables controls. A caller that
        /// needs controls kept blocked must call BlockControls after it, as ShowWorldOpenedPopup
        /// does. DETAIL also reveals the current world's level items and 3D sounds before the mode
        /// is stored; the GUI is then shown for the new mode.
        /// </summary>
        private void ApplyMode(MenuMode m)
        {
            if (m == MenuMode.DETAIL)
            {
                worldItems[CurrentWorld].ShowLevelItems(true);
                Singleton<Sound3DController>.instance.EnableSonudsForWorld(CurrentWorld);
	        }

            CurrentMode = m;
            UnblockControls();

            Singleton<MenuScreen>.instance.ShowGui(CurrentMode);
        }

        /// <summary>
        /// Connects all six single-touch and multi-touch events of InputManager to the handlers
        /// below.
        /// </summary>
        private void Subscribe()
        {
			InputManager im = Singleton<InputManager>.instance;
			
            im.TouchBegan_Event += TouchBeganHandler;
            im.TouchMoved_Event += TouchMovedHandler;
            im.TouchEnded_Event += TouchEndedHandler;
            im.MultiTouchBegan_Event += MultiTouchBeganHandler;
            im.MultiTouchMoved_Event += MultiTouchMovedHandler;
            im.MultiTouchEnded_Event += MultiTouchEndedHandler;
        }       

		// Action Buttons

        public void OnBack()
        {
            if (!ControlsEnabled)
                return;

            Singleton<MenuScreen>.instance.HideGui();

            if(CurrentMode == MenuMode.DETAIL)
            {
                BlockControls(MenuAction.ZOOMING);
                worldItems[CurrentWorld].ShowLevelItems(false);
                camController.ZoomingOut(OnZoomOut);
            }
            else
            {
			    CloseBook();
            }
        }

        /// <summary>
        /// The literal caps the number of worlds at three, so from world 2 nothing happens.
        /// </summary>
        public void OnNext()
        {
            if (CurrentWorld + 1 < 3) SwitchWorld(CurrentWorld + 1);
        }
        /// <summary>
        /// Stops at world 0.
        /// </summary>
        public void OnPrev()
        {
            if (CurrentWorld - 1 >= 0) SwitchWorld(CurrentWorld - 1);
        }

        /// <summary>
        /// In DETAIL the camera's touch handling restarts even while controls are blocked. With
        /// controls enabled, GLOBAL zooms to the world's open level and enters DETAIL on arrival,
        /// and INITIAL opens the book. In DETAIL it only hides the main buttons.
        /// </summary>
        public void OnPlay()
        {
	        if (CurrentMode == MenuMode.DETAIL)
		        camController.StartTouchDetail();
	        if (!ControlsEnabled)
		        return;
	        if (CurrentMode == MenuMode.GLOBAL)
            {
                BlockControls(MenuAction.ZOOMING);
                Singleton<MenuScreen>.instance.HideGui();

                ZoomToOpenedLevelItem(SetDetailMode);
	            
                return;
            }

            Singleton<MenuScreen>.instance.ShowMainButtons(false);
            _wasMultiTouch = false;
            if (CurrentMode == MenuMode.INITIAL)
                OpenBook();
        }

        public void OnDownload()
        {
            Singleton<MenuScreen>.instance.HideGui();

            if (!Utils.HasInternet(true))
            {
                return;
            }

            // The callback reads CurrentWorld when the download ends, while the popup's World
            // argument is fixed now. Both are zero-based, unlike the one-based world passed to
            // Gallery and ResourceManager.
            Action<bool> callback = success =>
            {
                if (!success)
                {
                    Utils.ShowInfoPopop("internet_title");
                }
                else
                {
                    SoundManager.PlaySound("world_unlock");
                    Singleton<MenuScreen>.instance.UpdateMenuElements();
                    worldItems[CurrentWorld].UpdateProgress();
                }
            };
            var args = new Dictionary<string, object>
            {
                { "World", CurrentWorld },
                { "Callback", callback }
            };
            PopupManager.Open<Download>(args);
        }

        /// <summary>
        /// Controls stay blocked once the gallery opens. OnResume is the method here that reshows
        /// the GUI and unblocks them.
        /// </summary>
        public void OnGallery()
        {
            if (!ControlsEnabled)
                return;

            BlockControls(MenuAction.SHOW_POPUP);
            Singleton<MenuScreen>.instance.HideGui();
			

            Singleton<ModernUI>.instance.StartFade(true, () => {
                // The gallery takes a one-based world: CurrentWorld 0 opens World 1, at page 1,
                // outside a level.
                var args = new Dictionary<string, object>
                {
                    { "World", CurrentWorld + 1 },
                    { "Page", 1 },
                    { "InGame", false }
                };

                PopupManager.Open<Gallery>(args);
            });
        }

        /// <summary>
        /// Unlike OnGallery, this passes UnblockControls to PopupManager.Open, so controls come
        /// back through that callback rather than through OnResume.
        /// </summary>
        public void ShowShop()
        {
            if(!ControlsEnabled) return;
            
            BlockControls(MenuAction.SHOW_POPUP);
            Singleton<MenuScreen>.instance.HideGui();
			
            PopupManager.Open<Purchase>(null, UnblockControls);
        }

        /// <summary>
        /// Unlocks progress in GameProgress, then redraws every world item so the map shows the
        /// change at once.
        /// </summary>
        public void OnOpenAllLevel()
        {
	        NonScriptableSingleton<GameProgress>.instance.Unlock();
	        UpdateProgress();
        }

        /// <summary>
        /// Closes every popup and re-enables input, undoing the SHOW_POPUP block set by OnGallery
        /// and ShowShop.
        /// </summary>
        public void OnResume()
        {
            Singleton<MenuScreen>.instance.ShowGui(CurrentMode);
			PopupManager.CloseAll();
            UnblockControls();
        }

        /// <summary>
        /// Only starts the switch: it blocks controls with CHANGE_WORLD, records the target and
        /// plays the current world's leaving clip. Moving forward plays Close forward; moving back
        /// plays Open in reverse. The page flip, the new world's clip and the change of
        /// CurrentWorld follow in CallPagesAnim, CallWorldAnim and OnWorldOpenEnd.
        /// </summary>
        private void SwitchWorld(int worldNum)
        {
            BlockControls(MenuAction.CHANGE_WORLD);
            _nextWorld = worldNum;

            var curItem = worldItems[CurrentWorld];
            curItem.HideParticles();

            var anim = curItem.animProxy;
            if (_nextWorld > CurrentWorld)
                anim.playClip("Close", AnimPlayMode.FORWARD, 0f);
            else
                anim.playClip("Open", AnimPlayMode.REVERSE, -1f);

            Singleton<MenuScreen>.instance.HideGui();
            
            // Monetization is told separately about leaving an unpurchased world and entering one.
            // A switch between two unpurchased worlds reports both.
            bool ownedCurrWorld = Seller.IsWorldPurchased(CurrentWorld);
            if (!ownedCurrWorld)
            {
	            Monetization.SwitchedFromNonPurchasedWorld();
            }
            bool ownedNextWorld = Seller.IsWorldPurchased(_nextWorld);
            if (!ownedNextWorld)
            {
	            Monetization.SwitchedToNonPurchasedWorld(_nextWorld);
            }
        }

		// Book Manipulation Stuff
        
        private void OpenBook()
        {
            BlockControls(MenuAction.OPEN_BOOK);
			var isMenu = CurrentMode == MenuMode.INITIAL;
            if (isMenu)
            {
	            SoundManager.PlaySound("book_open");
            }
            camController2.PlaySplineAnim(0, AnimPlayMode.FORWARD, !isMenu, () =>
            {
                camController.CurrentState = CameraController.State.ZoomOut;
            });
            bookAnim.playClip("Open", isMenu ? 1 : 0, AnimPlayMode.FORWARD, isMenu ? 0f : -1f);
        }

        /// <summary>
        /// The reversed world clip starts the close. CallWorldAnim's CLOSE_BOOK branch then
        /// reverses the book and camera spline, and OnSetInitial restores INITIAL mode and
        /// controls.
        /// </summary>
        private void CloseBook()
        {
            BlockControls(MenuAction.CLOSE_BOOK);
	        
            camController.CurrentState = CameraController.State.Other;
            worldItems[CurrentWorld].HideParticles();
            worldItems[CurrentWorld].animProxy.playClip("Open", AnimPlayMode.REVERSE, -1f);

            SoundManager.PlaySound("book_close");
        }
		
        /// <summary>
        /// Plays the level-complete award with input off. For levelNum 0 to 18, it marks that
        /// level, zooms toward the next at speed 100 and opens it after 0.85 s; levelNum 4 marks
        /// item 4 and opens item 5. Any other value, such as 19, treats the world as finished: zoom
        /// out, world-complete popup and share. Both paths then restore input, clear the award flag
        /// and may show a popup.
        /// </summary>
        private IEnumerator AwardCor(int worldNum, int levelNum)
        {
            Singleton<InputManager>.instance.SetEnable(false, false);
            BlockControls(MenuAction.AWARD);
            
            yield return new WaitForSeconds(0.3f);
            WorldItem worldItem = worldItems[worldNum];
            
            // The upper bound keeps levelNum + 1 inside the twenty level items that index 19
            // implies.
            if (levelNum >= 0 && levelNum < 19)
            {
                LevelItem nextLevelItem = worldItem.levelItems[levelNum + 1];
                LevelItem currentLevelItem = worldItem.levelItems[levelNum];
                
                // The skip flag in saved progress decides whether the finished level is drawn as
                // skipped or completed.
                bool skip = NonScriptableSingleton<GameProgress>.instance.GetWorldProgress(worldNum)[levelNum].skip;
                LevelState state = skip ? LevelState.Skip : LevelState.Completed;
                currentLevelItem.ChangeLevelState(state, true);

                var nextLevelItemPosition = nextLevelItem.transform.position;
                camController.ZoomTo(nextLevelItemPosition, SetDetailMode, 100f);
				yield return new WaitForSeconds(0.85f);
                SoundManager.PlaySound("map_level_complete");
                nextLevelItem.ChangeLevelState(LevelState.Opened, false);
            }
            else
            {
                worldItem.ShowLevelItems(false);
                camController.ZoomingOut(null);
				ShowWorldOpenedPopup(worldNum);
                Sharing.WorldComplete(worldNum);
            }

            // Input returns only after either branch has finished, and the award flag in
            // GameProgress is cleared after that.
            Singleton<InputManager>.instance.SetEnable(true, false);

            UnblockControls();
            NonScriptableSingleton<GameProgress>.instance.ResetAwardFlag();
            ShowSomePopups();
        }




        /// <summary>
        /// ApplyMode unblocks controls, so BlockControls must follow it to keep input off while the
        /// popup is open. When the popup closes, the callback moves to the next world through
        /// OnNext while CurrentWorld is below 2; otherwise it restores controls and the global GUI.
        /// The callback uses CurrentWorld, not the world argument.
        /// </summary>
        private void ShowWorldOpenedPopup(int world)
        {
            ApplyMode(MenuMode.GLOBAL);
            BlockControls(MenuAction.SHOW_POPUP);
     
			var args = new Dictionary<string, object>
            {
                { "World", world }
            };

            PopupManager.Open<WorldComplete>(args, () =>
            {
				if (CurrentWorld + 1 < 3)
					{
						Singleton<MenuScreen>.instance.HideGui();
						OnNext();
					}
					else
					{
						UnblockControls();
						Singleton<MenuScreen>.instance.ShowGui(MenuMode.GLOBAL);
					}
            });
        }

        /// <summary>
        /// Runs only in DETAIL and outside a world switch. The puzzle-collect message appears once,
        /// because its flag is cleared before the popup opens; otherwise RateManager is asked to
        /// show its prompt.
        /// </summary>
        private void ShowSomePopups()
	    {
            Debug.Log("===>> Show ");
            if(CurrentMode == MenuMode.DETAIL && _currentAction != MenuAction.CHANGE_WORLD)
            {
	            if (UserConfig.NeedToShowPuzzleCollectInfo)
	            {
		            UserConfig.NeedToShowPuzzleCollectInfo = false;

		            var args = new Dictionary<string, object>
		            {
			            { "Message", LocaleManager.GetText("rainbow_popup") }
		            };

		            PopupManager.Open<InfoWithPicture>(args);

	            }
	            else
	            {
		            RateManager.TryToShowRateMe(null);
	            }
            }
        }
		
		

        /// <summary>
        /// Zooms to the level GameProgress reports as open in the current world, or to item 19 when
        /// that value is negative. Touch and play paths use the default speed of 750; AwardCor
        /// passes 100 and OnWorldOpenEnd passes float.PositiveInfinity.
        /// </summary>
        private void ZoomToOpenedLevelItem(Action callback = null, float zoomSpeed = 750f)
        {
			WorldItem currentWorldItem = worldItems[CurrentWorld];

			int levelNum = NonScriptableSingleton<GameProgress>.instance.GetOpenLevelForWorld(CurrentWorld);
			LevelItem levelItem = levelNum >= 0
				? currentWorldItem.levelItems[levelNum]
				: currentWorldItem.levelItems[19];

			var zoomPoint = levelItem.transform.position;
			camController.ZoomTo(zoomPoint, callback, zoomSpeed);
        }

        /// <summary>
        /// Ends a detail zoom-out by restoring GLOBAL mode and switching 3D sounds off.
        /// </summary>
        private void OnZoomOut()
        {
            SetGlobalMode();
        }
		
        private void OnSetInitial()
        {	
            ApplyMode(MenuMode.INITIAL);
        }

        // Touch Handlers
        private void TouchBeganHandler(iPhoneTouch t, RaycastHit hit)
        {			
			if (CurrentMode == MenuMode.DETAIL && _currentAction != MenuAction.ZOOMING)
	        {
		        UnblockControls();
		        camController.StartTouchDetail();
	        }
	        if (!ControlsEnabled)
		        return;
            _wasMultiTouch = false;
        }

        /// <summary>
        /// Drags the detail camera only for single-finger moves started after the last pinch.
        /// </summary>
        private void TouchMovedHandler(iPhoneTouch t)
        {
	        if (!ControlsEnabled)
		        return;	        
            if (CurrentMode == MenuMode.DETAIL && !_wasMultiTouch && _currentAction != MenuAction.ZOOMING)
            {
                camController.UpdateTouchDetail(t);
            }
        }

        /// <summary>
        /// In DETAIL, a touch that ends without movement returns at once. A drag blocks controls as
        /// SCROLLING until the camera's end-of-drag callback calls UnblockControls. In GLOBAL, a
        /// tap zooms into the opened level, but only when the world's resources are ready and the
        /// world is bought.
        /// </summary>
        private void TouchEndedHandler(iPhoneTouch t, RaycastHit hit)
        {
	        if (!ControlsEnabled)
		        return;
	        if (CurrentMode == MenuMode.DETAIL && _currentAction != MenuAction.ZOOMING)
	        {
		        if (!Singleton<InputManager>.instance.moveWasDetected)
			        return;
		        BlockControls(MenuAction.SCROLLING);
		        camController.OnDetailTouchEnded(UnblockControls);
	        }

	        else if (CurrentMode == MenuMode.GLOBAL)
            {
	            // ResourceManager takes a one-based world while Seller takes the zero-based one.
	            // For CurrentWorld 1, this checks the resources of world 2 and the purchase of
	            // index 1.
	            bool ready = ResourceManager.IsWorldReady(CurrentWorld + 1);
	            bool bought = Seller.IsWorldPurchased(CurrentWorld);

	            if (!ready || !bought)
	            {
	                return;
	            }

				if (!Singleton<InputManager>.instance.moveWasDetected)
				{
					BlockControls(MenuAction.ZOOMING);
					Singleton<MenuScreen>.instance.HideGui();

					ZoomToOpenedLevelItem(SetDetailMode);
				}

			}
        }
		
        /// <summary>
        /// Pinches are ignored in INITIAL mode and, outside world 0, until the world's resources
        /// are ready. The moved and ended handlers repeat the same checks.
        /// </summary>
        private void MultiTouchBeganHandler(iPhoneTouch t1, iPhoneTouch t2)
        {           
			if(!ControlsEnabled || CurrentMode == MenuMode.INITIAL) 
				return;
			if(CurrentWorld != 0 && !ResourceManager.IsWorldReady(CurrentWorld + 1)) 
				return;
			
			_wasMultiTouch = true;
			camController.StartMultiTouch();
        }

        private void MultiTouchMovedHandler(iPhoneTouch t1, iPhoneTouch t2)
        {
	        if(!ControlsEnabled || CurrentMode == MenuMode.INITIAL) 
				return;
			if(CurrentWorld != 0 && !ResourceManager.IsWorldReady(CurrentWorld + 1)) 
				return;
			
			camController.UpdateMultiTouch(t1, t2);
        }

        /// <summary>
        /// When the pinch ends, the camera decides the outcome. In GLOBAL, a qualifying pinch zooms
        /// into DETAIL. In DETAIL, one check returns to GLOBAL through the same steps as OnBack,
        /// and another zooms back onto the opened level.
        /// </summary>
        private void MultiTouchEndedHandler()
        {
	        if(!ControlsEnabled || CurrentMode == MenuMode.INITIAL) 
				return;
			if(CurrentWorld != 0 && !ResourceManager.IsWorldReady(CurrentWorld + 1)) 
				return;
	        switch (CurrentMode)
            {
                case MenuMode.GLOBAL:
                    if (camController.CheckEndMultiTouchGlobal())
                    {
                        Singleton<MenuScreen>.instance.HideGui();
                        BlockControls(MenuAction.ZOOMING);
                        ZoomToOpenedLevelItem(SetDetailMode);
                    }
                    break;
                case MenuMode.DETAIL:
                    if (camController.CheckEndMultiTouchDetailOut())
                    {
                        BlockControls(MenuAction.ZOOMING);
                        Singleton<MenuScreen>.instance.HideGui();
                        worldItems[CurrentWorld].ShowLevelItems(false);
                        camController.ZoomingOut(OnZoomOut);
                    }
                    else if (camController.CheckEndMultiTouchDetailIn())
                    {
                        Singleton<MenuScreen>.instance.HideGui();
                        BlockControls(MenuAction.ZOOMING);
                        ZoomToOpenedLevelItem(SetDetailMode);
                    }
                    break;
            }
        }

        /// <summary>
        /// Serves as the arrival callback of every zoom into a world, and also turns on that
        /// world's 3D sounds.
        /// </summary>
        private void SetDetailMode()
        {
            ApplyMode(MenuMode.DETAIL);
            Enable3DSound(true);
        }

        private void SetGlobalMode()
        {
            ApplyMode(MenuMode.GLOBAL);
	        Enable3DSound(false);
		}
		
		/// <summary>
		/// Waits for PrecacheImpl to finish. On first entry it sets up the spline, fades in and
		/// calls InitialLaunch; when the static mode shows a return from a level, it reopens the
		/// book straight away.
		/// </summary>
		private IEnumerator WaitingForPrecache()
		{
			yield return StartCoroutine(PrecacheImpl());

			if (CurrentMode == MenuMode.INITIAL)
			{
				camController2.SetupSpline(0);
				Singleton<ModernUI>.instance.StartFade(false, InitialLaunch);
			}
			else
			{
				OpenBook();
			}
		}

        /// <summary>
        /// Activates every world model for one frame and deactivates them all on the next, so each
        /// model has been enabled once before the book opens.
        /// </summary>
        private IEnumerator PrecacheImpl()
        {
            foreach (var worldItem in worldItems)
            {
                worldItem.modelTransfom.gameObject.SetActive(true);
            }
            yield return null;
            foreach (var worldItem in worldItems)
            {
                worldItem.modelTransfom.gameObject.SetActive(false);
            }
            yield return null;
        }

        /// <summary>
        /// ControlsEnabled and _currentAction always change together. The animation callbacks rely
        /// on _currentAction to tell an opening, a closing and a world switch apart.
        /// </summary>
        private void BlockControls(MenuAction act)
        {
            ControlsEnabled = false;
            _currentAction = act;
        }

        private void UnblockControls()
        {
            ControlsEnabled = true;
            _currentAction = MenuAction.NONE;
        }

        /// <summary>
        /// Same as ApplyMode(DETAIL), plus unblocking the current world's level items.
        /// </summary>
        private void UnblockControlsReward()
        {
            UnblockControls();
	        ApplyMode(MenuMode.DETAIL);
			worldItems[CurrentWorld].UnblockLevelItems();
        }

        /// <summary>
        /// Runs when the first fade-in ends. It sets the same two fields UnblockControls sets, then
        /// shows the GUI, sets up GameServices and calls PsdkServices.ShowCharboost.
        /// </summary>
        private void InitialLaunch()
        {
            ControlsEnabled = true;
            _currentAction = MenuAction.NONE;
            Singleton<MenuScreen>.instance.ShowGui(CurrentMode);
            Singleton<GameServices>.instance.Setup();
            PsdkServices.ShowCharboost();
        }

        /// <summary>
        /// World 0 levels 0 to 2 return early, and every path calls LoadGame with the same world
        /// and level.
        /// </summary>
        public void StartGame(int world, int level)
        {
	        if (world == 0 && level < 3)
	        {
		        LoadGame(world, level);
		        return;
	        }

	        if (UserConfig.GetNeverShowRewarded() || !Assets.Scripts.Common.PSDK.Rewarded.IsReady(true))
                LoadGame(world, level);
            else
                LoadGame(world, level);
        }

        /// <summary>
        /// Stores the level one-based in LocalConfig and zero-based in GameProgress: world 0, level
        /// 4 gives WorldNo 1, LevelNo 5 and SetCurrentLevel(0, 4). The level scene loads only after
        /// the fade, right after the current level is saved.
        /// </summary>
        private static void LoadGame(int world, int level)
        {
            SoundManager.PlaySound("tap_level");
            Singleton<MenuScreen>.instance.HideGui();
            LocalConfig.WorldNo = world + 1;
            LocalConfig.LevelNo = level + 1;
            Singleton<ModernUI>.instance.StartFade(true, () =>
            {
            	NonScriptableSingleton<GameProgress>.instance.SetCurrentLevel(world, level);
                SceneLoader.LoadScene(SceneType.LEVEL);
            });
        }

        #region Anim Call Backs

        /// <summary>
        /// Uses _nextWorld because during a switch CurrentWorld still holds the world being left.
        /// In GLOBAL, OPEN_BOOK or CHANGE_WORLD shows the target model, and CLOSE_BOOK reverses the
        /// book and camera back to INITIAL. In DETAIL with no action, it opens quickly and
        /// schedules OnWorldOpenEnd.
        /// </summary>
        private void CallWorldAnim()
        {
            WorldItem worldItem = worldItems[_nextWorld];
            switch (CurrentMode)
            {
                case MenuMode.INITIAL:
                    if (_currentAction == MenuAction.NONE)
                    {
                        worldItem.modelTransfom.gameObject.SetActive(true);
                        worldItem.animProxy.playClip("Open", 1f, AnimPlayMode.FORWARD);
                    }
                    break;
                case MenuMode.GLOBAL:
                    switch (_currentAction)
                    {
                        case MenuAction.OPEN_BOOK:
                            worldItem.modelTransfom.gameObject.SetActive(true);
                            worldItem.animProxy.playClip("Open", 20f, AnimPlayMode.FORWARD);
                            break;
                        case MenuAction.CLOSE_BOOK:
                            bookAnim.playClip("Open", 1f, AnimPlayMode.REVERSE, -1f);
                            camController2.PlaySplineAnim(0, AnimPlayMode.REVERSE, false, OnSetInitial);
                            break;
                        case MenuAction.CHANGE_WORLD:
                            worldItem.modelTransfom.gameObject.SetActive(true);
                            if (_nextWorld > CurrentWorld)
                                worldItem.animProxy.playClip("Open", 1f, AnimPlayMode.FORWARD);
                            else
                                worldItem.animProxy.playClip("Close", AnimPlayMode.REVERSE, -1f);
                            break;
                        default:
                            break;
                    }
                    break;
                case MenuMode.DETAIL:
                    if (_currentAction == MenuAction.NONE)
                    {
                        worldItem.modelTransfom.gameObject.SetActive(true);
                        worldItem.animProxy.playClip("OpenQuick", 20f, AnimPlayMode.FORWARD);
                        // Invoke finds the method by its name, so renaming OnWorldOpenEnd would
                        // silently drop this call.
                        Invoke("OnWorldOpenEnd", 0.2f);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Commits the switch to _nextWorld, then finishes according to the mode. In DETAIL it
        /// picks the level to show: the saved one, the pending award level, or else the saved
        /// world's open level when it is not negative. The camera jumps there, and if the screen is
        /// faded, the fade-in ends in AwardLevelCompleted.
        /// </summary>
        private void OnWorldOpenEnd()
        {
            CurrentWorld = _nextWorld;
            worldItems[CurrentWorld].animProxy.playClip("Idle", AnimPlayMode.FORWARD, 0f);
            worldItems[CurrentWorld].ShowParticles();
			switch (CurrentMode)
            {
                case MenuMode.INITIAL:
                    ApplyMode(MenuMode.GLOBAL);
                    break;
                case MenuMode.GLOBAL:
                    ApplyMode(MenuMode.GLOBAL);
                    if (Singleton<ModernUI>.instance.isFaded)
                    {
                        Singleton<ModernUI>.instance.StartFade(false, null);
                    }
                    break;
                case MenuMode.DETAIL:
                    int worldNo;
                    int levelNo;

                    KeyValuePair<int, int> curLvl = UserConfig.RestoreCurrentLevel();
                    worldNo = curLvl.Key;
                    levelNo = curLvl.Value;

                    var awardNeeded = UserConfig.RestoreLevelAwardNeedToShow(out var awardWorld, out var awardLevel);
                    if (awardNeeded)
                    {
                        worldNo = awardWorld;
                        levelNo = awardLevel;
                    }
                    else
                    {
                        int openLevelForWorld = NonScriptableSingleton<GameProgress>.instance.GetOpenLevelForWorld(worldNo);
                        if (openLevelForWorld >= 0)
                            levelNo = openLevelForWorld;
                    }



	                var zoomPoint = worldItems[worldNo].levelItems[levelNo].transform.position;
	                camController.ZoomTo(zoomPoint, null, float.PositiveInfinity);

                    if (Singleton<ModernUI>.instance.isFaded)
                    {
                        Singleton<ModernUI>.instance.StartFade(false, AwardLevelCompleted);
                    }
                    break;
            }

            // The DETAIL branch calls no ApplyMode, so controls stay blocked there unless the
            // saved scroll flag is set or the award path re-enables them later.
            if (UserConfig.RestoreScrollShow())
                UnblockControls();
        }

        /// <summary>
        /// Repeats OnWorldOpenEnd's choice of world and level. With an award pending, it blocks
        /// controls and runs AwardCor on that world; otherwise it enters DETAIL and may show a
        /// popup.
        /// </summary>
        private void AwardLevelCompleted()
        {
	        Debug.Log("===>>> AwardLevelCompleted");
            KeyValuePair<int, int> curLvl = UserConfig.RestoreCurrentLevel();
            int worldNo = curLvl.Key;
            int levelNo = curLvl.Value;

            bool awardNeeded = UserConfig.RestoreLevelAwardNeedToShow(out int awardWorld, out int awardLevel);
            if (awardNeeded)
            {
                worldNo = awardWorld;
                levelNo = awardLevel;
            }
            else
            {
	            int openLevelForWorld = NonScriptableSingleton<GameProgress>.instance.GetOpenLevelForWorld(worldNo);
	            if (openLevelForWorld >= 0)
		            levelNo = openLevelForWorld;
            }
            
            if (awardNeeded)
            {
                BlockControls(MenuAction.ZOOMING);
                worldItems[worldNo].UpdateProgress();

                worldItems[worldNo].ShowLevelItems(true);
        		StartCoroutine(AwardCor(worldNo, levelNo));
            }
            else
            {
                ApplyMode(MenuMode.DETAIL);
                ShowSomePopups();
            }
        }

	    /// <summary>
	    /// When this runs during a switch before OnWorldOpenEnd, CurrentWorld still names the world
	    /// being left, so its model is the one hidden.
	    /// </summary>
	    private void OnWorldCloseEnd()
	    {
		    worldItems[CurrentWorld].modelTransfom.gameObject.SetActive(false);
	    }

        /// <summary>
        /// Chooses the page clip from the mode and _currentAction. A world switch plays the flip
        /// sound and turns the pages forward or back by comparing _nextWorld with CurrentWorld. In
        /// DETAIL with no action, it also starts the world clip directly.
        /// </summary>
        private void CallPagesAnim()
	    {
			switch (CurrentMode)
            {
                case MenuMode.INITIAL:
                    pagesAnim.playClip("Open", 1f, AnimPlayMode.FORWARD);
                    break;
                case MenuMode.GLOBAL:
                    switch (_currentAction)
                    {
                        case MenuAction.OPEN_BOOK:
                            pagesAnim.playClip("Open", 20f, AnimPlayMode.FORWARD);
                            break;
                        case MenuAction.CLOSE_BOOK:
                            pagesAnim.playClip("Open", AnimPlayMode.REVERSE, -1f);
                            break;
                        case MenuAction.CHANGE_WORLD:
                            if (_nextWorld > CurrentWorld)
                            {
	                            SoundManager.PlaySound("book_flip");
                                pagesAnim.playClip("Open", 1f, AnimPlayMode.FORWARD);
                            }
                            else
                            {
	                            SoundManager.PlaySound("book_flip");
	                            pagesAnim.playClip("Open", AnimPlayMode.REVERSE, -1f);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case MenuMode.DETAIL:
                    if (_currentAction == MenuAction.NONE)
                    {
                        pagesAnim.playClip("OpenQuick", 20f, AnimPlayMode.FORWARD);
                        CallWorldAnim();
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Awake runs before Start, so the scene is configured and the saved world restored before
        /// the precache coroutine begins.
        /// </summary>
        private void Awake()
        {
            CurrentWorld = -1;
            StartScene();
        }

        private void Start()
        {
	        StartCoroutine(WaitingForPrecache());
        }
    }
}
