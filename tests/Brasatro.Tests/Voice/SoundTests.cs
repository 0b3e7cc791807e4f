/*
 * Starts the menu with a fresh data folder and checks the synthesised sound effects and loops:
 * each plays an audible clip from SoundSynth at the volume of its settings bus, and the shared
 * source pool stays at its size while reusing sources.
 */
using System;
using System.IO;
using System.Linq;
using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.UI;
using Brasatro.Host;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.Voice
{
    /// <summary>The game's synthesised sounds, from the menu on.</summary>
    [Collection("Engine")]
    public sealed class SoundTests : IDisposable
    {
        readonly string _data = Directory.CreateTempSubdirectory("brasatro-sound").FullName;

        public SoundTests()
        {
            Engine.Reset();
            Environment.SetEnvironmentVariable("BRASATRO_DATA", _data);
            Program.Start();
        }

        public void Dispose()
        {
            Engine.Reset();
            Directory.Delete(_data, true);
        }

        /// <summary>
        /// A clip counts as audible when any sample's magnitude passes 0.1.
        /// </summary>
        static bool Audible(float[] samples) => samples.Max(Math.Abs) > 0.1f;

        [Fact]
        public void EverySoundAndLoopPlaysAudiblyOnItsBusAtTheSettingsVolumeAndButtonsClick()
        {
            foreach (var c in new[] { "click settingsButton", "type EffectsVolume 0.5", "type MusicVolume 0.25", "type UiVolume 0.75", "click SettingsBack" })
                Program.Execute(c);
            // The Back click itself plays as a 2D click at 0.5 × 0.75 = 0.375.
            Assert.Contains(UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), s =>
                s.isPlaying && s.clip.name == nameof(SfxId.Click) && s.volume == 0.5f * 0.75f && s.spatialBlend == 0f);

            foreach (var id in Enum.GetValues<SfxId>())
            {
                var s = Sfx.Play(id, new Vector3(1f, 2f, 3f));
                Assert.True(s.isPlaying);
                Assert.Equal((id.ToString(), SoundSynth.Make(id).Length), (s.clip.name, s.clip.samples));
                Assert.True(Audible(SoundSynth.Make(id)), id + " is silent");
                Assert.Equal(SettingsStore.Current.VolumeFor(SoundBuses.Of(id)), s.volume);
            }
            // Three sounds show the buses: ErrorBeep gets the UI 0.75, Win the music 0.25 and Thud
            // the effects 0.5.
            Assert.Equal((0.75f, 0.25f, 0.5f), (Sfx.Play(SfxId.ErrorBeep, Vector3.zero).volume,
                Sfx.Play(SfxId.Win, Vector3.zero).volume, Sfx.Play(SfxId.Thud, Vector3.zero).volume));

            foreach (var id in Enum.GetValues<SfxLoopId>())
            {
                var loop = new GameObject("Loop " + id, typeof(AudioSource)).AddComponent<SfxLoop>();
                // A loop at 0.6 plays, after one frame, at 0.6 × 0.5 = 0.3 with the effects
                // setting of 0.5, on a one-second clip.
                loop.Init(id, 0.6f);
                loop.SetPlaying(true);
                Engine.Frame(Program.Step);
                var s = loop.GetComponent<AudioSource>();
                Assert.True(s.isPlaying && s.loop);
                Assert.Equal((id.ToString(), 1f), (s.clip.name, s.clip.length));
                Assert.True(Audible(SoundSynth.MakeLoop(id)), id + " is silent");
                Assert.Equal(0.6f * 0.5f, s.volume, 4);
            }
        }

        [Fact]
        public void ThePoolStopsAt24SourcesAndOneLastUsedIn2DHearsThePauseAgain()
        {
            // Filling all PoolSize sources gives distinct ones; one more play reuses one of them
            // instead of adding a child.
            var busy = Enumerable.Range(0, Sfx.PoolSize).Select(_ => Sfx.Play(SfxId.Win, Vector3.zero)).ToList();
            Assert.Equal(Sfx.PoolSize, busy.Distinct().Count());
            Assert.Contains(Sfx.Play(SfxId.Win, Vector3.zero), busy);
            Assert.Equal(Sfx.PoolSize, GameObject.Find("Sfx Pool").transform.childCount);

            Program.Wait(1.3f);
            // After the wait a 2D play sets its source to ignore the listener pause; 0.1 s later a
            // world play takes that same source and resets it to pause with the listener and to
            // full 3D.
            var ui = Sfx.Play2D(SfxId.Click);
            Assert.True(ui.ignoreListenerPause);
            Program.Wait(0.1f);
            var world = Sfx.Play(SfxId.Thud, Vector3.zero);
            Assert.Same(ui, world);
            Assert.False(world.ignoreListenerPause);
            Assert.Equal(1f, world.spatialBlend);
        }
    }
}
