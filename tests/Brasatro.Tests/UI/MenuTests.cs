using System;
using System.IO;
using Brasatro.Core;
using Brasatro.Game.UI;
using Brasatro.Host;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Brasatro.Tests.UI
{
    /// <summary>The menu, the name box and the settings screen, through the host's Menu scene and its commands.</summary>
    [Collection("Engine")]
    public sealed class MenuTests : IDisposable
    {
        readonly string _data = Directory.CreateTempSubdirectory("brasatro-ui").FullName;

        public MenuTests()
        {
            Environment.SetEnvironmentVariable("BRASATRO_DATA", _data);
            Restart();
        }

        public void Dispose() { Loc.Set(Language.English); Engine.Reset(); }

        static void Restart() { Engine.Reset(); Program.Start(); }
        static void Do(params string[] commands) { foreach (var c in commands) Program.Execute(c); }
        static bool Shown(string name) => GameObject.Find(name) != null;
        static string Text(string name) =>
            GameObject.Find(name).GetComponent<TMP_InputField>()?.text ?? GameObject.Find(name).GetComponentInChildren<TMP_Text>().text;

        [Fact]
        public void ButtonsSwitchPagesAndBackAndQuitEnds()
        {
            Assert.True(Shown("mainPage"));
            Assert.False(Shown("internetPage"));
            Do("click internetButton");
            Assert.True(Shown("codeInput"));
            Assert.False(Shown("mainPage"));
            Do("click internetBackButton", "click lanButton");
            Assert.True(Shown("ipInput"));
            Do("click lanBackButton", "click newGameButton", "click newGameBackButton");
            Assert.True(Shown("NameInput"));
            Do("click quitButton");
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void NameIsCheckedKeptAcrossARestartAndRandomIsValid()
        {
            Do("type NameInput B", "click NameOk");
            Assert.Equal("Use 2 to 16 characters.", Text("NameMessage"));
            Do("type NameInput Crusty Baker the Great", "click NameOk");
            Assert.Equal("Crusty Baker the", SettingsStore.Current.PlayerName);
            Do("type NameInput Ζήνων 小", "click NameOk");
            Assert.Equal("Some letters can't be shown. Try others.", Text("NameMessage"));
            Restart();
            Assert.Equal("Crusty Baker the", Text("NameInput"));
            Do("click NameRandom");
            Assert.True(PlayerNames.IsValid(SettingsStore.Current.PlayerName));
            Assert.Equal(SettingsStore.Current.PlayerName, Text("NameInput"));
        }

        [Fact]
        public void SettingsAreSavedResetPerPageAndTheLanguageRedrawsTheMenu()
        {
            Do("click settingsButton", "type MasterVolume 0.3", "click TabControls", "click InvertY",
               "click TabDisplay", "click Window", "click TabGraphics", "click Quality",
               "click TabCamera", "type FieldOfView 90", "click TabInterface", "click UiScale", "click SettingsBack");
            Restart();
            var s = SettingsStore.Current;
            Assert.Equal((0.3f, true, WindowMode.Windowed, GraphicsQuality.High, 90f, 1.1f),
                         (s.MasterVolume, s.InvertY, s.Window, s.Quality, s.FieldOfView, s.UiScale));
            Assert.Equal((FullScreenMode.Windowed, 2), (UnityEngine.Screen.fullScreenMode, QualitySettings.GetQualityLevel()));

            Do("click settingsButton", "click TabGraphics", "click SettingsDefaults");
            Assert.Equal((GraphicsQuality.Medium, WindowMode.Windowed), (SettingsStore.Current.Quality, SettingsStore.Current.Window));
            // VSync holds the frame rate, so the limit can't be changed until VSync is off.
            Do("click TabDisplay", "click FpsLimit");
            Assert.Equal(("VSync on", 0), (Text("FpsLimit"), SettingsStore.Current.FpsLimit));
            Do("click VSync", "click FpsLimit");
            Assert.Equal("30", Text("FpsLimit"));

            Do("click TabInterface", "click Language", "click SettingsBack");
            Assert.Equal(("Setări", "NUMELE TĂU"), (Text("settingsButton"), Text("NameTitle")));
        }

        [Fact]
        public void BindingAKeyInUseSwapsAndReservedKeysAreNotTaken()
        {
            Do("click settingsButton", "click TabControls", "click KeyThrow", "press w", "press 1", "press escape");
            Assert.Equal("Press a key...", Text("KeyThrow"));
            Do("press e");
            Assert.Equal(("E", "F"), (Text("KeyThrow"), Text("KeyInteract")));
            Assert.Equal(("<Keyboard>/e", "<Keyboard>/f"), (SettingsStore.Current.Binding("Throw"), SettingsStore.Current.Binding("Interact")));
            Do("click DefaultKeys");
            Assert.Empty(SettingsStore.Current.BindingOverrides);
        }

        [Fact]
        public void AHoveredButtonDarkensItsLabel()
        {
            var ok = GameObject.Find("NameOk");
            foreach (var h in ok.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(new PointerEventData(null));
            Program.Wait(0.5f);
            Assert.True(ok.GetComponentInChildren<TMP_Text>().color.g < 0.1f);
        }
    }
}
