/*
 * Runs a one-shot tutorial for the Hint1 button as a state machine that Repeater advances each
 * frame. Once the player reaches the start waypoints, the player and input are frozen and a fade
 * and a finger point at the hint button. A free hint is granted, and input comes back after 1.6 s.
 * Using the hint raises SolutionManager.HintOccurredEvent, whose handler moves the machine on. A
 * bubble is then placed according to the paper item's state until the player reaches the hinted
 * waypoints, and completion is saved there.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Gui.Screens;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;

namespace Assets.Scripts.Tutorial
{
  public class Solution : Common.Tutorial
  {
    //solution
    List<InteractiveItem> _iiList;
    /// <summary>
    /// Waypoints that wake the tutorial from SleepingMulti; LoadWaypoints fills them and must run
    /// before Repeater reads them.
    /// </summary>
    List<Waypoint> _startSolPathWp;
    List<Waypoint> _hintedPathWp;

    Vector3 _fingerPosition;  //position finger will always be around hintButtonHand1, and update once hintButtonHand1 moves
    /// <summary>
    /// True between an item's CheckStartMove and CheckEndMove; ShowFoldHintMulti keeps the bubble
    /// hidden while it is set.
    /// </summary>
    bool segMove;
    readonly Vector3 _messagePositionTop = new Vector3(-220f, 0f, 200f);
    readonly Vector3 _messagePositionBottom = new Vector3(-220f, 0f, 50f);

    private string _message1, _message2;

    private Animator _animatorFade;

    /// <summary>
    /// States ending in Single do their work in one Repeater pass and advance at once, while the
    /// Multi states wait across frames. Done has no case, so Repeater does nothing after it.
    /// </summary>
    private enum TutorStates
    {
      SleepingMulti,
      FadeSingle,
      WaitForHintPressMulti,
      ShowFoldHintSingle,
      ShowFoldHintMulti,
      CompleteSingle,
      Done
    };
    TutorStates _tutorState;

    protected override void Init()
    {
      foreach (var cam in Camera.allCameras)
        if (cam.name == "TutorialCamera")
          cam.depth = 3;
      
      CreateBubble();

      var pos = Bubble.Text.gameObject.transform.position;
      pos.z -= 10;
      Bubble.Text.gameObject.transform.position = pos;

      _message1 = LocaleManager.GetText("rainbow_tutorial2");
      _message2 = LocaleManager.GetText("tSolution_2");

      ChangeFingerLayer("gui");
      ChangeFingetScale(0.55f);

      var fadeObj = Resources.Load("Tutorials/Objects/FadeTutorial_1_3") as GameObject;
      var fade = Object.Instantiate(fadeObj) as GameObject;
      fade.transform.position = Vector3.zero;
      _animatorFade = fade.GetComponent<Animator>();

      // Both hint buttons stay hidden until FadeSingle reveals only Hint1.
      Singleton<GameScreen>.instance.HintButtonsVisibility = GameScreen.HintButtonsState.None;

      Subscribe();
    }

    void SetFingerPos()
    {
      var pos = Singleton<GameScreen>.instance.hint1Button.transform.position;
      // The finger sits 20 units right of the Hint1 button at a fixed height of 15. It is
      // recomputed each waiting frame, so it follows the button if the button moves.
      _fingerPosition = new Vector3(pos.x + 20f, 15f, pos.z);
    }

    bool _showFade;

    float _fadeTime = 1.6f;
    float elpTime;

    bool _showMessage1;
    bool _showMessage2;

    /// <summary>
    /// Last item state the bubble was placed for. It starts at -1, so the first ShowFoldHintMulti
    /// pass differs from any state of zero or above and places the bubble.
    /// </summary>
    int interItemPrevState = -1;

    protected override void Repeater()
    {
      switch (_tutorState)
      {
        case TutorStates.SleepingMulti:
        {
          if (OnPath(_startSolPathWp))
          {
            _tutorState = TutorStates.FadeSingle;
          }
          break;
        }
        case TutorStates.FadeSingle:
        {
          // The button is in GUI camera space. Its viewport point is turned back into world space
          // through the tutorial camera, at the button's distance, shifted 0.05 left and 0.1 down.
          // For example, viewport (0.9, 0.8) puts the bubble at (0.85, 0.7).
          var hint1WPos = Singleton<GameScreen>.instance.hint1Button.transform.position;
          var hint1PosViewPort = GuiCameraHolder.cam.WorldToViewportPoint(hint1WPos);

          Singleton<GameScreen>.instance.HintButtonsVisibility = GameScreen.HintButtonsState.Hint1;
          SetFingerPos();
          ShowFinger(_fingerPosition);
          // Player, input, GUI and pausing are all blocked, so only the hint button can follow;
          // input returns after _fadeTime in WaitForHintPressMulti.
          Singleton<Player>.instance.StopMovement();
          Singleton<InputManager>.instance.SetEnable(false);
          Singleton<InputManager>.instance.BlockGUI(true);
          Singleton<TutorialManager>.instance.TutorialBlockPause = true;

          var camera = Singleton<TutorialCamera>.instance.GetComponent<Camera>();
          var d = Vector3.Distance(camera.transform.position, hint1WPos);
          var pos = camera.ViewportToWorldPoint(new Vector3(hint1PosViewPort.x - 0.05f, hint1PosViewPort.y - 0.1f, d));

          ShowText(BubbleType.RightTop, _message1, pos, false);

          _animatorFade.transform.position = new Vector3(hint1WPos.x, 10, hint1WPos.z);
          _animatorFade.SetBool("isShow", true);
          Singleton<GameScreen>.instance.DenyHintButtonFlashing = true;
          Singleton<SolutionManager>.instance.GiveFreeTutorialHint(Assets.Scripts.Common.Shop.Product.Hint1);

          SendAnalyticStart();

          _tutorState = TutorStates.WaitForHintPressMulti;
          break;
        }
        case TutorStates.WaitForHintPressMulti:
        {
          SetFingerPos();
          TapFinger(_fingerPosition);

          // Adds Time.deltaTime until 1.6 s have passed, then re-enables input once; _showFade
          // stops this block from running again. The state itself only changes in HintHandler.
          if (!_showFade)
            if (elpTime < _fadeTime)
              elpTime += Time.deltaTime;
            else
            {
              elpTime = 0f;
              _showFade = true;

              Singleton<InputManager>.instance.SetEnable(true);
              Singleton<InputManager>.instance.BlockGUI(false);
            }
          break;
        }
        case TutorStates.ShowFoldHintSingle:
        {
          HideText();
          HideFinger();
          _tutorState = TutorStates.ShowFoldHintMulti;
          break;
        }
        case TutorStates.ShowFoldHintMulti:
        {
          //show folded text
          if (segMove) //lag fix
          {
            HideText();
          }
          else
          { //also should exactly do it once after item in any state (did not work when we change states with this code block included in stated diffs)
            // Re-places the bubble only when the item's state differs from the saved one, so
            // ShowText is not called every frame. After a move ends, the bubble returns only if
            // the state changed.
            if (_iiList[0].CurrentState != interItemPrevState) //Do once after item change state
              if (_iiList[0].CurrentState == (int)InteractiveItem.FPState.Zero)
              {
                ShowText(BubbleType.LeftTop, _message2, _messagePositionTop, false);
              }
              else
              {
                ShowText(BubbleType.LeftBottom, _message2, _messagePositionBottom, false);
              }
            interItemPrevState = _iiList[0].CurrentState;  //save
          }


          if (OnPath(_hintedPathWp))
          {
            HideText();
            HideFinger();
            _tutorState = TutorStates.CompleteSingle;
          }
          break;
        }
        case TutorStates.CompleteSingle:
        {
          // Saves completion under 3_2 before the state goes to Done.
          UserConfig.SaveTutorialComplete("3_2", true);
          SendAnalyticComplete();
          Complete = true;
          _tutorState = TutorStates.Done;
          break;
        }
      }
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

      // Clears the pause block in case the tutorial ends before HintHandler has done so.
      Singleton<TutorialManager>.instance.TutorialBlockPause = false;
    }

    /// <summary>
    /// Detaches itself so only the first hint counts. It lifts the pause block and the flashing
    /// ban, starts the fade-out and destroys the fade object 2.1 s later (1.6 + 0.5), then hands
    /// over to ShowFoldHintSingle.
    /// </summary>
    void HintHandler()
    {
      SolutionManager.HintOccurredEvent -= HintHandler;

      Singleton<TutorialManager>.instance.TutorialBlockPause = false;
      Singleton<GameScreen>.instance.DenyHintButtonFlashing = false;
      _animatorFade.SetBool("isShow", false);
      Destroy(_animatorFade.gameObject, _fadeTime + 0.5f);

      _tutorState = TutorStates.ShowFoldHintSingle;
    }

    public override void CheckEndMove(InteractiveItem item)
    {
      segMove = false;
    }

    public override void CheckStartMove(InteractiveItem item)
    {
      segMove = true;
    }

    /// <summary>
    /// Resolves two name lists against the level's waypoints: the start path that wakes the
    /// tutorial and the hinted path that finishes it.
    /// </summary>
    public override void LoadWaypoints(List<Waypoint> waypoints)
    {
      List<string> wpString;

      wpString = new List<string>
    {
      "waypoint5_b_1",
      "waypoint5_b_2",
      "waypoint5_b_3",
      "waypoint5_b_4",
      "waypoint5_b_5",
      "waypoint5_b_6",
      "waypoint5_b_7",
      "waypoint5_b_9",
    };
      LoadWaypointsInList(wpString, waypoints, out _startSolPathWp);

      wpString = new List<string>
        {
          "waypoint6_1",
          "waypoint6_2",
          "waypoint6_3",
          "waypoint6_4",
          "waypoint6_5",
          "waypoint6_6",
          "waypoint6_7",
          "waypoint6_8"
        };
      LoadWaypointsInList(wpString, waypoints, out _hintedPathWp);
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
