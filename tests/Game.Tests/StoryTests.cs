/*
 * Drives a built level to check story pieces: one test registers puzzle and flying gem prefabs,
 * walks past a star waypoint and follows its piece through collection, the photo frame, the gem
 * payment and the tap that dismisses it; the other marks one world's pieces collected, completes a
 * level and reads story achievement progress.
 */
using System;
using System.Linq;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Gui.Popups;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>Stars and story pieces on a level: collecting one, its photo, its gems, the story achievements.</summary>
    public class StoryTests : WorldTest
    {
        // The first story piece of world 1 level 6 (StoryContainer's list).
        const string StarWaypoint = "waypoint5_3";
        /// <summary>
        /// Built per test in the constructor and ended in Dispose.
        /// </summary>
        readonly LevelBuilder _level;

        public StoryTests()
        {
            _level = new LevelBuilder();
        }

        public override void Dispose()
        {
            // Runs before base.Dispose, which resets the engine and deletes the data folder.
            LevelJobs.End(_level);
            base.Dispose();
        }

        /// <summary>The piece that lies on a star waypoint (a tappable photo with its text) and the gem that flies for it.</summary>
        static void Prefabs()
        {
            var puzzle = new GameObject("Puzzle");
            puzzle.SetActive(false);
            puzzle.layer = LayerMask.NameToLayer("Puzzle");
            // The tap at the star's position lands on this box; after dismissal the test expects
            // no BoxCollider left under the star.
            puzzle.AddComponent<BoxCollider>().size = new Vector3(40, 40, 40);
            LevelBuilder.Child(puzzle, "Text").AddComponent<TextMesh>();
            Engine.RegisterPrefab("Prefabs/Puzzle/Puzzle", puzzle);
            // FlyingGem is internal to the game.
            var flyingGem = typeof(GameManager).Assembly.GetType("FlyingGem");
            var gem = new GameObject("Gem_for_puzzle", flyingGem);
            // Sets GemModel on the FlyingGem component itself, picked by exact type, to the Model
            // child.
            flyingGem.GetField("GemModel").SetValue(gem.GetComponents<Component>().First(c => c.GetType() == flyingGem), LevelBuilder.Child(gem, "Model"));
            Engine.RegisterPrefab("Prefabs/Gems/Gem_for_puzzle", gem);
        }

        [Fact]
        public void PassingAStarCollectsItsPieceWhosePhotoBlocksPauseUntilTappedAndPaysTheGems()
        {
            // A Pause prefab exists, so OnPause showing no Pause below comes from the photo frame,
            // not from a missing prefab.
            Views.Popup<Pause>();
            Prefabs();
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level, "waypoint5", points: 4));
            var star = LevelJobs.Wp(StarWaypoint);
            // Gem count before the walk, the base that the puzzle pack payment is added to.
            var gems = Seller.GetGems();

            LevelJobs.Walk(75);

            Assert.True(StoryContainer.IsStoryItemCollected(LevelBuilder.World, LevelBuilder.LevelNo, StarWaypoint));
            Assert.True(GameManager.instance.IsPhotoFrame);
            GameManager.instance.OnPause();
            Assert.Null(UnityEngine.Object.FindObjectOfType<Pause>());
            // The puzzle gems have flown meanwhile.
            Assert.Equal(gems + Seller.GetGemPackCount(GemPack.Puzzle), Seller.GetGems());

            LevelBuilder.Tap(star.transform.position);
            Engine.Step(90);

            Assert.False(GameManager.instance.IsPhotoFrame);
            Assert.Empty(star.GetComponentsInChildren<BoxCollider>());
        }

        [Theory]
        [InlineData(0, null)]
        [InlineData(3, "ach_story_complete_2")]
        public void CompletingALevelReportsTheStoryOfEachWorldThatIsFullyCollected(int world, string achievement)
        {
            foreach (var item in StoryContainer.StoryList.Where(s => s.World == world))
                item.Collected = true;
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));

            GameManager.instance.OnCompleteLevel(false);

            // For world 3 only ach_story_complete_2 must read 1; for world 0 all three ids must
            // stay at 0.
            for (int i = 0; i < 3; i++)
            {
                var id = "ach_story_complete_" + i;
                Assert.Equal(id == achievement ? 1 : 0, UserConfig.GetAchievmentProgress(id));
            }
        }
    }
}
