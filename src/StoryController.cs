using System;
using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using UnityEngine;

/// <summary>
/// The story pieces of the current level. Each star waypoint that StoryContainer names for the
/// level holds a puzzle piece until its page is collected. Passing the waypoint collects the
/// piece: it stays as a photo showing the page's text until the player taps it, then flies away.
/// </summary>
public class StoryController : MonoBehaviour
{
    /// <summary>
    /// The point above the table that the puzzle gems fly to as well (GameManager.TakePuzzleGems).
    /// </summary>
    private static readonly Vector3 PhotoFlyTarget = new Vector3(0.0f, 20.0f, 350.0f);
    private const float PhotoFlyTime = 1.0f;

    public static event Action PhotoFlyComplete;
    /// <summary>
    /// Raised with the page number and the waypoint when a piece is collected.
    /// </summary>
    public static event Action<int, Waypoint> StarDisableEvent;

    public event Action StoryShowed;
    public event Action StoryHided;
    public event Action<GameObject> PuzzleCollected;

    private readonly Dictionary<Waypoint, GameObject> _puzzles = new Dictionary<Waypoint, GameObject>();
    private GameObject _photo;
    private FlyObject _photoFly;

    /// <summary>
    /// True while a collected photo waits for the player's tap.
    /// </summary>
    public bool IsPhotoStay { get; private set; }

    public IEnumerable<string> GetStarWaypoints()
    {
        return StoryContainer.GetWaypointForPage(LocalConfig.WorldNo, LocalConfig.LevelNo);
    }

    /// <summary>
    /// Puts a piece on every waypoint whose page is not collected yet; null entries are skipped.
    /// </summary>
    public void Setup(List<Waypoint> waypoints)
    {
        var prefab = Resources.Load("Prefabs/Puzzle/Puzzle");
        foreach (var waypoint in waypoints)
        {
            if (waypoint == null
                || StoryContainer.IsStoryItemCollected(LocalConfig.WorldNo, LocalConfig.LevelNo, waypoint.name))
                continue;

            var puzzle = (GameObject) Instantiate(prefab, waypoint.transform.position, waypoint.transform.rotation);
            puzzle.transform.parent = waypoint.transform;
            _puzzles.Add(waypoint, puzzle);
            waypoint.Passed_Event += PuzzleReached;
        }
    }

    public void SetPuzzleVisible(bool visible)
    {
        foreach (var puzzle in _puzzles.Values)
            puzzle.SetActive(visible);
    }

    /// <summary>
    /// Holds a photo in flight while the game is paused.
    /// </summary>
    public void SetPause(bool pause)
    {
        if (_photoFly != null)
            _photoFly.enabled = !pause;
    }

    /// <summary>
    /// A hidden piece (night mode) is not collected, and its waypoint stays subscribed.
    /// </summary>
    private void PuzzleReached(Waypoint waypoint)
    {
        var puzzle = _puzzles[waypoint];
        if (!puzzle.activeSelf)
            return;

        waypoint.Passed_Event -= PuzzleReached;
        _puzzles.Remove(waypoint);

        var world = LocalConfig.WorldNo;
        var level = LocalConfig.LevelNo;
        StoryContainer.StoryList.Find(item => item.World == world && item.Level == level
            && item.WaypointName == waypoint.name).Collected = true;

        if (StarDisableEvent != null)
            StarDisableEvent(StoryContainer.GetPageIndex(world, level, waypoint), waypoint);
        if (PuzzleCollected != null)
            PuzzleCollected(puzzle);

        _photo = puzzle;
        _photoFly = _photo.AddComponent<FlyObject>();

        if (UserConfig.IsSkipStoryInGameplay())
        {
            FlyPhoto();
            return;
        }

        var text = _photo.GetComponentInChildren<TextMesh>();
        if (text != null)
            text.text = StoryContainer.GetStoryPage(world, level, waypoint);

        // Only touches on the puzzle layer reach TouchBegan_Event while the photo stays.
        IsPhotoStay = true;
        Singleton<InputManager>.instance.SetEnable(false, true);
        Singleton<InputManager>.instance.TouchBegan_Event += PhotoTouched;
        if (StoryShowed != null)
            StoryShowed();
    }

    private void PhotoTouched(iPhoneTouch touch, RaycastHit hit)
    {
        if (hit.collider == null || hit.collider.GetComponentInParent<FlyObject>() != _photoFly)
            return;

        Singleton<InputManager>.instance.TouchBegan_Event -= PhotoTouched;
        Singleton<InputManager>.instance.SetEnable(true);
        IsPhotoStay = false;
        if (StoryHided != null)
            StoryHided();

        FlyPhoto();
    }

    private void FlyPhoto()
    {
        FlyObject.FlyComleteEvent += PhotoFlown;
        _photoFly.StartMove(PhotoFlyTarget, PhotoFlyTime, false);
    }

    private void PhotoFlown()
    {
        FlyObject.FlyComleteEvent -= PhotoFlown;
        Destroy(_photo);
        if (PhotoFlyComplete != null)
            PhotoFlyComplete();
    }

    private void OnDestroy()
    {
        FlyObject.FlyComleteEvent -= PhotoFlown;
    }
}
