/*
 * Checks GameSettings: Clamp repairing hand-edited values, the frame-rate target with and without
 * vsync, rebinding keys with a swap on conflict, clones with their own bindings, and resetting one
 * settings page at a time.
 */
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

public class GameSettingsTests
{
    [Fact]
    public void Clamp_repairs_a_hand_edited_file()
    {
        var s = new GameSettings
        {
            MasterVolume = 1.7f, VoiceVolume = float.NaN, FieldOfView = 10f,
            Quality = (GraphicsQuality)7, Window = (WindowMode)(-2), Language = (Language)5,
            ResolutionWidth = 1920, ResolutionHeight = 0, FpsLimit = 75,
            UiScale = 1.16f, HintTextSize = float.NaN,
            MicDevice = null, BindingOverrides = null, PlayerName = "  <Ana>\t  Maria  ",
        };
        // Volume 1.7 becomes 1 and NaN becomes 0; a too-small FOV becomes MinFov; bad enum values
        // fall back to High, Fullscreen and Romanian. A height of 0 clears the width too, an FPS
        // limit of 75 becomes 0, UiScale 1.16 becomes 1.2, and a NaN text size becomes 0.8. Null
        // text and bindings become empty, and the player name loses its angle brackets and extra
        // whitespace.
        s.Clamp();
        Assert.Equal(1f, s.MasterVolume);
        Assert.Equal(0f, s.VoiceVolume);
        Assert.Equal(GameSettings.MinFov, s.FieldOfView);
        Assert.Equal(GraphicsQuality.High, s.Quality);
        Assert.Equal(WindowMode.Fullscreen, s.Window);
        Assert.Equal(Language.Romanian, s.Language);
        Assert.Equal(0, s.ResolutionWidth);
        Assert.Equal(0, s.FpsLimit);
        Assert.Equal(1.2f, s.UiScale);
        Assert.Equal(0.8f, s.HintTextSize);
        Assert.Equal("", s.MicDevice);
        Assert.Empty(s.BindingOverrides);
        Assert.Equal("Ana Maria", s.PlayerName);
    }

    [Theory]
    [InlineData(true, 60, -1)]
    [InlineData(false, 60, 60)]
    [InlineData(false, 0, -1)]
    public void Frame_cap_applies_only_without_vsync(bool vsync, int limit, int target)
    {
        // Vsync gives -1 whatever the limit, and so does a limit of 0; otherwise the limit is
        // used.
        Assert.Equal(target, new GameSettings { VSync = vsync, FpsLimit = limit }.TargetFrameRate);
    }

    [Fact]
    public void Taking_a_used_key_swaps_it_with_the_other_action()
    {
        var s = new GameSettings();
        // E is Interact's default key, so giving it to Jump moves Jump's space key to Interact,
        // and both changes are stored as overrides.
        s.SetBinding(KeyBindings.Jump, "<Keyboard>/e");
        Assert.Equal("<Keyboard>/e", s.Binding(KeyBindings.Jump));
        Assert.Equal("<Keyboard>/space", s.Binding(KeyBindings.Interact));
        Assert.Equal(2, s.BindingOverrides.Count);

        // Swapping back returns both to their defaults, and the override list empties, so only
        // changed bindings are stored.
        s.SetBinding(KeyBindings.Jump, "<Keyboard>/space");
        Assert.Equal("<Keyboard>/space", s.Binding(KeyBindings.Jump));
        Assert.Equal("<Keyboard>/e", s.Binding(KeyBindings.Interact));
        Assert.Empty(s.BindingOverrides);
    }

    [Fact]
    public void Binding_lookup_does_not_confuse_crouch_with_its_second_key()
    {
        var s = new GameSettings();
        // The CrouchAlt override must not be returned when Crouch is looked up.
        s.SetBinding(KeyBindings.CrouchAlt, "<Keyboard>/z");
        Assert.Equal(KeyBindings.Default(KeyBindings.Crouch), s.Binding(KeyBindings.Crouch));
        Assert.Equal("<Keyboard>/z", s.Binding(KeyBindings.CrouchAlt));
    }

    [Fact]
    public void Clone_has_its_own_bindings()
    {
        var s = new GameSettings();
        var c = s.Clone();
        // Rebinding the clone leaves the original's key and its empty override list untouched.
        c.SetBinding(KeyBindings.Throw, "<Keyboard>/t");
        Assert.Equal("<Keyboard>/f", s.Binding(KeyBindings.Throw));
        Assert.Empty(s.BindingOverrides);
    }

    [Fact]
    public void ResetPage_restores_only_that_page()
    {
        var s = new GameSettings { MasterVolume = 0.1f, FieldOfView = 90f, Brightness = 0.5f };
        s.ApplyQualityPreset(GraphicsQuality.Low);
        s.SetBinding(KeyBindings.Throw, "<Keyboard>/t");

        // Resetting Graphics restores quality Medium, shadow distance 35 and brightness 0, while
        // FOV 90 and the Throw binding stay; resetting Controls clears the overrides and keeps the
        // volume.
        s.ResetPage(SettingsPage.Graphics);
        Assert.Equal(GraphicsQuality.Medium, s.Quality);
        Assert.Equal(35f, s.ShadowDistance);
        Assert.Equal(0f, s.Brightness);
        Assert.Equal(90f, s.FieldOfView);
        Assert.Equal("<Keyboard>/t", s.Binding(KeyBindings.Throw));

        s.ResetPage(SettingsPage.Controls);
        Assert.Empty(s.BindingOverrides);
        Assert.Equal(0.1f, s.MasterVolume);
    }
}
