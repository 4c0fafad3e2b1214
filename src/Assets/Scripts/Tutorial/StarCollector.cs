/*
 * Demonstrates a drag with a finger animation and ends on the first touch. Repeater shows the drag
 * from _startPosition_1 to _endPosition_1 while no item moves, until TutorialManager's
 * AnimChangeStateEvent sets _moveComplete. Starting a move hides the finger and sends the complete
 * analytic. Any touch runs CompletePart, which finishes the tutorial.
 */
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;

namespace Assets.Scripts.Tutorial
{
  public class StarCollector : Common.Tutorial
  {
    bool _active_1, _notMove;

    bool _moveComplete;

    bool _showFade;
    float elpTime;

    Animator _animatorFade;

    Vector3 _startPosition_1 = new Vector3(-300f, 50f, 200f);
    Vector3 _endPosition_1 = new Vector3(-150f, 50f, 60f);

    protected override void Init()
    {
      CreateBubble();

      _active_1 = false;
      Complete = false;
      _notMove = true;

      Message = LocaleManager.GetText("tStarCollector_0");

      var fadeObj = Resources.Load("Tutorials/Objects/FadeTutorial_1_2") as GameObject;
      var fade = Object.Instantiate(fadeObj) as GameObject;
      _animatorFade = fade.GetComponent<Animator>();

      Subscribe();
    }

    void TouchHandler(iPhoneTouch touch, RaycastHit hit)
    {
      CompletePart();
    }

    void CompletePart()
    {
      // Unhooks itself first, so later touches do nothing.
      Singleton<InputManager>.instance.TouchBegan_Event -= TouchHandler;

      _animatorFade.SetBool("isShow", false);

      // Sends the tutorial camera back to depth 1, then unblocks the GUI and unpauses the level.
      foreach (var cam in Camera.allCameras)
        if (cam.name == "TutorialCamera")
          cam.depth = 1;

      Singleton<InputManager>.instance.BlockGUI(false);
      Singleton<GameManager>.instance.CurrentLevel.SendPause(false);
      Complete = true;
      HideText();
    }

    protected override void Repeater()
    {
      if (_notMove && !_moveComplete)
      {
        if (_active_1)
        {
          SelectMoveFinger(_startPosition_1);
        }
        else
        {
          _active_1 = true;
          StartMoveFinger(_startPosition_1, _endPosition_1);

          SendAnalyticStart();
        }
      }
    }

    public override void CheckEndMove(InteractiveItem item)
    {
      _notMove = true;
    }

    public override void CheckStartMove(InteractiveItem item)
    {
      _notMove = false;
      if (_active_1)
      {
        _active_1 = false;
        HideFinger();
        SendAnalyticComplete();
      }
    }

    /////////events subscribes
    void Subscribe()
    {
      Singleton<InputManager>.instance.TouchBegan_Event += TouchHandler;
      Singleton<TutorialManager>.instance.AnimChangeStateEvent += SetMoveComplete;
    }

    void SetMoveComplete()
    {
      // Detaches after the first event, so _moveComplete stays set.
      _moveComplete = true;
      Singleton<TutorialManager>.instance.AnimChangeStateEvent -= SetMoveComplete;
    }
  }
}
