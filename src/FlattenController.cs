/*
 * Tracks whether the player character is pressed flat under paper items and drives the "Flatten"
 * pose on its Animator. StartItemMove sorts the items of the current paper animation into items
 * that will cover the player (_blockItems) and items that will uncover it (_unblockItems). While
 * that move runs, Update maps the animation controller's progress onto the pose and raises the
 * start and end events. EndItemMove commits the sorted lists into _allFlattenItemList once the
 * move has passed its halfway point. Bookmarks skip that path and play a short timed pose through
 * a coroutine, and FlattenRestore rebuilds the covering list from the player's position and
 * height. Setup must run first, because every path uses the animator, transform and controller
 * singletons it stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Controllers;
using Assets.Scripts.Level.Objects;
using UnityEngine;

/// <summary>
/// A single instance is reached through Singleton; while the player is flattened, the touch
/// collider is switched off.
/// </summary>
public class FlattenController : Singleton<FlattenController>
{
    /// <summary>
    /// MappingPlayer disables this while the player is flattened and enables it otherwise.
    /// </summary>
    public GameObject touchCollider;

    private bool _flatten;
    /// <summary>
    /// Writing the property also updates the animator and the touch collider through
    /// SetAnimatorFlatten. Writing _flatten directly, as InitVariables does, skips both.
    /// </summary>
    public bool Flatten
    {
        get { return _flatten; }
        private set
        {
            _flatten = value;
            SetAnimatorFlatten(_flatten);
        }
    }
    /// <summary>
    /// True while Update should map the running paper animation onto the pose. StartItemMove or
    /// ReStartFlatten sets it only when the sorted item lists call for a pose change, and
    /// SaveFlatten and EndItemMove clear it.
    /// </summary>
    private bool _active;
    private bool _endShow;
    
    /// <summary>
    /// Picks the mapping Update uses. True means the player was already flattened when the move
    /// started and selects CalcUnFlattenProgress; false selects CalcFlattenProgress.
    /// </summary>
    private bool _opening;
    /// <summary>
    /// True from a non-bookmark StartItemMove until the matching EndItemMove. A second
    /// StartItemMove is ignored while it is set.
    /// </summary>
    private bool _process;
    /// <summary>
    /// Multiplier that makes the pose finish sooner the closer the player is to the moving item.
    /// Zero means no value has been computed for this move yet; see SpeedFlatten.
    /// </summary>
    private float _speedFlatten;

    /// <summary>
    /// The StickyPoint the player was parented to when a Move-type animation started. Update
    /// compares against it to notice the player switching surfaces in the middle of a move.
    /// </summary>
    private StickyPoint _stickyPoint;
    
    /// <summary>
    /// Items currently covering the player. In the bookmark and restore paths, the player stays
    /// flattened while this list is non-empty.
    /// </summary>
    private List<InteractiveItem> _allFlattenItemList;
    /// <summary>
    /// Items the running move will bring over the player (block) or take away from it (unblock).
    /// Both lists are rebuilt for each move and cleared when it ends or restarts.
    /// </summary>
    private List<InteractiveItem> _blockItems;
    private List<InteractiveItem> _unblockItems;

    /// <summary>
    /// World polygons of each used item, captured when a move starts. ReStartFlatten uses them to
    /// test the player against where an item was before it moved.
    /// </summary>
    private Dictionary<InteractiveItem, List<List<Vector2>>> _startPolygons = new Dictionary<InteractiveItem, List<List<Vector2>>>();

    /// <summary>
    /// True while the player sits on a different sticky point than the one recorded at move start.
    /// Each toggle triggers exactly one re-sort.
    /// </summary>
    private bool _activeSecond;
    /// <summary>
    /// The item passed to StartItemMove, kept so ReStartFlatten can recompute the speed from it.
    /// </summary>
    private InteractiveItem _activeItem;

    private Player _player;
    private AnimController _animController;

    /// <summary>
    /// Normalized time passed to the Flatten animation state.
    /// </summary>
    private float _progressFlatten;
    /// <summary>
    /// Last progress seen by the Calc methods, from 0 to 1. Comparing against it detects threshold
    /// crossings and avoids replaying a frame whose progress did not change.
    /// </summary>
    private float _itemProgress;
    private Transform _playerTransform;
    private Animator _animator;

    /// <summary>
    /// When false, GetProgress reads the animation backwards (1 - progress). A move restarted past
    /// its midpoint therefore counts from the far end.
    /// </summary>
    private bool normal;
    /// <summary>
    /// Elapsed seconds of the running AutoPlayAnimationFlatten. It is a field rather than a local,
    /// so every caller resets it to zero before starting the coroutine.
    /// </summary>
    private float time;

    /// <summary>
    /// Set when a bookmark tap started an auto-played flatten. RestartAutoPlayFlatten acts only
    /// while it is set, and EndItemMove clears it.
    /// </summary>
    private bool _subscribeItemTap;
    public event Action StartFlattenEvent;
    public event Action EndFlattenEvent;
    public event Action StartUnflattenEvent;
    public event Action EndUnflattenEvent;

    /// <summary>
    /// Stores the animator and transform that every other path uses, and creates the item lists
    /// through InitVariables. Calling it again discards the current covering list.
    /// </summary>
    public void Setup(Animator animator, Transform trans)
    {
        _animator = animator;
        _playerTransform = trans;
        _animController = AnimController.instance;
        _player = Player.instance;
        InitVariables();
    }

    /// <summary>
    /// Each frame runs two independent checks: pose mapping while a move is active, and a
    /// surface-switch check while a Move-type animation has a recorded sticky point.
    /// </summary>
    private void Update()
    {
        if (_active)
        {
            var process = _opening
                ? CalcUnFlattenProgress()
                : CalcFlattenProgress();

            // The pose is written only when the player is in the flattened state and the progress
            // changed since the last frame.
            if (Flatten && process)
            {
                PlayAnimation(_progressFlatten);
            }
        }

        // Unity's object truth test is false both when no sticky point was recorded and when it
        // has been destroyed.
        if (_stickyPoint)
        {
            var firstSpline = _stickyPoint == OnStickyPoint();

            // Each change of surface causes one re-sort. Leaving the recorded point sets
            // _activeSecond, returning to it clears the flag, and further frames on the same side
            // do nothing. SaveFlatten must run before ReStartFlatten because it clears the lists
            // that ReStartFlatten refills.
            if (!firstSpline && !_activeSecond)
            {
                _activeSecond = true;
                SaveFlatten();
                ReStartFlatten();
            }
            else if (firstSpline && _activeSecond)
            {
                _activeSecond = false;
                SaveFlatten();
                ReStartFlatten();
            }
        }
    }

    /// <summary>
    /// Freezes the outcome of the move so far, but only while a move is in progress. Each used item
    /// whose polygons contain this transform's XZ position counts as covering; every other used
    /// item is dropped. The per-move lists and the speed are reset in every case.
    /// </summary>
    private void SaveFlatten()
    {
        if (_process)
        {
            _active = false;

            var usedItems = _animController.GetUsedItems();
            // This is a point test on this component's transform, whereas other checks use
            // _playerTransform with a circle of radius 15.
            var playerPos = new Vector2(transform.position.x, transform.position.z);

            foreach (var usedItem in usedItems)
            {
                var meshes = usedItem.GetMeshes();
                var polygons = Geometry.CreatePolygon(usedItem.transform, meshes);

                if (Geometry.IsPointInPolygons(polygons, playerPos))
                {
                    if (!_allFlattenItemList.Contains(usedItem))
                    {
                        _allFlattenItemList.Add(usedItem);
                    }
                }
                else
                {
                    _allFlattenItemList.Remove(usedItem);
                }
            }
        }

        _blockItems.Clear();
        _unblockItems.Clear();
        _speedFlatten = 0f;
    }

    /// <summary>
    /// Re-sorts items after the player switches surfaces in the middle of a move, using the
    /// animation's current progress, then restarts the progress mapping from zero.
    /// </summary>
    private void ReStartFlatten()
    {
        var involvedItems = _animController.CurrentAnimation.InvolvedItems();
        var usedItems = _animController.GetUsedItems();
        var currentProgress = _animController.GetCurrentProgress();
        var playerOnMovedPart = PlayerOnMovedPart(usedItems);

        // When the player is on the moving part, an involved item that already covers the player
        // keeps covering it, and every other involved item unblocks.
        if (playerOnMovedPart)
        {
            foreach (var involvedItem in involvedItems)
            {
                if (_allFlattenItemList.Contains(involvedItem))
                {
                    _blockItems.Add(involvedItem);
                }
                else
                {
                    _unblockItems.Add(involvedItem);
                }
            }
        }
        else
        {
            foreach (var usedItem in usedItems)
            {
                // Past the midpoint, the snapshot from StartItemMove decides; at or before it, the
                // item's final polygon decides. For example, at progress 0.7 an item whose start
                // polygon touches the player goes to _blockItems.
                var inPosition = currentProgress > 0.5f
                    ? PlayerInItemStartPosition(usedItem)
                    : PlayerInItemEndPosition(usedItem);

                if (inPosition)
                {
                    _blockItems.Add(usedItem);
                }
                else
                {
                    _unblockItems.Add(usedItem);
                }
            }
        }

        // Uses the same activation rule as StartItemMove. A flattened player animates only when
        // every covering item and every blocking item is also in the unblock list; an unflattened
        // player animates when any item will block.
        if (Flatten)
        {
            _opening = true;
            _active = !_allFlattenItemList.Except(_unblockItems).Any();
            _active = _active && !_blockItems.Except(_unblockItems).Any();
        }
        else
        {
            _opening = false;
            if (_blockItems.Any())
                _active = true;
        }

        if (_active)
        {
            SpeedFlatten(_activeItem);
        }

        // At current progress 0.7, normal becomes false and GetProgress reports 0.3 at that
        // moment. At exactly 0.5, normal stays true.
        normal = !(currentProgress > 0.5f);
        // Resetting to zero ensures the next Update sees a change and recomputes the pose.
        _itemProgress = 0f;

        // Restarting while flattened raises the end-flatten event and counts toward the
        // achievement; otherwise it raises the start-unflatten event.
        if (Flatten)
            OnEndFlatten(true);
        else
            OnStartUnflatten();
    }

    /// <summary>
    /// Maps progress p for a player who starts unflattened. The first half leaves the pose off; the
    /// second half drives it as (2p - 1) * _speedFlatten, capped at 1. For example, p = 0.6 with
    /// speed 2 gives 0.4, and p = 0.75 with speed 2 reaches 1. Returns true only when p differs
    /// from the previous frame.
    /// </summary>
    private bool CalcFlattenProgress()
    {
        var process = false;
        var currentProgress = GetProgress();
        
        var itemProgress = _itemProgress;

        if (_itemProgress != currentProgress)
        {
            process = true;
            _itemProgress = currentProgress;
            
            if (_itemProgress > 0.5f)
            {
                // The expression 1 - (1 - p) / 0.5 equals 2p - 1, which rises from 0 at the
                // midpoint to 1 at the end.
                _progressFlatten = (1f - (1f - _itemProgress) / 0.5f) * _speedFlatten > 1f
                                        ? 1f
                                        : (1f - (1f - _itemProgress) / 0.5f) * _speedFlatten;
                // Assigning through the property updates the animator and collider, so the guards
                // make it happen only on an actual change.
                if (!Flatten)
                    Flatten = true;
            }
            else
            {
                if (Flatten)
                    Flatten = false;
            }

            // Events fire on crossings between the previous and new value. Rising through 0.5
            // starts a flatten, falling back through it ends an unflatten, leaving exactly 1
            // starts an unflatten, and arriving at exactly 1 ends a flatten. A value of exactly
            // 0.5 crosses nothing.
            if (itemProgress < 0.5f && _itemProgress > 0.5f)
            {
                OnStartFlatten();
            }
            
            if (itemProgress > 0.5f && _itemProgress < 0.5f)
            {
                OnEndUnflatten();
            }

            if (itemProgress == 1f && _itemProgress < 1f)
            {
                OnStartUnflatten();
            }
            
            if (itemProgress < 1f && _itemProgress == 1f)
            {
                OnEndFlatten();
            }
        }

        return process;
    }

    /// <summary>
    /// Returns the animation controller's progress, or its complement when the move was restarted
    /// past its midpoint.
    /// </summary>
    private float GetProgress()
    {
        var currentAnimationProgress = _animController.GetCurrentProgress();

        if (!normal)
        {
            currentAnimationProgress = 1f - _animController.GetCurrentProgress();
        }

        return currentAnimationProgress;
    }

    /// <summary>
    /// Mirror of CalcFlattenProgress for a player already flattened when the move started. The pose
    /// is held during the first half as (1 - 2p) * _speedFlatten, floored at 0, and released past
    /// the midpoint. For example, p = 0.25 with speed 1 gives 0.5, and p = 0.4 with speed 2 gives
    /// 0.4.
    /// </summary>
    private bool CalcUnFlattenProgress()
    {
        var process = false;
        var currentProgress = GetProgress();
        
        var itemProgress = _itemProgress;

        if (_itemProgress != currentProgress)
        {
            process = true;
            _itemProgress = currentProgress;
            

            if (_itemProgress < 0.5f)
            {
                _progressFlatten = (((1f - _itemProgress) / 0.5f) - 1f) * _speedFlatten < 0f
                    ? 0f
                    : (((1f - _itemProgress) / 0.5f) - 1f) * _speedFlatten;
                
                if (!Flatten)
                    Flatten = true;
            }
            else
            {
                if (Flatten)
                    Flatten = false;
            }

            // Crossings are reversed here. Falling below 0.5 starts a flatten, rising above it
            // ends an unflatten, leaving exactly 0 starts an unflatten, and returning to exactly 0
            // ends a flatten.
            if (itemProgress > 0.5f && _itemProgress < 0.5f)
            {
                OnStartFlatten();
            }
            
            if (itemProgress < 0.5f && _itemProgress > 0.5f)
            {
                OnEndUnflatten();
            }
            
            if (itemProgress == 0f && _itemProgress > 0f)
            {
                OnStartUnflatten();
            }

            if (itemProgress > 0f && _itemProgress == 0f)
            {
                OnEndFlatten();
            }
        }

        return process;
    }

    /// <summary>
    /// Jumps layer 0 to the Flatten state at a normalized time. While the animator speed is 0 (set
    /// when flattened), the pose stays where it was placed.
    /// </summary>
    private void PlayAnimation(float progress)
    {
        _animator.Play("Flatten", 0, progress);
    }

    /// <summary>
    /// Acts only after a bookmark tap started an auto-play. It replaces that run with a faster one
    /// to full pose over 0.1 seconds, and clears the flag so the replacement happens once.
    /// </summary>
    public void RestartAutoPlayFlatten(InteractiveItem item)
    {
        if (_subscribeItemTap)
        {
            _subscribeItemTap = false;
            StopAllCoroutines();
            time = 0f;
            StartCoroutine(AutoPlayAnimationFlatten(1f, 0.1f));
        }
    }
    
    /// <summary>
    /// Plays the pose linearly toward progress (1 or 0) over timeForAction seconds, one step per
    /// frame, then snaps to the target and sets Flatten to match. For example, with target 1 over
    /// 0.2 s, time 0.05 plays 0.25; with target 0 at the same time, it plays 0.75. Any target other
    /// than 1 ends unflattened.
    /// </summary>
    private IEnumerator AutoPlayAnimationFlatten(float progress, float timeForAction)
    {
        while (time < timeForAction)
        {
            // Target 0 plays the animation backwards from 1; any other target plays it forwards.
            var timeProgress = progress == 0f
                ? 1f - 1f / timeForAction * time
                : 1f / timeForAction * time;
            PlayAnimation(timeProgress);
            time += Time.deltaTime;
            yield return null;
        }

        PlayAnimation(progress);

        if (progress == 1f)
            Flatten = true;
        else
            Flatten = false;
        
        // Ending flattened counts toward the paper-press achievement through OnEndFlatten's
        // default argument.
        if (Flatten)
            OnEndFlatten();
        else
            OnStartUnflatten();
    }
    
    /// <summary>
    /// Freezes the animator (speed 0) while flattened, so that PlayAnimation alone controls the
    /// pose, and resumes it otherwise. Leaving a previously flattened state rewinds the pose to 0;
    /// the previous state is read from the animator's Flatten bool before it is overwritten.
    /// </summary>
    private void SetAnimatorFlatten(bool flag)
    {
        var prevFlatten = _animator.GetBool("Flatten");

        // MappingPlayer reads the Flatten property, not flag. When called through the setter, the
        // field is already updated by this point.
        MappingPlayer();

        if (flag)
        {
            _animator.speed = 0f;
        }
        else
        {
            _animator.speed = 1f;
            if (prevFlatten)
                PlayAnimation(0f);
        }
        _animator.SetBool("Flatten", flag);
    }

    private void MappingPlayer()
    {
        if (Flatten)
        {
            touchCollider.SetActive(false);
        }
        else
        {
            touchCollider.SetActive(true);
        }
    }

    /// <summary>
    /// Rebuilds the covering list from scratch based on where the player is. A few level and
    /// waypoint pairs use fixed item names and return before Flatten is updated or any animation
    /// plays. Otherwise an item covers the player when its polygons touch the player's circle, no
    /// unblocked spot excuses it, and its rounded height is above the player's, or equal while the
    /// player is upside down.
    /// </summary>
    public void FlattenRestore(bool selfPlay = true)
    {
        _allFlattenItemList.Clear();
        var item_list = GameManager.instance.CurrentLevel.InteractiveItemList;
        var level_name = Utils.CurrentLevelName();
        var spline_name = _player.CurrentSpline().name;

        // Names are matched exactly. If no item has them, Where yields nothing and the list stays
        // empty.
        if (level_name == "Level_Rutherfordium" && spline_name == "waypoint6")
        {
            var special_level_items =
                item_list.Where(item => item.name == "Paperpart4" || item.name == "Paperpart6");
            _allFlattenItemList.AddRange(special_level_items);
            return;
        }

        if (level_name == "Level_Lanthanum")
        {
            if (spline_name == "waypoint8" || spline_name == "waypoint15")
            {
                var special_level_items = item_list.Where(item => item.name == "Paperpart3");
                _allFlattenItemList.AddRange(special_level_items);
                return;
            }
        }
        
        if (level_name == "Level_Scandium")
        {
            if (spline_name == "waypoint11")
            {
                var special_level_items = item_list.Where(item => item.name == "Paperpart1");
                _allFlattenItemList.AddRange(special_level_items);
                return;
            }
        }
        
        if (level_name == "Level_Scandium")
        {
            if (spline_name == "waypoint12")
            {
                var special_level_items = item_list.Where(item => item.name == "Paperpart7");
                _allFlattenItemList.AddRange(special_level_items);
                return;
            }
        }
        
        if (level_name == "Level_Scandium")
        {
            if (spline_name == "waypoint6")
            {
                var special_level_items = item_list.Where(item => item.name == "Paperpart4");
                _allFlattenItemList.AddRange(special_level_items);
                return;
            }
        }

        // Heights are rounded to whole units before comparing. For example, a player at 10.4 and
        // an item at 9.6 both become 10 and count as equal.
        var height = (float) Math.Round(transform.position.y, 0);
        
        foreach (var item in item_list)
        {
            if (!PlayerInItemPolygons(item))
                continue;
            
            // A player standing on a spot is covered only by items that the spot can be blocked by
            // and that contain the spot's position.
            if (Player.instance.ParentWaypoint.OnSpot && !IsWaypointSpotBlockedByItem(Player.instance.ParentWaypoint, item))
                continue;

            var itemHeight = (float) Math.Round(item.GetHeight(), 0);
            
            if (itemHeight > height)
            {
                _allFlattenItemList.Add(item);
            }
            
            if (itemHeight == height)
            {
                // At equal height, the item covers only a player whose up vector points downward.
                if (transform.up.y < 0f)
                {
                    _allFlattenItemList.Add(item);
                }
            }
        }
     
        var flag = Flatten;
        Flatten = _allFlattenItemList.Count > 0 ? true : false;

        // Animates only when the state actually changed: flattening is almost instant (0.001 s)
        // and releasing takes 0.3 s. Flatten is assigned before the coroutine starts, and the
        // coroutine assigns it again when it finishes.
        if (selfPlay && flag != Flatten)
        {
            time = 0f;
            if (Flatten)
                StartCoroutine(AutoPlayAnimationFlatten(1f, 0.001f));
            else
                StartCoroutine(AutoPlayAnimationFlatten(0f, 0.3f));
        }
    }

    private void InitVariables()
    {
        _allFlattenItemList = new List<InteractiveItem>();
        _blockItems = new List<InteractiveItem>();
        _unblockItems = new List<InteractiveItem>();

        _active = false;
        // Writes the field directly so the animator and collider are left untouched during setup.
        _flatten = false;
        _process = false;
        _activeSecond = false;

        _itemProgress = 0f;
        _speedFlatten = 0f;
    }

    /// <summary>
    /// Called when an item starts moving. Sorts the animation's items into blocking and unblocking
    /// lists, decides whether the pose must follow the animation, and marks a move as in progress.
    /// Ignored while a move is already running.
    /// </summary>
    public void StartItemMove(InteractiveItem item)
    {
        if (_process)
        {
            return;
        }
        
        // Bookmarks bypass the progress mapping. Tapping one the player stands under plays a short
        // flatten directly and leaves _process unchanged.
        var bookmark = item as Bookmark;
        if (bookmark != null)
        {
            var playerInArea = false;
            
            // Bookmark types other than these two leave playerInArea false, so the method returns
            // below.
            switch (bookmark.type)
            {
                case BookmarkType.Rotating:
                    playerInArea = PlayerInRotateBookmarkArea(bookmark);
                    break;
                case BookmarkType.Moving:
                    playerInArea = PlayerInMoveBookmarkArea(bookmark);
                    break;
            }
            
            var playerY = (float) Math.Round(transform.position.y, 0);
            var itemY = (float) Math.Round(bookmark.transform.position.y, 0);
            
            // No flatten happens if the player is already flattened, rides the bookmark's own
            // bone, is outside its reach, or has a rounded height above the bookmark's.
            if (Flatten || PlayerOnMovedPart(bookmark) || !playerInArea || playerY > itemY)
            {
                return;
            }
            
            _subscribeItemTap = true;
            StopAllCoroutines();
            time = 0f;
            SetAnimatorFlatten(true);
            // Reaches full pose in 0.2 seconds. While _subscribeItemTap stays set,
            // RestartAutoPlayFlatten may replace this with a 0.1 second run.
            StartCoroutine(AutoPlayAnimationFlatten(1, 0.2f));
            return;
        }
        
        // A fresh move reads the animation forwards; only ReStartFlatten can flip this.
        normal = true;
        
        var useAndInvolvedItem = _animController.CurrentAnimation.GetUsedItems();
        
        // The snapshots must be taken before the items move, because PlayerInItemStartPosition
        // relies on them.
        foreach (var usedItem in useAndInvolvedItem)
        {
            var meshes = usedItem.GetMeshes();
            _startPolygons[usedItem] = Geometry.CreatePolygon(usedItem.transform, meshes);
        }

        _activeItem = item;
        var playerOnMovedPart = PlayerOnMovedPart(useAndInvolvedItem);
        
        switch (_animController.CurrentAnimation.TempAnimType())
        {
            case AnimationType.Default:
                // The player rides a moving part. A touched item that already covers the player
                // unblocks. A touched item that does not yet cover the player blocks, unless the
                // player's spot excuses it, in which case it goes into neither list. An untouched
                // item unblocks.
                if (playerOnMovedPart)
                {
                    if (Utils.CurrentLevelName() == "Level_Europium")
                    {
                        var currentAnimationIndex = _animController.GetAnimationIndex();
                        FlattenForEuropium(useAndInvolvedItem, _animController.CurrentAnimation.BaseItems(), currentAnimationIndex);
                    }
                    else
                    {
                        foreach (var usedItem in useAndInvolvedItem)
                        {
                            if (PlayerInItemPolygons(usedItem))
                            {
                                if (_allFlattenItemList.Contains(usedItem))
                                {
                                    _unblockItems.Add(usedItem);
                                }
                                else if (!Player.instance.ParentWaypoint.OnSpot ||
                                         IsWaypointSpotBlockedByItem(Player.instance.ParentWaypoint, usedItem))
                                {
                                    _blockItems.Add(usedItem);
                                }
                            }
                            else
                            {
                                _unblockItems.Add(usedItem);
                            }
                        }
                    }
                    
                    
                }
                else
                {
                    // The player stays in place. An item blocks when its final polygon touches the
                    // player, unless the player stands on a nearby spot that the item cannot
                    // block.
                    foreach (var usedItem in useAndInvolvedItem)
                    {
                        if (PlayerInItemEndPosition(usedItem) && !OnSpotNotBlockItem(usedItem))
                        {
                            _blockItems.Add(usedItem);
                        }
                        else
                        {
                            _unblockItems.Add(usedItem);
                        }
                    }
                }
                break;
            // The Move type separates BaseItems, which stay fixed, from SecondBaseItems, which can
            // carry the player.
            case AnimationType.Move:
                var stableItems = _animController.CurrentAnimation.BaseItems();
                var movedItems = _animController.CurrentAnimation.SecondBaseItems();
                var involvedItems = _animController.CurrentAnimation.InvolvedItems();

                // Recorded so that Update can notice a later change of surface.
                _stickyPoint = OnStickyPoint();
                
                if (playerOnMovedPart)
                {
                    // Fixed items keep their current state: covering ones block and the others
                    // unblock.
                    foreach (var stableItem in stableItems)
                    {
                        if (_allFlattenItemList.Contains(stableItem))
                        {
                            _blockItems.Add(stableItem);
                        }
                        else
                        {
                            _unblockItems.Add(stableItem);
                        }
                    }
                    InteractiveItem activeItem = null;
                    // The moved item carrying the player flips state: a covering item unblocks and
                    // an uncovering one blocks. If several moved items match, activeItem keeps the
                    // last one.
                    foreach (var movedItem in movedItems)
                    {
                        if (PlayerOnMovedPart(movedItem))
                        {
                            activeItem = movedItem;
                            if (_allFlattenItemList.Contains(movedItem))
                            {
                                _unblockItems.Add(movedItem);
                            }
                            else
                            {
                                _blockItems.Add(movedItem);
                            }
                        }
                        else
                        {
                            _unblockItems.Add(movedItem);
                        }
                    }

                    foreach (var involvedItem in involvedItems)
                    {
                        var isSpecialPart = false;
                        
                        // On this level, the rule for involved items is inverted when the player
                        // rides one of two named parts and stands inside the matching numbered
                        // animation area. Elsewhere, covering involved items stay blocking.
                        if (Utils.CurrentLevelName() == "Level_Rutherfordium" && activeItem != null)
                        {
                            var position = transform.position;
                            var playerPos = new Vector2(position.x, position.z);

                            if (activeItem.name == "Paperpart1")
                            {
                                isSpecialPart = Geometry.IsPointInAnimationArea(1, playerPos);
                            }
                            
                            if (activeItem.name == "Paperpart4")
                            {
                                isSpecialPart = Geometry.IsPointInAnimationArea(3, playerPos);
                            }
                        }

                        if (isSpecialPart)
                        {
                            if (!_allFlattenItemList.Contains(involvedItem))
                            {
                                _blockItems.Add(involvedItem);
                            }
                            else
                            {
                                _unblockItems.Add(involvedItem);
                            }
                        }
                        else
                        {
                            if (_allFlattenItemList.Contains(involvedItem))
                            {
                                _blockItems.Add(involvedItem);
                            }
                            else
                            {
                                _unblockItems.Add(involvedItem);
                            }
                        }
                    }
                }
                else
                {
                    foreach (var usedItem in useAndInvolvedItem)
                    {
                        if (PlayerInItemEndPosition(usedItem))
                        {
                            _blockItems.Add(usedItem);
                        }
                        else
                        {
                            _unblockItems.Add(usedItem);
                        }
                    }
                }
                
                
                break;
            default:
                Debug.Log("wtf wrong anim type");
                break;
        }

        // The mapping direction follows the player's state at the start of the move.
        _opening = Flatten;

        if (Flatten)
        {
            // A flattened player is released only when every covering item and every blocking item
            // also appears in _unblockItems. For example, covering {A} with unblock {A} activates,
            // while covering {A, B} with unblock {A} does not.
            _active = !_allFlattenItemList.Except(_unblockItems).Any();
            _active = _active && !_blockItems.Except(_unblockItems).Any();
        }
        else
        {
            // An unflattened player animates as soon as any item will block; otherwise _active
            // keeps its previous value.
            if (_blockItems.Any())
                _active = true;
        }

        if (_active)
        {
            // The speed is derived from the path of the item passed in; see SpeedFlatten.
            SpeedFlatten(item);
        }
        
        // Set to zero so that the first Update sees a change.
        _itemProgress = 0f;
        _process = true;
    }
    
    /// <summary>
    /// Called when an item stops moving. For a bookmark, it decides directly whether the bookmark
    /// now covers the player. For other items, it commits the sorted lists if the animation
    /// finished past its midpoint, raises the closing event and clears all per-move state.
    /// </summary>
    public void EndItemMove(InteractiveItem item)
    {
        var bookmark = item as Bookmark;
        
        if (bookmark != null)
        {
            var playerInArea = false;
            
            switch (bookmark.type)
            {
                case BookmarkType.Rotating:
                    playerInArea = PlayerInRotateBookmarkArea(bookmark);
                    break;
                case BookmarkType.Moving:
                    playerInArea = PlayerInMoveBookmarkArea(bookmark);
                    break;
            }

            // The state is left unchanged when the player rides the bookmark, is out of its reach,
            // or the height controller reports the bookmark as blocked.
            if (PlayerOnMovedPart(item) || !playerInArea || HeightController.instance.GetBlockedItems(new List<InteractiveItem>{item}).Count != 0)
            {
                return;
            }

            _subscribeItemTap = false;
            
            if (!Flatten)
            {
                if (PlayerInItemPolygons(item))
                {
                    var playerY = (float) Math.Round(transform.position.y, 0);
                    var itemY = (float) Math.Round(item.transform.position.y, 0);

                    // A player above the bookmark is neither covered nor released by it.
                    if (playerY > itemY)
                    {
                        return;
                    }

                    if (!_allFlattenItemList.Contains(item))
                    {
                        _allFlattenItemList.Add(item);
                    }
                    SetAnimatorFlatten(true);
                    Flatten = true;
                }
                else
                {
                    var playerY = (float) Math.Round(transform.position.y, 0);
                    var itemY = (float) Math.Round(item.transform.position.y, 0);

                    if (playerY > itemY)
                    {
                        return;
                    }
                    // On release, the list entry is removed and the pose plays back to 0 over 0.2
                    // seconds.
                    _allFlattenItemList.Remove(item);
                    SetAnimatorFlatten(false);
                    StopAllCoroutines();
                    time = 0f;
                    StartCoroutine(AutoPlayAnimationFlatten(0, 0.2f));
                    Flatten = false;
                }
            }
            else
            {
                // While the player is flattened, the bookmark keeps covering only if it still
                // touches the player and no unblocked spot excuses it. Otherwise it is removed,
                // and the pose is released only when no other item still covers the player.
                if (PlayerInItemPolygons(item) && (!Player.instance.ParentWaypoint.OnSpot || IsWaypointSpotBlockedByItem(Player.instance.ParentWaypoint, item)))
                {
                    if (!_allFlattenItemList.Contains(item))
                    {
                        _allFlattenItemList.Add(item);
                    }
                }
                else
                {
                    _allFlattenItemList.Remove(item);
                
                    if (_allFlattenItemList.Count != 0)
                        return;
                
                    SetAnimatorFlatten(false);
                    StopAllCoroutines();
                    time = 0f;
                    StartCoroutine(AutoPlayAnimationFlatten(0, 0.2f));
                    Flatten = false;
                }
            }

            return;
        }
        
        if (_process)
        {
            _active = false;
        
            var currentProgress = _animController.GetCurrentProgress();

            // Past the midpoint, the move counts as done: blocking items are added and unblocking
            // items removed. For example, covering {A} with block {B} and unblock {A} gives {B}.
            // At 0.5 or below, the covering list is kept as it was.
            if (currentProgress > 0.5f)
            {
                _allFlattenItemList =
                    _allFlattenItemList.Union(_blockItems).Except(_unblockItems).Distinct().ToList();
            }
        }

        // OnEndFlatten(false) raises the event without counting toward the achievement.
        if (Flatten)
            OnEndFlatten(false);
        else
            OnStartUnflatten();
        // Per-move state is reset here so that the next StartItemMove begins from empty lists,
        // zero speed and no recorded sticky point.
        _startPolygons.Clear();
        _blockItems.Clear();
        _unblockItems.Clear();
        _process = false;
        _speedFlatten = 0f;
        _stickyPoint = null;
        _activeItem = null;
    }

    private void OnStartFlatten()
    {
        if (StartFlattenEvent != null)
            StartFlattenEvent();
    }
    
    /// <summary>
    /// With addAchi false, the event is raised without the achievement update. ReStartFlatten and
    /// the auto-play coroutine use the default of true.
    /// </summary>
    private void OnEndFlatten(bool addAchi = true)
    {
        if (addAchi)
            Achievements.instance.UpdatePaperPress();
        if (EndFlattenEvent != null)
            EndFlattenEvent();
    }

    private void OnStartUnflatten()
    {
        if (StartUnflattenEvent != null)
            StartUnflattenEvent();
    }

    private void OnEndUnflatten()
    {
        if (EndUnflattenEvent != null)
            EndUnflattenEvent();
    }

    private StickyPoint OnStickyPoint()
    {
        return _player.transform.parent.GetComponent<StickyPoint>();
    }

    /// <summary>
    /// Finds the first level spot whose waypoint lies within 15 units of this transform and faces
    /// the same way as the player. The product of the player's up.y and the waypoint's forward.y
    /// must be zero or positive, so 1 * -1 rejects the spot. Returns true only when such a spot
    /// exists and cannot be blocked by the item.
    /// </summary>
    private bool OnSpotNotBlockItem(InteractiveItem item)
    {
        Func<Spot, bool> onSpot = spot =>
        {
            var distance = Vector3.Distance(spot.Waypoint.transform.position, transform.position);
            var distanceFlag = distance < 15f;

            if (!distanceFlag)
                return false;

            var directionFlag = Player.instance.transform.up.y * spot.Waypoint.transform.forward.y >= 0f;

            return directionFlag;
        };
        
        var spots = GameManager.instance.CurrentLevel.SpotList;
        var playerSpot = spots.FirstOrDefault(onSpot);

        if (!playerSpot)
        {
            return false;
        }

        var result = !playerSpot.CanBeBlockedByItem(item);
        
        return result;
    }

    /// <summary>
    /// Works in the XZ plane. The reach is the largest distance from the bone to any mesh vertex,
    /// plus a 30-unit margin. For example, a farthest vertex 50 units from the bone gives a reach
    /// of 80, so a player 70 units away is inside.
    /// </summary>
    private bool PlayerInRotateBookmarkArea(Bookmark item)
    {
        var result = false;
        var playerPosition = _playerTransform.position;
        var playerPos = new Vector3(playerPosition.x, 0, playerPosition.z);
        
        var bonePosition = item.BoneObject.transform.position;
        var bone = new Vector3(bonePosition.x, 0, bonePosition.z);
        var distanceR = 0f;
     
        foreach (var mesh in item.GetMeshes())
        {
            foreach (var v in mesh.vertices)
            {
                var pt = item.transform.TransformPoint(v);
                var vPos = new Vector3(pt.x, 0, pt.z);
                var dist = Vector3.Distance(bone, vPos);

                if (dist > distanceR)
                    distanceR = dist;
            }
        }

        var distance = Vector3.Distance(bone, playerPos);
        
        distanceR += 30f;
        if (distanceR > distance)
        {
            result = true;
        }

        return result;
    }
    
    /// <summary>
    /// Temporarily moves the bookmark through each of its positions to collect the XZ bounding box
    /// of all its vertices, returns it to its current position, then tests the player's circle
    /// against that rectangle. The restore must stay before the test, or the bookmark would be left
    /// at its last position.
    /// </summary>
    private bool PlayerInMoveBookmarkArea(Bookmark bookmark)
    {
        var minX = float.PositiveInfinity;
        var maxX = float.NegativeInfinity;
        var minYZ = float.PositiveInfinity;
        var maxYZ = float.NegativeInfinity;
        
        var pos = bookmark.CurrentPosition;
        
        for (var i = 0; i < bookmark.positions.Length; i++)
        {
            bookmark.MoveBookmarkInPosition(i);
            
            foreach (var mesh in bookmark.GetMeshes())
            {
                foreach (var v in mesh.vertices)
                {
                    var pt = bookmark.transform.TransformPoint(v);
                    // The vector's y component holds world z.
                    var vPos = new Vector2(pt.x, pt.z);

                    if (minX > vPos.x)
                        minX = vPos.x;

                    if (maxX < vPos.x)
                        maxX = vPos.x;

                    if (minYZ > vPos.y)
                        minYZ = vPos.y;

                    if (maxYZ < vPos.y)
                        maxYZ = vPos.y;
                }
            }
        }

        bookmark.MoveBookmarkInPosition(pos);
        var vectorPoints = new List<Vector2>
        {
            new Vector2(minX, maxYZ), new Vector2(maxX, maxYZ),
            new Vector2(maxX, minYZ), new Vector2(minX, minYZ)
        };
        var polygon = Geometry.CreatePolygonFromPoints(vectorPoints);

        return PlayerInPolygons(polygon);
    }

    /// <summary>
    /// Returns false when StartItemMove took no snapshot of the item.
    /// </summary>
    private bool PlayerInItemStartPosition(InteractiveItem item)
    {
        if (!_startPolygons.ContainsKey(item))
        {
            return false;
        }
        
        var polygons = _startPolygons[item];
        
        return PlayerInPolygons(polygons);
    }

    /// <summary>
    /// Uses the level's precomputed final polygons, matched by item name. Logs an error and returns
    /// false when the level has none or no entry matches.
    /// </summary>
    private bool PlayerInItemEndPosition(InteractiveItem item)
    {
        var animationPolygons = GameManager.instance.CurrentLevel.AnimationPolygons;

        if (animationPolygons == null)
        {
            Debug.LogError("FlattenController->PlayerInItemEndPosition(): animationPolygons is null");
            return false;
        }
        
        var polygonItem = animationPolygons.PolygonItems.Find(polyItem => polyItem.PaperpartName == item.name);

        if (polygonItem != null)
        {
            return PlayerInPolygons(polygonItem.Poligons);
        }
        
        Debug.LogError("FlattenController->PlayerInItemEndPosition(): polygonItem not found");
        return false;
    }

    /// <summary>
    /// Uses the item's current world polygons, rebuilt from its meshes on every call.
    /// </summary>
    private bool PlayerInItemPolygons(InteractiveItem item)
    {
        var meshes = item.GetMeshes();
        var polygons = Geometry.CreatePolygon(item.transform, meshes);
        return PlayerInPolygons(polygons);
    }

    /// <summary>
    /// The player counts as inside when a circle of radius 15 around their 2D position touches any
    /// polygon, so an item that only grazes the player still counts.
    /// </summary>
    private bool PlayerInPolygons(IEnumerable<List<Vector2>> polygons)
    {
        var playerPos = Geometry.Transform2DPosition(_playerTransform);
        return Geometry.IsPolygonsIntersectWithCircle(polygons, playerPos, 15f);
    }
    
    /// <summary>
    /// True only when the waypoint has a spot, that spot can be blocked by this item, and the
    /// spot's XZ position lies inside the item's polygons.
    /// </summary>
    private static bool IsWaypointSpotBlockedByItem(Waypoint waypoint, InteractiveItem item)
    {
        if (!waypoint.OnSpot)
            return false;
        
        var spot = waypoint.SpotDep;
        
        if (!spot.CanBeBlockedByItem(item))
            return false;
        
        var pos = spot.transform.position;
        var pos2D = new Vector2(pos.x, pos.z);
        return item.PointInItemPolygons(pos2D);
    }
    
    /// <summary>
    /// The player rides an item when the nearest Bone on the player or its parents is the item's
    /// own bone.
    /// </summary>
    private bool PlayerOnMovedPart(InteractiveItem item)
    {
        return item.Bone == _playerTransform.GetComponentInParent<Bone>();
    }
    
    private bool PlayerOnMovedPart(IEnumerable<InteractiveItem> items)
    {
        return items.Any(PlayerOnMovedPart);
    }

    /// <summary>
    /// Computed once per move; callers reset the field to 0 to force a new value. The item's path
    /// midpoint and the player's XZ position are projected onto Segment.NormalizeDirection, and
    /// their distance d gives speed = 200 / d, never below 1. For example, d = 50 gives 4, so the
    /// pose completes at progress 0.625; d = 400 gives 0.5, which is raised to 1.
    /// </summary>
    private void SpeedFlatten(InteractiveItem item)
    {
        if (_speedFlatten != 0)
        {
            return;
        }
        
        var origin = CalculateOrigin(item);
        var playerPos = _player.transform.position;
        // Height is dropped so that only horizontal separation counts.
        playerPos = new Vector3(_player.transform.position.x, 0f, _player.transform.position.z);
        var originVector = Vector3.Project(origin, Segment.NormalizeDirection);
        var playerVector = Vector3.Project(playerPos, Segment.NormalizeDirection);

        _speedFlatten = 1f;
        var distance = Vector3.Distance(originVector, playerVector);
        const float movingDistance = 200f;
        var speed = movingDistance / distance;

        if (speed < 1f)
        {
            speed = 1f;
        }

        _speedFlatten = speed;
    }
    
    /// <summary>
    /// Returns the midpoint of the item's start and final positions from the level's animation
    /// polygons, with the 2D y mapped to world z. For example, start (0, 0) and final (100, 40)
    /// give (50, 0, 20). Returns the zero vector when no entry matches, and the last match when
    /// several do.
    /// </summary>
    private Vector3 CalculateOrigin(InteractiveItem item)
    {
        var position = Vector3.zero;
        var polygonItems = GameManager.instance.CurrentLevel.AnimationPolygons.PolygonItems;

        foreach (var polygonItem in polygonItems)
        {
            if (polygonItem.PaperpartName != item.name)
                continue;

            var startPos = polygonItem.StartPosition;
            var startPoint = new Vector3(startPos.x, 0f, startPos.y);
            var endPos = polygonItem.FinalPosition;
            var endPoint = new Vector3(endPos.x, 0f, endPos.y);
            var direction = (endPoint - startPoint).normalized;
            var centerDistance = Vector3.Distance(endPoint, startPoint) / 2f;
            position = startPoint + direction * centerDistance;
        }

        return position;
    }

    /// <summary>
    /// Level-specific sorting for a player on a moving part. For animation indices 10 to 13,
    /// useItem is replaced with the current animation's BaseItems and one rule applies: an item the
    /// player rides or touches flips (covering becomes unblocked, otherwise blocked), and any other
    /// item is decided by its final polygon. Any other index sorts useAndInvolvedItem by touch
    /// alone.
    /// </summary>
    private void FlattenForEuropium(List<InteractiveItem> useAndInvolvedItem, List<InteractiveItem> useItem, int animIndex)
    {
        switch (animIndex)
        {
            case 10:
                useItem = _animController.CurrentAnimation.BaseItems();
                foreach (var item in useItem)
                {
                    if (PlayerOnMovedPart(item))
                    {
                        if (_allFlattenItemList.Contains(item))
                        {
                            _unblockItems.Add(item);
                        }
                        else
                        {
                            _blockItems.Add(item);
                        }
                    }
                    else if (PlayerInItemPolygons(item))
                    {
                        if (_allFlattenItemList.Contains(item))
                        {
                            _unblockItems.Add(item);
                        }
                        else
                        {
                            _blockItems.Add(item);
                        }
                    }
                    else if (!PlayerInItemEndPosition(item))
                    {
                        _unblockItems.Add(item);
                    }
                    else
                    {
                        _blockItems.Add(item);
                    }
                }
                break;
            case 11:
                useItem = _animController.CurrentAnimation.BaseItems();
                foreach (var item in useItem)
                {
                    if (PlayerOnMovedPart(item))
                    {
                        if (_allFlattenItemList.Contains(item))
                        {
                            _unblockItems.Add(item);
                        }
                        else
                        {
                            _blockItems.Add(item);
                        }
                    }
                    else if (PlayerInItemPolygons(item))
                    {
                        if (_allFlattenItemList.Contains(item))
                        {
                            _unblockItems.Add(item);
                        }
                        else
                        {
                            _blockItems.Add(item);
                        }
                    }
                    else if (!PlayerInItemEndPosition(item))
                    {
                        _unblockItems.Add(item);
                    }
                    else
                    {
                        _blockItems.Add(item);
                    }
                }
                break;
            case 12:
                useItem = _animController.CurrentAnimation.BaseItems();
                foreach (var item in useItem)
                {
                    if (PlayerOnMovedPart(item))
                    {
                        if (_allFlattenItemList.Contains(item))
                        {
                            _unblockItems.Add(item);
                        }
                        else
                        {
                            _blockItems.Add(item);
                        }
                    }
                    else if (PlayerInItemPolygons(item))
                    {
                        if (_allFlattenItemList.Contains(item))
                        {
                            _unblockItems.Add(item);
                        }
                        else
                        {
                            _blockItems.Add(item);
                        }
                    }
                    else if (!PlayerInItemEndPosition(item))
                    {
                        _unblockItems.Add(item);
                    }
                    else
                    {
                        _blockItems.Add(item);
                    }
                }
                break;
            case 13:
                useItem = _animController.CurrentAnimation.BaseItems();
                foreach (var item in useItem)
                {
                    if (PlayerOnMovedPart(item))
                    {
                        if (_allFlattenItemList.Contains(item))
                        {
                            _unblockItems.Add(item);
                        }
                        else
                        {
                            _blockItems.Add(item);
                        }
                    }
                    else if (PlayerInItemPolygons(item))
                    {
                        if (_allFlattenItemList.Contains(item))
                        {
                            _unblockItems.Add(item);
                        }
                        else
                        {
                            _blockItems.Add(item);
                        }
                    }
                    else if (!PlayerInItemEndPosition(item))
                    {
                        _unblockItems.Add(item);
                    }
                    else
                    {
                        _blockItems.Add(item);
                    }
                }
                break;
            // Here a touched item flips state and an untouched item unblocks.
            default:
                foreach (var item in useAndInvolvedItem)
                {
                    if (PlayerInItemPolygons(item))
                    {
                        if (_allFlattenItemList.Contains(item))
                        {
                            _unblockItems.Add(item);
                        }
                        else
                        {
                            _blockItems.Add(item);
                        }
                    }
                    else
                    {
                        _unblockItems.Add(item);
                    }
                }
                break;
        }
    }
}
