using Brasatro.Core;
using Brasatro.Game.UI;
using UnityEngine;

namespace Brasatro.Game.Audio
{
    /// <summary>
    /// A continuous positional looping SFX: attach this to any object, pick a
    /// SfxLoopId, call <see cref="SetPlaying"/>. Volume follows the Effects
    /// slider live.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public sealed class SfxLoop : MonoBehaviour
    {
        [SerializeField] private SfxLoopId id;
        [SerializeField] private float volume = 0.6f;
        private AudioSource _src;

        public SfxLoopId Id => id;
        public bool Playing { get; private set; }

        /// <summary>Sets the loop id and its volume.</summary>
        public void Init(SfxLoopId loopId, float loopVolume)
        {
            // Only sets fields; call before SetPlaying, since the clip is looked up from id when
            // playback starts and volume is read every frame.
            id = loopId;
            volume = loopVolume;
        }

        private void Awake()
        {
            _src = GetComponent<AudioSource>();
            // Playback is driven only by SetPlaying, so the source must not start on its own.
            _src.playOnAwake = false;
            _src.loop = true;
            _src.spatialBlend = 1f; // positional
            _src.rolloffMode = AudioRolloffMode.Linear;
            // Linear rolloff: full volume within 1.5 units, silent beyond 14.
            _src.minDistance = 1.5f;
            _src.maxDistance = 14f;
        }

        public void SetPlaying(bool on)
        {
            // Repeated calls with the same state are ignored, so the start offset is not
            // re-randomized while playing.
            if (on == Playing) return;
            Playing = on;
            if (on)
            {
                _src.clip = Sfx.Clip(id);
                // Assumes Sfx.Clip returns a clip; a null clip would throw here.
                _src.time = Random.Range(0f, _src.clip.length); // dephase multiple loops
                _src.Play();
            }
            else
            {
                _src.Stop();
            }
        }

        private void Update()
        {
            // Re-applied each frame so slider changes take effect on running loops; a stopped loop
            // keeps its last volume.
            if (Playing) _src.volume = volume * SettingsStore.Current.EffectsVolume;
        }
    }

    /// <summary>
    /// SFX synthesized directly in code. Clips are memoized by name; callers
    /// pass a make function that renders mono PCM.
    /// </summary>
    public static class SynthClips
    {
        private static readonly System.Collections.Generic.Dictionary<string, AudioClip> Cache
            = new System.Collections.Generic.Dictionary<string, AudioClip>();

        public static AudioClip Get(string name, System.Func<float[]> make)
        {
            // A cached clip that Unity has destroyed compares equal to null and is rebuilt.
            if (Cache.TryGetValue(name, out AudioClip c) && c != null) return c;
            float[] s = make();
            // Mono at 44100 Hz, so 22050 samples from make give a 0.5 second clip.
            c = AudioClip.Create(name, s.Length, 1, 44100, false);
            c.SetData(s, 0);
            Cache[name] = c;
            return c;
        }

        /// <summary>Plays a non-looping synthesized SFX at a world point.</summary>
        public static void Play(string name, System.Func<float[]> make,
                                Vector3 at, float volume = 1f)
        {
            // Skipped outside play mode, where PlayClipAtPoint would leave a stray object in the
            // scene.
            if (!Application.isPlaying) return;
            AudioSource.PlayClipAtPoint(
                Get(name, make), at,
                volume * global::Brasatro.Game.UI.SettingsStore.Current.VolumeFor(SoundBus.Effects));
        }
    }

    /// <summary>
    /// UI click sound: plays the shared <see cref="SfxId.Click"/> once per click.
    /// </summary>
    public sealed class UiClickSound : UnityEngine.MonoBehaviour,
        UnityEngine.EventSystems.IPointerClickHandler
    {
        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            Sfx.Play2D(SfxId.Click, 0.5f);
        }
    }
}
