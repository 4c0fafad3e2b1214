/*
 * Runs one level's play session. Awake hides the UI, asks ResourceManager for the level and sets
 * route types, and StartLevel then builds the level and player and wires level events before
 * DoStartGame switches to the Game state. All state changes go through the private GameState
 * setter, which notifies listeners only on a real change. Pause, gallery, shop and hint actions
 * are ignored while the level shows a photo frame; pause, gallery and shop put the level in Pause
 * until OnResume. Every exit (restart, next level, main menu, completion) marks the state
 * Completed or Skipped and stops the level's time counter before a fade, ads or the awards flight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Popups.Common;
using Assets.Scripts.Gui.Screens;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Objects;
using Assets.Scripts.MainMenu;
using Assets.Scripts.Managers;
using Assets.Scripts.Platforms.Platforms;
using Assets.Scripts.Tutorial.Common;
using Eon;
using UnityEngine;

public class GameManager : Singleton<GameManager>
{
    /// <summary>
    /// Starts with a no-op lambda, so the setter can raise it without a null check even when
    /// nothing has subscribed.
    /// </summary>
    public event Action<GameState> GameStateChangedEvent = a => { };
    /// <summary>
    /// Static field rather than an event, so any code can subscribe or assign it without a
    /// GameManager instance; it is raised only on entering Completed.
    /// </summary>
    public static Action<GameState> LevelCompleteEvent = a => { };
    GameState _gameState;
    public GameObject shadowCamera;

    public Level CurrentLevel { get; private set; }

    GameState GameState
    {
        get { return _gameState; }
        set
        {
            // Assigning the current state again does nothing, so listeners never get the same
            // state twice in a row.
            if (_gameState != value)
            {
                _gameState = value;
                GameStateChangedEvent(value);


                // Runs after GameStateChangedEvent. A skipped level sets Skipped and so does not
                // raise it, but restart, next level and main menu all set Completed and do.
                if (_gameState == GameState.Completed)
                {
                    LevelCompleteEvent(_gameState);
                }
            }
        }
    }

    /// <summary>
    /// False while no level is loaded; pause, gallery, shop and both hint actions return early
    /// while it is true.
    /// </summary>
    public bool IsPhotoFrame
    {
        get { return CurrentLevel != null && CurrentLevel.CheckPhoto(); }
    }

    /// <summary>
    /// Created in Awake; its totals feed CompleteCurrentLevel and the awards popup.
    /// </summary>
    ScoreCounter _scoreCounter;
    LevelBalanceItem _levelBalance;
    UnityEngine.Object _flyingGemPrefab;
    /// <summary>
    /// Set by OnNextLevel or OnMainMenu and read by ShowAds to pick the continuation after the ad
    /// check.
    /// </summary>
    SceneType _nextScene;

    void Awake()
    {
        // Set first, so listeners see Init before DoStartGame later switches to Game.
        GameState = GameState.Init;

        Singleton<UnityEventGeneration>.instance.PauseEvent += OnPause;
        // Applies to levels 1 to 4 of world 1 until tutorial "4_1" is done: only Hint1 is shown,
        // or none while "3_2" is also unfinished. For example, world 1 level 3 with neither
        // tutorial done gets None.
        if (LocalConfig.WorldNo == 1
            && LocalConfig.LevelNo < 5
            && !UserConfig.RestoreTutorialComplete("4_1"))
        {
            Singleton<GameScreen>.instance.HintButtonsVisibility = GameScreen.HintButtonsState.Hint1;

            if (!UserConfig.RestoreTutorialComplete("3_2"))
            {
                Singleton<GameScreen>.instance.HintButtonsVisibility = GameScreen.HintButtonsState.None;
            }
        }

        // The game UI stays hidden until DoStartGame shows it.
        Singleton<GameScreen>.instance.HideUI();

        if (Singleton<ModernUI>.instance != null)
        {
            // Sets the fade amount to 1; FadeOut later calls StartFade(false, ...) once the level
            // reports load complete.
            Singleton<ModernUI>.instance.SetFadeAmount(1);
        }

        SoundManager.PlayGameplayTheme();
        SoundManager.Init();

        // StartLevel runs when the level prefab arrives. Progress is logged as a whole percent:
        // 0.456 becomes 45.
        GameObjectCallbacks callbacks = new GameObjectCallbacks
        {
            OnLoad = StartLevel,
            OnError = Debug.LogWarning,
            OnProgress = value =>
                Debug.Log(string.Format("Loading world: {0}%", (int) (value*100f)))
        };
        ResourceManager.GetLevel(LocalConfig.WorldNo, LocalConfig.LevelNo, callbacks);

        // The Awards popup is preloaded here and opened by ShowAwardsPopup when the level ends.
        PopupManager.Preload<Awards>();

        _scoreCounter = new GameObject("ScoreCounter").AddComponent<ScoreCounter>();

        // Only the MIDDLE hardware level loses the shadow camera.
        if (Platform.hardwareLevel == HardwareLevel.MIDDLE)
        {
            Destroy(shadowCamera);
        }


        int worldNo = LocalConfig.WorldNo;
        int levelNo = LocalConfig.LevelNo;

        // Only levels 1 to 6 of world 3 change route types: each spline of the level becomes
        // Branchy, and then the listed names are set back to Serial. Other levels keep the route
        // types they already have.
        if (worldNo == 3 && levelNo == 1)
        {
            string[] spNames = new[] { "waypoint7" };
            SetBranchySplines(new List<string>(spNames));
        }
        else if (worldNo == 3 && levelNo == 2)
        {
            string[] spNames = new[] { "waypoint6_b", "waypoint10" };
            SetBranchySplines(new List<string>(spNames));
        }
        else if (worldNo == 3 && levelNo == 3)
        {
            string[] spNames = new[]{"waypoint12_b", "waypoint13", "waypoint13_b"};
            SetBranchySplines(new List<string>(spNames));
        }
        else if (worldNo == 3 && levelNo == 4)
        {
            string[] spNames = new[]
            {
                "waypoint1", "waypoint2", "waypoint3",
                "waypoint20_b", "waypoint21", "waypoint23", "waypoint24",
                "waypoint25", "waypoint26", "waypoint27"
            };
            SetBranchySplines(new List<string>(spNames));
        }
        else if (worldNo == 3 && levelNo == 5)
        {
            string[] spNames = new[]
            {
                "waypoint1", "waypoint2", "waypoint3", "waypoint4", "waypoint5",
                "waypoint6", "waypoint7", "waypoint8", "waypoint9", "waypoint10",
                "waypoint22"
            };
            SetBranchySplines(new List<string>(spNames));
        }
        else if (worldNo == 3 && levelNo == 6)
        {
            string[] spNames = new[]
            {
                "waypoint1", 
				"waypoint16_b", "waypoint17", "waypoint18", "waypoint19", "waypoint20", "waypoint21", "waypoint22", "waypoint23", "waypoint24"
            };
            SetBranchySplines(new List<string>(spNames));
        }

        // Loaded once; TakePuzzleGems instantiates it for each collected puzzle.
        _flyingGemPrefab = Resources.Load("Prefabs/Gems/Gem_for_puzzle");

        // The spline event is static, so OnDestroy removes this handler again.
        Spline.PlayerChangesSplineEvent += HandleSplineChange;
    }

    void OnDestroy()
    {
        Spline.PlayerChangesSplineEvent -= HandleSplineChange;
    }

    /// <summary>
    /// When the player moves to a new spline, this disables every spline listed in
    /// toSpline.PrevSplines and asks the Player to recompute its trajectory. It does nothing when
    /// both splines are Branchy, when a locked door exists and the player leaves a Branchy spline,
    /// or when both splines carry a StickyPoint.
    /// </summary>
    void HandleSplineChange(Spline fromSpline, Spline toSpline)
    {
        if (toSpline.RouteType == Spline.RouteConnectionType.Branchy
            &&
            fromSpline.RouteType == Spline.RouteConnectionType.Branchy)
        {
            return;
        }

        // A level without a door never returns here.
        if (CurrentLevel.DoorOnLevel != null && CurrentLevel.DoorOnLevel.IsLocked
            && fromSpline.RouteType == Spline.RouteConnectionType.Branchy)
        {
            return;
        }

        StickyPoint fromPoint = fromSpline.GetComponent<StickyPoint>();
        StickyPoint toPoint = toSpline.GetComponent<StickyPoint>();

        if (fromPoint!=null && toPoint!=null)
        {
            return;
        }

        foreach (Spline p in toSpline.PrevSplines)
        {
            p.Enable(false);
        }

        Singleton<Player>.instance.UpdateMovementTrajectory();
    }

    /// <summary>
    /// Names are looked up in the level; a missing name is logged and skipped, and a repeated name
    /// just sets Serial again.
    /// </summary>
    void SetBranchySplines(List<string> splineNames)
    {
        foreach (Spline s in CurrentLevel.SplinesList)
        {
            s.RouteType = Spline.RouteConnectionType.Branchy;
        }

        foreach (string spName in splineNames)
        {
            Spline sp = CurrentLevel.GetSplineByName(spName);

            if (sp != null)
            {
                sp.RouteType = Spline.RouteConnectionType.Serial;
            }
            else
            {
                Debug.LogWarning("Cant find branchy spline!!!! : " + spName);
            }
        }
    }

    /// <summary>
    /// Analytics gets zero-based indices, so world 2 level 5 is reported as 1 and 4. The level is
    /// placed at the origin, turned 180 degrees about Y, and reaching its finish waypoint triggers
    /// OnCompleteLevelHandle.
    /// </summary>
    void StartLevel(GameObject levelPrefab)
    {
        Assets.Scripts.Common.Analytics.Events.Gameplay.Level.Started(LocalConfig.WorldNo - 1, LocalConfig.LevelNo - 1);

        if(levelPrefab != null)
        {
            var go = (GameObject) Instantiate(levelPrefab, Vector3.zero, Quaternion.Euler(0f, 180f, 0f));
            CurrentLevel = go.GetComponent<Level>();
            CurrentLevel.FinishWaypoint.Passed_Event += OnCompleteLevelHandle;
        }
        
        var playerResource = (GameObject) Resources.Load("Objects/Player");

        if (playerResource != null)
        {
            Instantiate(playerResource, Vector3.zero, Quaternion.identity);
        }

        // FadeOut unsubscribes itself, so the fade and tutorial start run once per load.
        CurrentLevel.LevelLoadCompleteEvent += FadeOut;
        CurrentLevel.StoryController.PuzzleCollected += TakePuzzleGems;

        // World 1 level 4 starts at once; every other level passes DoStartGame to the rate prompt
        // as its continuation.
        if (LocalConfig.WorldNo == 1 && LocalConfig.LevelNo == 4)
        {
            DoStartGame();
        }
        else
        {
            RateManager.TryToShowRateMe(DoStartGame);
        }
    }

    void DoStartGame()
    {
        Debug.Log("DoStartGame");
        // Switches time tracking from the "Menu" consumer to the one named after the level;
        // DeactivateTimeCounter turns the level's consumer off again.
        Singleton<TimeCounter>.instance.ActivateConsumer("Menu", false);
        Singleton<TimeCounter>.instance.ActivateConsumer(Utils.CurrentLevelName(), true);
        Singleton<GameScreen>.instance.ShowUI();
        GameState = GameState.Game;
    }

    void FadeOut()
    {
        CurrentLevel.LevelLoadCompleteEvent -= FadeOut;

        if (Singleton<ModernUI>.instance != null)
        {
            // The tutorial starts only in the fade's completion callback.
            Singleton<ModernUI>.instance.StartFade(false, StartLevelTutorial);
        }
    }

    static void StartLevelTutorial()
    {
        Singleton<TutorialManager>.instance.StartTutorial();
    }

    /// <summary>
    /// Only a pause signal (true) opens the pause popup; false is ignored, and play resumes through
    /// OnResume.
    /// </summary>
    public void OnPause(bool val)
    {
        if (val)
        {
            OnPause();
        }
    }

    public void OnPause()
    {
        // Returns before logging while already paused or while the tutorial blocks pausing; the
        // photo-frame check comes after the logs.
        if (GameState == GameState.Pause
            || Singleton<TutorialManager>.instance.TutorialBlockPause)
        {
            return;
        }

        Debug.Log("GameManager:OnPause() called");
        Debug.Log(String.Format("Stack: '{0}'", Environment.StackTrace));

        if (IsPhotoFrame)
        {
            return;
        }

        GameState = GameState.Pause;
        Singleton<GameScreen>.instance.HideUI();

        // World and level are passed zero-based, together with the number of skips available.
        var args = new Dictionary<string, object>
        {
            {"World", LocalConfig.WorldNo - 1},
            {"Level", LocalConfig.LevelNo - 1},
            {"Skips", NonScriptableSingleton<GameProgress>.instance.GetAvaliableSkips()}
        };
        PopupManager.Open<Pause>(args);
        Debug.Log("Popup pause was opened!");

        CurrentLevel.SendPause(true);
    }

    /// <summary>
    /// Also clears the gallery state set by OnGallery; ShowShop passes this method to the Purchase
    /// popup as its close callback.
    /// </summary>
    public void OnResume()
    {
        GameState = GameState.Game;

        CurrentLevel.SendPause(false);
        CurrentLevel.SetInGalleryState(false);

        Singleton<GameScreen>.instance.ShowUI();
    }

    public void OnRestart()
    {
        // Once unsubscribed, a pause signal during the fade no longer reaches OnPause.
        Singleton<UnityEventGeneration>.instance.PauseEvent -= OnPause;

        GameState = GameState.Completed;

        DeactivateTimeCounter();

        CurrentLevel.FinishParticle.Stop();
        CurrentLevel.FinishParticle.Clear();
        CurrentLevel.RainbowParticle.Stop();
        CurrentLevel.RainbowParticle.Clear();

        Singleton<TutorialCamera>.instance.Active(false);

        // When the fade completes, OnRestartImpl reloads the LEVEL scene.
        Singleton<ModernUI>.instance.StartFade(true, OnRestartImpl);
    }

    public void OnGallery()
    {
        if (IsPhotoFrame)
        {
            return;
        }

        GameState = GameState.Pause;
        CurrentLevel.SendPause(true);
        CurrentLevel.SetInGalleryState(true);
        Singleton<GameScreen>.instance.HideUI();

        // The Gallery popup opens only after the fade and receives the one-based world number,
        // unlike the zero-based values in the pause popup.
        Singleton<ModernUI>.instance.StartFade(true, () =>
        {
            PopupManager.Open<Gallery>(new Dictionary<string, object>
            {
                {"World", LocalConfig.WorldNo},
                {"Page", 1},
                {"InGame", true}
            });
        });
    }

    public void OnSplineHint()
    {
        if (IsPhotoFrame)
        {
            return;
        }
        Singleton<SolutionManager>.instance.CallSplineHint();
    }

    public void OnTeleportHint()
    {
        if (IsPhotoFrame)
        {
            return;
        }
        Singleton<SolutionManager>.instance.CallTeleportHint();
    }

    public void ShowShop()
    {
        if (IsPhotoFrame)
        {
            return;
        }

        GameState = GameState.Pause;
        Singleton<GameScreen>.instance.HideUI();
        CurrentLevel.SendPause(true);
        PopupManager.Open<Purchase>(null, OnResume);
    }

    public void OnNextLevel()
    {
        GameState = GameState.Completed;
        // Makes ShowAds continue with OnNextLevelImpl.
        _nextScene = SceneType.LEVEL;
        DeactivateTimeCounter();

        CurrentLevel.FinishParticle.Stop();
        CurrentLevel.FinishParticle.Clear();
        CurrentLevel.RainbowParticle.Stop();
        CurrentLevel.RainbowParticle.Clear();
		
        Singleton<ModernUI>.instance.StartFade(true, ShowAds);
    }

    public void OnMainMenu()
    {
        Singleton<UnityEventGeneration>.instance.PauseEvent -= OnPause;

        GameState = GameState.Completed;
        _nextScene = SceneType.MENU;
        DeactivateTimeCounter();

        Singleton<TutorialCamera>.instance.Active(false);
        // Goes straight to OnMainMenuImpl after the fade, without the ad check.
        Singleton<ModernUI>.instance.StartFade(true, OnMainMenuImpl);
    }

    void ShowAds()
    {
        Action callback;
        if (_nextScene == SceneType.LEVEL)
        {
            callback = OnNextLevelImpl;
        }
        else
        {
            callback = OnMainMenuImpl;
        }

        int levelNo = LocalConfig.LevelNo;
        // Ads are skipped, and the callback runs directly, for world 1 levels below the remote
        // minimum, for players who bought any store item, and on level 20. For example, world 1
        // level 3 with a minimum of 5 skips them; otherwise the callback is handed to AdsManager.
        if ((LocalConfig.WorldNo == 1 && levelNo < RemoteConfig.GetInterstitialsMinLevel)
            ||
            Seller.IsAnyStoreItemPurchased()
            ||
            levelNo == 20)
        {
            callback();
        }
        else
        {
            Debug.Log("trying to show ads");
            Singleton<AdsManager>.instance.ShowAdsAfterLevel(callback);
            Debug.Log("trying to show ads - completed!");
        }
    }

    static void OnRestartImpl()
    {
        SceneLoader.LoadScene(SceneType.LEVEL);
    }

    /// <summary>
    /// Fades and then runs OnNextLevelImpl.
    /// </summary>
    void FadeTolLoadNextLevel()
    {
        Singleton<ModernUI>.instance.StartFade(true, OnNextLevelImpl);
    }

    static void OnNextLevelImpl()
    {
        // GameProgress holds the current level as a pair, with the world in Key and the level in
        // Value.
        int currentWorld = NonScriptableSingleton<GameProgress>.instance.CurrentLevelNum.Key;
        int currentLevel = NonScriptableSingleton<GameProgress>.instance.CurrentLevelNum.Value;

        // Below 19, both GameProgress and LocalConfig.LevelNo advance by one before the LEVEL
        // scene reloads, so 18 becomes 19. Otherwise the menu opens in DETAIL mode.
        if (currentLevel < 19)
        {
            NonScriptableSingleton<GameProgress>.instance.SetCurrentLevel(currentWorld, currentLevel + 1);

            LocalConfig.LevelNo++;
            SceneLoader.LoadScene(SceneType.LEVEL);
        }
        else
        {
            Debug.LogWarning("I should never be here!");
            MainMenuManager.CurrentMode = MenuMode.DETAIL;
            SceneLoader.LoadScene(SceneType.MENU);
        }
    }

    static void OnMainMenuImpl()
    {
        MainMenuManager.CurrentMode = MenuMode.GLOBAL;
        SceneLoader.LoadScene(SceneType.MENU);
    }

    /// <summary>
    /// Matches the Passed_Event signature; reaching the finish waypoint always counts as a normal,
    /// non-skipped completion.
    /// </summary>
    void OnCompleteLevelHandle(Waypoint waypoint)
    {
        OnCompleteLevel(false);
    }

    /// <summary>
    /// Unsubscribes from pause and from the finish waypoint so completion runs once, then stops
    /// input and the UI, records the score and starts the finish effects. The finish spline is
    /// re-enabled only when the level was skipped.
    /// </summary>
    public void OnCompleteLevel(bool skip)
    {
        Singleton<UnityEventGeneration>.instance.PauseEvent -= OnPause;

        GameState = (skip) ? GameState.Skipped : GameState.Completed;

        DeactivateTimeCounter();
        CurrentLevel.FinishWaypoint.Passed_Event -= OnCompleteLevelHandle;
        Singleton<InputManager>.instance.SetEnable(false, false);

        Singleton<GameScreen>.instance.HideUI();
        Singleton<GameScreen>.instance.Unsubscribe();

        ReportSomeAchievements();

        NonScriptableSingleton<GameProgress>.instance.CompleteCurrentLevel(_scoreCounter.LevelResultTotalScore, skip);

        SoundManager.PlaySound("level_end_fly");
        CurrentLevel.FinishParticle.Play();
        CurrentLevel.FinishWaypoint.ParentSpline.Enable(skip);

        // The flight coroutine also opens the awards popup.
        StartCoroutine(StartFlyParticle());

        Assets.Scripts.Common.Analytics.Events.Gameplay.Level.Completed(CurrentLevel.Stats.HintUsed);
        Assets.Scripts.Common.Analytics.Events.Sharing.LevelComplete();
    }

    void ReportSomeAchievements()
    {
        // Story worlds are numbered 1 to 3; the achievements take the zero-based index.
        for (int i = 0; i < 3; i++)
        {
            if (StoryContainer.StoryCompleteForWorld(i + 1))
            {
                Singleton<Achievements>.instance.UpdateStoryCompleteAchievement(i);
            }
        }
    }

    /// <summary>
    /// Needs at least one available skip; otherwise it shows an info popup. OnResume first unpauses
    /// the level and restores Game, and then the popups close before completion with skip set to
    /// true.
    /// </summary>
    public void SkipLevel()
    {
        bool hasSkips = NonScriptableSingleton<GameProgress>.instance.GetAvaliableSkips() > 0;
        if (!hasSkips)
        {
            Utils.ShowInfoPopop("skip_level_title");
            return;
        }

        OnResume();
        PopupManager.CloseAll();
        OnCompleteLevel(true);
    }

    /// <summary>
    /// Parents the rainbow particle to a new sphere and moves it along a cubic Bezier curve from 20
    /// units above the finish to a fixed end point at 400 units per second. For example, a distance
    /// of 800 gives a 2-second flight, and that duration is passed to the awards popup as FadeTime.
    /// </summary>
    IEnumerator StartFlyParticle()
    {
        GameObject flyParticle = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        CurrentLevel.RainbowParticle.transform.parent = flyParticle.transform;

        Vector3 finishPos = CurrentLevel.FinishWaypoint.transform.position;
        Vector3 startPos = new Vector3(finishPos.x, 20, finishPos.z);
        Vector3 endPos = new Vector3(-130.0f, 10.0f, 30.0f);
        Vector3 currentPos = startPos;

        float speedFly = 400f;

        float distance = Vector3.Distance(startPos, endPos);
        float fullTimeFly = distance/speedFly;

        float t = 0.0f;
        float elapseTime = 0.0f;

        ShowAwardsPopup(fullTimeFly);

        // The two control points at x 415 swap order depending on whether the finish lies beyond z
        // 125.
        Vector3 point1 = (finishPos.z > 125f)
            ? new Vector3(415.0f, 20.0f, 285.0f)
            : new Vector3(415.0f, 20.0f, -35.0f);
        
        Vector3 point2 = (finishPos.z > 125f)
            ? new Vector3(415.0f, 20.0f, -35.0f)
            : new Vector3(415.0f, 20.0f, 285.0f);

        flyParticle.transform.position = MathExt.CalculateBezierPoint(t, startPos, point1, point2, endPos);
        CurrentLevel.RainbowParticle.Play();
        // t is elapsed time over flight time, so the loop stops at endPos or once the flight time
        // has passed.
        while (currentPos != endPos && elapseTime < fullTimeFly)
        {
            t = elapseTime/fullTimeFly;
            currentPos = MathExt.CalculateBezierPoint(t, startPos, point1, point2, endPos);
            elapseTime += Time.deltaTime;
            flyParticle.transform.position = currentPos;
            yield return null;
        }
    }

    void ShowAwardsPopup(float timeFade)
    {
        // Indices are zero-based here as well.
        UserConfig.RestoreLevelResult(LocalConfig.WorldNo - 1, LocalConfig.LevelNo - 1);

        var args = new Dictionary<string, object>
        {
            {"Stars", GameProgress.StarCount(_scoreCounter.LevelResultTotalScore)},
            {"TimeScore", _scoreCounter.LevelResultTimeScore},
            {"FoldScore", _scoreCounter.LevelResultFoldScore},
            {"FadeTime", timeFade}
        };


        var awardsPopup = PopupManager.Open<Awards>(args);
        awardsPopup.SetRainbow(CurrentLevel.RainbowParticle);
    }

    void DeactivateTimeCounter()
    {
        Singleton<TimeCounter>.instance.ActivateConsumer(Utils.CurrentLevelName(), false);
    }

    public void IncreaseMoveCount()
    {
        _scoreCounter.IncreaseMoveCount();
    }

    /// <summary>
    /// Returns if the instantiated object is not a GameObject. The gem flies from 15 units above
    /// the puzzle to a fixed target, and the callback passed to StartFlying requests the Puzzle gem
    /// pack.
    /// </summary>
    void TakePuzzleGems(GameObject puzzle)
    {
        var itemGO = Instantiate(_flyingGemPrefab) as GameObject;
        if (!itemGO)
        {
            return;
        }

        Vector3 pos = puzzle.transform.position;
        var startPoint = new Vector3(pos.x, pos.y + 15.0f, pos.z);
        var flyTarget = new Vector3(0.0f, 20.0f, 350.0f);

        var gemsPuzzle = itemGO.GetComponent<FlyingGem>();
        gemsPuzzle.StartFlying(startPoint, flyTarget,
            () => { Seller.RequestGems(GemPack.Puzzle); });
    }
}
