/*
 * Drives a two-page level to its end and checks what leaving the Awards popup does, by its Restart
 * or NextLevel button or by the back action. Each test starts the level from the shared
 * LevelBuilder and calls Complete to walk to the end and wire the popup's buttons. It then
 * triggers one exit, steps the engine, and asserts that the popup is gone, which scene index was
 * loaded, and which level number LocalConfig and GameProgress now hold. Dispose ends the level
 * before the base cleanup runs.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Popups.Common;
using Assets.Scripts.MainMenu;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>Restart and Next level from the Awards popup at a level's end.</summary>
    public class AwardsTests : WorldTest
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own
        /// builder.
        /// </summary>
        readonly LevelBuilder _level;

        public AwardsTests()
        {
            _level = new LevelBuilder();
        }

        public override void Dispose()
        {
            // The level is ended first; base.Dispose runs last, so its cleanup follows the
            // level's.
            LevelJobs.End(_level);
            base.Dispose();
        }

        /// <summary>Completes the level; the Awards popup gets its Restart and Next buttons.</summary>
        static Awards Complete()
        {
            // Walk(195) has to carry the player to the level's end so the Awards popup exists;
            // otherwise FindObjectOfType returns null and the Find on the next line throws.
            LevelJobs.Walk(195);
            var awards = Object.FindObjectOfType<Awards>();
            var root = awards.transform.Find("PopupRoot");
            // The buttons go under PopupRoot and are bound by name to the popup's Restart and
            // NextLevel methods, so Views.Tap can reach them by those names.
            Views.Button(root, "Restart", awards.gameObject, "Restart");
            Views.Button(root, "NextLevel", awards.gameObject, "NextLevel");
            return awards;
        }

        [Fact]
        public void Restart_ClosesTheAwardsAndLoadsTheSameLevel()
        {
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));
            var awards = Complete();

            Views.Tap(awards, "Restart");
            // 60 frames give the popup time to close and the load to be requested before the
            // checks run.
            Engine.Step(60);

            Assert.Null(Object.FindObjectOfType<Awards>());
            // Exactly one load is expected, of scene index 1, and the level number stays at
            // LevelNo, so Restart reloads the same level.
            Assert.Equal(new[] { 1 }, Engine.LoadedLevels);
            Assert.Equal(SceneType.LEVEL, SceneLoader.sceneType);
            Assert.Equal(LevelBuilder.LevelNo, LocalConfig.LevelNo);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NextLevelAndBack_CloseTheAwardsAndLoadTheFollowingLevel(bool back)
        {
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));
            var awards = Complete();

            // The theory runs once with the back action and once with the NextLevel button, and
            // both must reach the same state.
            if (back)
                Views.Back();
            else
                Views.Tap(awards, "NextLevel");
            Engine.Step(60);

            Assert.Null(Object.FindObjectOfType<Awards>());
            Assert.Equal(new[] { 1 }, Engine.LoadedLevels);
            Assert.Equal(SceneType.LEVEL, SceneLoader.sceneType);
            // LocalConfig counts levels from one, while the saved pair counts from zero. With
            // World 1 and LevelNo 3, LocalConfig.LevelNo becomes 4 and CurrentLevelNum becomes (0,
            // 3), which is the zero-based index of that next level.
            Assert.Equal(LevelBuilder.LevelNo + 1, LocalConfig.LevelNo);
            Assert.Equal(new KeyValuePair<int, int>(LevelBuilder.World - 1, LevelBuilder.LevelNo), NonScriptableSingleton<GameProgress>.instance.CurrentLevelNum);
        }

        /// <summary>Restart, Next level or Back while the score still counts: the count's looping sound fades out.</summary>
        [Theory]
        [InlineData("Restart")]
        [InlineData("NextLevel")]
        [InlineData(null)]
        public void LeavingWhileTheScoreCounts_FadesOutTheCountingSound(string button)
        {
            // Sound is switched on before the level starts, so the score count can play its sound.
            UserConfig.SetSoundEnabled(true);
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));
            // The view that shows the tally, preloaded again as the level's start does.
            Views.AwardsView();
            // The order is kept: the tally's view is set up first, then the popup is preloaded,
            // and only then is the level completed.
            PopupManager.Preload<Awards>();
            var awards = Complete();
            // The lookup runs again on every call because the score_count sound exists only once
            // the count has begun; before that, FirstOrDefault gives null.
            System.Func<SoundHelper> counting = () => Object.FindObjectsOfType<SoundHelper>().FirstOrDefault(s => s.Key == "score_count");
            // The test waits up to 600 frames, 10 s at 60 a second, for the count's sound to
            // appear, and fails here if it never starts.
            Assert.True(Engine.StepUntil(() => counting() != null, 600));

            // A null button means the back action.
            if (button == null)
                Views.Back();
            else
                Views.Tap(awards, button);
            // Only 10 frames pass, so the fade has begun but the sound object still exists for
            // counting() to find.
            Engine.Step(10);

            // Within those frames the volume must have dropped to 0.9 or below.
            Assert.InRange(counting().GetComponent<AudioSource>().volume, 0f, 0.9f);
        }
    }
}
