/*
 * Reuses Solution's item loading but replaces its waypoints, start-up and per-frame logic. If the
 * puzzle item at waypoint3_2 is already collected, the tutorial completes at once. Otherwise,
 * passing that waypoint stops the player, shows the message and sets Active. Repeater then
 * completes once the player is on an end waypoint, saving 3_1 and flagging the puzzle info for
 * display.
 */
using Assets.Scripts.Common.Config;
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;

public class PuzzleCollect : Assets.Scripts.Tutorial.Solution
{
    List<Waypoint> _tutorEndWaypoints;
    List<Waypoint> _tutorStratWaypoints;

    Waypoint _puzzleWaypoint;

    string puzzleWaypointName = "waypoint3_2";

    public override void LoadWaypoints(List<Waypoint> waypoints)
    {
        var wpString = new List<string> { "waypoint3_9", "waypoint3_10", "waypoint3_11" };
        LoadWaypointsInList(wpString, waypoints, out _tutorEndWaypoints);
        wpString = new List<string> { puzzleWaypointName };
        LoadWaypointsInList(wpString, waypoints, out _tutorStratWaypoints);
        _puzzleWaypoint = _tutorStratWaypoints[0];
    }



    void Subscribe()
    {
        _puzzleWaypoint.Passed_Event += PassedHandler;
    }

    void Unsubscribe()
    {
        _puzzleWaypoint.Passed_Event -= PassedHandler;
    }

    /// <summary>
    /// Unsubscribes on the first pass, so the stop and the message happen once.
    /// </summary>
    void PassedHandler(Waypoint waypoint)
    {
        Singleton<Player>.instance.StopMovement();
        Unsubscribe();
        ShowText(BubbleType.LeftTop, Message, new Vector3(0f, 0, 270f), false);
        Active = true;
    }

    protected override void Init()
    {
        if (StoryContainer.IsStoryItemCollected(LocalConfig.WorldNo, LocalConfig.LevelNo, puzzleWaypointName))
        {
            Active = false;
            Complete = true;
        }
        else
        {
            Subscribe();
            CreateBubble();
            Message = LocaleManager.GetText("rainbow_tutorial1");
        }
    }

    protected override void Repeater()
    {
        // Active is set only by PassedHandler, so reaching the end waypoints without passing the
        // puzzle waypoint does nothing.
        if (!Complete && Active && OnPath(_tutorEndWaypoints))
        {
            Complete = true;
            HideText();
            UserConfig.SaveTutorialComplete("3_1", true);
            UserConfig.NeedToShowPuzzleCollectInfo = true;
        }
    }
}
