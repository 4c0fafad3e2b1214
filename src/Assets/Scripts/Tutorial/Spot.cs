/*
 * Shows two context hints and completes when the player's parent waypoint is waypoint4_1. While
 * the player is on the long path, the first message shows if the spot waypoint is open, nothing is
 * moving and Paperpart1 is at FPState.Zero. On the spot waypoint, with both paper parts at Zero, a
 * second message and a repeating finger drag show instead. CheckStartMove and CheckEndMove track
 * moves of those two items in notMove. Active flags the first hint and _active_2 the second.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;


namespace Assets.Scripts.Tutorial
{
  public class Spot : Common.Tutorial
  {
    List<Waypoint> _pathWp;
    List<Waypoint> _wpEnd;
    List<InteractiveItem> _iiList;
    bool notMove;
    bool _active_2;
    readonly Vector3 _messagePosition_1 = new Vector3(40f, 0f, -170f);
    readonly Vector3 _messagePosition_2 = new Vector3(-250f, 0f, -170f);

    protected override void Init()
    {
      CreateBubble();

      notMove = true;
      _active_2 = false;
    }

    protected override void Repeater()
    {
      if (OnPath(_pathWp)) // on path 
      {
        if (_active_2)
        {
          HideText();
          HideFinger();
          _active_2 = false;
        }

        // Any one of these hides the first hint: the spot is blocked, an item is moving, or
        // Paperpart1 has left Zero.
        if (_wpEnd[0].isBlocked || !notMove || _iiList[0].CurrentState != (int)InteractiveItem.FPState.Zero)
        {
          if (Active)
          {
            HideText();
            HideFinger();
            Active = false;
          }
        }
        else
        {
          if (!Active)
          {
            Message = LocaleManager.GetText("tSpot_1");
            ShowText(BubbleType.LeftBottom, Message, _messagePosition_1, true);
            Active = true;

            SendAnalyticStart();
          }
        }
      }

      // On the spot, an active first hint is cleared on this pass, and the second hint can show
      // from the next pass.
      if (OnPath(_wpEnd)) // on finish path
      {
        if (Active)
        {
          HideText();
          HideFinger();
          Active = false;
        }
        else
        {
          if (notMove && _iiList[0].CurrentState == (int)InteractiveItem.FPState.Zero && _iiList[1].CurrentState == (int)InteractiveItem.FPState.Zero)
          {
            if (!_active_2)
            {
              Message = LocaleManager.GetText("tSpot_2");
              ShowText(BubbleType.LeftBottom, Message, _messagePosition_2, true);

              var pos = _iiList[0].transform.position;
              // Drags from 215 units past Paperpart1 along z to x = 0, z = 215 at the item's
              // height; later passes only reselect the start.
              StartMoveFinger(new Vector3(pos.x, pos.y, pos.z + 215), new Vector3(0, pos.y, 215));
              _active_2 = true;
            }
            else
            {
              var pos = _iiList[0].transform.position;
              SelectMoveFinger(new Vector3(pos.x, pos.y, pos.z + 215));
            }
          }
          else
          {
            HideText();
            HideFinger();
            _active_2 = false;
          }
        }
      }
      else if (!OnPath(_pathWp)) // not on path
      {
        // Off both lists, every hint and flag is cleared.
        HideText();
        HideFinger();
        Active = false;
        _active_2 = false;
      }

      // Completion is checked on every pass, whatever the hint state.
      var waypoint = Singleton<Player>.instance.ParentWaypoint;
      if (waypoint.name == "waypoint4_1")
      {
        SendAnalyticComplete();
        Complete = true;
      }
    }

    public override void CheckEndMove(InteractiveItem item)
    {
      // Moves of any other item are ignored.
      if (item == _iiList[0] || item == _iiList[1])
      {
        notMove = true;
      }
    }

    public override void CheckStartMove(InteractiveItem item)
    {
      if (item == _iiList[0] || item == _iiList[1])
      {
        // Starting a move clears both hints at once; they reappear only after CheckEndMove sets
        // notMove again.
        notMove = false;
        Active = false;
        _active_2 = false;
        HideFinger();
        HideText();
      }
    }

    public override void LoadWaypoints(List<Waypoint> waypoints)
    {
      var wpString = new List<string>
      {
        "waypoint1_1",
        "waypoint1_2",
        "waypoint1_3",
        "waypoint1_4",
        "waypoint1_5",
        "waypoint1_6",
        "waypoint2_1",
        "waypoint2_2",
        "waypoint2_3",
        "waypoint2_4",
        "waypoint2_5",
        "waypoint2_6",
        "waypoint2_7",
        "waypoint2_8",
        "waypoint2_9",
        "waypoint2_10",
        "waypoint2_11",
        "waypoint2_12",
        "waypoint2_13",
        "waypoint2_14",
        "waypoint2_15",
        "waypoint2_16",
        "waypoint2_17",
        "waypoint2_18",
        "waypoint2_19",
        "waypoint2_20",
        "waypoint3_1",
        "waypoint3_2",
        "waypoint3_3",
        "waypoint3_4",
        "waypoint3_5"
      };
      LoadWaypointsInList(wpString, waypoints, out _pathWp);

      wpString = new List<string> { "waypoint_spot1" };
      LoadWaypointsInList(wpString, waypoints, out _wpEnd);
    }

    public override void LoadInteractiveItmes(List<InteractiveItem> items)
    {
      var iiString = new List<string>
      {
        "Paperpart1",
        "Paperpart2"
      };
      LoadInteractiveItemsInList(iiString, items, out _iiList);
    }
  }
}
