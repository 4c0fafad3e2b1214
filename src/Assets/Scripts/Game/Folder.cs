/*
 * Starts a fold animation once no involved item is blocked by height. Folder itself keeps no game
 * state: it routes through three controllers. HeightController decides which items are blocked and
 * recalculates levels, AnimController runs the animation and its progress, and
 * AutoGetDataController computes the end-state polygons. Blocked items are blinked instead of
 * animated.
 */
using System.Collections.Generic;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Controllers;
using Assets.Scripts.PreProcessing;

namespace Assets.Scripts.Game
{
    public class Folder
    {
        #region Private Variables

        private readonly AnimController _animController;
        private readonly HeightController _heightController;
        private readonly AutoGetDataController _autoGetDataController;

        #endregion


        #region Constructor

        public Folder(AnimController animController, HeightController heightController, AutoGetDataController autoGetDataController)
        {
            _animController = animController;
            _heightController = heightController;
            _autoGetDataController = autoGetDataController;
        }

        #endregion


        #region Public & Internal Methods

        /// <summary>
        /// Returns false and leaves animationPolygons null if any used item is blocked; in that
        /// case the animation is not set. When preCalculateLevels is false, the animation still
        /// starts, but the polygons stay null and levels are not recalculated.
        /// </summary>
        public bool PlayAnimation(AnimationItem animation, out AnimationPolygons animationPolygons, bool preCalculateLevels)
        {
            animationPolygons = null;
            List<InteractiveItem> usedItems = animation.GetUsedItems();
            List<InteractiveItem> blockedItems = GetBlockedItems(usedItems);

            if (blockedItems.Count > 0)
            {
                BlinkItems(blockedItems);
                return false;
            }

            SetAnimation(animation);
            if (!preCalculateLevels)
                return true;

            animationPolygons = GetAnimationPolygons(animation, usedItems);

            // Recalculation needs the end state, so GetAnimationPolygons must run first.
            RecalculateLevels(animation, animationPolygons);

            return true;
        }

        public void UpdateProgress(float progress, bool smooth)
        {
            _animController.UpdateProgress(progress, smooth);
        }

        #endregion

        #region Private methods

        private List<InteractiveItem> GetBlockedItems(List<InteractiveItem> items)
        {
            return _heightController.GetBlockedItems(items);
        }

        private void SetAnimation(AnimationItem animation)
        {
            _animController.SetAnimation(animation);
        }

        private void RecalculateLevels(AnimationItem animation, AnimationPolygons animationPolygons)
        {
            // The polygons are assigned before PreRecalcLevels, which runs on the controller that
            // holds them.
            _heightController.AnimationPolygons = animationPolygons;
            _heightController.PreRecalcLevels(animation);
        }

        private AnimationPolygons GetAnimationPolygons(AnimationItem animation, IEnumerable<InteractiveItem> items)
        {
            // The end state is computed from the animation's progress at this call, not from a
            // fixed end value.
            float progress = animation.Progress;
            return _autoGetDataController.GetAnimationEndState(animation, progress, items);
        }

        private static void BlinkItems(IEnumerable<InteractiveItem> items)
        {
            foreach (InteractiveItem item in items)
                LevelRenderer.BlinkPaperpart(item);
        }

        #endregion
    }
}
