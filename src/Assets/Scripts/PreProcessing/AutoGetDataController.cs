/*
 * Precomputes and stores, for each world and level, the outlines and positions that the
 * interactive items reach at the ends of each animation. Init stores the scene references and
 * calls Deserialize, which loads saved data or else starts SaveAllAnimationsPolygons. That starts
 * the GetPoligons coroutine, which drives each animation between progress 0 and 1, waits frames
 * for the scene to settle, and records polygons into _allAnimationPolygons and transitions into
 * the folder solution manager. Animations that are not ready get prerequisite animations played
 * first and rewound afterwards. GetAnimationEndState and CheckPointInEndStateInAnimation then
 * query the collected list, so Init must run before any other member.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Game;
using Assets.Scripts.Level.Controllers;
using Assets.Scripts.Level.Solutions.Folder;
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.PreProcessing
{
    public class AutoGetDataController : Singleton<AutoGetDataController>
    {
        private List<InteractiveItem> _items;
        private AnimController _animController;
        private Folder _folder;
        private Manager _folderSolutionManager;
        /// <summary>
        /// Holds one record per animation index and integer end progress. It stays null until
        /// Deserialize loads it or SaveAllAnimationsPolygons resets it, and generation and queries
        /// share it.
        /// </summary>
        private List<AnimationPolygons> _allAnimationPolygons;

        /// <summary>
        /// Simulated state of one item while searching for prerequisite animations. ClosedAnimation
        /// collects the animations assumed to have changed the item.
        /// </summary>
        private class InteractiveState
        {
            public readonly List<AnimationItem> ClosedAnimation = new List<AnimationItem>();

            public InteractiveState(InteractiveItem item)
            {
                Item = item;
            }

            public InteractiveItem Item { get; private set; }

            /// <summary>
            /// Gives 1 once any animation is recorded for the item, so two recorded animations
            /// still give 1, not 0.
            /// </summary>
            public int State { get { return ClosedAnimation.Count > 0 ? 1 : 0; } }
        }
        public AutoGetDataController()
		{
		}

        public bool InProgress { get; private set; }
		/// <summary>
		/// Returns the saved end state on the side opposite startProgress, limited to the given
		/// items. It is empty if the animation has no record, and null if any item has no matching
		/// polygon entry.
		/// </summary>
		public AnimationPolygons GetAnimationEndState(AnimationItem anim, float startProgress, IEnumerable<InteractiveItem> items)
		{
		    int index = _animController.animations.IndexOf(anim);

			// EndProgress is stored as an int, so a startProgress of 0 selects the record with
			// EndProgress 1, and a startProgress of 1 selects EndProgress 0.
			var foundAnim = _allAnimationPolygons.Find(polygon => polygon.AnimationIndex == index && polygon.EndProgress != startProgress);

		    var result = new AnimationPolygons();
            if (foundAnim == null) {
                return result;
            }
		    result.AnimationIndex = foundAnim.AnimationIndex;
		    result.EndProgress = foundAnim.EndProgress;
		    foreach (InteractiveItem item in items) {
                string itemName = item.name;
			    Vector3 itemPosition = item.transform.position;
				// Positions match within less than 3 units, so 10.0 and 12.9 match but 10.0 and
				// 13.0 do not.
				Func<double, double, bool> isNear = (a, b) => Math.Abs(a-b) < 3;
				double x = Math.Round(itemPosition.x, 1);
				double z = Math.Round(itemPosition.z, 1);

                // StartPosition.y holds the item's world z, because the positions are stored as
                // (x, z) pairs.
                PolygonItem foundPolygonItem = foundAnim.PolygonItems.Find(polygonItem => polygonItem.PaperpartName == itemName 
                    && isNear(polygonItem.StartPosition.x, x)
					&& isNear(polygonItem.StartPosition.y, z));
                if (foundPolygonItem == null) {
					Debug.LogWarning("interactive item not found: " + itemName);
					// One unmatched item discards the whole result rather than returning a partial
					// list.
					result = null;
					break;
                }
                result.PolygonItems.Add(foundPolygonItem);
            }
            return result;
		}

        /// <summary>
        /// Refuses to start while a previous run has not cleared InProgress. Unity runs GetPoligons
        /// up to its first yield inside StartCoroutine, so InProgress is already true when this
        /// returns.
        /// </summary>
        public void SaveAllAnimationsPolygons()
        {
            if (InProgress) {
                Debug.LogWarning("Previous operation for getting poligon info not complete. Please Wait!");
                return;
            }
            _allAnimationPolygons = new List<AnimationPolygons>();
            StartCoroutine(GetPoligons());
        }

		/// <summary>
		/// Flattens every polygon from both end records of the animation into one list. The result
		/// is empty when nothing is saved for that index.
		/// </summary>
		public IEnumerable<List<Vector2>> CheckPointInEndStateInAnimation(int index)
		{
			List<List<Vector2>> polygons = new List<List<Vector2>>();
			var polygonItems = _allAnimationPolygons.Where(anim => anim.AnimationIndex == index).SelectMany(anim => anim.PolygonItems);
			foreach(var item in polygonItems)
			{
				polygons.AddRange(item.Poligons);
			}
			return polygons;
		}

		/// <summary>
		/// Searches for animations that bring this animation's need-state items to their desired
		/// states. It works on a copy of the states, so the caller's states keep their values. Only
		/// the first item with an unmet state is handled before it returns.
		/// </summary>
		private int HandleNeedAniamtion(int index, ICollection<int> requiredAnimationIndexes, IEnumerable<InteractiveState> statesBase)
		{
			int animationToPlayIndex = -1;
			List<InteractiveState> states = new List<InteractiveState>();
			
			foreach(InteractiveState st in statesBase)
			{
				InteractiveState newState = new InteractiveState(st.Item);
				foreach(AnimationItem item in st.ClosedAnimation)
				{
					newState.ClosedAnimation.Add(item);
				}
				states.Add(newState);
			}
			var NamedControllerNeedStateItem = _animController.GetAnimation(index).NamedNeedStateItems;

		    foreach (NeededInteractiveItem neededNamedItem in NamedControllerNeedStateItem) {
				var state = states.Find(st => st.Item == neededNamedItem.item);

				if (neededNamedItem.desiredState == state.State) {
				    continue;
				}

				// Each candidate must change the needed item and must have all of its own
				// need-state items already at their desired states.
				for (var animationIndex = 0; animationIndex < _animController.animations.Count; animationIndex++) {
					AnimationItem anim = _animController.GetAnimation(animationIndex);

					List<InteractiveItem> changedInteractiveItems = anim.ChangedItems();
					if (! changedInteractiveItems.Contains(neededNamedItem.item)) {
					    continue;
					}

					var NamedControllerSubNeedStateItem2 = anim.NamedNeedStateItems;
					bool allAreSafe = NamedControllerSubNeedStateItem2
						.Select(t => new { t, needState = states.Find(st => st.Item == t.item) })
						.Where(a => a.t.desiredState != a.needState.State)
						.Select(a => a.t)
						.Any();
					if (allAreSafe) {
						continue;
					}
					animationToPlayIndex = animationIndex;

					// Applies the candidate to the copied states before checking whether the
					// target animation still has unmet needs.
					IEnumerable<InteractiveState> interactiveList = changedInteractiveItems.Select(t => states.Find(st => st.Item == t));
					foreach (InteractiveState st in interactiveList) {
						st.ClosedAnimation.Add(anim);
					}
					var NamedControllerSubNeedStateItem = _animController.animations[index].NamedNeedStateItems;
					bool andTheyAreSafe = NamedControllerSubNeedStateItem
						.Select(t => new { t, needState = states.Find(st => st.Item == t.item) })
						.Where(a => a.t.desiredState != a.needState.State)
						.Select(a => a.t)
						.Any();
					if (!andTheyAreSafe)
					{
						break;
					}
					// When needs remain, the search recurses from the updated states. The deeper
					// result is added to the list before this one, so the list ends with the
					// animation to play first. A failed recursion resets the result and moves on
					// to the next candidate.
					int recursevlyGetAnimation = HandleNeedAniamtion(index, requiredAnimationIndexes, states);
					if (recursevlyGetAnimation != -1)
					{
						requiredAnimationIndexes.Add(recursevlyGetAnimation);
						break;
					}

					animationToPlayIndex = -1;
				}

				return animationToPlayIndex;
			}

			return animationToPlayIndex;
		}

		/// <summary>
		/// Prefers the state-based search. Otherwise it falls back to the first animation whose
		/// changed items include all of this animation's need-state items. An empty need list
		/// matches the first animation. It returns null when nothing matches.
		/// </summary>
		private List<AnimationItem> GetRequiredAnimations(AnimationItem anim)
		{
			List<int> requaredAnimationIndexes = GetRequiredAnimationIndexes(anim);
			if (requaredAnimationIndexes.Count > 0) {
				return requaredAnimationIndexes.Select(_animController.GetAnimation).ToList();
			}

			List<InteractiveItem> needItems = anim.NeedStateItems();
			List<AnimationItem> AllAnimations = _animController.animations;
			AnimationItem animationToPlay = AllAnimations.Select(otherAnim => new { otherAnim, changed = otherAnim.ChangedItems() })
				.Select(a => new
				{
					a,
					allNeededInChanged = !needItems.Except(a.changed).Any()
				})
				.Where(a => a.allNeededInChanged)
				.Select(a => a.a.otherAnim)
				.FirstOrDefault();


			return animationToPlay == null ? null : new List<AnimationItem>{animationToPlay};
		}

		private List<int> GetRequiredAnimationIndexes(AnimationItem anim)
		{
			var index = _animController.GetAnimationIndex(anim);
			var list = new List<int>();
			// Every item in _items starts in state 0, as if no animation had run.
			var states = _items.Select(item => new InteractiveState(item)).ToList();
			var animationToPlayIndex = HandleNeedAniamtion(index, list, states);
			if (animationToPlayIndex != -1)
			{
		    	list.Add(animationToPlayIndex);
			}
			return list;
		}
		
        /// <summary>
        /// Counts the animations it processes. It saves only when that count equals the animation
        /// total; otherwise it logs an error and saves nothing. InProgress is cleared in both
        /// cases.
        /// </summary>
        private IEnumerator GetPoligons()
		{
            

			InProgress = true;
            var complete = 0;
			foreach (AnimationItem anim in _animController.animations) {
				bool readyToPlay = AnimController.IsAnimationReady(anim);
				if (readyToPlay) {
					yield return StartCoroutine(CompleteAnimation(anim));
                    complete += 1;
				} else {
					List<AnimationItem> requiredAnimations = GetRequiredAnimations(anim);
					if (requiredAnimations == null) {
					    int index = _animController.GetAnimationIndex(anim);
						Debug.LogError((string.Format("Animation {0} is not ready to play but required animation list is empty", index)));
						continue;
					}
					
					// The list holds the prerequisite to play first last, so it is played from its
					// end, and rewound from its start: the last played is undone first.
					foreach (AnimationItem requiredAnimation in Enumerable.Reverse(requiredAnimations)) {
						yield return StartCoroutine(PlayAnimation(requiredAnimation, 1));
					}
					// The prerequisites are wound back to 0 afterwards, so the next animation
					// starts from the base scene.
					yield return StartCoroutine(CompleteAnimation(anim));
					foreach (AnimationItem requiredAnimation in requiredAnimations) {
						yield return StartCoroutine(PlayAnimation(requiredAnimation, 0));
					}
                    complete += 1;
				}
            }
            int count = _animController.animations.Count;
            if (count == complete) {
                Debug.Log(string.Format("All of {0} animations processed.", complete));
                Serialize();
			} else {
				Debug.LogError(string.Format("Only {0} of {1} animations processed.", complete, count));
            }
            InProgress = false;
        }

   
        /// <summary>
        /// Processes the animation once on its own. It then does so again under each animation
        /// whose involved items cover all of this animation's base items, playing that animation to
        /// 1 first and back to 0 afterwards.
        /// </summary>
        private IEnumerator CompleteAnimation(AnimationItem anim)
		{
            yield return StartCoroutine(ProcessAnimation(anim));

            var animations = _animController.animations;
            List<InteractiveItem> baseItems = anim.BaseItems();
            IEnumerable<AnimationItem> containingAllBase = animations
                .Select(otherAnim => new { otherAnim, involved = otherAnim.InvolvedItems() })
                .Select(a => new
                {
                    a,
                    allBaseInInvolved = !baseItems.Except(a.involved).Any()
                })
                .Where(a => a.allBaseInInvolved)
                .Select(a => a.a.otherAnim);

		    foreach (AnimationItem otherAnim in containingAllBase) {
                yield return StartCoroutine(PlayAnimation(otherAnim, 1));
                yield return StartCoroutine(ProcessAnimation(anim));
				yield return StartCoroutine(PlayAnimation(otherAnim, 0));
			}
		}

        /// <summary>
        /// Records the animation in both directions under several scene setups: with each ready
        /// self-moved animation applied, in a plain run, with the self-moved animations applied
        /// again, and at every bookmark position. The final reverse run leaves it at its start
        /// progress.
        /// </summary>
        private IEnumerator ProcessAnimation(AnimationItem anim)
		{
            List<AnimationItem> selfAnims = GetSelfMovedAnimations(anim);
            var bookmarks = anim.BookmarkItems().Cast<Bookmark>().ToList();
            float start = anim.StartProgress();
            float end = anim.EndProgress();

            List<AnimationItem> selfAnimsFiltered = selfAnims.Where(AnimController.IsAnimationReady).ToList();
		    foreach (AnimationItem selfAnim in selfAnimsFiltered) {
                yield return StartCoroutine(PlayAnimation(selfAnim, 1));
                yield return StartCoroutine(PlayAndSave(anim, end, start));
                yield return StartCoroutine(PlayAnimation(selfAnim, 0));
            }

            yield return StartCoroutine(PlayAndSave(anim, start, end));

            // Readiness is checked again because the plain run leaves the animation at its end,
            // which can change which self-moved animations are ready.
            selfAnimsFiltered = selfAnims.Where(AnimController.IsAnimationReady).ToList();
            foreach (AnimationItem selfAnim in selfAnimsFiltered)
            {
                yield return StartCoroutine(PlayAnimation(selfAnim, 1));
                yield return StartCoroutine(PlayAndSave(anim, start, end));
                yield return StartCoroutine(PlayAnimation(selfAnim, 0));
            }


            foreach (Bookmark bookmark in bookmarks) {
                var positions = Enumerable.Range(0, bookmark.positions.Length);
                var startPosition = bookmark.CurrentPosition;
                foreach (var position in positions)
                {
                    yield return StartCoroutine(MoveBookmark(bookmark, position));
                    yield return StartCoroutine(PlayAndSave(anim, end, start));
                    yield return StartCoroutine(PlayAndSave(anim, start, end));
                }
                // Each bookmark goes back to its original position, so later bookmarks and
                // animations see the unchanged scene.
                yield return StartCoroutine(MoveBookmark(bookmark, startPosition));
            }

            yield return StartCoroutine(PlayAndSave(anim, end, start));
        }

        /// <summary>
        /// Item positions read at start become the StartPosition keys. Polygons measured at end are
        /// saved under end.
        /// </summary>
        private IEnumerator PlayAndSave(AnimationItem anim, float start, float end)
        {
            yield return StartCoroutine(PlayAnimation(anim, start));
            List<PolygonItem> startPolygons = GetAnimationPolygonItems(anim);
            yield return StartCoroutine(PlayAnimation(anim, end));
            SaveAnimationEndState(anim, end, startPolygons);
        }

        /// <summary>
        /// Waits three frames after setting the progress and again after updating changed items, so
        /// the transforms have settled before the state is read. Every call, including rewinds,
        /// adds a transition from the state before to the state after.
        /// </summary>
        private IEnumerator PlayAnimation(AnimationItem anim, float progress)
	    {
		    State fromState = _folderSolutionManager.GetCurrentState();

		    _animController.SetAnimation(anim);
            _folder.UpdateProgress(progress, false);
            yield return StartCoroutine(Utils.WaitFrames(3));
            _animController.UpdateChangedItemState();
            yield return StartCoroutine(Utils.WaitFrames(3));

		    State toState = _folderSolutionManager.GetCurrentState();
            AnimationPlay play = _folderSolutionManager.GetAnimationPlay(anim);
		    _folderSolutionManager.AddTransition(fromState, toState, play);
		}
		
        private IEnumerator MoveBookmark(Bookmark bookmark, int position)
		{
			bookmark.MoveBookmarkInPosition(position);
			yield return StartCoroutine(Utils.WaitFrames(3));
        }

		/// <summary>
		/// Records are keyed by index and (int)endProgress, so progress 0.5 would be stored under
		/// 0. The calls in this class use only 0 and 1, which gives at most two records per
		/// animation.
		/// </summary>
		private void SaveAnimationEndState(AnimationItem anim, float endProgress,  List<PolygonItem> polygonItems)
		{
			int index = _animController.GetAnimationIndex(anim);
			AnimationPolygons animPolygon = _allAnimationPolygons.Find(searchAnimationPolygons => searchAnimationPolygons.AnimationIndex == index && searchAnimationPolygons.EndProgress == (int)endProgress);
			if (animPolygon == null) {
				animPolygon = new AnimationPolygons {
                    AnimationIndex = index, 
                    EndProgress = (int) endProgress
                };
			    _allAnimationPolygons.Add(animPolygon);
			}


		    List<InteractiveItem> animationItems = anim.GetUsedItems();
            foreach (InteractiveItem item in animationItems) {
                PolygonItem newPolygonItem = polygonItems.FirstOrDefault(polygon => polygon.PaperpartName == item.name);
                // A missing name stops the remaining items, but items already handled in this call
                // stay recorded.
                if (newPolygonItem == null) {
					Debug.LogError("Error: PoligonItem not found in base start position list. PaperpartName is " + item.name);
					return;
                }
                IEnumerable<Mesh> meshes = item.GetMeshes();
                newPolygonItem.Poligons = Geometry.CreatePolygon(item.transform, meshes);

			    // Rounds world x and z to one decimal, so a position of (3.14, 0, 2.06) becomes
			    // (3.1, 2.1).
			    newPolygonItem.FinalPosition = new Vector2((float)Math.Round(item.transform.position.x, 1), (float)Math.Round(item.transform.position.z, 1));

				// An entry is added only if no entry with the same name and exact start position
				// exists. Repeated runs from the same setup add nothing, while other start
				// positions, such as those reached through bookmarks or self-moved animations, add
				// new entries.
				PolygonItem found = animPolygon.PolygonItems.Find(
					polygonItem => polygonItem.PaperpartName == newPolygonItem.PaperpartName 
					&& polygonItem.StartPosition.x == newPolygonItem.StartPosition.x 
					&& polygonItem.StartPosition.y == newPolygonItem.StartPosition.y);

                if (found == null) {
					animPolygon.PolygonItems.Add(newPolygonItem);
				}
            }
        }

        /// <summary>
        /// Loading or generation starts immediately, so all four references must be valid when this
        /// is called.
        /// </summary>
        public void Init(List<InteractiveItem> items, AnimController animController, Folder folder, Manager folderSolutionManager)
		{
            _items = items;
            _animController = animController;
            _folder = folder;
			_folderSolutionManager = folderSolutionManager;
            Deserialize();
        }    

		/// <summary>
		/// Uses the same one-decimal rounding as SaveAnimationEndState, so the StartPosition values
		/// compare exactly there.
		/// </summary>
		private static List<PolygonItem> GetAnimationPolygonItems(AnimationItem anim)
		{
			List<InteractiveItem> animationItems = anim.GetUsedItems();
			return animationItems
				.Select(item => new { item, startPosition = new Vector2((float)Math.Round(item.transform.position.x, 1), (float)Math.Round(item.transform.position.z, 1)) })
				.Select(a => new PolygonItem {
					PaperpartName = a.item.name,
					StartPosition = a.startPosition
				}).ToList();
        }

        /// <summary>
        /// Collects the animation's base and involved items that it neither changes nor needs. It
        /// returns the animations that change one of those items and whose own base and involved
        /// items all lie in that set. An animation is listed once for each such item it changes.
        /// </summary>
        private List<AnimationItem> GetSelfMovedAnimations(AnimationItem anim)
        {
            Func<AnimationItem, IEnumerable<InteractiveItem>> mainItems = animItem => animItem.BaseItems().Concat(animItem.InvolvedItems());
            List<InteractiveItem> changed = anim.ChangedItems();
            List<InteractiveItem> needed = anim.NeedStateItems();
            List<InteractiveItem> subNeeded = anim.SubNeedStateItems();
            List<InteractiveItem> items = mainItems(anim).Except(changed).Except(needed).Except(subNeeded).ToList();
            List<AnimationItem> animations = _animController.animations;
            return items
                .SelectMany(item => animations, (item, otherAnim) => new { item, otherAnim })
                .Where(a => a.otherAnim.ChangedItems().Contains(a.item))
                .Select(a => new { a, main = mainItems(a.otherAnim) })
                .Where(a => a.main.All(otherItem => items.Contains(otherItem)))
                .Select(a => a.a.otherAnim).ToList();
        }

		/// <summary>
		/// The key is the world and level from LocalConfig. The solution manager's recorded
		/// transitions are saved alongside the polygons.
		/// </summary>
		private void Serialize()
		{
			int worldNo = LocalConfig.WorldNo;
			int levelNo = LocalConfig.LevelNo;
			ResourceManager.SaveAnimationsPolygons(worldNo, levelNo, _allAnimationPolygons);
			_folderSolutionManager.Save();
		}

		private void Deserialize()
		{
			int worldNo = LocalConfig.WorldNo;
			int levelNo = LocalConfig.LevelNo;
			// A null result means nothing is stored for this level, and that starts generation. On
			// success the manager loads its matching data.
			_allAnimationPolygons = ResourceManager.LoadAnimationsPolygons(worldNo, levelNo);
		    if (_allAnimationPolygons != null) {
		        _folderSolutionManager.Load();
		        return;
		    }
		    Debug.LogWarning("AutoGenDataController: there are no animations polygons! Try to generate...");
		    SaveAllAnimationsPolygons();
		}
    }
}
