/*
 * Shows one of two bubbles while the player is on waypoint3_1 to waypoint3_3, no item is moving
 * and the third waypoint has no nextWp. One bubble shows when Paperpart1 and Paperpart2 are in
 * states 0 and 1, the other when both are in state 0. A hint from SolutionManager while on that
 * path marks the tutorial Complete, after which the first part of Repeater only keeps the bubble
 * hidden.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;

namespace Assets.Scripts.Tutorial {
	public class HardFold : Common.Tutorial {

		#region Fields

		private List<Waypoint> _pathWp;

		private List<InteractiveItem> _iiList;

		private Vector3 _messagePosition = new Vector3(-63f, 0, -33f);
		private Vector3 _message2Position = new Vector3(305f, 0, 199);
		private string _message2;

		private bool _notMove = true;

		#endregion

		#region Tutorial implementation

		protected override void Init() {
			
			CreateBubble();
			Message = LocaleManager.GetText("tHardPlace_1");
			_message2 = LocaleManager.GetText("tHardPlace_2");
			Subscribe();
		}

		protected override void Repeater() {
			if (!Complete) {
				// Indexes _pathWp[2], so all three waypoints must have been loaded. Only this
				// first case sends the start analytic.
				if (OnPath(_pathWp) && _notMove && _pathWp[2].nextWp == null && _iiList[0].CurrentState == 0 && _iiList[1].CurrentState == 1) {
					if (!Active) {
						Active = true;
						ShowText(BubbleType.LeftTop, Message, _messagePosition,true);
						SendAnalyticStart();
					}
				}else if (OnPath(_pathWp) && _notMove && _pathWp[2].nextWp == null && _iiList[0].CurrentState == 0 && _iiList[1].CurrentState == 0) {
					if (!Active) {
						Active = true;
						ShowText(BubbleType.RightTop, _message2, _message2Position,true);
					}
				}
				else {
					if (Active) {
						Active = false;
						HideText();
					}
				}
			}
			else {
				if (Active) {
					Active = false;
					HideText();
				}
			}
			// Runs on every call whatever the state above; it returns unless the player is on
			// waypoint4_1, so the completion analytic goes out only there or when no Player
			// instance exists.
			if (Player.instance != null) {
				var wp = Assets.Scripts.Common.Etc.Singleton<Player>.instance.ParentWaypoint;
				if (wp.name != "waypoint4_1") return;
			}
			SendAnalyticComplete();
		}

		protected override void Destroy() {
			// Removing a handler that is no longer subscribed leaves the event unchanged, so this
			// has no effect after HintHandler has run.
			Unsubscribe();
		}

		/// <summary>
		/// Any item counts here, not just the two sheets.
		/// </summary>
		public override void CheckEndMove(InteractiveItem item) {
			_notMove = true;
		}

		public override void CheckStartMove(InteractiveItem item) {
			_notMove = false;
		}

		public override void LoadWaypoints(List<Waypoint> waypoints) {
			var namesList = new List<string>() {
				"waypoint3_1",
				"waypoint3_2",
				"waypoint3_3",
			};

			LoadWaypointsInList(namesList, waypoints, out _pathWp);
		}

		public override void LoadInteractiveItmes(List<InteractiveItem> items) {
			var namesList = new List<string>() {
				"Paperpart1",
				"Paperpart2",
			};
			LoadInteractiveItemsInList(namesList, items, out _iiList);
		}

		#endregion

		#region Methods

		private void Subscribe() {
			SolutionManager.HintOccurredEvent += HintHandler;
		}

		private void Unsubscribe() {
			SolutionManager.HintOccurredEvent -= HintHandler;
		}

		/// <summary>
		/// Unsubscribes before the path check, so only the first hint is ever handled; a hint that
		/// comes while the player is off the path ends listening without completing the tutorial.
		/// </summary>
		private void HintHandler() {
			SolutionManager.HintOccurredEvent -= HintHandler;
			if (OnPath(_pathWp)) {
				Complete = true;
				Active = false;
				HideText();
			}
		}

		#endregion
	}
}
