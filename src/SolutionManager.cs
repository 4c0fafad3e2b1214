/*
 * Sells and shows two kinds of hint and runs a hint reminder. A request goes from CallSplineHint
 * or CallTeleportHint to CallHint, which walks the player's spline chain to the first spline not
 * linked to its predecessor. BuyHint then charges through Seller, or uses a free tutorial hint,
 * before running the action that highlights that spline's waypoints or builds a hint teleport. A
 * "hint" timer in TimeCounter runs from a spline hint until its spline is reached, a teleport
 * replaces it or the level completes. Separately, every spline change restarts a 30 second
 * countdown that raises HintReminderEvent during play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eon;
using UnityEngine;

using Assets.Scripts.Common;
using Assets.Scripts.Common.Analytics.Events;
using Assets.Scripts.Common.Analytics.Events.Gameplay;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Gui.Screens;
using Assets.Scripts.Level;

public class SolutionManager : Singleton<SolutionManager> {

    #region Solution Fields

    public static event Action HintOccurredEvent = () => { };
    public static event Action HintReminderEvent = () => { };

    private int _onLevelHints;
    public int OnLevelHints {
        get { return _onLevelHints; }
    }

    /// <summary>
    /// Spline currently highlighted by a spline hint; a repeat request for the same spline is not
    /// bought again.
    /// </summary>
    private Spline _hintSpline;
    /// <summary>
    /// Target spline of the live hint teleport, cleared when that teleport is destroyed.
    /// </summary>
    private Spline _teleportSpline;
    private Spline _secondSpline;
    private int _count;

    private GameObject teleportHintPrefab;
    private Teleport _teleport;

    /// <summary>
    /// Set by GiveFreeTutorialHint; the next hint bought is then free.
    /// </summary>
    private bool _freeTutorHint;

    private float _reminderTimeLeft;
    /// <summary>
    /// Only tested for null: the reminder stays off until the player first changes spline.
    /// </summary>
    private Spline _remindSpline;
    private GameState _gameState;

    #endregion

    #region Monobehaviour

    void Awake() {
        teleportHintPrefab = Resources.Load<GameObject>("Solutions/Objects/TeleportHint");

        GameManager.LevelCompleteEvent += RemoveTimer;
        Spline.PlayerChangesSplineEvent += HandleSplineChange;
        Singleton<GameManager>.instance.GameStateChangedEvent += GameStateHandler;
    }

    void Update() {
        // Counting runs only in the Game state. At zero the countdown restarts at 30 seconds, so
        // the reminder repeats every 30 seconds while play goes on, and it is skipped in photo
        // frame mode.
        if (_remindSpline != null && _gameState == GameState.Game) {
            if (_reminderTimeLeft > 0) {
                _reminderTimeLeft -= Time.deltaTime;
            }
            else {
                ResetReminder();
                if (!Singleton<GameManager>.instance.IsPhotoFrame) {
                    ShowHintReminder();
                }
            }
        }
    }

    void GameStateHandler(GameState gameState) {
        _gameState = gameState;
    }

    void OnDestroy() {
        GameManager.LevelCompleteEvent -= RemoveTimer;
        Spline.PlayerChangesSplineEvent -= HandleSplineChange;
        Singleton<GameManager>.instance.GameStateChangedEvent -= GameStateHandler;
    }

    #endregion

    #region Reminder

    /// <summary>
    /// A null target is ignored, so the countdown keeps its remaining time.
    /// </summary>
    void HandleSplineChange(Spline fromSpline, Spline toSpline) {
        if (toSpline == null) {
            return;
        }
        _remindSpline = toSpline;
        _reminderTimeLeft = 30f;
    }

    void ShowHintReminder() {
        HintReminderEvent();
    }

    void ResetReminder() {
        _reminderTimeLeft = 30;
    }

    void RemoveTimer(GameState state) {
        Singleton<TimeCounter>.instance.Remove("hint");
    }

    #endregion

    #region Managing Hints

    void CallHint(SolutionType solType) {
        ResetReminder();
        var cosSpline = Assets.Scripts.Level.Level.GetPlayerSpline();
        bool isBranchySpline = cosSpline != null && cosSpline.RouteType == Spline.RouteConnectionType.Branchy;
        var finishPoint = Singleton<GameManager>.instance.CurrentLevel.FinishWaypoint;
        Spline lastConnectedSpline;
        var hintSpline = HintSpline(cosSpline, out lastConnectedSpline);

        if (hintSpline == null) {
            Debug.Log("Hint spline is Null!!");
            return;
        }
        // HintSpline also yields the last spline still linked in the chain; if that one holds the
        // finish waypoint, no hint is given.
        if (lastConnectedSpline != null) {
            if (lastConnectedSpline.IsContainWaypoint(finishPoint)) {
                return;
            }
        }

        switch (solType) {
            case SolutionType.Spline:
                // A spline that is already highlighted is not bought again. The purchase action
                // clears the old highlight, shows the new one and starts the "hint" timer.
                if (hintSpline != null && _hintSpline != hintSpline) {
                        BuyHint(SolutionType.Spline, () => {
                            SoundManager.PlaySound("hint", false, 1f);
                            HideSplineHint(null);
                            ShowSplineHint(hintSpline);
                            Hints.LightingUsed();
                            Singleton<TimeCounter>.instance.RegisterConsumer("hint");
                            Singleton<TimeCounter>.instance.ActivateConsumer("hint", true);
                        });
                }
                break;

            //Телепорт к свободной двери
            case SolutionType.Teleport:
                // On a branchy spline, a door key in the None state redirects the teleport to that
                // key's spline. The key is set to Lock, so the next request picks another one.
                var uKey = UncheckedDoorKey();
                if (uKey != null && isBranchySpline) {
                    hintSpline = Singleton<GameManager>.instance.CurrentLevel.GetWaypointSpline(uKey.KeyWaypoint);
                }
                if (hintSpline != null && _teleportSpline != hintSpline) {
                        BuyHint(SolutionType.Teleport, () => {
                            HintOccurredEvent();
                            SoundManager.PlaySound("hint", false, 1f);
                            // The player's waypoint is passed as the teleport start and the target
                            // as its end. Any older hint teleport is destroyed first, so at most
                            // one exists.
                            var fromWaypoint = hintSpline.Waypoints.First();
                            var toWaypoint = Singleton<Player>.instance.ParentWaypoint;
                            if (uKey != null && isBranchySpline) {
                                uKey.State = Key.KeyState.Lock;
                                fromWaypoint = uKey.KeyWaypoint;
                            }
                            if (_teleport != null) {
                                DestroyTeleport();
                            }
                            CreateTeleport(toWaypoint, fromWaypoint, hintSpline);
                            Hints.TeleportUsed();

                            // If a spline hint was being timed, its time is reported as a switch
                            // to teleport and the timer is dropped.
                            if (Singleton<TimeCounter>.instance.Has("hint")) {
                                var spent = (float)Singleton<TimeCounter>.instance.GetTime("hint");
                                Singleton<TimeCounter>.instance.Remove("hint");
                                Hints.SwitchedToTeleport(spent);
                            }
                        });
                }
                break;
        }
    }

    public void CallSplineHint() {
        CallHint(SolutionType.Spline);
    }

    public void CallTeleportHint() {
        CallHint(SolutionType.Teleport);
    }

    #endregion

    #region Utils methods

    #region Spline

    /// <summary>
    /// The loop condition reads the old spline before the argument assigns its successor, so each
    /// step checks that a spline links to its Next. With A linked to B and B not linked to C,
    /// lastConnected is B and C is returned; if A.Next is null, the results are A and null.
    /// </summary>
    static Spline HintSpline(Spline current, out Spline lastConnected) {
        if (current == null) {
            Debug.Log("Solution manager HintSpline error: cos spline is null!");
            lastConnected = null;
            return null;
        }
        lastConnected = current;
        while (current.IsConnectedWithSpline(current = current.Next)) {
            lastConnected = current;
        }
        return current;
    }

    #endregion

    #region Waypoints

    static Waypoint StartPoint() {
        var cosPoint = Singleton<Player>.instance.ParentWaypoint;
        var nextPoint = NearestWaypoint(cosPoint, true);
        var prevPoint = NearestWaypoint(cosPoint, false);
        var isNextPointExist = nextPoint != null;
        var isPrevPointExist = prevPoint != null;
        if (Singleton<FlattenController>.instance.Flatten || !isNextPointExist && !isPrevPointExist) {
            return cosPoint;
        }
        return isNextPointExist ? nextPoint : prevPoint;
    }

    static bool IsWaypointAvaliable(Waypoint waypoint) {
        var lvl = Singleton<GameManager>.instance.CurrentLevel;
        return waypoint != null && !waypoint.isBlocked && !lvl.IsInkWaypoint(waypoint);
    }

    // Нахождение ближайшей точки в заданном направлении
    static Waypoint NearestWaypoint(Waypoint current, bool forward) {
        float dist = 0;
        // Если следующий waypoint нулевой, то беда
        do {
            var next = forward ? current.nextWp : current.prevWp;
            if (!IsWaypointAvaliable(next)) {
                return null;
            }
            dist += Vector3.Distance(current.transform.position, next.transform.position);
            current = next;
        }
        while (dist < 60f);
        return current;
    }

    #endregion

    #region Doors

    Waypoint DoorHint() {
        Waypoint freeDoor = null;
        var doorOnLevel = Singleton<GameManager>.instance.CurrentLevel.DoorOnLevel;
        if (doorOnLevel != null) {
            foreach (var key in doorOnLevel.Keys) {
                if (key.State < Key.KeyState.Pass) {
                    HideSplineHint(null);
                    key.State = Key.KeyState.Lock;
                    freeDoor = key.KeyWaypoint;
                    break;
                }
            }
        }
        return freeDoor;
    }

    /// <summary>
    /// First key, in the door's order, still in the None state; null when the level has no door or
    /// no key is in that state.
    /// </summary>
    Key UncheckedDoorKey() {
        Key keyForOpen = null;
        var doorOnLevel = Singleton<GameManager>.instance.CurrentLevel.DoorOnLevel;
        if (doorOnLevel != null) {
            foreach (var key in doorOnLevel.Keys) {
                if (key.State == Key.KeyState.None) {
                    keyForOpen = key;
                    break;
                }
            }
        }
        return keyForOpen;
    }

    #endregion

    #endregion

    #region Buy Hint

    void BuyHint(SolutionType type, Action callback) {
        // Counted on every request, including purchases that then fail.
        _onLevelHints++;
        // A free tutorial hint skips Seller, and taking it away resets the shown gem count to
        // Seller's value.
        if (_freeTutorHint) {
            TakeAwayFreeTutorialHint();
            Singleton<GameManager>.instance.CurrentLevel.OnHintUsed();
            callback();
        }
        else {
            Action<Product, Currency, bool> purchaseCallback = (product, currency, success) => {
                // A failed purchase opens the shop and records whether a spline or a teleport hint
                // led there; the hint action does not run.
                if (!success) {
                    Singleton<GameManager>.instance.ShowShop();
                    var source = type == SolutionType.Spline ?
                        Monetization.GemShopOpenedBy.Hint :
                        Monetization.GemShopOpenedBy.Teleport;
                    Monetization.GemsShopOpenedFromGameplay(source);
                    return;
                }

                Singleton<GameManager>.instance.CurrentLevel.OnHintUsed();
                callback();
            };

            switch (type) {
                case SolutionType.Spline:
                    Seller.BuyHint1(purchaseCallback);
                    break;

                case SolutionType.Teleport:
                    Seller.BuyHint2(purchaseCallback);
                    break;
                // An unknown type logs an error and the action never runs.
                default:
                    Debug.LogError(string.Format("{0} is invalid solution type!", type));
                    break;
            }
        }
    }

    #endregion

    #region Show-Hide hint indicators

    void ShowSplineHint(Spline spline) {
        HintOccurredEvent();
        // Each highlighted waypoint calls HideSplineHint when passed, so reaching any of them
        // clears the whole highlight. HintOccurredEvent is raised even for a null spline.
        if (spline != null) {
            _hintSpline = spline;
            for (int i = 0; i < spline.Waypoints.Count; i++) {
                spline.Waypoints[i].ShowHintIndicator();
                spline.Waypoints[i].Passed_Event += HideSplineHint;
            }
        }
    }

    public void HideSplineHint(Waypoint waypoint) {
        // Only a real pass, with a waypoint, reports the time taken; CallHint passes null to clear
        // the old highlight without analytics.
        if (waypoint != null && Singleton<TimeCounter>.instance.Has("hint")) {
            var spent = (int)Singleton<TimeCounter>.instance.GetTime("hint");
            Singleton<TimeCounter>.instance.Remove("hint");
            Hints.NextPathReached(spent);
        }

        if (_hintSpline != null) {
            // Handlers are removed from every waypoint so later passes do not call back here.
            for (int i = 0; i < _hintSpline.Waypoints.Count; i++) {
                _hintSpline.Waypoints[i].Passed_Event -= HideSplineHint;
                _hintSpline.Waypoints[i].HideHintIndicator();
            }
            _hintSpline = null;
        }
    }

    #endregion

    #region Teleports

    void CreateTeleport(Waypoint from, Waypoint to, Spline endSpline) {
        var hintTeleport = Instantiate(teleportHintPrefab) as GameObject;
        _teleport = hintTeleport.GetComponent<Teleport>();
        _teleportSpline = endSpline;

        _teleport.startSpline = Singleton<GameManager>.instance.CurrentLevel.GetWaypointSpline(from);
        _teleport.endSpline = endSpline;
        _teleport.IsHint();

        // Both end waypoints are flagged isStar until DestroyTeleport clears them.
        _teleport.PointsLeftSide.Add(from);
        _teleport.PointsRightSide.Add(to);
        from.isStar = true;
        to.isStar = true;

        // The teleport removes itself once it has been used.
        _teleport.TeleportationCompleteEvent += DestroyTeleport;

        // Passed is invoked at once when the player already stands on the start point.
        if (from.PlayerOnIt) {
            from.Passed();
        }
    }

    void DestroyTeleport() {

        _teleport.TeleportationCompleteEvent -= DestroyTeleport;

        var leftPoint = _teleport.PointsLeftSide.First();
        var rightPoint = _teleport.PointsRightSide.First();
        var currentSpline = _teleport.startSpline;
        var endSpline = _teleport.endSpline;
        leftPoint.isStar = false;
        rightPoint.isStar = false;

        var infected = Singleton<GameManager>.instance.CurrentLevel.InkList;
        var used = new List<Spline>();
        while (currentSpline != endSpline) {
            used.Add(currentSpline);
            var left = currentSpline.Waypoints.First();
            var right = currentSpline.Waypoints.Last();
            currentSpline = currentSpline.Next;
            if (currentSpline == null) {
                break;
            }
            if (used.Contains(currentSpline)) {
                break;
            }
            leftPoint = currentSpline.Waypoints.First();
        }
        _teleport.DestroyTeleport();
        Destroy(_teleport.gameObject);
        // Clearing the target lets the same spline be bought as a teleport again.
        _teleportSpline = null;
    }

    #endregion

    #region Utilities

    public void DropOnLevelHints() {
        _onLevelHints = 0;
    }
    
    /// <summary>
    /// Works only once until taken away: the shown gem count is raised by the product's gem price,
    /// which must parse as an integer. The gem total from Seller is not changed here.
    /// </summary>
    public void GiveFreeTutorialHint(Product purch) {
        if (!_freeTutorHint) {
            _freeTutorHint = true;
            var gems = Seller.GetGems();
            var price = int.Parse(Seller.GetPrice(purch, Currency.Gems));
            Singleton<GameScreen>.instance.SetGemCount(gems + price);
        }
    }

    public void TakeAwayFreeTutorialHint() {
        if (_freeTutorHint) {
            _freeTutorHint = false;
            Singleton<GameScreen>.instance.SetGemCount(Seller.GetGems());
        }
    }
    #endregion

    #region Solution types
    public enum SolutionType
    {
        Spline,
        Teleport,
    }
    #endregion
}
