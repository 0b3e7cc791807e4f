/*
 * Drives the pause menu through the game's own input: each test starts a solo game with
 * Solo.Start, sends key presses and clicks with Program.Execute, then checks the menu,
 * Time.timeScale and the cursor, and Dispose ends the game afterwards. The first test pauses,
 * resumes and quits a solo game; the second shows that the pause keeps the terminal screens shut,
 * and that in a hosted game it leaves time running.
 */
using Brasatro.Game.Net;
using Brasatro.Game.Stations;
using Brasatro.Game.UI;
using Brasatro.Tests.Player;
using Brasatro.Host;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.Office
{
    /// <summary>The pause menu, through the host's Bakery scene.</summary>
    [Collection("Engine")]
    public sealed class PauseTests : System.IDisposable
    {
        public void Dispose() => Solo.End();

        /// <summary>
        /// True when an object with exactly this name is in the scene; GameObject.Find returns only
        /// active objects, so a hidden button counts as not shown.
        /// </summary>
        static bool Shown(string name) => GameObject.Find(name) != null;

        [Fact]
        public void EscapeFreezesASoloGameAndResumesAndQuitToMenuLeaves()
        {
            Solo.Start();
            Program.Execute("press escape");
            Assert.True(PauseMenu.IsOpen);
            Assert.True(Shown("PauseResume"));
            // A timeScale of 0 means Time.time must not move across the half-second wait.
            Assert.Equal(0f, Time.timeScale);
            float t = Time.time;
            Program.Wait(0.5f);
            Assert.Equal(t, Time.time);

            Program.Execute("press escape");
            Assert.False(PauseMenu.IsOpen);
            Assert.Equal(1f, Time.timeScale);
            // Resuming gives the cursor back to the game.
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            // The Resume button closes the menu the same way a second Escape does.
            Program.Execute("press escape");
            Program.Execute("click PauseResume");
            Assert.False(PauseMenu.IsOpen);
            Program.Execute("press escape");
            Program.Execute("click PauseQuit");
            // After the wait, the menu's solo button is back and the network manager has stopped
            // listening.
            Program.Wait(0.2f);
            Assert.True(Shown("soloButton"));
            Assert.False(NetworkManager.Singleton.IsListening);
            // Quitting from the pause also puts time back to normal speed.
            Assert.Equal(1f, Time.timeScale);
            Assert.False(PauseMenu.IsOpen);
        }

        [Fact]
        public void WithOthersTheGameKeepsGoingAndNoOtherScreenOpensOverThePause()
        {
            Solo.Start();
            Program.Execute("press escape");
            // Paused, the terminals' screens stay shut.
            RecipeScreen.Open();
            UpgradeScreen.Open(UpgradeTerminal.Instance);
            // Both Open calls are ignored while the pause menu is up.
            Assert.False(RecipeScreen.IsOpen || UpgradeScreen.IsOpen);
            Program.Execute("click PauseQuit");
            Program.Wait(0.2f);

            // A hosted session instead of solo: here the pause only shows the notice line and time
            // goes on.
            GameSession.HostLocal(0);
            Program.Wait(0.3f);
            Program.Execute("press escape");
            Assert.True(PauseMenu.IsOpen);
            Assert.Equal("The game keeps going: the other bakers are still at it.", GameObject.Find("PauseLine").GetComponent<TMPro.TMP_Text>().text);
            float t = Time.time;
            Program.Wait(0.5f);
            // At least 0.4 s of the 0.5 s wait must pass.
            Assert.True(Time.time > t + 0.4f);
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
