/*
 * Teaches moving a sheet past two blocks. When the player is on waypoint3_1 to waypoint3_5, no
 * item is moving, and Paperpart1 and Paperpart3 are in states 1 and 0, it shows a bubble and
 * lights the hint indicator on the Spot_2 waypoint. Reaching waypoint_spot2 with the indicator lit
 * turns it off and sends the completion analytic. A SolutionManager hint while on the path sets
 * Complete and clears both.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level.Objects;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;

namespace Assets.Scripts.Tutorial {
	public class HardPlace : Common.Tutorial {

		#region Fields

		private List<Waypoint> _pathWp;
		private List<Waypoint> _spotWp;

		private List<InteractiveItem> _iiList;
		

		private bool _notMove = true;

		private Vector3 _messagePosition = new Vector3(-200f, 0, -220f);

		private bool _spotHintActive;
		/// <summary>
		/// Looked up once from the current level's SpotList and reused; it stays null until the
		/// first bubble opens.
		/// </summary>
		private Waypoint _spotWaypoint;

		#endregion

		#region Tutorial implementation

		protected override void Init() {
			CreateBubble();
			Message = LocaleManager.GetText("tNextWay_1");
			Subscribe();
		}

		protected override void Repeater() {
			if (!Complete) {
				if (OnPath(_pathWp) && _notMove && _iiList[0].CurrentState == 1 && _iiList[1].CurrentState == 0) {
					
					if (!Active) {
						Active = true;
						ShowText(BubbleType.LeftBottom, Message, _messagePosition, true);

						if (_spotWaypoint == null) {
							// List.Find returns null when no spot is named Spot_2, so the level
							// must contain one for the next line to work.
							_spotWaypoint =
								Singleton<GameManager>.instance.CurrentLevel.SpotList.Find(x => x.name == "Spot_2").Waypoint;
						}
						_spotWaypoint.ShowHintIndicator();
						
						_spotHintActive = true;
						
						SendAnalyticStart();
					}


				}else if (OnPath(_spotWp) && _notMove && _spotHintActive) {
					_spotHintActive = false;
					
					_spotWaypoint.HideHintIndicator();

					SendAnalyticComplete();
					
				}
				else {
					if (Active) {
						Active = false;
						HideText();
					}
				}
			}
			else {
				// In this class Active is only set where _spotWaypoint is looked up, so it is not
				// null here.
				if (Active) {
					Active = false;
					_spotHintActive = false;
					HideText();
					_spotWaypoint.HideHintIndicator();
				}
			}
		}

		protected override void Destroy() {
			Unsubscribe();
		}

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
				"waypoint3_4",
				"waypoint3_5",
			};
			LoadWaypointsInList(namesList, waypoints, out _pathWp);

			namesList = new List<string>() {
				"waypoint_spot2",
			};
			LoadWaypointsInList(namesList, waypoints, out _spotWp);
		}

		public override void LoadInteractiveItmes(List<InteractiveItem> items) {
			var namesList = new List<string>() {
				"Paperpart1",
				"Paperpart3",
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
		/// Unsubscribes first, so only the first hint is handled; a hint that comes while the
		/// player is off the path ends listening without completing the tutorial.
		/// </summary>
		private void HintHandler() {
			SolutionManager.HintOccurredEvent -= HintHandler;
			if (OnPath(_pathWp)) {
				Complete = true;
				Active = false;
				HideText();
				// Repeater no longer runs once Complete is set, so the lit spot is put out here.
				if (_spotHintActive) {
					_spotHintActive = false;
					_spotWaypoint.HideHintIndicator();
				}
			}
		}

		#endregion
	}
}
