/*
 * Runs a key-and-door hint in two stages. The first bubble opens at once and stays until OnPath
 * reports the player on waypoint1_5, where the same call swaps it for the second bubble. Reaching
 * waypoint3_1 or waypoint4_7 then hides the tutorial and sends the completion analytic.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;

namespace Assets.Scripts.Tutorial {
	public class DoorKey : Common.Tutorial {
		#region Fields

		private List<Waypoint> _keyWp;
		private List<Waypoint> _outWp;

		/// <summary>
		/// Field initialisers run when the component is created, so both texts are fetched in the
		/// language active at that moment.
		/// </summary>
		private string _message_1 = LocaleManager.GetText("tDoorKey_1") ;
		private string _message_2 = LocaleManager.GetText("tDoorKey_2");

		private Vector3 _messagePosition_1 = new Vector3(-150f, 0f, 21f);
		private Vector3 _messagePosition_2 = new Vector3(75f, 0f, -35f);

		

		private bool _complete_1;
		private bool _complete_2;

		private bool _active_1;
		private bool _active_2;

		#endregion

		#region Tutorial implementation

		protected override void Init() {
			CreateBubble();
		}

		protected override void Repeater() {

			if (!_complete_1) {
				if (!_active_1) {
					_active_1 = true;
					ShowText(BubbleType.LeftBottom, _message_1, _messagePosition_1,true);
					SendAnalyticStart();
				}

				if (OnPath(_keyWp)) {
					_active_1 = false;
					_complete_1 = true;
					HideText();

					// _active_2 is set together with _complete_1, so the second branch can only
					// finish after this swap.
					_active_2 = true;
					ShowText(BubbleType.LeftTop, _message_2, _messagePosition_2, true);
					
				}
				
			}

			else if(!_complete_2) {
				if (_active_2 && OnPath(_outWp)) {
					_active_2 = false;
					_complete_2 = true;
					HideTut();
					SendAnalyticComplete();
				}
			}
		}

		protected override void Destroy() {
			
		}

		public override void LoadWaypoints(List<Waypoint> wpList) {
			var namesList = new List<string>() {
				"waypoint1_5",
			};
			LoadWaypointsInList(namesList, wpList, out _keyWp);

			namesList = new List<string>() {
				"waypoint3_1",
				"waypoint4_7"
			};
			LoadWaypointsInList(namesList, wpList, out _outWp);

		}

		/// <summary>
		/// No interactive items are needed for this hint.
		/// </summary>
		public override void LoadInteractiveItmes(List<InteractiveItem> itemList) {

		}

		#endregion
	}
}
