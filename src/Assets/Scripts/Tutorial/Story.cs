/*
 * Runs a three-phase tutorial at waypoint2_10. Passing that waypoint fires StepOnPuzzle, after
 * which Repeater fades in an overlay positioned by Paperpart1's state and blocks input. After 1.6
 * seconds it shows the first message and waits for a touch; TouchHandler closes the overlay,
 * restores input and waits for StoryController.PhotoFlyComplete. Next, staying on the waypoint for
 * 5 seconds shows the second message. Last, a finger points along the path while the player is on
 * it, with _notMove holding hints back during a drag.
 */
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Gui.Screens;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Scripts.Tutorial
{
	public class Story : Assets.Scripts.Tutorial.Common.Tutorial
	{
		private List<Waypoint> _stopWp;
		private List<Waypoint> _pathWp;

		private bool _complete1 = false;
		private bool _complete2 = false;
		private Vector3 _messagePosition1 = new Vector3 (130, 0, 0);
		private Vector3 _messagePosition2 = new Vector3 (50, 15, 8);
		private Vector3 _messagePosition1F = new Vector3 (318, 0, -80);
		private bool _active1 = false;
		private bool _active2 = false;
		private bool _active3 = false;

        private bool _notMove;

		private bool _showFade = false;
		private bool _onPuzzle = false;

		private float _elpTime = 0;

		private string _message1;
		private string _message2;
		private bool folded = false;

		private Animator _animatorFade;

		private Vector3 _puzzlePos1 = new Vector3 (48, 8, -18);
		private Vector3 _puzzlePos2 = new Vector3 (215, 5, -14);

		protected override void Init ()
        {
            // Делаем основную камеру НЕ активной
            foreach (var i in Camera.allCameras)
            {
                if (i.name == "TutorialCamera") {
                    // A higher depth renders this camera after lower-depth cameras, so its view
                    // lies on top.
                    i.depth = 3;
                }
            }

		    this.CreateBubble ();

		    // StepOnPuzzle unhooks itself, so only the first pass starts phase one.
		    _stopWp [0].isStar = true;
		    _stopWp [0].Passed_Event += StepOnPuzzle;

		    _notMove = true;

		    _message1 = LocaleManager.GetText("tStory_1");
		    _message2 = LocaleManager.GetText("tStory_2");

		    var pFade = Resources.Load ("Tutorials/Objects/FadeTutorial_1_1") as GameObject;
		    var pInst = Instantiate (pFade) as GameObject;
		    _animatorFade = pInst.GetComponent<Animator> ();
		}

		protected override void Repeater ()
		{
			if (!_complete1) {
				if (_onPuzzle) {
					if (!_active1) {
						_active1 = true;						
						// State 0 counts as unfolded and picks _puzzlePos2 with the left-bottom
						// bubble; any other state picks _puzzlePos1 with the right-bottom bubble.
						folded = !(GameManager.instance.CurrentLevel.GetInteractiveItem ("Paperpart1").CurrentState == 0);
						var pos1 = folded ? _puzzlePos1 : _puzzlePos2;
						
						_animatorFade.SetBool ("isShow", true);
						GameScreen.instance.DenyHintButtonFlashing = true;

						_animatorFade.transform.position = pos1;

						InputManager.instance.BlockGUI (true);
						InputManager.instance.SetEnable (false, false);

						SendAnalyticStart ();
					} else if (!_showFade) {
						// _elpTime is zeroed once 1.6 s have elapsed, so phase two's 5 s count
						// starts from zero.
						if (_elpTime > 1.6f) {
							_elpTime = 0;
							_showFade = true;
							InputManager.instance.SetEnable (false, true);
							InputManager.instance.TouchBegan_Event += TouchHandler;
							TutorialManager.instance.TutorialBlockPause = true;

							ShowText (folded ? BubbleType.RightBottom : BubbleType.LeftBottom, _message1,
								folded ? _messagePosition1 : _messagePosition1F);
						} else {
							_elpTime += Time.deltaTime;
						}
					}
				}
			}
			// second
			else if (!_complete2) {
				if (OnPath (_stopWp) && _notMove) {
					if (!_active2) {
						if (_elpTime < 5) {
							_elpTime += Time.deltaTime;
						} else {
							_active2 = true;

							HideFinger ();
							ChangeBubblesLayer ("gui");
							ShowText (BubbleType.RightBottom, _message2, _messagePosition2);
							ChangeBubblesScale (0.55f);
						}
					}
				} else {
					// Leaving the waypoint or starting a drag also ends phase two, even if the
					// second message never appeared.
					_complete2 = true;
					_active2 = false;
				}
			} else {
				if (OnPath (_pathWp) && _notMove) {
					if(!_active3){
						_active3 = true;
				
						HideText();
						// The finger runs from the player toward the fifth entry of _pathWp; later
						// runs pass the player's current position instead.
						StartMoveFinger(PlayerTransform.position, _pathWp[4].transform.position);
					}
					else
						SelectMoveFinger(PlayerTransform.position);
				} else {
					_active3 = false;
				}
			}

			// With no phase active, any leftover bubble or finger is cleared on every run.
			if (!_active1 && !_active2 && !_active3) {
				HideText ();
				HideFinger ();
			}
		}

		void StepOnPuzzle (Waypoint waypoint)
		{
			_stopWp [0].Passed_Event -= StepOnPuzzle;
			_onPuzzle = true;
		}
		
		public override void CheckEndMove (InteractiveItem item)
		{
            _notMove = true;
		}

		public override void CheckStartMove (InteractiveItem item)
		{
			_notMove = false;    
		}

		public override void LoadWaypoints (List<Waypoint> waypoints)
		{
			var lstr = new List<string> { "waypoint2_10" };
			this.LoadWaypointsInList(lstr, waypoints, out this._stopWp);

			lstr = new List<string> {"waypoint2_10", "waypoint2_11", "waypoint2_12", "waypoint2_13", "waypoint2_14", "waypoint2_15"};
			this.LoadWaypointsInList(lstr, waypoints, out this._pathWp);
		}

		private void TouchHandler (iPhoneTouch touch, RaycastHit hit)
		{
			// Unhooked first, so only one touch closes the overlay.
			InputManager.instance.TouchBegan_Event -= TouchHandler;
			TutorialManager.instance.TutorialBlockPause = false;

			_animatorFade.SetBool ("isShow", false);
			GameScreen.instance.DenyHintButtonFlashing = false;

			_complete1 = true;
			_active1 = false;
			_stopWp [0].isStar = false;

			HideText ();
			InputManager.instance.SetEnable (true, false);
			InputManager.instance.BlockGUI (false);

			// Phase two can also end through this static event; its handler unhooks itself and
			// reports completion.
			StoryController.PhotoFlyComplete += PhotoFlyComplete;
		}

		void PhotoFlyComplete ()
		{
			StoryController.PhotoFlyComplete -= PhotoFlyComplete;
			
			_complete2 = true;
			_active2 = false;
			SendAnalyticComplete();
		}
	}
}
