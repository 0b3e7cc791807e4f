/*
 * Starts the game from the menu, hosts on the LAN and checks voice chat on the local baker:
 * joining and leaving the Vivox channel, the mute and push-to-talk key, the voice tap on the head,
 * the mouth driven by heard audio, muffling under water, the room change on a new level and the
 * test mute. Hosting replicates the room name and the player id on PlayerVoice, and a tap on the
 * baker's own participant takes the place of what VoiceChat does for other players.
 */
using System;
using System.IO;
using System.Linq;
using Brasatro.Core;
using Brasatro.Game.Net;
using Brasatro.Game.Player;
using Brasatro.Game.UI;
using Brasatro.Game.Voice;
using Brasatro.Game.World;
using Brasatro.Host;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Brasatro.Tests.Voice
{
    /// <summary>Voice chat, the talking mouth and the head under water, on the baker of a game started from the menu.</summary>
    [Collection("Engine")]
    public sealed class VoiceTests : IDisposable
    {
        /// <summary>
        /// A new empty data folder for each test instance.
        /// </summary>
        readonly string _data = Directory.CreateTempSubdirectory("brasatro-voice").FullName;

        public VoiceTests()
        {
            Engine.Reset();
            Environment.SetEnvironmentVariable("BRASATRO_DATA", _data);
            Program.Start();
        }

        public void Dispose()
        {
            // TestMute is static, so it is cleared before the next test.
            VoiceChat.TestMute = false;
            GameSession.Leave();
            Engine.Reset();
            Directory.Delete(_data, true);
        }

        static IVivoxService Vivox => VivoxService.Instance;
        static NetworkObject Me => NetworkManager.Singleton.LocalClient.PlayerObject;

        /// <summary>"Host here" on the LAN page, on a free port; the baker is in voice by the time it returns.</summary>
        static NetworkObject HostLan()
        {
            // Port 0 lets the system pick a free port; the 0.2 s wait covers joining voice.
            GameSession.HostLocal(0);
            Program.Wait(0.2f);
            return Me;
        }

        /// <summary>A voice tap from Vivox put on the baker's head, as VoiceChat does for another player.</summary>
        static GameObject Tap(NetworkObject baker)
        {
            // The only channel's only participant is the local baker.
            var tap = Vivox.ActiveChannels.Values.Single().Single().CreateVivoxParticipantTap();
            baker.GetComponent<PlayerVoice>().Attach(tap);
            return tap;
        }

        [Fact]
        public void HostingOnTheLanJoinsVoiceTheMuteKeyAndPushToTalkSwitchTheMicAndTheEndLeaves()
        {
            var me = HostLan();
            Assert.True(VoiceChat.InChannel);
            var room = Vivox.ActiveChannels.Keys.Single();
            // The room is brasatro-ip- and 16 hex digits, and matches the baker's replicated
            // VoiceRoom.
            Assert.Equal(me.GetComponent<PlayerVoice>().VoiceRoom.Value.ToString(), room);
            Assert.Matches("^brasatro-ip-[0-9a-f]{16}$", room);
            // Both the channel's participant and the replicated UgsPlayerId are the signed-in
            // player id.
            Assert.Equal(AuthenticationService.Instance.PlayerId, Vivox.ActiveChannels[room].Single().PlayerId);
            Assert.Equal(AuthenticationService.Instance.PlayerId, me.GetComponent<PlayerVoice>().UgsPlayerId.Value.ToString());

            Assert.False(Vivox.IsInputDeviceMuted);
            // Each press of v toggles the mic mute.
            Program.Execute("press v");
            Assert.True(Vivox.IsInputDeviceMuted);
            Program.Execute("press v");
            Assert.False(Vivox.IsInputDeviceMuted);

            // Push-to-talk mutes the mic within a frame; holding v unmutes it and letting go mutes
            // it again.
            SettingsStore.Edit(s => s.PushToTalk = true);
            Program.Wait(0.05f);
            Assert.True(Vivox.IsInputDeviceMuted);
            // Sets the key state directly, so v stays held across frames rather than being pressed
            // once.
            var talk = (ButtonControl)Keyboard.current.TryGetChildControl("v");
            talk.Set(true);
            Program.Wait(0.05f);
            Assert.False(Vivox.IsInputDeviceMuted);
            talk.Set(false);
            Program.Wait(0.05f);
            Assert.True(Vivox.IsInputDeviceMuted);

            GameSession.Leave();
            Program.Wait(0.1f);
            Assert.False(VoiceChat.InChannel);
            Assert.Empty(Vivox.ActiveChannels);

            // A solo game does not join voice, even after 2.5 s.
            Program.Execute("click soloButton");
            Program.Wait(2.5f);
            Assert.False(VoiceChat.InChannel);
            Assert.Empty(Vivox.ActiveChannels);
        }

        [Fact]
        public void TheVoiceComesFromTheHeadAtTheVoiceVolumeAndALoudOneOpensTheMouthThatSilenceClosesAtTheSmoothersPace()
        {
            var me = HostLan();
            var avatar = me.GetComponent<PlayerMotor>().Avatar;
            var tap = Tap(me);
            Assert.Same(avatar.HeadAnchor, tap.transform.parent);
            var src = tap.GetComponent<AudioSource>();
            // Full 3D, fading linearly from 2 to 15 units.
            Assert.Equal((1f, AudioRolloffMode.Linear, 2f, 15f), (src.spatialBlend, src.rolloffMode, src.minDistance, src.maxDistance));
            // Each volume change reaches the source on the next frame; muting everyone gives 0.
            SettingsStore.Edit(s => s.VoiceVolume = 0.4f);
            Engine.Frame(Program.Step);
            Assert.Equal(0.4f, src.volume);
            SettingsStore.Edit(s => s.MuteEveryone = true);
            Engine.Frame(Program.Step);
            Assert.Equal(0f, src.volume);

            // 1024 samples of a sine with amplitude 0.5, processed on a copy so the assert below
            // can compare.
            var loud = Enumerable.Range(0, 1024).Select(i => 0.5f * Mathf.Sin(i * 0.3f)).ToArray();
            var heard = (float[])loud.Clone();
            var mouth = tap.GetComponent<MouthFromAudio>();
            mouth.Process(heard, 1);
            Assert.Equal(loud, heard);   // measured, never scaled
            Program.Wait(0.1f);
            // A tenth of a second of that level opens the mouth fully.
            Assert.Equal(1f, avatar.MouthOpen);

            mouth.Process(new float[1024], 1);
            Program.Wait(0.05f);   // closing: still well open after 0.05 s, which opened it fully
            Assert.InRange(avatar.MouthOpen, 0.5f, 0.8f);
            // After CloseSeconds of silence the mouth is fully closed.
            Program.Wait(MouthSmoother.CloseSeconds);
            Assert.Equal(0f, avatar.MouthOpen);
        }

        [Fact]
        public void AHeadUnderWaterTintsTheScreenSplashesAndMufflesTheVoiceUntilItComesOut()
        {
            var me = HostLan();
            var tap = Tap(me);
            var filter = tap.GetComponent<AudioLowPassFilter>();
            Assert.False(filter.enabled);

            var water = new GameObject("Water");
            // The 3×2×3 trigger spans y 0 to 2 around x -16.5, z 15, so the baker set on its floor
            // has the head inside.
            water.transform.position = new Vector3(-16.5f, 1f, 15f);
            var box = water.AddComponent<BoxCollider>();
            box.size = new Vector3(3f, 2f, 3f);
            box.isTrigger = true;
            water.AddComponent<WaterVolume>();

            me.GetComponent<PlayerMotor>().TeleportTo(new Vector3(-16.5f, 0f, 15f), Quaternion.identity);
            Program.Wait(0.05f);
            // Going under sets the replicated flag, shows the overlay, turns on the low-pass
            // filter at UnderwaterCutoff and plays a splash at the head.
            Assert.True(me.GetComponent<PlayerVoice>().HeadUnderwater.Value);
            Assert.True(UnderwaterOverlay.IsShown);
            Assert.True(filter.enabled);
            Assert.Equal(VoiceSpeaker.UnderwaterCutoff, filter.cutoffFrequency);
            var head = me.GetComponent<PlayerMotor>().Avatar.HeadAnchor.position;
            Assert.Contains(UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None),
                            s => s.isPlaying && s.clip?.name == nameof(SfxId.Splash) && s.transform.position == head);

            // Back at the origin, outside the box, the overlay and filter turn off.
            me.GetComponent<PlayerMotor>().TeleportTo(Vector3.zero, Quaternion.identity);
            Program.Wait(0.05f);
            Assert.False(UnderwaterOverlay.IsShown);
            Assert.False(filter.enabled);
        }

        [Fact]
        public void MovingToTheNextBuildingLeavesTheOldRoomBeforeJoiningTheNewOne()
        {
            HostLan();
            var before = Vivox.ActiveChannels.Keys.Single();
            // Loading level 1 leaves a single channel, different from the first and matching the
            // replicated room.
            GameSession.ServerLoadLevel(1);
            Program.Wait(0.2f);
            Assert.True(VoiceChat.InChannel);
            var after = Vivox.ActiveChannels.Keys.Single();
            Assert.NotEqual(before, after);
            Assert.Equal(Me.GetComponent<PlayerVoice>().VoiceRoom.Value.ToString(), after);
        }

        [Fact]
        public void TestMuteKeepsTheMicAndTheOutputMutedWhateverTheKeysDo()
        {
            // Set before hosting so the mic and output are muted from the join; v presses leave
            // them muted until the flag is cleared.
            VoiceChat.TestMute = true;
            HostLan();
            Assert.True(VoiceChat.InChannel);
            Assert.True(Vivox.IsInputDeviceMuted && Vivox.IsOutputDeviceMuted);
            Program.Execute("press v");
            Program.Execute("press v");
            Assert.True(Vivox.IsInputDeviceMuted && Vivox.IsOutputDeviceMuted);
            VoiceChat.TestMute = false;
            Program.Wait(0.05f);
            Assert.False(Vivox.IsInputDeviceMuted || Vivox.IsOutputDeviceMuted);
        }
    }
}
