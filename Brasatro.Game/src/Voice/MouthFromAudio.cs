using UnityEngine;
using Brasatro.Core;
using Brasatro.Game.Player;

namespace Brasatro.Game.Voice
{
    /// <summary>
    /// Reads the talker's voice off OnAudioFilterRead and feeds the mouth. This does nothing
    /// but MEASURE: the samples pass on untouched, and the only output is
    /// <see cref="BakerAvatar.MouthTarget"/>. It must never scale the samples — a gain here
    /// would change what the listener hears.
    /// </summary>
    public sealed class MouthFromAudio : MonoBehaviour
    {
        private BakerAvatar _avatar;

        // RMS from the audio thread, mouth target from the main thread. A single float read
        // and write does not tear, so there is no lock here.
        private volatile float _rms;

        // The avatar whose mouth follows this voice.
        public void Bind(BakerAvatar avatar) => _avatar = avatar;

        /// <summary>
        /// Unity calls this on the audio thread. The mouth is set later in Update on the main
        /// thread.
        /// </summary>
        private void OnAudioFilterRead(float[] data, int channels) => Process(data, channels);

        // Extracted so a test can exercise the analyser without a Unity audio thread.
        public void Process(float[] data, int channels) => _rms = MouthLevel.Rms(data, channels);

        private void Update()
        {
            // Unity's bool check also skips an avatar that was destroyed after Bind.
            if (_avatar) _avatar.MouthTarget = MouthLevel.Target(_rms);
        }
    }
}
