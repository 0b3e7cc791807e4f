// Stand-in for the package (Vivox voice chat), plain: log-in as the signed-in player, channels by
// name, the input and output mute flags and the local participant. No audio, and no one else is
// ever in a channel; a participant's tap is an object with a silent AudioSource.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using UnityEngine;

namespace Unity.Services.Vivox
{
    public enum ChatCapability { TextAndAudio, TextOnly, AudioOnly }

    /// <summary>An audio input device, as the system lists it.</summary>
    public sealed class VivoxInputDevice
    {
        internal VivoxInputDevice(string name) { DeviceName = name; }
        public string DeviceName { get; }
    }

    public sealed class VivoxParticipant
    {
        readonly IVivoxService _service;

        internal VivoxParticipant(IVivoxService service, string playerId, bool inAudio)
        {
            _service = service;
            PlayerId = playerId;
            IsInAudio = inAudio;
        }

        public string PlayerId { get; }
        /// <summary>Only the local participant is ever in a channel here.</summary>
        public bool IsSelf => true;
        public bool IsInAudio { get; }
        /// <summary>The local participant is muted while the input device is.</summary>
        public bool IsMuted => _service.IsInputDeviceMuted;

        /// <summary>An object whose AudioSource plays this participant's voice (silent here).</summary>
        public GameObject CreateVivoxParticipantTap(string gameObjectName = "", bool silenceInChannelAudioMix = true)
        {
            var go = new GameObject(gameObjectName.Length > 0 ? gameObjectName : "Participant Tap " + PlayerId);
            go.AddComponent<AudioSource>();
            return go;
        }
    }

    public interface IVivoxService
    {
        bool IsLoggedIn { get; }
        ReadOnlyDictionary<string, ReadOnlyCollection<VivoxParticipant>> ActiveChannels { get; }
        ReadOnlyCollection<VivoxInputDevice> AvailableInputDevices { get; }
        bool IsInputDeviceMuted { get; }
        bool IsOutputDeviceMuted { get; }
        event Action<VivoxParticipant> ParticipantAddedToChannel;
        Task InitializeAsync();
        Task LoginAsync();
        Task JoinGroupChannelAsync(string channelName, ChatCapability chatCapability);
        Task LeaveAllChannelsAsync();
        void MuteInputDevice();
        void UnmuteInputDevice();
        void MuteOutputDevice();
        void UnmuteOutputDevice();
        Task SetActiveInputDeviceAsync(VivoxInputDevice device);
        Task SetVoiceActivityDetectionPropertiesAsync(int hangover = 2000, int noiseFloor = 576, int sensitivity = 43);
    }

    public static class VivoxService
    {
        public static IVivoxService Instance { get; } = new LocalVivox();

        sealed class LocalVivox : IVivoxService
        {
            readonly Dictionary<string, ReadOnlyCollection<VivoxParticipant>> _channels = new();
            bool _initialized;
            string _playerId;

            public LocalVivox() { ActiveChannels = new(_channels); }

            public bool IsLoggedIn => _playerId != null;
            public ReadOnlyDictionary<string, ReadOnlyCollection<VivoxParticipant>> ActiveChannels { get; }
            public ReadOnlyCollection<VivoxInputDevice> AvailableInputDevices =>
                Array.AsReadOnly(Array.ConvertAll(Microphone.devices, d => new VivoxInputDevice(d)));
            public bool IsInputDeviceMuted { get; private set; }
            public bool IsOutputDeviceMuted { get; private set; }
            public event Action<VivoxParticipant> ParticipantAddedToChannel;

            public Task InitializeAsync() => Run(() =>
            {
                if (UnityServices.State != ServicesInitializationState.Initialized)
                    throw new InvalidOperationException("Unity Services are not initialized");
                _initialized = true;
            });

            public Task LoginAsync() => Run(() =>
            {
                if (!_initialized) throw new InvalidOperationException("Vivox is not initialized");
                if (!AuthenticationService.Instance.IsSignedIn) throw new InvalidOperationException("The player is not signed in");
                _playerId = AuthenticationService.Instance.PlayerId;
            });

            public Task JoinGroupChannelAsync(string channelName, ChatCapability chatCapability) => Run(() =>
            {
                if (!IsLoggedIn) throw new InvalidOperationException("Not logged in to Vivox");
                if (string.IsNullOrEmpty(channelName)) throw new ArgumentException("No channel name");
                if (_channels.ContainsKey(channelName)) return;
                var self = new VivoxParticipant(this, _playerId, chatCapability != ChatCapability.TextOnly);
                _channels[channelName] = Array.AsReadOnly(new[] { self });
                ParticipantAddedToChannel?.Invoke(self);
            });

            /// <summary>
            /// Nothing is raised when channels are left here, while the service raises its
            /// participant-removed event as each participant leaves.
            /// </summary>
            public Task LeaveAllChannelsAsync() => Run(() => _channels.Clear());

            /// <summary>
            /// These only set the flags that IsMuted and the getters read; no device is touched,
            /// while the service really stops sending or playing audio.
            /// </summary>
            public void MuteInputDevice() => IsInputDeviceMuted = true;
            public void UnmuteInputDevice() => IsInputDeviceMuted = false;
            public void MuteOutputDevice() => IsOutputDeviceMuted = true;
            public void UnmuteOutputDevice() => IsOutputDeviceMuted = false;

            public Task SetActiveInputDeviceAsync(VivoxInputDevice device) => Run(() =>
            {
                if (device == null || Array.IndexOf(Microphone.devices, device.DeviceName) < 0)
                    throw new ArgumentException("No such input device");
            });

            // Nothing is heard here, so the detection settings are only checked.
            public Task SetVoiceActivityDetectionPropertiesAsync(int hangover = 2000, int noiseFloor = 576, int sensitivity = 43) => Run(() =>
            {
                if (sensitivity < 0 || sensitivity > 100) throw new ArgumentOutOfRangeException(nameof(sensitivity));
            });

            // Completes at once, on the caller's thread, as the game's awaits expect of the main thread.
            static Task Run(Action work)
            {
                try { work(); return Task.CompletedTask; }
                catch (Exception e) { return Task.FromException(e); }
            }
        }
    }
}
