/*
 * Drives TableGlasses on a level from LevelBuilder. Glasses builds the tagged, touchable object,
 * LevelBuilder.Tap hits its collider, and the tests count sound and particle objects to see what
 * each tap did. Each test starts its own level with LevelJobs.Start, and Dispose ends it before
 * the world reset. Sounds lists the names of the SoundHelper objects present at the moment it is
 * called.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Config;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The table's decorations beside the level: a tap steps one through its states with sound and particles.</summary>
    public class TableTests : WorldTest
    {
        readonly LevelBuilder _level;

        public TableTests()
        {
            // Built after the world's reset (a field initializer would run before it).
            _level = new LevelBuilder();
        }

        public override void Dispose()
        {
            LevelJobs.End(_level);
            base.Dispose();
        }

        /// <summary>Tagged glasses on the table beyond the pages: two state models and a tap particle for each mode (by default a day and a night one).</summary>
        static TableGlasses Glasses(Vector3 at, params string[] particles)
        {
            var go = new GameObject("Glasses");
            go.SetActive(false);
            go.tag = "TableItem";
            // The TouchCollider layer, the large collider and the InputListenerHolder together
            // route a tap at this position to the glasses.
            go.layer = LayerMask.NameToLayer("TouchCollider");
            go.transform.position = at;
            go.AddComponent<BoxCollider>().size = new Vector3(40, 40, 40);
            var glasses = go.AddComponent<TableGlasses>();
            go.AddComponent<InputListenerHolder>().listener = glasses;
            // Two state models, named Cracked and Broken in that order, each with a renderer the
            // tests read.
            glasses.StateModels = new[] { "Cracked", "Broken" }.Select(n => { var m = LevelBuilder.Child(go, n); m.AddComponent<MeshRenderer>(); return m; }).ToArray();
            // Passing particle names replaces the default day and night pair; each particle starts
            // inactive under the glasses.
            glasses.TapModeParticles = (particles.Length > 0 ? particles : new[] { "DayParticle", "NightParticle" }).Select(n => { var p = LevelBuilder.Child(go, n); p.AddComponent<ParticleSystem>(); p.SetActive(false); return p; }).ToArray();
            go.SetActive(true);
            return glasses;
        }

        static string[] Sounds()
        {
            return Object.FindObjectsOfType<SoundHelper>().Select(s => s.name).ToArray();
        }

        [Fact]
        public void EachTapPlaysACrackWithParticlesAndTheFourthBreaksTheGlassesToTheirNextModel()
        {
            // Sound is switched on so that each tap creates a SoundHelper whose name can be
            // counted.
            UserConfig.SetSoundEnabled(true);
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));
            var at = LevelJobs.At(0, 200);
            var glasses = Glasses(at);
            // One frame lets the glasses start before the first tap.
            UnityEngine.StandIn.Engine.Step();
            var sounds = new List<string>();

            for (int i = 0; i < 3; i++)
            {
                LevelBuilder.Tap(at);
                sounds.AddRange(Sounds());
            }

            // Three taps leave both models hidden.
            Assert.All(glasses.StateModels, m => Assert.False(m.GetComponent<MeshRenderer>().enabled));
            Assert.Equal(3, sounds.Count(s => s.StartsWith("Sound_glass_crack_0")));
            var particles = Object.FindObjectsOfType<ParticleSystem>().Where(p => p.name.StartsWith("DayParticle")).ToArray();
            Assert.Equal(3, particles.Length);
            // Each particle appears at the tap's x, compared to the nearest unit.
            Assert.All(particles, p => Assert.Equal(at.x, p.transform.position.x, 0));

            LevelBuilder.Tap(at);

            // The fourth tap shows the first model (Cracked) and keeps Broken hidden.
            Assert.True(glasses.StateModels[0].GetComponent<MeshRenderer>().enabled);
            Assert.False(glasses.StateModels[1].GetComponent<MeshRenderer>().enabled);
            Assert.Single(Sounds(), s => s.StartsWith("Sound_glass_broke_0"));
            // After four seconds at 60 frames each, the tap particles are gone.
            UnityEngine.StandIn.Engine.Step(60 * 4);
            Assert.DoesNotContain(Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("DayParticle"));
        }

        [Fact]
        public void AtNightATapOnGlassesWithOnlyADayParticlePlaysThatOne()
        {
            var splines = LevelJobs.TwoPages(_level);
            // Only the second page is night; walking 100 to the right puts the player there.
            splines[1].SplineLevelMode = Assets.Scripts.Level.LevelMode.Night;
            LevelJobs.Start(_level, splines);
            var at = LevelJobs.At(0, 200);
            Glasses(at, "DayParticle");
            UnityEngine.StandIn.Engine.Step();
            LevelJobs.Walk(100);
            Assert.Equal(Assets.Scripts.Level.LevelMode.Night, LevelJobs.Current.CurrentLevelMode);

            LevelBuilder.Tap(at);

            // At night, glasses with only a day particle still play that one.
            Assert.Single(Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("DayParticle"));
        }
    }
}
