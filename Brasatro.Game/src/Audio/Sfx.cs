using System;
using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.UI;
using UnityEngine;

namespace Brasatro.Game.Audio
{
    /// <summary>
    /// One call to play a sound. Synthesised on first use, cached, played
    /// through a pool of sources.
    /// </summary>
    public static class Sfx
    {
        public const float MinDistance = 1.5f;
        public const float MaxDistance = 22f;
        /// <summary>At most this many sources. When all are busy, the next
        /// one in turn is taken over.</summary>
        public const int PoolSize = 24;

        private static readonly List<AudioSource> Pool = new List<AudioSource>();
        private static readonly Dictionary<SfxId, AudioClip> Clips = new Dictionary<SfxId, AudioClip>();
        private static readonly Dictionary<SfxLoopId, AudioClip> LoopClips = new Dictionary<SfxLoopId, AudioClip>();
        private static Transform _poolRoot;
        private static int _next;

        /// <summary>Recorded step clips, loaded once and shared.</summary>
        private static AudioClip[] _steps;
        private static int _lastStep = -1;

        public static AudioClip Clip(SfxId id)
        {
            // A cached clip that was destroyed is made again.
            if (!Clips.TryGetValue(id, out AudioClip c) || c == null) Clips[id] = c = ToClip(id.ToString(), SoundSynth.Make(id));
            return c;
        }

        /// <summary>The looping version of a sound.</summary>
        public static AudioClip Clip(SfxLoopId id)
        {
            if (!LoopClips.TryGetValue(id, out AudioClip c) || c == null) LoopClips[id] = c = ToClip(id.ToString(), SoundSynth.MakeLoop(id));
            return c;
        }

        private static AudioClip ToClip(string name, float[] samples)
        {
            // Mono at 44100, so the sample count is the length: 44100 samples last one second.
            AudioClip c = AudioClip.Create(name, samples.Length, 1, 44100, false);
            c.SetData(samples, 0);
            return c;
        }

        /// <summary>At a point in the world.</summary>
        public static AudioSource Play(SfxId id, Vector3 position, float volume = 1f, float pitchJitter = 0f)
        {
            AudioSource s = Create(id, volume);
            s.transform.position = position;
            s.spatialBlend = 1f;
            s.rolloffMode = AudioRolloffMode.Linear;
            s.minDistance = MinDistance;
            s.maxDistance = MaxDistance;
            s.pitch = 1f + UnityEngine.Random.Range(-pitchJitter, pitchJitter);
            s.Play();
            return s;
        }

        /// <summary>A step, from a few recorded clips picked at random,
        /// never the same one twice in a row. Same source and volume as
        /// any other Play.</summary>
        public static AudioSource PlayStep(Vector3 position, float volume)
        {
            // Loaded again while the first clip is gone or none were found.
            if (_steps == null || _steps.Length == 0 || _steps[0] == null)
                _steps = Resources.LoadAll<AudioClip>("Pasi");

            // The volume, bus and spatial set-up come from the synthesised step; only the clip
            // changes after.
            AudioSource s = Play(SfxId.Step, position, volume, 0.06f);
            // No recorded clips: the synthesised step plays.
            if (_steps.Length == 0) return s;

            int i = UnityEngine.Random.Range(0, _steps.Length);
            // Moves on one instead of drawing again, so it never picks the same clip twice in a
            // row.
            if (_steps.Length > 1 && i == _lastStep) i = (i + 1) % _steps.Length;
            _lastStep = i;
            // Swap the clip on the same source.
            s.Stop();
            s.clip = _steps[i];
            s.Play();
            return s;
        }

        /// <summary>Not in the world, and still heard while the listener
        /// is paused.</summary>
        public static AudioSource Play2D(SfxId id, float volume = 1f)
        {
            AudioSource s = Create(id, volume);
            s.spatialBlend = 0f;
            s.pitch = 1f;
            s.ignoreListenerPause = true;
            s.Play();
            return s;
        }

        private static AudioSource Create(SfxId id, float volume)
        {
            AudioSource s = Acquire();
            s.Stop();
            s.clip = Clip(id);
            // Reset, so a source last used by Play2D does not keep ignoring the pause.
            s.ignoreListenerPause = false;
            // Scaled by the volume setting of the sound's bus.
            s.volume = volume * SettingsStore.Current.VolumeFor(SoundBuses.Of(id));
            return s;
        }

        private static AudioSource Acquire()
        {
            // Sources destroyed with their objects are dropped first.
            Pool.RemoveAll(s => s == null);
            foreach (AudioSource s in Pool) if (!s.isPlaying) return s;
            if (Pool.Count < PoolSize) return Add();
            // All 24 busy: the next one in turn is cut off and reused.
            _next = (_next + 1) % Pool.Count;
            return Pool[_next];
        }

        private static AudioSource Add()
        {
            if (_poolRoot == null)
            {
                var g = new GameObject("Sfx Pool");
                // The pool survives scene loads.
                if (Application.isPlaying) UnityEngine.Object.DontDestroyOnLoad(g);
                _poolRoot = g.transform;
            }
            var go = new GameObject("Sfx " + Pool.Count);
            go.transform.SetParent(_poolRoot, false);
            AudioSource s = go.AddComponent<AudioSource>();
            // The source plays only when a caller asks.
            s.playOnAwake = false;
            Pool.Add(s);
            return s;
        }
    }
}
