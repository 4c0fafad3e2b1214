using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level;
using Assets.Scripts.Managers;
using Assets.Scripts.PreProcessing;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>Developer tools: the scene that starts a level directly, and the recording of a level's fold data.</summary>
    public class DevToolsTests : WorldTest
    {
        [Fact]
        public void TheDevSceneStartsItsLevelDirectly()
        {
            // The developer opens the game on this scene.
            NewProcess();
            var go = new GameObject("DevScene");
            go.SetActive(false);
            var dev = go.AddComponent<DevScene>();
            dev.WORLD = 2;
            dev.LEVEL = 5;

            go.SetActive(true);
            Engine.Step();

            Assert.Equal(new KeyValuePair<int, int>(1, 4), NonScriptableSingleton<GameProgress>.instance.CurrentLevelNum);
            Assert.Equal(LocalConfig.Info.LevelNames[1, 4], Utils.CurrentLevelName());
            Assert.Equal(SceneType.LEVEL, SceneLoader.sceneType);
            Assert.Equal(1, Engine.LoadedLevels.Last());
        }

        /// <summary>
        /// The editor writes into the project's Assets/Resources, which the built game reads as its
        /// Resources: a project folder here whose Assets/Resources is the output's Resources.
        /// </summary>
        [Fact]
        public void ReplayingTheFoldsWritesTheirEndPolygonsWhichTheLevelLoadsBack()
        {
            var level = new LevelBuilder();
            var project = Path.Combine(DataDir, "project");
            Directory.CreateDirectory(Path.Combine(project, "Assets"));
            Directory.CreateSymbolicLink(Path.Combine(project, "Assets", "Resources"), Path.Combine(AppContext.BaseDirectory, "Resources"));
            var folder = Directory.GetCurrentDirectory();
            try
            {
                var splines = LevelJobs.TwoPages(level);
                level.Fold((Segment)level.Level.InteractiveItemList[1], MoveDirection.HORIZONTAL, MoveOrientation.NEGATIVE, Rect.MinMaxRect(-200, -100, -5, 100));
                LevelJobs.Start(level, splines);
                level.Remove();
                Directory.SetCurrentDirectory(project);

                AutoGetDataController.instance.SaveAllAnimationsPolygons();
                Assert.True(Engine.StepUntil(() => !AutoGetDataController.instance.InProgress, 600));

                var polygons = ResourceManager.LoadAnimationsPolygons(LevelBuilder.World, LevelBuilder.LevelNo);
                Assert.Equal(new[] { 0, 1 }, polygons.Where(p => p.AnimationIndex == 0).Select(p => p.EndProgress).OrderBy(e => e));
                Assert.All(polygons, p => Assert.Equal("Paperpart2", p.PolygonItems.Single().PaperpartName));
                Assert.All(polygons, p => Assert.NotEmpty(p.PolygonItems.Single().Poligons.Single()));
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
                LevelJobs.End(level);
            }
        }
    }
}
