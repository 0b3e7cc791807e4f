using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brasatro.Core;
using Brasatro.Game.Net;
using Brasatro.Game.UI;
using Unity.Services.Vivox;
using UnityEngine;

namespace Brasatro.Game.Voice
{
    /// <summary>
    /// Chatul vocal de proximitate al sesiunii.
    /// </summary>
    public static class VoiceChat
    {
        /// <summary>True while this player is in a voice channel.</summary>
        public static bool InChannel { get; private set; }

        /// <summary>Scripted runs: the microphone and all that is heard are muted.</summary>
        public static bool TestMute { get; set; }

        /// <summary>The room asked for last; null once stopped. A failed join is retried in it.</summary>
        private static string _room;
        private static bool _userMuted;
        private static bool _talkKeyHeld;
        /// <summary>The device and threshold last sent, so each is sent only when it changes.</summary>
        private static string _micDevice;
        private static int _vad = -1;
        /// <summary>Starts and stops run one after another, in the order they were asked for.</summary>
        private static Task _busy = Task.CompletedTask;
        private static readonly RetryTimer Retry = new RetryTimer();
        /// <summary>Other players heard in the channel whose baker has no voice attached yet.</summary>
        private static readonly List<VivoxParticipant> Pending = new List<VivoxParticipant>();

        /// <summary>Joins the voice channel of the game's room, audio only.</summary>
        public static Task StartAsync(string room)
        {
            _room = room;
            return Serial(async () =>
            {
                if (!await Join(room)) Retry.Arm(Time.unscaledTime);
            });
        }

        /// <summary>
        /// Ends the running voice session, if any. Called without await, so it never throws.
        /// </summary>
        public static Task StopAsync()
        {
            _room = null;
            Retry.Stop();
            return Serial(Leave);
        }

        private static Task Serial(Func<Task> step) => _busy = After(_busy, step);

        private static async Task After(Task previous, Func<Task> step)
        {
            await previous;
            await step();
        }

        private static async Task<bool> Join(string room)
        {
            // A stop asked for while this waited its turn wins.
            if (room != _room || InChannel) return true;
            try
            {
                await UgsBootstrap.InitAsync();
                var vivox = VivoxService.Instance;
                if (!vivox.IsLoggedIn)
                {
                    await vivox.InitializeAsync();
                    vivox.ParticipantAddedToChannel -= OnParticipantAdded;
                    vivox.ParticipantAddedToChannel += OnParticipantAdded;
                    await vivox.LoginAsync();
                }
                // Muted as the settings say before anything reaches the channel.
                ApplySettings();
                await vivox.JoinGroupChannelAsync(room, ChatCapability.AudioOnly);
                InChannel = true;
                Debug.Log("Voice: in " + room + ", microphone " +
                          VoiceRules.MicAfterJoin(vivox.AvailableInputDevices.Count > 0, vivox.IsInputDeviceMuted));
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Voice: couldn't join " + room + ": " + e.Message);
                return false;
            }
        }

        private static async Task Leave()
        {
            Pending.Clear();
            if (!InChannel) return;
            InChannel = false;
            try { await VivoxService.Instance.LeaveAllChannelsAsync(); }
            catch (Exception e) { Debug.LogWarning("Voice: leaving failed: " + e.Message); }
        }

        /// <summary>Called every frame: a failed join, or a voice still waiting for its baker, is tried again.</summary>
        public static void TickRetry()
        {
            if (!Retry.Due(Time.unscaledTime)) return;
            var room = _room;
            if (InChannel) TryAttachPending();
            else if (room != null) Serial(() => Join(room));
        }

        private static void OnParticipantAdded(VivoxParticipant p)
        {
            // One's own voice is not played back.
            if (p.IsSelf) return;
            Pending.Add(p);
            TryAttachPending();
            if (Pending.Count > 0) Retry.Arm(Time.unscaledTime);
        }

        /// <summary>Gives each waiting voice to the baker of the same UGS player, once that baker is here.</summary>
        public static void TryAttachPending()
        {
            if (Pending.Count == 0) return;
            var voices = UnityEngine.Object.FindObjectsByType<PlayerVoice>(FindObjectsSortMode.None);
            for (int i = Pending.Count - 1; i >= 0; i--)
            {
                var p = Pending[i];
                foreach (var v in voices)
                {
                    if (v.UgsPlayerId.Value.ToString() != p.PlayerId) continue;
                    try
                    {
                        v.Attach(p.CreateVivoxParticipantTap("Voice " + p.PlayerId));
                        Pending.RemoveAt(i);
                    }
                    catch (Exception e) { Debug.LogWarning("Voice: couldn't attach " + p.PlayerId + ": " + e.Message); }
                    break;
                }
            }
        }

        /// <summary>Push to talk: whether the talk key is down now.</summary>
        public static void SetTalkKeyHeld(bool held) => _talkKeyHeld = held;

        /// <summary>The mute key, outside push to talk.</summary>
        public static void ToggleMute() => _userMuted = !_userMuted;

        /// <summary>Called every frame: the mute flags, the microphone and its threshold, from the settings.</summary>
        public static void ApplySettings()
        {
            var vivox = VivoxService.Instance;
            if (!vivox.IsLoggedIn) return;
            var s = SettingsStore.Current;
            bool inputMuted = TestMute || VoiceRules.InputMuted(s.PushToTalk, _talkKeyHeld, _userMuted);
            if (inputMuted != vivox.IsInputDeviceMuted)
            {
                if (inputMuted) vivox.MuteInputDevice(); else vivox.UnmuteInputDevice();
            }
            if (TestMute != vivox.IsOutputDeviceMuted)
            {
                if (TestMute) vivox.MuteOutputDevice(); else vivox.UnmuteOutputDevice();
            }
            if (s.MicDevice != _micDevice)
            {
                _micDevice = s.MicDevice;
                // "" is the system's default, which Vivox picks by itself.
                foreach (var d in vivox.AvailableInputDevices)
                    if (d.DeviceName == _micDevice) { Forget(vivox.SetActiveInputDeviceAsync(d)); break; }
            }
            int vad = VoiceRules.VadSensitivity(s.MicThreshold);
            if (vad != _vad)
            {
                _vad = vad;
                Forget(vivox.SetVoiceActivityDetectionPropertiesAsync(sensitivity: vad));
            }
        }

        private static async void Forget(Task task)
        {
            try { await task; }
            catch (Exception e) { Debug.LogWarning("Voice: " + e.Message); }
        }
    }
}
