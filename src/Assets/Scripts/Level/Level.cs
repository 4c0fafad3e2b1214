/*
 * Runs one puzzle level. Awake builds the level's controllers from resources named after
 * LevelName, and Start wires their events and those of the level objects into the
 * ChangeStateHandler dispatcher. Fold, bookmark, teleport and sticky-point events flow from there
 * to the player, tutorial, achievement and game-manager singletons. After a bookmark or fold
 * settles, waypoint blocking is recomputed in LateUpdate. Each waypoint's XZ position is tested
 * against the moved items' polygons and their heights are compared, and per-animation start and
 * end snapshots are cached so later checks can reuse them. Day/night switches spread to ink,
 * splines, materials and listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Game;
using Assets.Scripts.Gui.Screens;
using Assets.Scripts.Level.Controllers;
using Assets.Scripts.Level.Objects;
using Assets.Scripts.PreProcessing;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;
using Event = Assets.Scripts.Level.Objects.Event;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Level
{
  public class Level : MonoBehaviour
  {
    /// <summary>
    /// Items passed by the last BookmarkEndMove, copied into this list so LateUpdate can still use
    /// them after the caller's list changes.
    /// </summary>
    private readonly List<InteractiveItem> _interactiveItems = new List<InteractiveItem>();
    /// <summary>
    /// Each waypoint's blocking items, keyed by waypoint name, captured before the end-of-fold
    /// check is applied; emptied whenever a new animation is about to play.
    /// </summary>
    private readonly Dictionary<string, List<InteractiveItem>> _startState = new Dictionary<string, List<InteractiveItem>>();
    /// <summary>
    /// Each waypoint's blocking items after the fold's end state was computed; reused by later
    /// checks that land past half progress.
    /// </summary>
    private readonly Dictionary<string, List<InteractiveItem>> _endState = new Dictionary<string, List<InteractiveItem>>();
    public Waypoint StartWaypoint;
    public Waypoint FinishWaypoint;
    public GameObject RootPaperpart;
    public List<InteractiveItem> InteractiveItemList;
    public List<Waypoint> WaypointList;
    public List<StickyPoint> StickyPointList;
    public List<Spot> SpotList;
    public List<Connector> ConnectorList;
    public List<Teleport> TeleportList;
    public List<Ink> InkList;
    public List<Spline> SplinesList;
    private AutoGetDataController _autoGetDataController;
    private LevelStats _levelStats;
    public string LevelName;
    public ParticleSystem FinishParticle;
    public ParticleSystem RainbowParticle;
    public LevelRenderer LevelRender;

    private Animator _animatorLevel;
    /// <summary>
    /// Last progress seen by ItemMoved; reset to zero when an item reaches a side, so the jump test
    /// starts fresh.
    /// </summary>
    private float _oldProgress;
    /// <summary>
    /// Counts LateUpdate passes since a block check was queued through _runCheckBlock;
    /// _firstTimeCheck picks mesh-built polygons over precomputed ones.
    /// </summary>
    private int _waitBlockTime;
    private bool _runCheckBlock;
    private bool _firstTimeCheck;
    /// <summary>
    /// Set by StartMove and cleared in ItemTakeSidePosition; TakeFolding is awarded only when a
    /// side is reached while this is false.
    /// </summary>
    private bool _startFold;
    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check, unlike
    /// LevelLoadCompleteEvent.
    /// </summary>
    public event Action<LevelMode> LevelModeChangeEvent = a => { };
    public event Action LevelLoadCompleteEvent;
    private Door _door;
    private HeightController _heightController;
    private AnimController _animController;
    private TutorialManager _tutorialManager;
    private SolutionManager _solutionManager;
    private Folder _folder;
    private Solutions.Folder.Manager _folderSolutionManager;
    private LevelMode _levelMode;
    private Plug _levelStartPlug;
    private Plug _levelFinishPlug;
    
    public LevelStats Stats
    {
      get
      {
        return _levelStats;
      }
    }

    /// <summary>
    /// Polygon data of the last animation that played with non-empty polygons; later block checks
    /// look items up here by name.
    /// </summary>
    public PreProcessing.AnimationPolygons AnimationPolygons { get; private set; }

    public LevelMode CurrentLevelMode
    {
      get
      {
        return _levelMode;
      }
    }

    public StoryController StoryController { get; private set; }

    public Door DoorOnLevel
    {
      get
      {
        return _door;
      }
    }

    private void OnLevelStart()
    {
      AnalyticsLaunchLevelSend();
    }

    /// <summary>
    /// Raised once the level has settled, either from the Starter's completion callback or directly
    /// when there is no Starter.
    /// </summary>
    private void OnLevelLoadComplete()
    {
      if (LevelLoadCompleteEvent != null)
        LevelLoadCompleteEvent();
    }

    public void OnHintUsed()
    {
      _levelStats.HintUsed++;
    }

    /// <summary>
    /// Replaces the inspector-set list with every Ink in the scene; runs in Awake, so Subscribe and
    /// Unsubscribe both walk this found set.
    /// </summary>
    private void LoadInk()
    {
      InkList = FindObjectsOfType<Ink>().ToList();
    }

    /// <summary>
    /// The order is connectors, then spots, then sticky points; ConnectController receives this
    /// combined list in Awake.
    /// </summary>
    private List<Impactor> CollectImpactors()
    {
      var list = new List<Impactor>();
      list.AddRange(ConnectorList.ToArray());
      list.AddRange(SpotList.ToArray());
      list.AddRange(StickyPointList.ToArray());
      return list;
    }

    /// <summary>
    /// Requires GetControllers to have run first, because it subscribes to the anim and height
    /// controllers held in the fields.
    /// </summary>
    private void Subscribe()
    {
      StoryController.StoryShowed += HideSomeElements;
      StoryController.StoryHided += ShowSomeElements;
      Singleton<Player>.instance.PlayerMoveEvent += ChangeStateHandler;
      // The side event feeds BookmarkEndMove directly, which only queues a deferred waypoint
      // check.
      _animController.SideEvent += BookmarkEndMove;
      Connector.ConnectCompleteEvent += ChangeStateHandler;
      Spline.PlayerChangesSplineEvent += HandlePlayerSplineChange;
      foreach (var interactiveItem in InteractiveItemList)
        interactiveItem.ChangeStateEvent += ChangeStateHandler;
      foreach (var ink in InkList)
        ink.ChangeStateEvent += ChangeStateHandler;
      // Teleports created later as hints are subscribed one by one through RuntimeSubscribe;
      // MakeTeleport detaches a hint teleport after its jump.
      Teleport.HintTeleportCreateEvent += RuntimeSubscribe;
      foreach (var teleport in TeleportList)
        teleport.ChangeStateEvent += ChangeStateHandler;
      foreach (var stickyPoint in StickyPointList)
        stickyPoint.ChangeStateEvent += ChangeStateHandler;
      _animController.ChangeStateEvent += ChangeStateHandler;
      _heightController.ChangeStateEvent += ChangeStateHandler;
    }

    private void RuntimeSubscribe(LevelObject lObject)
    {
      lObject.ChangeStateEvent += ChangeStateHandler;
    }

    /// <summary>
    /// Called from OnDestroy. The Connector, Spline and Teleport events are static, so leaving this
    /// instance attached to them would keep it referenced after the level is destroyed.
    /// </summary>
    private void Unsubscribe()
    {
      StoryController.StoryShowed -= HideSomeElements;
      StoryController.StoryHided -= ShowSomeElements;
      Connector.ConnectCompleteEvent -= ChangeStateHandler;
      Spline.PlayerChangesSplineEvent -= HandlePlayerSplineChange;
      Teleport.HintTeleportCreateEvent -= RuntimeSubscribe;
      _animController.SideEvent -= BookmarkEndMove;
      foreach (var interactiveItem in InteractiveItemList)
        interactiveItem.ChangeStateEvent -= ChangeStateHandler;
      foreach (var ink in InkList)
        ink.ChangeStateEvent -= ChangeStateHandler;
      foreach (var teleport in TeleportList)
        teleport.ChangeStateEvent -= ChangeStateHandler;
      foreach (var stickyPoint in StickyPointList)
        stickyPoint.ChangeStateEvent -= ChangeStateHandler;
      _animController.ChangeStateEvent -= ChangeStateHandler;
      _heightController.ChangeStateEvent -= ChangeStateHandler;
    }

    private void RuntimeUnsubscribe(IChangeState lObject)
    {
      lObject.ChangeStateEvent -= ChangeStateHandler;
    }

    /// <summary>
    /// Arguments arrive in a string-keyed dictionary and are cast to the type each case expects. A
    /// missing key throws, and a wrong type throws on value-type casts or gives null on the as
    /// casts. Event ids without a case are ignored.
    /// </summary>
    private void ChangeStateHandler(Event id, Dictionary<string, object> args)
    {
      switch (id)
      {
        case Event.ItemStartMove:
          var iitem = args["item"] as InteractiveItem;
          StartMove(iitem);
          break;
        case Event.ItemEndMove:
          var iitemEnd = args["item"] as InteractiveItem;
          EndMove(iitemEnd);
          break;
        case Event.ItemTap:
          var iitemTap = args["item"] as InteractiveItem;
          Tap(iitemTap);
          break;
        case Event.ItemMovedToStart:
        case Event.ItemMovedToEnd:
          ItemTakeSidePosition();
          break;
        case Event.ItemMoved:
          var progress = (float)args["progress"];
          ItemMoved(progress);
          break;
        case Event.SegmentMoved:
          var segmentMove = args["segment"] as Segment;
          var byTap = (bool)args["byTap"];
          var direction = (MoveDirection)(int)args["direction"];
          var orientation = (MoveOrientation)(int)args["orientation"];
          SelectAnimation(segmentMove, byTap, direction, orientation);
          break;
        case Event.SegmentUpdated:
          var animationProgress = (float)args["animationProgress"];
          UpdateCurrentAnimation(animationProgress);
          break;
        case Event.SegmentEndAnim:
          SegmentEndAnimation();
          break;
        case Event.BookmarkStartMove:
          var bookmarkItem = args["bookmark"] as Bookmark;
          BookmarkStartMove(bookmarkItem);
          break;
        case Event.BookmarkEndMove:
          var listItems = args["items"] as List<InteractiveItem>;
          var firstTime = (bool)args["firstTime"];
          BookmarkEndMove(listItems, firstTime);
          // Bookmark moves are counted here; folds are counted in SegmentEndAnimation and hint
          // teleports in MakeTeleport.
          Singleton<GameManager>.instance.IncreaseMoveCount();
          break;
        case Event.BookmarkWillMoveToState:
          var item = args["item"] as Bookmark;
          var state = (int)args["state"];
          var startDir = (Vector3)args["startDir"];
          BookmarkWillMoveToState(item, state, startDir);
          break;
        case Event.AcChangeState:
          Singleton<TutorialManager>.instance.AnimChangeState();
          break;
        case Event.HeightControllerSetStartHeight:
          Singleton<Player>.instance.FlattenRestore();
          break;
        case Event.StickyPointTurnPlayer:
          var stickPoint = args["stickyPoint"] as StickyPoint;
          MovePlayerToStickyPoint(stickPoint);
          break;
        case Event.Teleport:
          var hint = (bool)args["hint"];
          var waypoint = args["waypoint"] as Waypoint;
          var levelObject = args["levelObject"] as LevelObject;
          MakeTeleport(waypoint, levelObject, hint);
          break;
        case Event.PlayerEndMove:
          PlayerEndMove();
          break;
      }
    }

    /// <summary>
    /// A NullReferenceException from the tutorial or player calls is logged, along with its Data
    /// entries, and swallowed. _startFold is set before the try, so it stays set even when
    /// notification fails.
    /// </summary>
    private void StartMove(InteractiveItem item)
    {
      _startFold = true;
      try
      {
        _tutorialManager.SendMoveEvent(item, true);
        Singleton<Player>.instance.SendMoveEvent(item, true);
        Singleton<Player>.instance.StartHubleInteraction();
      }
      catch (NullReferenceException ex)
      {
        Debug.LogError("Level.StartMove() error. Some object doesn't exist" + ex.Message + "; " + ex.Source);
        foreach (KeyValuePair<object, object> ddd in ex.Data)
        {
          Debug.Log("Key: " + ddd.Key + "; Val: " + ddd.Value);
        }
      }
    }

    /// <summary>
    /// Mirrors StartMove, but without the exception guard, and also resets the anim controller's
    /// state.
    /// </summary>
    private void EndMove(InteractiveItem item)
    {
      _tutorialManager.SendMoveEvent(item, false);
      Singleton<Player>.instance.SendMoveEvent(item, false);
      Singleton<Player>.instance.StopHubleInteraction();
      _animController.Reset();
    }

    private static void Tap(InteractiveItem item)
    {
      Singleton<Player>.instance.RestartAutoPlayFlatten(item);
    }

    private void ItemTakeSidePosition()
    {
      _oldProgress = 0f;
      if (!_startFold)
        Singleton<Achievements>.instance.TakeFolding();
      _startFold = false;
    }

    /// <summary>
    /// A sticky point holding the player is told to recharge while progress is in the 0.3–0.7 band
    /// or jumped more than 0.4 since the last call. For example, 0.5 recharges, 0.1→0.6 recharges,
    /// and 0.1→0.25 does not.
    /// </summary>
    private void ItemMoved(float progress)
    {
      var stickyPoint = PlayerStickyPoint();
      if (stickyPoint != null)
      {
        if ((progress > 0.3f && progress < 0.7f) || Math.Abs(progress - _oldProgress) > 0.4f)
          stickyPoint.SendRechargeMessage();
      }
      _oldProgress = progress;
    }

    /// <summary>
    /// Finds the animation that matches the gesture, plays it through Folder and configures the
    /// segment. Snapshots are cleared before playing so the new animation's block states are
    /// rebuilt. It returns early if no animation is found, if playback fails, or if the polygons
    /// are empty; in that last case AnimationPolygons keeps its previous value.
    /// </summary>
    private void SelectAnimation(Segment segment, bool byTap, MoveDirection direction, MoveOrientation orientation)
    {
      if (byTap)
        _startFold = false;

      var currentAnimation = _animController.SearchAnimation(segment, byTap, direction, orientation);
      if (currentAnimation == null)
        return;

      ClearWaypointLists();
      PreProcessing.AnimationPolygons animPolys;
      var isPlayed = _folder.PlayAnimation(currentAnimation, out animPolys, true);
      if (!isPlayed)
        return;

      if (animPolys == null || animPolys.PolygonItems.Count == 0)
      {
        Debug.LogError("Poligons for animation do not contain info");
        return;
      }
      AnimationPolygons = animPolys;

      var usedItems = currentAnimation.GetUsedItems();
      var progress = currentAnimation.Progress;

      // Tap animations send each used item through StartMove so the tutorial and player get drag
      // notifications; drag animations give the segment the precomputed polygons instead.
      if (byTap)
      {
        foreach (var usedItem in usedItems)
          StartMove(usedItem);

        segment.SetupTapAnimation(usedItems, progress);
      }
      else
      {
        segment.SetupAnimation(usedItems, AnimationPolygons.PolygonItems, progress);
      }
    }

    /// <summary>
    /// Blinks every item the height controller reports as blocked; returns false only when none are
    /// blocked.
    /// </summary>
    private bool IsBlocked(List<InteractiveItem> items)
    {
      var blockedItems = _heightController.GetBlockedItems(items);
      if (blockedItems.Count == 0)
        return false;

      foreach (var item in blockedItems)
      {
        BlinkPaperpart(item);
      }
      return true;
    }

    /// <summary>
    /// A blocked bookmark still gets OnStartMove, flagged true; an unblocked one is first lifted
    /// above all items.
    /// </summary>
    private void BookmarkStartMove(Bookmark bookmark)
    {
      var isBlocked = IsBlocked(new List<InteractiveItem>() { bookmark });
      if (isBlocked)
      {
        bookmark.OnStartMove(true);
      }
      else
      {
        _heightController.LiftItemOverAll(bookmark);
        bookmark.OnStartMove(false);
      }
    }

    private void UpdateCurrentAnimation(float progress)
    {
      _folder.UpdateProgress(progress, true);
    }

    /// <summary>
    /// When the player stands on a sticky point, it gets every StickyPoint under the animated
    /// items' bones as the set to check. Item states are then applied and the move is counted.
    /// </summary>
    private void SegmentEndAnimation()
    {
      var currentAnimation = _animController.CurrentAnimation;
      if (currentAnimation != null)
      {
        var stickyPoint = PlayerStickyPoint();
        if (stickyPoint != null)
        {
          var animatedItems = currentAnimation.GetUsedItems();
          var stickyPoints = animatedItems.SelectMany(item => item.BoneObject.GetComponentsInChildren<StickyPoint>());
          stickyPoint.CheckStickyPoints = stickyPoints.ToList();
        }
      }
      _animController.UpdateChangedItemState();
      Singleton<GameManager>.instance.IncreaseMoveCount();
    }

    /// <summary>
    /// Moves the bookmark to the target state only so the height controller can compute its new
    /// level and height, then starts the smooth move with that height.
    /// </summary>
    private void BookmarkWillMoveToState(Bookmark bookmark, int state, Vector3 startDir)
    {
      var position = bookmark.GetPosition();
      bookmark.MoveBookmarkInPosition(state);
      _heightController.UpdateItemLevel(bookmark);
      var newHeight = _heightController.GetHeight(bookmark);
      //restore position for solve problem with smoothly anim
      bookmark.SetPosition(position);
      bookmark.StartSmooth(state, newHeight, startDir);
      Singleton<Achievements>.instance.TakeBookmarkMoved();
    }

    /// <summary>
    /// After the jump, the held sticky point is taken from the player's nearest waypoint rather
    /// than from the target waypoint.
    /// </summary>
    private void MovePlayerToStickyPoint(StickyPoint stickyPoint)
    {
      var waypoint = stickyPoint.Waypoint;
      Singleton<Player>.instance.TurnHeads();
      Singleton<Player>.instance.JumpToWaypoint(waypoint);
      Singleton<Player>.instance.StopMovement();
      SetCurrentSticky(Singleton<Player>.instance.NearWaypoint());
      Singleton<Achievements>.instance.UpdateStickAchievement();
    }

    /// <summary>
    /// Non-hint teleports update an achievement. Hint teleports count as a move and detach the
    /// teleport from this handler.
    /// </summary>
    private void MakeTeleport(Waypoint target, IChangeState levelObject, bool hint)
    {
      Singleton<Player>.instance.JumpToWaypoint(target);
      Singleton<Player>.instance.StopMovement();
      Singleton<Player>.instance.FlattenRestore();
      SetCurrentSticky(Singleton<Player>.instance.NearWaypoint());

      if (!hint)
        Singleton<Achievements>.instance.UpdateTeleportAchievment();
      else
      {
        Singleton<GameManager>.instance.IncreaseMoveCount();
        RuntimeUnsubscribe(levelObject);
      }
    }

    private void PlayerEndMove()
    {
      SetCurrentSticky(Singleton<Player>.instance.NearWaypoint());
    }

    /// <summary>
    /// Returns null unless the player's nearest waypoint is flagged OnStickyPoint; otherwise
    /// returns the first sticky point on that waypoint, or null if none matches.
    /// </summary>
    private StickyPoint PlayerStickyPoint()
    {
      return Singleton<Player>.instance.NearWaypoint().OnStickyPoint ? StickyPointList.Find(sp => sp.Waypoint == Singleton<Player>.instance.NearWaypoint()) : null;
    }

    /// <summary>
    /// Every sticky point is reassigned, so only those whose waypoint equals the argument end up
    /// holding the player.
    /// </summary>
    private void SetCurrentSticky(UnityEngine.Object waypoint)
    {
      foreach (var stickyPoint in StickyPointList)
        stickyPoint.IsContainPlayer = waypoint == stickyPoint.Waypoint;
    }

    /// <summary>
    /// Leaving onto no spline (toSpline null) keeps the current mode.
    /// </summary>
    private void HandlePlayerSplineChange(Spline fromSpline, Spline toSpline)
    {
      if (toSpline != null)
        ChangeLevelInkType(toSpline.SplineLevelMode);
    }

    /// <summary>
    /// Does nothing when the mode is unchanged. Night turns the ink bottle and ink layer on and
    /// plays a sound, and the puzzle is visible only by day. LevelModeChangeEvent listeners run
    /// after materials, inks and splines are updated.
    /// </summary>
    public void ChangeLevelInkType(LevelMode levelMode)
    {
      if (levelMode != _levelMode)
      {
        _levelMode = levelMode;
        var val = _levelMode == LevelMode.Night;
        InkBottle.IsInk = val;
        if (val)
          SoundManager.PlaySound("light_out", false);
        LevelRender.ChangeMaterial(_levelMode);
        foreach (var ink in InkList)
          ink.ChangeInk(_levelMode);
        StoryController.SetPuzzleVisible(_levelMode == LevelMode.Day);
        Singleton<Player>.instance.ChangeMaterial(_levelMode);
        Singleton<InteractiveTable>.instance.ChangeMaterial(_levelMode);
        foreach(var spline in SplinesList)
          spline.OnLevelModeChanged(_levelMode);
        LevelModeChangeEvent(_levelMode);
        Singleton<BindingController>.instance.ChangeInkLayer(val);
        Singleton<Achievements>.instance.UpdateNightVisionAchievement();
      }
    }

    /// <summary>
    /// Matches by GameObject name; the first item in list order wins on duplicates, and null is
    /// returned when nothing matches.
    /// </summary>
    public InteractiveItem GetInteractiveItem(string wpName)
    {
      return InteractiveItemList.FirstOrDefault(item => item.name == wpName);
    }

    private Waypoint GetWaypoint(string wpName)
    {
      return WaypointList.FirstOrDefault(waypoint => waypoint.name == wpName);
    }

    /// <summary>
    /// Unknown names give null entries, so the result has the same length as the input; ["a","x"]
    /// gives [waypoint a, null].
    /// </summary>
    private List<Waypoint> GetWaypointsByNames(IEnumerable<string> wpNames)
    {
      Func<string, Waypoint> function = GetWaypoint;
      return wpNames.Select(function).ToList();
    }

    /// <summary>
    /// Reassigns the anim and height fields from their singletons, then builds Folder and the
    /// solution manager from them. Must run before Subscribe and before any fold event.
    /// </summary>
    private void GetControllers()
    {
      _heightController = Singleton<HeightController>.instance;
      _animController = Singleton<AnimController>.instance;
      _autoGetDataController = Singleton<PreProcessing.AutoGetDataController>.instance;
      _folder = new Folder(_animController, _heightController, _autoGetDataController);
      _folderSolutionManager = new Solutions.Folder.Manager(_heightController, _animController, InteractiveItemList);
      _autoGetDataController.Init(InteractiveItemList, _animController, _folder, _folderSolutionManager);
    }

    /// <summary>
    /// With a Starter, the first block check, flatten restore and load-complete event wait for its
    /// playback callback; without one they run at once. Both paths build polygons from meshes.
    /// </summary>
    private void StartBlocked()
    {
      var starter = Singleton<Starter>.instance;
      if (starter != null)
      {
        starter.Init(_animController, _heightController, InteractiveItemList);
        starter.Play(() =>
                     {
                       BlockWaypoint(InteractiveItemList, true);
                       Singleton<Player>.instance.FlattenRestore();
                       OnLevelLoadComplete();
                     });
      }
      else
      {
        BlockWaypoint(InteractiveItemList, true);
        OnLevelLoadComplete();
      }
    }

    /// <summary>
    /// Places a sphere marker, scaled to 15, at the transform's world position and parents it
    /// there.
    /// </summary>
    private static void CreateShape(Transform transf, Color color)
    {
      var gameObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
      gameObject.transform.localPosition = Vector3.zero;
      gameObject.transform.position = transf.position;
      gameObject.transform.localScale = new Vector3(15f, 15f, 15f);
      gameObject.transform.parent = transf;
      gameObject.GetComponent<Renderer>().material.color = color;
    }
    #region  binders and waypoint control
    /// <summary>
    /// Only queues the check; LateUpdate later runs BlockWaypoint with createPoly as its firstTime
    /// flag.
    /// </summary>
    private void BookmarkEndMove(List<InteractiveItem> interactiveItems, bool createPoly)
    {
      _interactiveItems.Clear();
      _interactiveItems.AddRange(interactiveItems);
      _firstTimeCheck = createPoly;
      _runCheckBlock = true;
    }

    private void ClearWaypointLists()
    {
      _startState.Clear();
      _endState.Clear();
    }

    /// <summary>
    /// With firstTime, the given items are tested from fresh polygons. Otherwise, above 0.5
    /// progress the start snapshot is captured once, then the end snapshot is reapplied, or
    /// computed and captured if there is none. At or below 0.5 the start snapshot is restored if
    /// one exists. Example: a check at 0.8 saves start, computes and saves end; a check at 0.2
    /// restores start; a check at 0.9 reapplies end without geometry. Impactors and waypoint state
    /// are updated on every path.
    /// </summary>
    private void BlockWaypoint(IEnumerable<InteractiveItem> interactiveItems, bool firstTime)
    {
      if (firstTime)
      {
        foreach (var item in interactiveItems)
          CheckWaypointOnBlock(item, true);
      }
      else
      {
        var progress = _animController.GetCurrentProgress();
        if (progress > 0.5f)
        {
          if (_startState.Count == 0)
          {
            foreach (var waypoint in WaypointList)
            {
              var blokingItems = waypoint.BlockingItem.ToList();
              _startState.Add(waypoint.name, blokingItems);
            }
          }

          if (_endState.Count != 0)
            SetWaypointState(_endState);
          else
          {
            foreach (var item in interactiveItems)
              CheckWaypointOnBlock(item);
            foreach (var waypoint in WaypointList)
            {
              var blokingItems = waypoint.BlockingItem.ToList();
              _endState.Add(waypoint.name, blokingItems);
            }
          }
        }
        else if (_startState.Count != 0)
          SetWaypointState(_startState);
      }

      NonScriptableSingleton<ConnectController>.instance.UpdateAllImpactor();
      Waypoint.CompleteUpdateState(_levelMode);
    }

    /// <summary>
    /// A waypoint missing from the snapshot is logged and keeps its current block list.
    /// </summary>
    private void SetWaypointState(IDictionary<string, List<InteractiveItem>> state)
    {
      foreach (var waypoint in WaypointList)
      {
        if (!state.ContainsKey(waypoint.name))
        {
          Debug.Log(String.Format("state for {0} not found", waypoint.name));
          continue;
        }
        var inter = state[waypoint.name];
        waypoint.SetBlockList(inter);
      }
    }

    /// <summary>
    /// Later checks prefer the animation's precomputed polygons for this item's name and fall back
    /// to its meshes. The spot filter then removes every blocking item the spot rejects, not only
    /// this item.
    /// </summary>
    private void CheckWaypointOnBlock(InteractiveItem item, bool firstTime = false)
    {
      var allPolygons = new List<List<Vector2>>();
      if (firstTime)
        allPolygons = Geometry.CreatePolygon(item.transform, item.GetMeshes());
      else
      {
        var precalcPoly = (AnimationPolygons != null) 
          ? AnimationPolygons.PolygonItems.Find(itemSearch => itemSearch.PaperpartName == item.name)
          : null;
        if(precalcPoly != null)
          allPolygons = precalcPoly.Poligons;
        else
        {
          Debug.Log("polygon not found create real");
          allPolygons = Geometry.CreatePolygon(item.transform, item.GetMeshes());
        }
      }
      foreach (var waypoint in WaypointList)
      {
        var ppp = waypoint;
        var isIn = allPolygons.Any(polygon =>
        {
          // Polygons lie in the XZ plane, so the waypoint's X and Z form the test point and its
          // height is ignored.
          var pointInZNormal = new Vector2(ppp.transform.position.x, ppp.transform.position.z);
          return Geometry.IsPointInPolygon(polygon.ToArray(), pointInZNormal);
        });

        isIn = isIn && OnBottom(waypoint, item, firstTime);

        if (isIn)
          waypoint.AddBlokingItem(item);
        else
          waypoint.RemoveBlokingItem(item);

        var spot = SpotList.Find(sp => sp.Waypoint == waypoint);
        if (spot == null)
          continue;
        var spotCorrectedItems = waypoint.BlockingItem.Where(iItem => !spot.CanBeBlockedByItem(iItem)).ToList();
        foreach (var iitem in spotCorrectedItems)
          waypoint.RemoveBlokingItem(iitem);
      }
    }

    /// <summary>
    /// On the item's own bone, the waypoint counts as covered only when its forward vector points
    /// level or down (y ≤ 0). Otherwise the item covers it when its height exceeds that of the
    /// first interactive item on the waypoint's parent bone, or 0 if there is none. For example, 3
    /// against 2 blocks but equal heights do not. First checks use current heights; later checks
    /// use new heights.
    /// </summary>
    private bool OnBottom(Waypoint waypoint, InteractiveItem item, bool firstTime)
    {
      if (waypoint.ParentObject.gameObject == item.BoneObject.gameObject)
        return waypoint.transform.forward.y <= 0;

      var bone = waypoint.ParentObject.GetComponent<Bone>();
      InteractiveItem colissionItem = null;
      if (bone != null && bone.InteractiveItems.Count > 0)
        colissionItem = bone.InteractiveItems[0];
      float colissionHeight = 0;
      var itemHeight = firstTime ? _heightController.GetHeight(item) : _heightController.GetNewHeight(item);

      if (colissionItem == null)
        return colissionHeight < itemHeight;
      
      colissionHeight = firstTime ? _heightController.GetHeight(colissionItem) : _heightController.GetNewHeight(colissionItem);
      return colissionHeight < itemHeight;
    }
    #endregion

    public void SendPause(bool pause)
    {
      StoryController.SetPause(pause);
    }

    public bool CheckPhoto()
    {
      return StoryController.IsPhotoStay;
    }

    private void BlinkPaperpart(InteractiveItem item)
    {
      LevelRenderer.BlinkPaperpart(item);
    }

    #region complete level
    /// <summary>
    /// Increments this level's persisted launch counter; runs once, from Start.
    /// </summary>
    private void AnalyticsLaunchLevelSend()
    {
      var analyticsLaunchLevelCount = UserConfig.RestoreLaunchLevelCount(LevelName);
      analyticsLaunchLevelCount++;
      UserConfig.SaveLaunchLevelCount(LevelName, analyticsLaunchLevelCount);
    }

    /// <summary>
    /// PlayTime holds the Time.time recorded in Start, so here it becomes the elapsed time minus
    /// paused time; starting at 10, completing at 100 with 15 paused gives 75.
    /// </summary>
    public void Complete(int starCount, float pausedTime)
    {
      var currentTime = Time.time;
      var deltaTime = currentTime - _levelStats.PlayTime - pausedTime;

      _levelStats.Stars = starCount;
      _levelStats.PlayTime = deltaTime;

      Singleton<BindingController>.instance.DisableAllBinders();
      // Folds after completion no longer queue block checks.
      _animController.SideEvent -= BookmarkEndMove;
    }

    public void SetInGalleryState(bool state)
    {
    }
    #endregion

    public static Spline GetPlayerSpline()
    {
      return Singleton<Player>.instance.CurrentSpline();
    }

    /// <summary>
    /// Returns the first spline with that name, or null.
    /// </summary>
    public Spline GetSplineByName(string splineName)
    {
      return SplinesList.Find(x => x.name == splineName);
    }

    /// <summary>
    /// Returns the first spline containing the waypoint, or null.
    /// </summary>
    public Spline GetWaypointSpline(Waypoint waypoint)
    {
      return SplinesList.Find(spline => spline.IsContainWaypoint(waypoint));
    }

    /// <summary>
    /// If the anim controller prefab for LevelName is missing, Awake stops there and the height,
    /// solution, story, tutorial and ink setup never happen. The Starter prefab is optional.
    /// </summary>
    private void Awake()
    {
      _animatorLevel = gameObject.GetComponent<Animator>();

      #region setup animcontroller
      var animControllerGO = Instantiate(Resources.Load("AnimConrollers/AnimController_" + LevelName)) as GameObject;
      if (animControllerGO == null)
      {
        Debug.LogError("animControllerGO is null");
        return;
      }

      _animController = animControllerGO.GetComponent<AnimController>();
      _animController.Setup(_animatorLevel);
      #endregion

      #region setup heightcontroller
      var heightControllerGO = new GameObject("HeightController");
      _heightController = heightControllerGO.AddComponent<HeightController>();
      _heightController.Init(RootPaperpart, InteractiveItemList, _animController);
      #endregion

      var starterObj = Resources.Load("Starter/Starter_" + LevelName);
      if (starterObj != null)
        Instantiate(starterObj);

      #region setup solutions
      var solutionGO = new GameObject("SolutionManager");
      _solutionManager = solutionGO.AddComponent<SolutionManager>();
      _solutionManager.DropOnLevelHints();
      #endregion

      #region setup storycontroller
      var storyGO = new GameObject(string.Format("StoryController_{0}", LevelName));
      StoryController = storyGO.AddComponent<StoryController>();
      // Star waypoint names are resolved against WaypointList; a name with no match reaches Setup
      // as null.
      StoryController.Setup(GetWaypointsByNames(StoryController.GetStarWaypoints()));
      #endregion

      #region setup tutorial manager
      var tutorialGO = new GameObject("TutorialManager");
      _tutorialManager = tutorialGO.AddComponent<TutorialManager>();
      _tutorialManager.Setup(WaypointList, InteractiveItemList);
      #endregion

      var levelBalanceObj = new GameObject("LevelBalance");

      _door = FindObjectOfType<Door>();

      LoadInk();
      // Splines receive the initial mode before any spline-change event can arrive.
      foreach (var spline in SplinesList)
        spline.OnLevelModeChanged(_levelMode);
      NonScriptableSingleton<ConnectController>.instance.Init(CollectImpactors());
    }

    /// <summary>
    /// Controllers must exist before Subscribe, and PlayTime is stamped last as the start time that
    /// Complete later subtracts.
    /// </summary>
    private void Start()
    {
      GetControllers();
      Subscribe();
      SetupStickyPoints();
      SetupConnectors();
      SetupPlugs();
      SetupFinishParticle();
      StartBlocked();
      OnLevelStart();
      _levelStats.PlayTime = Time.time;
    }

    /// <summary>
    /// The first pass after queuing raises the counter to 1 and the second runs the check, so
    /// blocking is computed one frame later than the queuing frame. A new request while waiting
    /// replaces the items and flag without resetting the counter.
    /// </summary>
    private void LateUpdate()
    {
      if (!_runCheckBlock)
        return;

      if (_waitBlockTime == 1)
      {
        _waitBlockTime = 0;
        _runCheckBlock = false;
        BlockWaypoint(_interactiveItems, _firstTimeCheck);
      }
      else
        _waitBlockTime++;
    }

    private void OnDestroy()
    {
      Unsubscribe();
    }

    /// <summary>
    /// While a story is shown, the gem counter and tutorial are hidden; ShowSomeElements restores
    /// both when it hides.
    /// </summary>
    private static void HideSomeElements()
    {
      Singleton<GameScreen>.instance.HideGemCounter();
      Singleton<TutorialManager>.instance.HideTutorial();
    }

    private static void ShowSomeElements()
    {
      Singleton<GameScreen>.instance.ShowGemCounter();
      Singleton<TutorialManager>.instance.ShowTutorial();
    }

    /// <summary>
    /// Each sticky point receives the full list, including itself.
    /// </summary>
    private void SetupStickyPoints()
    {
      foreach (var stickyPoint in StickyPointList)
        stickyPoint.Init(StickyPointList);
    }

    private void SetupConnectors()
    {
      foreach (var connector in ConnectorList)
        connector.Setup();
    }

    /// <summary>
    /// A prefab instance without a Plug stays in the scene unlinked to any waypoint.
    /// </summary>
    private void SetupPlugs()
    {
      var startPlugGO = Resources.Load("Objects/LevelStart") as GameObject;
      var finishPlugGo = Resources.Load("Objects/LevelFinish") as GameObject;
      var startInst = Instantiate(startPlugGO) as GameObject;
      var finishInst = Instantiate(finishPlugGo) as GameObject;
      _levelStartPlug = startInst.GetComponent<Plug>();
      if (_levelStartPlug != null)
        _levelStartPlug.TargetWaypoint = StartWaypoint;
      _levelFinishPlug = finishInst.GetComponent<Plug>();
      if (_levelFinishPlug != null)
        _levelFinishPlug.TargetWaypoint = FinishWaypoint;
    }

    /// <summary>
    /// The rainbow is left unparented at the origin, while the finish particle sits at
    /// FinishWaypoint's local origin. If the rainbow prefab fails to load, the finish particle is
    /// not created.
    /// </summary>
    private void SetupFinishParticle()
    {
      var rainbowRes = Instantiate(Resources.Load("Prefabs/Finish/RainbowParticle")) as GameObject;
      if (rainbowRes == null)
      {
        Debug.LogError("rainbowParticle is null");
        return;
      }

      RainbowParticle = rainbowRes.GetComponent<ParticleSystem>();
      rainbowRes.transform.localPosition = Vector3.zero;
      
      var finish = Instantiate(Resources.Load("Prefabs/Finish/FinishParticle")) as GameObject;
      if (finish == null)
      {
        Debug.LogError("finishParticle is null");
        return;
      }

      FinishParticle = finish.GetComponent<ParticleSystem>();
      finish.transform.parent = FinishWaypoint.transform;
      finish.transform.localPosition = Vector3.zero;
    }

    private void IndicatiWp()
    {
      foreach (var waypoint in WaypointList)
        CreateShape(waypoint.transform, Color.yellow);
    }

    /// <summary>
    /// True when any ink controls this waypoint; false for an empty ink list.
    /// </summary>
    public bool IsInkWaypoint(Waypoint waypoint)
    {
      return InkList.Any(ink => ink.ControlWaypoint == waypoint);
    }
  }
}
