/*
 * Shows a star hint once the player has stood still on one of a level's chosen waypoints for more
 * than five seconds, and hides it on leaving or moving. LoadStarWaypoint picks the names by level
 * number and must run before LoadWaypoints, which resolves them. StarDisableEvent removes its
 * waypoint from the list, so the hint no longer shows there.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;

namespace Assets.Scripts.Tutorial
{
  public class StarHelper : Common.Tutorial
  {
    private const float WAIT_TIME = 5;
    private float _elapsedTime;
    bool _notMove;
    Vector3 _messagePosition = new Vector3(-50f, 0f, -200f);
    List<string> wpString;
    List<Waypoint> _pathWp;

    protected override void Init()
    {
      CreateBubble();

      Message = LocaleManager.GetText("tStarCollector_1");
      _notMove = true;
      _elapsedTime = 0F;

      Subscribe();
    }

    protected override void Repeater()
    {
      // The timer runs only while both conditions hold; otherwise it resets to zero, so the five
      // seconds must be continuous.
      if (OnPath(_pathWp) && _notMove == true)
      {
        if (_elapsedTime > WAIT_TIME)
        {
          if (!Active)
          {
            Active = true;
            ShowText(BubbleType.LeftTop, Message, _messagePosition, false);
          }
        }
        else
        {
          _elapsedTime += Time.deltaTime;
        }
      }
      else
      {
        _elapsedTime = 0F;
        if (Active)
        {
          Active = false;
          HideText();
        }
      }
    }

    protected override void Destroy()
    {
      Unsubscribe();
    }

    public override void CheckEndMove(InteractiveItem item)
    {
      _notMove = true;
    }

    public override void CheckStartMove(InteractiveItem item)
    {
      _notMove = false;
    }

    /// <summary>
    /// Only 3, 4 and 5 add names; any other value leaves the list empty.
    /// </summary>
    public override void LoadStarWaypoint(int i)
    {
      wpString = new List<string>();

      if (i == 3)
      {
        wpString.Add("waypoint2_7");
        wpString.Add("waypoint4_23");
      }

      if (i == 4)
      {
        wpString.Add("waypoint2_12");
        wpString.Add("waypoint3_5");
        wpString.Add("waypoint4_5");
      }

      if (i == 5)
      {
        wpString.Add("waypoint6_4");
        wpString.Add("waypoint7_3");
        wpString.Add("waypoint8_8");
      }
    }

    public override void LoadWaypoints(List<Waypoint> waypoints)
    {
      LoadWaypointsInList(wpString, waypoints, out _pathWp);
    }



    void Subscribe()
    {
      StoryController.StarDisableEvent += StarDisableHandle;
    }

    void Unsubscribe()
    {
      StoryController.StarDisableEvent -= StarDisableHandle;
    }

    void StarDisableHandle(int number, Waypoint wp)
    {
      _pathWp.Remove(wp);
    }
  }
}
