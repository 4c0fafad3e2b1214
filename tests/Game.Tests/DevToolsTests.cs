using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Controllers;
using Assets.Scripts.Level.Solutions.Folder;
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
            // The object stays inactive while WORLD and LEVEL are set, so the DevScene's Awake,
            // which Unity runs only on activation, already sees them.
            var go = new GameObject("DevScene");
            go.SetActive(false);
            var dev = go.AddComponent<DevScene>();
            dev.WORLD = 2;
            dev.LEVEL = 5;

            go.SetActive(true);
            Engine.Step();

            // WORLD and LEVEL count from 1 and the progress counts from 0, so 2 and 5 are (1, 4),
            // the same index the level names use.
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
        public void ALevelWithNoDataRecordsItsFoldsWhichTheLevelLoadsBack()
        {
            var level = new LevelBuilder();
            var project = Path.Combine(DataDir, "project");
            Directory.CreateDirectory(Path.Combine(project, "Assets"));
            // The link makes the project's Assets/Resources the output's Resources, so what the
            // editor writes there is what the game then loads.
            Directory.CreateSymbolicLink(Path.Combine(project, "Assets", "Resources"), Path.Combine(AppContext.BaseDirectory, "Resources"));
            // This graph file is deleted in the finally block, so no later test starts with a
            // recorded graph.
            var graphFile = Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "FolderGraph", "world" + LevelBuilder.World, LevelBuilder.Name + ".xml");
            Directory.CreateDirectory(Path.GetDirectoryName(graphFile));
            // The recording resolves Assets/ against the current directory, which is set to the
            // project below; it is saved here so it can be restored even when an assertion fails.
            var folder = Directory.GetCurrentDirectory();
            try
            {
                var splines = LevelJobs.TwoPages(level);
                // The second page folds onto the world rectangle from x -200 to -5.
                level.Fold((Segment)level.Level.InteractiveItemList[1], MoveDirection.HORIZONTAL, MoveOrientation.NEGATIVE, Rect.MinMaxRect(-200, -100, -5, 100));
                Directory.SetCurrentDirectory(project);
                // With recorded false no polygons file is written, so the level has no data and
                // has to record its folds.
                LevelJobs.Start(level, splines, false);
                Assert.True(Engine.StepUntil(() => !AutoGetDataController.instance.InProgress, 600));

                // Both ends of fold 0 are recorded: progress 0 and progress 1.
                var polygons = ResourceManager.LoadAnimationsPolygons(LevelBuilder.World, LevelBuilder.LevelNo);
                Assert.Equal(new[] { 0, 1 }, polygons.Where(p => p.AnimationIndex == 0).Select(p => p.EndProgress).OrderBy(e => e));
                Assert.All(polygons, p => Assert.Equal("Paperpart2", p.PolygonItems.Single().PaperpartName));
                Assert.All(polygons, p => Assert.NotEmpty(p.PolygonItems.Single().Poligons.Single()));

                // Started again, the level finds its recorded start state and the fold out of it.
                LevelJobs.End(level);
                LevelJobs.Start(level, splines);
                // Both private fields are read by reflection, so renaming either one breaks this
                // test.
                var manager = (Manager)typeof(Level).GetField("_folderSolutionManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(LevelJobs.Current);
                var graph = (Graph)typeof(Manager).GetField("_graph", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
                // The states are counted before GetCurrentState, so the check below shows that
                // finding the start added no state.
                var states = graph.States.Count;
                var start = manager.GetCurrentState();
                var fold = graph.Transitions.Single(t => t.From == start && t.To != start);
                Assert.Equal(states, graph.States.Count);
                Assert.Same(AnimController.instance.animations[0], fold.Play.Animation);
                Assert.Equal(1, fold.Play.EndProgress);
                Assert.Equal(new[] { fold.Play }, manager.GetAnimationPath(start, fold.To));
            }
            finally
            {
                // The directory is restored first, so the delete and the End run from the test's
                // own folder.
                Directory.SetCurrentDirectory(folder);
                File.Delete(graphFile);
                LevelJobs.End(level);
            }
        }
    }
}
