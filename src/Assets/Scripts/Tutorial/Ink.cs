/*
 * Runs an ink hint in two parts. The first bubble opens on the first call and closes once any item
 * starts moving. The second opens when the player reaches waypoint21-22_4 and closes, with the
 * completion analytic, on waypoint20_16 or waypoint23_1. Both bubbles use the same position and
 * the two parts run independently, so the second can open before the first has closed.
 */
using System.Collections.Generic;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;

namespace Assets.Scripts.Tutorial {
	public class Ink : Common.Tutorial {
		#region Fields
		private List<Waypoint> _inkWp;
		private List<Waypoint> _outPath;

		/// <summary>
		/// Fetched when the component is created, in the language active then.
		/// </summary>
		private string _message_1 = LocaleManager.GetText("tInk_1") ;
		private string _message_2 = LocaleManager.GetText("tInk_2");

		private Vector3 _messagePosition_1 = new Vector3(40f, 0f, -190f);
		

		/// <summary>
		/// Set by CheckStartMove and CheckEndMove for any item; only its false state matters, as it
		/// ends the first part.
		/// </summary>
		private bool _notMove;

		private bool _complete_1;
		private bool _complete_2;

		private bool _active_1;
		private bool _active_2;

		#endregion

		#region Tutorial implementation

		protected override void Init() {
			_notMove = true;
			CreateBubble();
		}

		protected override void Repeater() {
			if (!_complete_1) {
				if (!_active_1) {
					_active_1 = true;
					ShowText(BubbleType.LeftBottom, _message_1, _messagePosition_1,true);
					SendAnalyticStart();
				}
			}

			if (!_complete_2) {
				if (OnPath(_inkWp) && !_active_2) {
					_active_2 = true;
					ShowText(BubbleType.LeftBottom, _message_2, _messagePosition_1,true);
				}

				// _active_2 must already be set, so the second part cannot end before it has
				// begun.
				if (_active_2 && OnPath(_outPath)) {
					_active_2 = false;
					_complete_2 = true;
					HideText();
					SendAnalyticComplete();
				}
			}

			// Checked last, so the first bubble can open and close within the same frame when a
			// move is already under way. The shared bubble stays open while it shows the second
			// message.
			if (!_notMove) {
				if (!_complete_1) {
					_active_1 = false;
					_complete_1 = true;
					if (!_active_2) {
						HideText();
					}
				}
			}
		}

		protected override void Destroy() {
			
		}

		public override void LoadWaypoints(List<Waypoint> wpList) {
			var namesList = new List<string>() {
				"waypoint21-22_4",
			};
			LoadWaypointsInList(namesList, wpList, out _inkWp);

			namesList = new List<string>() {
				"waypoint20_16",
				"waypoint23_1",
			};
			LoadWaypointsInList(namesList, wpList, out _outPath);
		}

		public override void CheckEndMove(InteractiveItem item) {
			_notMove = true;
		}

		public override void CheckStartMove(InteractiveItem item) {
			_notMove = false;
		}

		#endregion
	}
}
