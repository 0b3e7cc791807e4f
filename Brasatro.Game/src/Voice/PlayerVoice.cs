using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using Brasatro.Game.Player;

namespace Brasatro.Game.Voice
{
    public sealed class PlayerVoice : NetworkBehaviour
    {
        [SerializeField] private PlayerMotor motor;
        [SerializeField] private PlayerInputReader input;

        private VoiceSpeaker _speaker;
        private bool _voiceStarted;
        private float _nextStartTry;

        // The owner's UGS player id, so other clients can match its voice to this player.
        public readonly NetworkVariable<FixedString64Bytes> UgsPlayerId =
            new NetworkVariable<FixedString64Bytes>(default, NetworkVariableReadPermission.Everyone,
                                                    NetworkVariableWritePermission.Owner);

        public readonly NetworkVariable<bool> HeadUnderwater =
            new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone,
                                      NetworkVariableWritePermission.Owner);

        // The voice room of a host that has no session.
        public readonly NetworkVariable<FixedString64Bytes> VoiceRoom =
            new NetworkVariable<FixedString64Bytes>(default, NetworkVariableReadPermission.Everyone,
                                                    NetworkVariableWritePermission.Owner);

        public override void OnNetworkSpawn()
        {
            // Every client muffles this talker once its head goes under.
            HeadUnderwater.OnValueChanged += (_, v) =>
            {
                if (_speaker) _speaker.SetUnderwater(v);
                // A head going under is a splash at the head.
                if (v) Brasatro.Game.Audio.Sfx.Play(Brasatro.Core.SfxId.Splash,
                                                    motor.Avatar.HeadAnchor.position, 1f, 0f);
            };

            // When the host publishes its room, the owner on this client tries to start again.
            VoiceRoom.OnValueChanged += (_, _) => TryStartVoice();

            if (IsOwner)
            {
                var myId = SafePlayerId();
                if (!string.IsNullOrEmpty(myId)) UgsPlayerId.Value = myId;
                // Only a host without a session, and not solo, makes up a room: 16 hex characters
                // from a GUID.
                if (IsServer && Brasatro.Game.Net.GameSession.Current == null
                    && !Brasatro.Game.Net.GameSession.IsSolo)
                    VoiceRoom.Value = "brasatro-ip-" + System.Guid.NewGuid().ToString("N").Substring(0, 16);
                TryStartVoice();
            }
            else
            {
                // Remote UGS player_id arrives over the network — attach its voice once known.
                UgsPlayerId.OnValueChanged += (_, _) => VoiceChat.TryAttachPending();
                // The id may already have arrived before this subscription, so attaching is tried
                // once now.
                VoiceChat.TryAttachPending();
                // A voice room may have been set before this spawned; let the local owner retry.
                foreach (var pv in Object.FindObjectsByType<PlayerVoice>(FindObjectsSortMode.None))
                    if (pv.IsOwner) pv.TryStartVoice();
            }
        }

        // Leaving the session hangs up the voice channel.
        public override void OnNetworkDespawn()
        {
            if (IsOwner)
            {
                _voiceStarted = false;
                // Not awaited. Despawn continues while the channel closes.
                VoiceChat.StopAsync();
            }
        }

        // Starts once the session id (or the host's room) is known.
        private void TryStartVoice()
        {
            // Only the spawned owner starts voice, and only once per instance.
            if (!IsSpawned || !IsOwner || _voiceStarted) return;
            var room = Brasatro.Game.Net.GameSession.Current?.Id;
            // Solo never falls back to the host room, so without a session id a solo player starts
            // no voice.
            if (string.IsNullOrEmpty(room) && !Brasatro.Game.Net.GameSession.IsSolo)
                room = HostRoom();   // the host knows its own room; the clients get it in VoiceRoom
            if (string.IsNullOrEmpty(room)) return;

            // Set before awaiting, so a start that later fails is not retried by Update.
            _voiceStarted = true;            // one attempt per owner instance
            StartVoice(room);
        }

        // The room published by the host's own PlayerVoice.
        private string HostRoom()
        {
            foreach (var pv in Object.FindObjectsByType<PlayerVoice>(FindObjectsSortMode.None))
                if (pv.OwnerClientId == NetworkManager.ServerClientId)
                    return pv.VoiceRoom.Value.ToString();
            return null;
        }

        private async void StartVoice(string room)
        {
            await VoiceChat.StartAsync(room);

            // The id may only exist after sign-in; the object may have despawned meanwhile.
            var refreshedId = SafePlayerId();
            // Unity's this != null catches an object destroyed during the await. IsSpawned catches
            // a despawn.
            if (this != null && IsSpawned && !string.IsNullOrEmpty(refreshedId))
                UgsPlayerId.Value = refreshedId;
        }

        // PlayerId can flicker during scene transitions; never take Update down with it.
        private static string SafePlayerId()
        {
            try { return Brasatro.Game.Net.UgsBootstrap.PlayerId; }
            catch { return null; }
        }

        private void Update()
        {
            if (!IsSpawned || !IsOwner) return;

            // Retry until the join code and UGS sign-in exist.
            if (!_voiceStarted && Time.unscaledTime >= _nextStartTry)
            {
                _nextStartTry = Time.unscaledTime + 1f;
                TryStartVoice();
            }
            VoiceChat.TickRetry();
            VoiceChat.ApplySettings();

            // Push-to-talk holds the key; otherwise the key toggles mute.
            if (Brasatro.Game.UI.SettingsStore.Current.PushToTalk)
                VoiceChat.SetTalkKeyHeld(input.MuteHeld);
            else if (input.MuteTogglePressed)
                VoiceChat.ToggleMute();

            // Evaluated by the owner and shared, so every client can muffle this talker.
            var head = motor.Avatar.HeadAnchor.position;
            bool under = Brasatro.Game.World.WaterVolume.IsUnderwater(head);
            // Written only on change, to avoid a network write every frame.
            if (under != HeadUnderwater.Value) HeadUnderwater.Value = under;
            Brasatro.Game.UI.UnderwaterOverlay.Show(under);
        }

        public void Attach(GameObject tap)
        {
            // Parented to the head, so the voice position follows the avatar.
            tap.transform.SetParent(motor.Avatar.HeadAnchor, false);
            var src = tap.GetComponent<AudioSource>();
            // Fully 3D, so the distances below apply.
            src.spatialBlend = 1f;
            // Linear: full volume within 2 m, gone by 15 m.
            src.rolloffMode = AudioRolloffMode.Linear;
            src.minDistance = FullVolumeDistance;
            src.maxDistance = SilentDistance;
            if (tap.GetComponent<AudioLowPassFilter>() == null) tap.AddComponent<AudioLowPassFilter>();
            _speaker = tap.AddComponent<VoiceSpeaker>();
            // The change event only fires on later changes, so the current state is applied now.
            _speaker.SetUnderwater(HeadUnderwater.Value);
            tap.AddComponent<MouthFromAudio>().Bind(motor.Avatar);
        }

        public const float FullVolumeDistance = 2f;
        public const float SilentDistance = 15f;
    }
}
