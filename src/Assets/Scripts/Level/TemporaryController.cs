/*
 * Replays a configured list of animation states at level start. Init must run first to supply the
 * animation controller, height controller and item list. Play then starts a coroutine that applies
 * each PlayedAnimation in order, waits for each to finish, and finally calls the optional
 * callback. For world 3, level 14 the coroutine also sets the height levels of two named paper
 * items before and after the replay.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level.Controllers;
using Eon;

namespace Assets.Scripts.Level {
    /// <summary>
    /// Index selects an animation from the AnimController; InState is the progress that animation
    /// is set to.
    /// </summary>
    [Serializable]
    public class PlayedAnimation {
        public int Index;
        public float InState;
    }

    public class Starter : Singleton<Starter> {

        public List<PlayedAnimation> PlayedAnimations;

        private AnimController _animController;
        private HeightController _heightController;
        private List<InteractiveItem> _items;

        public void Init(AnimController animController, HeightController heightController, List<InteractiveItem> items) {
            _animController = animController;
            _heightController = heightController;
            _items = items;
        }

        public void Play(Action onPlayed = null) {
            StartCoroutine(PlayAllAnimations(onPlayed));
        }

        /// <summary>
        /// Yielding each nested coroutine makes the next animation start only after the previous
        /// one has updated item state.
        /// </summary>
        IEnumerator PlayAllAnimations(Action onPlayed) {

            if (LocalConfig.WorldNo == 3 && LocalConfig.LevelNo == 14) {//BUG
                var paperpart8 = _items.Find(item => item.name == "Paperpart8");
                _heightController.SetLevel(paperpart8, 2);
            }

            foreach (PlayedAnimation playedAnimation in PlayedAnimations) {
                yield return StartCoroutine(PlayAnimation(playedAnimation));
            }

            // After the replay Paperpart6 goes to level 2 and Paperpart8, set to 2 beforehand,
            // goes to level 3; heights are then recomputed.
            if (LocalConfig.WorldNo == 3 && LocalConfig.LevelNo == 14) {//BUG
                var paperpart6 = _items.Find(item => item.name == "Paperpart6");
                _heightController.SetLevel(paperpart6, 2);
                var paperpart8 = _items.Find(item => item.name == "Paperpart8");
                _heightController.SetLevel(paperpart8, 3);

                _heightController.UpdateHeights();
            }

            if (onPlayed != null) {
                onPlayed();
            }
        }

        /// <summary>
        /// Sets the animation at the stored progress, then updates changed item state only after
        /// three frames have passed.
        /// </summary>
        IEnumerator PlayAnimation(PlayedAnimation playedAnimation) {

            var index = playedAnimation.Index;
            var progress = playedAnimation.InState;
            var anim = _animController.GetAnimation(index);
            _animController.SetAnimation(anim);
            _animController.UpdateProgress(progress, false);

            yield return Utils.WaitFrames(3);

            _animController.UpdateChangedItemState();
        }
    }
}
