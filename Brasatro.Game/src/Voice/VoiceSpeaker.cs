using Brasatro.Game.UI;
using UnityEngine;

namespace Brasatro.Game.Voice
{
    /// <summary>
    /// Another player's voice, on the Vivox tap at their baker's head: played at the voice volume
    /// (silent with "mute everyone"), and muffled by the tap's low-pass filter while that player's
    /// head is under water.
    /// </summary>
    public sealed class VoiceSpeaker : MonoBehaviour
    {
        /// <summary>Under water only the low end of a voice gets through.</summary>
        public const float UnderwaterCutoff = 600f;

        private AudioSource _src;
        private AudioLowPassFilter _filter;

        private void Awake()
        {
            _src = GetComponent<AudioSource>();
            _filter = GetComponent<AudioLowPassFilter>();
            _filter.cutoffFrequency = UnderwaterCutoff;
        }

        public void SetUnderwater(bool under) => _filter.enabled = under;

        private void Update()
        {
            // Re-applied each frame, so the sliders act on voices already playing.
            var s = SettingsStore.Current;
            _src.volume = s.MuteEveryone ? 0f : s.VoiceVolume;
        }
    }
}
