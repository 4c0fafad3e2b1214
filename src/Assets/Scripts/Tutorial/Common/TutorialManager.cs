/*
 * Builds the tutorial step components for the world and level set in LocalConfig, and passes game
 * events on to them. Setup first has LoadTutorial create each step as a child GameObject of this
 * manager and add it to _tutorialSteps. It then hands every step the level's star waypoint, the
 * level's waypoints and its interactive items. StartTutorial later begins all steps at once.
 * SendMoveEvent, ShowTutorial and HideTutorial pass sheet moves and visibility to each step in
 * list order.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using UnityEngine;
using System.Linq;

namespace Assets.Scripts.Tutorial.Common {
	public class TutorialManager : Singleton<TutorialManager> {
		/// <summary>
		/// Starts with an empty handler, so AnimChangeState can raise the event with no outside
		/// subscriber without a null reference.
		/// </summary>
		public event Action AnimChangeStateEvent = () => {
			return;
		};

		/// <summary>
		/// Makes StartTutorial begin the steps only once; LoadTutorial sets it back to false.
		/// </summary>
		private bool _isStarted;

		#region Fields

		/// <summary>
		/// Holds the steps in the order LoadTutorial created them; every method that passes calls
		/// on walks this list in that order.
		/// </summary>
		private List<Tutorial> _tutorialSteps = new List<Tutorial>();

		bool _tutorialBlockPause = false;
		/// <summary>
		/// Setup sets this to false; nothing else in this class reads or writes it.
		/// </summary>
		public bool TutorialBlockPause { get { return _tutorialBlockPause; } set { _tutorialBlockPause = value; } }

		#endregion

		public void AnimChangeState() {
			AnimChangeStateEvent();
		}

		/// <summary>
		/// LoadTutorial must run first because it is what fills _tutorialSteps; the loop then gives
		/// each new step its data before StartTutorial begins it.
		/// </summary>
		public void Setup(List<Waypoint> waypoints, List<InteractiveItem> items) {
			LoadTutorial();
			foreach (var deferredTut in _tutorialSteps) {
				deferredTut.LoadStarWaypoint(LocalConfig.LevelNo);
				deferredTut.LoadWaypoints(waypoints);
				deferredTut.LoadInteractiveItmes(items);
			}
			_tutorialBlockPause = false;
		}

		/// <summary>
		/// isStart selects CheckStartMove at the start of a move and CheckEndMove at its end; every
		/// step gets the call, and each step decides for itself whether the item matters to it.
		/// </summary>
		public void SendMoveEvent(InteractiveItem item, bool isStart) {
			foreach (var tut in _tutorialSteps) {
				if (isStart) {
					tut.CheckStartMove(item);
				}
				else {
					tut.CheckEndMove(item);
				}
			}

		}

		/// <summary>
		/// Picks steps by WorldNo and then LevelNo; a world or level with no matching branch adds
		/// none, and step numbers restart at 1 for each level. For world 1 level 4 it adds
		/// SolutionPortal as step 1 unless UserConfig reports tutorial "4_1" complete, then
		/// Deadlock as step 2, then StarHelper, which gets no Step, because 4 lies in 3..5.
		/// </summary>
		private void LoadTutorial() {

			if (LocalConfig.WorldNo == 1) {
				if (LocalConfig.LevelNo == 1) {

					//Розбираються з рухом
					var tm = new GameObject("TutorialMove", typeof(Move)).GetComponent<Move>();
					tm.Step = 1;
					tm.transform.parent = transform;
					_tutorialSteps.Add(tm);

					//Показуємо складування аркуша паперу
					var tf = new GameObject("TutorialFold", typeof(Fold)).GetComponent<Fold>();
					tf.Step = 2;
					tf.transform.parent = transform;
					_tutorialSteps.Add(tf);

					//Розповідаємо історію про фізики.
					if (!UserConfig.RestoreStoryPageState("Level_Hydrogenium_page1")) {
						var ts = new GameObject("TutorialStory", typeof(Story)).GetComponent<Story>();
						ts.Step = 3;
						ts.transform.parent = transform;
						_tutorialSteps.Add(ts);
					}
				}

				if (LocalConfig.LevelNo == 2) {
					//Показуємо як можна збирати зірки
					var tsc = new GameObject("TutorialStarCollector", typeof(StarCollector)).GetComponent<StarCollector>();
					tsc.Step = 1;
					tsc.transform.parent = transform;
					_tutorialSteps.Add(tsc);
				}


				if (LocalConfig.LevelNo == 3) {

					// Each step on this level is skipped once UserConfig records its tutorial id
					// as complete, so a replay may add only one of the two steps or neither.
					if (!UserConfig.RestoreTutorialComplete("3_1")) {
						var tsc = new GameObject("PuzzleCollectSolution", typeof(PuzzleCollect)).GetComponent<PuzzleCollect>();
						tsc.Step = 1;
						tsc.transform.parent = transform;
						_tutorialSteps.Add(tsc);
					}

					if (!UserConfig.RestoreTutorialComplete("3_2")) {
						var ss = new GameObject("TutorialSolution", typeof(Solution)).GetComponent<Solution>();
						ss.Step = 2;
						ss.transform.parent = transform;
						_tutorialSteps.Add(ss);
					}

				}
				if (LocalConfig.LevelNo == 4) {

					if (!UserConfig.RestoreTutorialComplete("4_1")) {
						var ss = new GameObject("TutorialSolutionPortal", typeof(SolutionPortal)).GetComponent<SolutionPortal>();
						ss.Step = 1;
						ss.transform.parent = transform;
						_tutorialSteps.Add(ss);
					}

					//Тупики
					var td = new GameObject("TutorialDeadlock", typeof(Deadlock)).GetComponent<Deadlock>();
					td.Step = 2;
					td.transform.parent = transform;
					_tutorialSteps.Add(td);


				}

				// Star hints for the levels that StarHelper names.
				if (LocalConfig.LevelNo >= 3 && LocalConfig.LevelNo <= 5) {
					var tsh = new GameObject("TutorialStarHelper", typeof(StarHelper)).GetComponent<StarHelper>();
					tsh.transform.parent = transform;
					_tutorialSteps.Add(tsh);
				}

				if (LocalConfig.LevelNo == 7) {
					//Складання важкого аркуша
					var tf = new GameObject("TutorialTutorialHardFold", typeof(HardFold)).GetComponent<HardFold>();
					tf.Step = 1;
					tf.transform.parent = transform;
					_tutorialSteps.Add(tf);


				}

				if (LocalConfig.LevelNo == 11) {

					//Як користуватись точками
					var ts = new GameObject("TutorialSpot", typeof(Spot)).GetComponent<Spot>();
					ts.Step = 1;
					ts.transform.parent = transform;
					_tutorialSteps.Add(ts);

				}

				if (LocalConfig.LevelNo == 12) {
					//Переставляти аркуш далі ніж 2 блоки
					var thp = new GameObject("TutorialHardPlace", typeof(HardPlace)).GetComponent<HardPlace>();
					thp.Step = 1;
					thp.transform.parent = transform;
					_tutorialSteps.Add(thp);
				}

				if (LocalConfig.LevelNo == 15) {

					//Поворот закладками
					var tpr = new GameObject("TutorialBookmarkRotate", typeof(BookmarkRotate)).GetComponent<BookmarkRotate>();
					tpr.Step = 1;
					tpr.transform.parent = transform;
					_tutorialSteps.Add(tpr);
				}
			}

			else if (LocalConfig.WorldNo == 2) {

				if (LocalConfig.LevelNo == 1) {
					//Закладка можливість рухатись у 2-х напрямках
					var tsp = new GameObject("TutorialStickyPoint", typeof(StickyPoint)).GetComponent<StickyPoint>();
					tsp.Step = 1;
					tsp.transform.parent = transform;
					_tutorialSteps.Add(tsp);
				}

				if (LocalConfig.LevelNo == 11) {
					//Як пересуватись закладками
					var tbm = new GameObject("TutorialBookamrkMove", typeof(BookmarkMove)).GetComponent<BookmarkMove>();
					tbm.Step = 1;
					tbm.transform.parent = transform;
					_tutorialSteps.Add(tbm);
				}

			}

			else if (LocalConfig.WorldNo == 3) {

				if (LocalConfig.LevelNo == 1) {
					//Ключі і замки
					var tdk = new GameObject("TutorialDoorKey", typeof(DoorKey)).GetComponent<DoorKey>();
					tdk.Step = 1;
					tdk.transform.parent = transform;
					_tutorialSteps.Add(tdk);
				}

				if (LocalConfig.LevelNo == 3) {

					var ttt = new GameObject("TutorialTeleport", typeof(Teleport)).GetComponent<Teleport>();
					ttt.Step = 1;
					ttt.transform.parent = transform;
					_tutorialSteps.Add(ttt);
				}

				if (LocalConfig.LevelNo == 15) {
					//Чорнило
					var ti = new GameObject("TutorialInk", typeof(Ink)).GetComponent<Ink>();
					ti.Step = 1;
					ti.transform.parent = transform;
					_tutorialSteps.Add(ti);
				}

			}
			// This resets the guard in StartTutorial, so the new steps begin once.
			_isStarted = false;
		}

		/// <summary>
		/// Calls BeginExecution on each step the first time only; later calls do nothing until
		/// LoadTutorial clears _isStarted.
		/// </summary>
		public void StartTutorial() {
			if (!_isStarted) {
				foreach (var deferredTut in _tutorialSteps) {
					deferredTut.BeginExecution();
				}
				_isStarted = true;
			}
		}

		public void ShowTutorial() {
			foreach (var tut in _tutorialSteps) {
				tut.SetVisible(true);
			}
		}

		public void HideTutorial() {
			foreach (var tut in _tutorialSteps) {
				tut.SetVisible(false);
			}
		}

		/// <summary>
		/// Searches the whole scene with FindObjectsOfType, not just this manager's steps, and
		/// returns every bubble whose IsHided is false; with none open it returns an empty list,
		/// never null.
		/// </summary>
		public List<TutorialBubble> OpenedBubbles() {
			List<TutorialBubble> list = new List<TutorialBubble>();
			var allBubble = FindObjectsOfType<TutorialBubble>();
			var opendBubble = allBubble.Where(x => !x.IsHided).ToArray();
			if (opendBubble.Length > 0)
				list.AddRange(opendBubble);

			return list;
		}

	}
}
