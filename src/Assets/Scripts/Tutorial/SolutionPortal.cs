/*
 * Guides the player through three stages, tracked by the _complete_ and _active_ flags, which
 * Repeater checks in order each frame. Stage one grants a free Hint2 and freezes input, then shows
 * a bubble, a fade and a tapping finger at the hint button; 1.6 s later it restores input and
 * starts listening for a hint, and HintHandler closes the stage. Stage two plays a finger drag
 * beside the paper item until the item reaches FPState.First. Stage three shows a message when the
 * player reaches the end waypoints and completes when the player leaves them.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Gui.Screens;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;

namespace Assets.Scripts.Tutorial
{
  public class SolutionPortal : Common.Tutorial
  {
    List<InteractiveItem> _iiList;

    List<Waypoint> _endPoints;

    Vector3 _messagePositionHint;
    Vector3 _moveFingerStartPos;
    Vector3 _tapFingerPosition;

    Vector3 _segmentPosition;
    bool _notMove;
    /// <summary>
    /// For each stage, _active_ marks that its one-time setup ran and _complete_ that it is
    /// finished.
    /// </summary>
    bool _active_1, _active_2, _active_3, _complete_1, _complete_2, _complete_3;

    bool _showFade;
    float elpTime;

    Waypoint _completeTutorWaypoint;

    string _message_1, _message_2;

    private Animator _animatorFade;

    protected override void Init()
    {
      foreach (var cam in Camera.allCameras)
        if (cam.name == "TutorialCamera")
          cam.depth = 3;

      CreateBubble();

      var pos = Bubble.Text.gameObject.transform.position;
      pos.z -= 10;
      Bubble.Text.gameObject.transform.position = pos;

      _notMove = true;

      _message_1 = LocaleManager.GetText("tSolutionPortal_2");
      _message_2 = LocaleManager.GetText("tSolutionPortal_3");

      ChangeFingerLayer("gui");
      ChangeFingetScale(0.55f);

      // Needs _iiList already loaded, so LoadInteractiveItmes must run before Init; the item's
      // position here anchors the stage-two drag.
      _segmentPosition = _iiList[0].transform.position;
      ScaleFinger(new Vector3(-1f, 1f, 1f));


      var fadeObj = Resources.Load("Tutorials/Objects/FadeTutorial_1_4") as GameObject;
      var fade = Object.Instantiate(fadeObj) as GameObject;
      _animatorFade = fade.GetComponent<Animator>();
    }

    void SetFingerPos()
    {
      var pos = Singleton<GameScreen>.instance.hint2Button.transform.position;
      // Finger offset from the Hint2 button by (-20, 15, -10).
      _tapFingerPosition = pos + new Vector3(-20f, 15f, -10f);
    }

    protected override void Repeater()
    {
      if (!_complete_1)
	    if (!_active_1)
	    {
		    // Both hint buttons appear but only Hint2 is free. The bubble is anchored to the Hint1
		    // button: the GUI viewport point is mapped into tutorial-camera world space and
		    // shifted 0.05 left and 0.2 down.
		    Singleton<SolutionManager>.instance.GiveFreeTutorialHint(Assets.Scripts.Common.Shop.Product.Hint2);
		    Singleton<GameScreen>.instance.HintButtonsVisibility = GameScreen.HintButtonsState.Both;

		    _active_1 = true;


            var camera = Singleton<TutorialCamera>.instance.GetComponent<Camera>();
		    var hint1WPos = Singleton<GameScreen>.instance.hint1Button.transform.position;
		    var d = Vector3.Distance(camera.transform.position, hint1WPos);

            var hintVewport = GuiCameraHolder.cam.WorldToViewportPoint(hint1WPos);
            var hint_1_pos = camera.ViewportToWorldPoint(new Vector3(hintVewport.x - 0.05f, hintVewport.y - 0.2f, d));
		    ShowText(BubbleType.RightTop, _message_1, hint_1_pos, false);

		    SetFingerPos();
		    ShowFinger(_tapFingerPosition);

		    Singleton<InputManager>.instance.SetEnable(false);
		    Singleton<InputManager>.instance.BlockGUI(true);
		    Singleton<TutorialManager>.instance.TutorialBlockPause = true;

		    _animatorFade.SetBool("isShow", true);
		    Singleton<GameScreen>.instance.DenyHintButtonFlashing = true;
		    _animatorFade.transform.position = _tapFingerPosition + new Vector3(25, -5, 20);

		    SendAnalyticStart();
	    }
	    else
	    {
		    SetFingerPos();
		    TapFinger(_tapFingerPosition);

		    // Once more than 1.6 s have passed, input is restored and only then is the hint
		    // listener attached, so HintHandler cannot fire from the event before the player can
		    // press.
		    if (!_showFade)
                if (elpTime > 1.6f) {
                    elpTime = 0f;
                    _showFade = true;

                    Singleton<InputManager>.instance.SetEnable(true);
                    Singleton<InputManager>.instance.BlockGUI(false);

                    Subscribe();
                }
                else
                    elpTime += Time.deltaTime;
	    }
      else if (!_complete_2)
      {
        if (!_active_2)
        {
          _active_2 = true;
          // The drag starts 150 units left of the item's start position and runs 100 units further
          // left; later passes only reselect the start point.
          _moveFingerStartPos = new Vector3(_segmentPosition.x - 150, _segmentPosition.y, _segmentPosition.z);
          StartMoveFinger(_moveFingerStartPos, _moveFingerStartPos + new Vector3(-100, 0, 0));
        }
        else
        {
          SelectMoveFinger(_moveFingerStartPos);
        }

        // The stage ends as soon as the item reports FPState.First, however it got there.
        if (_iiList[0].CurrentState == (int)InteractiveItem.FPState.First)
        {
          _complete_2 = true;  //first stage
          _active_2 = false;
          HideMoveFinger();
        }
      }
      else if (!_complete_3)
      {
        // _active_3 records that the player reached the end waypoints, so that leaving them
        // afterwards completes the tutorial.
        if (OnPath(_endPoints) && !_active_3)
        {
          _active_3 = true;
          ShowText(BubbleType.RightTop, _message_2,
            Singleton<Player>.instance.transform.position + new Vector3(0, 0, -50), true);
        }

        if (!OnPath(_endPoints) && _active_3)  //it is assumed to recognite the player exiting path
        {
          _complete_3 = true;
          _active_2 = false;

          HideText();
          HideMoveFinger();
          SetTutorCompleted();
          Complete = true;
        }
      }

      // Reaching the end waypoints before stages one and two skips the whole tutorial; stage
      // one's fade, pause block, free hint and hint listener are released as a hint would.
      if (OnPath(_endPoints) && !_complete_1 && !_complete_2)
      {
        HintHandler();
        _complete_1 = true;
        _complete_2 = true;
        _complete_3 = true;
        Complete = true;
      }

      if (_complete_1 && _complete_2)
      {
        SetTutorCompleted();
      }
    }

    private void SetTutorCompleted()
    {
      // Saves completion under 4_1, credits the tutorial achievement and sends the complete
      // analytic.
      UserConfig.SaveTutorialComplete("4_1", true);
      Singleton<Assets.Scripts.Common.Achievements>.instance.TakeTutorialComplete();
      SendAnalyticComplete();
    }

    protected override void Destroy()
    {
      Unsubscribe();
    }

    void Subscribe()
    {
      SolutionManager.HintOccurredEvent += HintHandler;
    }

    void Unsubscribe()
    {
      SolutionManager.HintOccurredEvent -= HintHandler;

      Singleton<TutorialManager>.instance.TutorialBlockPause = false;
    }

    /// <summary>
    /// Detaches from the hint event and lifts the pause block; removing a handler that was never
    /// added is a no-op in C#. Then takes back the free hint, marks stage one done, starts the
    /// fade-out, destroys the fade after 1.5 s and hides the bubble and finger.
    /// </summary>
    void HintHandler()
    {
      Unsubscribe();

      Singleton<SolutionManager>.instance.TakeAwayFreeTutorialHint();
      _complete_1 = true;
      _active_1 = false;
      _animatorFade.SetBool("isShow", false);
      Singleton<GameScreen>.instance.DenyHintButtonFlashing = false;
      Destroy(_animatorFade.gameObject, 1.5f);

      HideText();
      HideFinger();
    }

    public override void CheckEndMove(InteractiveItem item)
    {
      _notMove = true;
    }

    public override void CheckStartMove(InteractiveItem item)
    {
      _notMove = false;
    }

    /////////initialization
    public override void LoadWaypoints(List<Waypoint> waypoints)
    {
      var wpString = new List<string>
      {
        "waypoint2_1",
        "waypoint2_2",
        "waypoint2_3"
      };
      LoadWaypointsInList(wpString, waypoints, out _endPoints);
      // The second of the three end waypoints is also kept in _completeTutorWaypoint.
      _completeTutorWaypoint = _endPoints[1];
    }


    public override void LoadInteractiveItmes(List<InteractiveItem> items)
    {
      var iiString = new List<string>
      {
        "Paperpart1"
      };
      LoadInteractiveItemsInList(iiString, items, out _iiList);
    }

  }
}
