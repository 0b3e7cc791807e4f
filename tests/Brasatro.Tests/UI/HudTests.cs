/*
 * Drives a solo bakery through the host's commands to check that the HUD hint names the station
 * the baker looks at, and that the settings screen can hide that hint and scale the crosshair.
 */
using Brasatro.Core;
using Brasatro.Host;
using Brasatro.Tests.Player;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.UI
{
    /// <summary>The HUD's key hint and crosshair, through the host's Bakery scene and the settings screen.</summary>
    [Collection("Engine")]
    public sealed class HudTests : System.IDisposable
    {
        /// <summary>
        /// Looked up on each read, so every assert sees the HUD as it is after the latest command.
        /// </summary>
        static TMP_Text Hint => GameObject.Find("Indiciu").GetComponent<TMP_Text>();
        static Vector2 Crosshair => GameObject.Find("Tinta").GetComponent<RectTransform>().sizeDelta;

        /// <summary>
        /// Ends the solo game so the next test on the shared engine starts clean.
        /// </summary>
        public void Dispose() => Solo.End();

        /// <summary>Stands a step in front of the station; <paramref name="down"/> degrees more towards it.</summary>
        static void Face(Vector3 station, float down = 35f) =>
            Solo.Stand(NetworkManager.Singleton.LocalClient.PlayerObject, station + new Vector3(0f, 0f, -1.2f), down);

        [Fact]
        public void TheLookedAtStationsKeyShowsUntilKeyHintsAreOffAndTheCrosshairFollowsItsSize()
        {
            Solo.Start();
            Face(StationsScene.SackPosition);
            Assert.True(Hint.isActiveAndEnabled);
            Assert.Equal(StationHints.TakeFlour, Hint.text);
            // Taking the flour changes what the sifter asks for, so its hint becomes the put-flour
            // text.
            Program.Execute("press e");
            Face(StationsScene.SifterPosition, 0f);
            Assert.Equal(Loc.T("Put the flour in the sifter (E)"), Hint.text);
            var size = Crosshair;

            // Quits to the menu, turns key hints off, sets crosshair size 2 and starts a new solo
            // game; the waits let each scene switch finish.
            foreach (var command in new[] { "press escape", "click PauseQuit", "wait 0.2", "click settingsButton", "click TabInterface",
                                            "click KeyHints", "click TabCamera", "type CrosshairSize 2", "click SettingsBack",
                                            "click soloButton", "wait 0.2" })
                Program.Execute(command);
            Face(StationsScene.SackPosition);
            Assert.False(Hint.isActiveAndEnabled);
            // A size setting of 2 doubles the crosshair measured in the first game.
            Assert.Equal(size * 2f, Crosshair);
        }
    }
}
