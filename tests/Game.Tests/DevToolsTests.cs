using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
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
    /// <summary>Developer tools: the scene that starts a level directly, the recording of a level's fold data and the paths through its graph of folds.</summary>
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

        static readonly string GraphFile = Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "FolderGraph", "world" + LevelBuilder.World, LevelBuilder.Name + ".xml");

        /// <summary>The level's solution manager (of its folds' graph) and the graph it holds.</summary>
        static Manager FolderManager(out Graph graph)
        {
            var manager = (Manager)typeof(Level).GetField("_folderSolutionManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(LevelJobs.Current);
            graph = (Graph)typeof(Manager).GetField("_graph", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
            return manager;
        }

        /// <summary>
        /// Starts the level with no data, so that it records its folds, and waits for the recording.
        /// The editor writes into the project's Assets/Resources, which the built game reads as its
        /// Resources: a project folder here whose Assets/Resources is the output's Resources.
        /// </summary>
        void Record(LevelBuilder level, Spline[] splines)
        {
            var project = Path.Combine(DataDir, "project");
            Directory.CreateDirectory(Path.Combine(project, "Assets"));
            Directory.CreateSymbolicLink(Path.Combine(project, "Assets", "Resources"), Path.Combine(AppContext.BaseDirectory, "Resources"));
            Directory.CreateDirectory(Path.GetDirectoryName(GraphFile));
            var folder = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(project);
                LevelJobs.Start(level, splines, false);
                Assert.True(Engine.StepUntil(() => !AutoGetDataController.instance.InProgress, 600));
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
            }
        }

        /// <summary>
        /// Runs the job on a level of two pages whose right one folds over the left; the level and its
        /// graph file are removed after.
        /// </summary>
        static void OnTwoPagesAndAFold(Action<LevelBuilder, Spline[]> job)
        {
            var level = new LevelBuilder();
            try
            {
                var splines = LevelJobs.TwoPages(level);
                level.Fold((Segment)level.Level.InteractiveItemList[1], MoveDirection.HORIZONTAL, MoveOrientation.NEGATIVE, Rect.MinMaxRect(-200, -100, -5, 100));
                job(level, splines);
            }
            finally
            {
                File.Delete(GraphFile);
                LevelJobs.End(level);
            }
        }

        [Fact]
        public void ALevelWithNoDataRecordsItsFoldsWhichTheLevelLoadsBack()
        {
            OnTwoPagesAndAFold((level, splines) =>
            {
                Record(level, splines);

                var polygons = ResourceManager.LoadAnimationsPolygons(LevelBuilder.World, LevelBuilder.LevelNo);
                Assert.Equal(new[] { 0, 1 }, polygons.Where(p => p.AnimationIndex == 0).Select(p => p.EndProgress).OrderBy(e => e));
                Assert.All(polygons, p => Assert.Equal("Paperpart2", p.PolygonItems.Single().PaperpartName));
                Assert.All(polygons, p => Assert.NotEmpty(p.PolygonItems.Single().Poligons.Single()));

                // Started again, the level finds its recorded start state and the fold out of it.
                LevelJobs.End(level);
                LevelJobs.Start(level, splines);
                Graph graph;
                var manager = FolderManager(out graph);
                var states = graph.States.Count;
                var start = manager.GetCurrentState();
                var fold = graph.Transitions.Single(t => t.From == start && t.To != start);
                Assert.Equal(states, graph.States.Count);
                Assert.Same(AnimController.instance.animations[0], fold.Play.Animation);
                Assert.Equal(1, fold.Play.EndProgress);
                Assert.Equal(new[] { fold.Play }, manager.GetAnimationPath(start, fold.To));
            });
        }

        /// <summary>
        /// Three folds: the right page (A), a flap that needs A made (B), and the left page, which
        /// needs both (C). For C, A is played before B, and B is undone before A.
        /// </summary>
        [Fact]
        public void RecordingPlaysTheFoldsANeededFoldNeedsFirstAndUndoesThemLast()
        {
            OnTwoPagesAndAFold((level, splines) =>
            {
                var flap = level.Page("Paperpart3", Rect.MinMaxRect(120, 40, 180, 90), 1);
                Func<string, NeededInteractiveItem> folded = name => new NeededInteractiveItem { nameItem = name, desiredState = 1 };
                level.Fold(flap, MoveDirection.VERTICAL, MoveOrientation.NEGATIVE, Rect.MinMaxRect(120, -90, 180, -40))._needStateItem.Add(folded("Paperpart2"));
                var c = level.Fold((Segment)level.Level.InteractiveItemList[0], MoveDirection.HORIZONTAL, MoveOrientation.POSITIVE, Rect.MinMaxRect(5, -100, 200, 100));
                c._needStateItem.Add(folded("Paperpart2"));
                c._needStateItem.Add(folded("Paperpart3"));
                Record(level, splines);

                Graph graph;
                FolderManager(out graph);
                // No state holds B made while A is not; B is undone from A and B made, back to A.
                Assert.DoesNotContain(graph.States, s => s.Progresses[1] == 1 && s.Progresses[0] == 0);
                Assert.Contains(graph.Transitions, t => t.Play.AnimationIndex == 1 && t.Play.EndProgress == 0 && t.From.Progresses.SequenceEqual(new[] { 1, 1, 0 }) && t.To.Progresses.SequenceEqual(new[] { 1, 0, 0 }));
            });
        }

        /// <summary>A level with its folds' polygons but no graph of them (a missing file).</summary>
        [Fact]
        public void ALevelWithNoGraphStartsAnEmptyOne()
        {
            OnTwoPagesAndAFold((level, splines) =>
            {
                LevelJobs.Start(level, splines);

                Graph graph;
                var manager = FolderManager(out graph);
                var start = manager.GetCurrentState();
                Assert.Equal(new[] { start }, graph.States);
                Assert.Empty(manager.GetAnimationPath(start, start));
            });
        }

        /// <summary>A saved graph where the fold from S0 reaches S2 at once, and also through S1.</summary>
        [Fact]
        public void TheGraphsPathTakesTheFewestFolds()
        {
            OnTwoPagesAndAFold((level, splines) =>
            {
                Func<int, State> state = i => new State { Progresses = new List<int> { i }, Levels = new List<int>() };
                var play = new AnimationPlay { AnimationIndex = 0, EndProgress = 1 };
                var saved = new Graph { States = { state(0), state(1), state(2) }, AnimationPlays = { play } };
                foreach (var (from, to) in new[] { (0, 1), (0, 2), (1, 2) })
                    saved.Transitions.Add(new Transition { From = state(from), To = state(to), Play = play });
                Directory.CreateDirectory(Path.GetDirectoryName(GraphFile));
                using (var writer = new StreamWriter(GraphFile))
                    new XmlSerializer(typeof(Graph)).Serialize(writer, saved);
                LevelJobs.Start(level, splines);

                Graph graph;
                var manager = FolderManager(out graph);

                Assert.Single(manager.GetAnimationPath(graph.States[0], graph.States[2]));
            });
        }
    }
}
