using System;
using System.Collections.Generic;
using System.Linq;

namespace Brasatro.Core
{
    /// <summary>
    /// The player's choices: where the sliders stand, what the keys do, how the image
    /// looks. The portable part only - all validation happens here; a Unity script in the
    /// game writes the result into the audio mixer, the input bindings and the renderer.
    /// </summary>
    [Serializable]
    public sealed class GameSettings
    {
        public const float MinSensitivity = 0.2f;
        public const float MaxSensitivity = 3f;
        public const float MinFov = 60f;
        public const float MaxFov = 100f;
        public const float MinRenderScale = 0.5f;
        public const float MinShadowDistance = 10f;
        public const float MaxShadowDistance = 100f;
        public const float MinCrosshair = 0.5f;
        public const float MaxCrosshair = 3f;

        // Sound. Volumes are 0..1 multipliers.
        public float MasterVolume = 0.8f;
        public float VoiceVolume = 1f;
        public float EffectsVolume = 0.8f;
        public float MusicVolume = 0.7f;
        public float UiVolume = 0.8f;
        public bool MuteEveryone;

        // Voice chat. The input device and push to talk are off by default.
        public string MicDevice = "";
        public bool PushToTalk;
        /// <summary>
        /// The level the mic has to reach to count as speech, 0..1: below it the
        /// player isn't being sent.
        /// </summary>
        public float MicThreshold = 0.43f;

        // Controls.
        public float MouseSensitivity = 1f;
        public bool InvertY;
        /// <summary>Whether other players can fight with you.</summary>
        public bool PlayerFights = true;
        /// <summary>
        /// Keys the player has changed, as "Action=Path" (Unity's binding syntax, eg
        /// "Interact=&lt;Gamepad&gt;/buttonNorth"). Only the overrides are saved: anything
        /// left out plays its default.
        /// </summary>
        public List<string> BindingOverrides = new List<string>();

        // Display. 0,0 means the screen's own resolution.
        public int ResolutionWidth, ResolutionHeight;
        public WindowMode Window = WindowMode.Borderless;
        public bool VSync = true;
        /// <summary>How many frames a second the game is drawn at, when VSync isn't holding it to the screen's pace. 0 is no cap.</summary>
        public int FpsLimit;

        /// <summary>The frame-rate choices the menu lists; 0 is no cap.</summary>
        public static readonly int[] FpsLimits = { 30, 60, 120, 144, 0 };

        // Graphics.
        public GraphicsQuality Quality = GraphicsQuality.Medium;
        /// <summary>0.5 (half resolution, for the weakest machines) ..1.</summary>
        public float RenderScale = 1f;
        public AntiAliasing AntiAliasing = AntiAliasing.Fxaa;
        public ShadowLevel Shadows = ShadowLevel.Low;
        public float ShadowDistance = 35f;
        public bool Bloom = true;
        public bool AmbientOcclusion = true;
        /// <summary>-1..1, lifts or lowers the picture. 0 is the authored image.</summary>
        public float Brightness;

        // Camera.
        /// <summary>Field of view in degrees, 60..100. 75 is the in-game default.</summary>
        public float FieldOfView = 75f;
        /// <summary>0..1. How much the view jolts on a hit and a fall, as a level rather than on or off.</summary>
        public float CameraShake = 1f;
        /// <summary>0..1. The jolt on a fall. 0 is a still camera through a fall.</summary>
        public float FallCamera = 1f;

        // Interface.
        public bool Crosshair = true;
        /// <summary>0.5..3, the crosshair's size.</summary>
        public float CrosshairSize = 1f;
        /// <summary>The HUD's size, snapped to one of the UiScales.</summary>
        public float UiScale = 1f;
        /// <summary>The size of the key hint text, snapped to one of the TextSizes.</summary>
        public float HintTextSize = 1f;
        /// <summary>Whether prompts show the key each control is bound to.</summary>
        public bool KeyHints = true;

        // Player.
        public Language Language;
        public string PlayerName = "";

        /// <summary>Sizes the hint text plays at.</summary>
        public static readonly float[] TextSizes = { 0.8f, 1f, 1.25f, 1.5f };

        /// <summary>The HUD sizes the menu offers, 80% to 120%.</summary>
        public static readonly float[] UiScales = { 0.8f, 0.9f, 1.0f, 1.1f, 1.2f };

        /// <summary>Clamp every value into range, eg after loading a hand-edited or corrupt file.</summary>
        public void Clamp()
        {
            MasterVolume = Clamp01(MasterVolume);
            VoiceVolume = Clamp01(VoiceVolume);
            EffectsVolume = Clamp01(EffectsVolume);
            MusicVolume = Clamp01(MusicVolume);
            UiVolume = Clamp01(UiVolume);
            MicThreshold = Clamp01(MicThreshold);
            if (MicDevice == null) MicDevice = "";
            MouseSensitivity = Clamp(MouseSensitivity, MinSensitivity, MaxSensitivity);
            FieldOfView = Clamp(FieldOfView, MinFov, MaxFov);
            Quality = ClampEnum(Quality);
            Window = ClampEnum(Window);
            AntiAliasing = ClampEnum(AntiAliasing);
            Shadows = ClampEnum(Shadows);
            Language = ClampEnum(Language);
            // A width or height of zero or less resets both together, so a half-set resolution
            // never reaches the renderer.
            if (ResolutionWidth <= 0 || ResolutionHeight <= 0) ResolutionWidth = ResolutionHeight = 0;
            // Only the listed limits survive; eg a saved 75 becomes 0, no cap.
            if (Array.IndexOf(FpsLimits, FpsLimit) < 0) FpsLimit = 0;
            RenderScale = Clamp(RenderScale, MinRenderScale, 1f);
            ShadowDistance = Clamp(ShadowDistance, MinShadowDistance, MaxShadowDistance);
            Brightness = Clamp(Brightness, -1f, 1f);
            CameraShake = Clamp01(CameraShake);
            FallCamera = Clamp01(FallCamera);
            CrosshairSize = Clamp(CrosshairSize, MinCrosshair, MaxCrosshair);
            // Snaps to the nearest offered size; eg 1.04 becomes 1.0 and 1.16 becomes 1.2.
            UiScale = Nearest(UiScales, UiScale);
            HintTextSize = Nearest(TextSizes, HintTextSize);
            if (BindingOverrides == null) BindingOverrides = new List<string>();
            // Runs last among the fixes, after every null check above.
            PlayerName = PlayerNames.Clean(PlayerName);
        }

        static float Clamp01(float v) => Clamp(v, 0f, 1f);

        /// <summary>A NaN falls back to the minimum.</summary>
        static float Clamp(float v, float min, float max) =>
            float.IsNaN(v) ? min : Math.Min(max, Math.Max(min, v));

        /// <summary>
        /// Out-of-range enum values from a file are pushed to the first or last member by index, so
        /// this assumes each enum's values run 0, 1, 2... without gaps.
        /// </summary>
        static T ClampEnum<T>(T value) where T : struct, Enum
        {
            int v = Convert.ToInt32(value);
            int last = Enum.GetValues(typeof(T)).Length - 1;
            return (T)Enum.ToObject(typeof(T), Math.Min(last, Math.Max(0, v)));
        }

        /// <summary>
        /// Ties keep the earlier option, since only a strictly closer one replaces it; a NaN input
        /// keeps options[0].
        /// </summary>
        static float Nearest(float[] options, float v)
        {
            float best = options[0];
            foreach (var o in options)
                if (Math.Abs(o - v) < Math.Abs(best - v)) best = o;
            return best;
        }

        /// <summary>The value for the engine's target frame rate: -1 leaves the rate to the platform.</summary>
        public int TargetFrameRate => !VSync && FpsLimit > 0 ? FpsLimit : -1;

        /// <summary>
        /// VSync holds the game to the screen's own refresh rate and a frame limit on top
        /// of it does nothing, so the Display menu leaves it out until VSync is off.
        /// </summary>
        public bool FpsLimitEditable => !VSync;

        /// <summary>
        /// Voice has no case here, so it gets the effects volume from this method.
        /// </summary>
        public float VolumeFor(SoundBus bus) => bus switch
        {
            SoundBus.Ui => UiVolume,
            SoundBus.Music => MusicVolume,
            _ => EffectsVolume,
        };

        /// <summary>A preset sets every graphics value to the level it names.</summary>
        public void ApplyQualityPreset(GraphicsQuality q)
        {
            // Quality is set before the switch, so any value not Low or High still records itself
            // while getting the Medium values.
            Quality = q;
            switch (q)
            {
                case GraphicsQuality.Low:
                    RenderScale = 0.75f;
                    AntiAliasing = AntiAliasing.Off;
                    Shadows = ShadowLevel.Low;
                    ShadowDistance = 20f;
                    Bloom = false;
                    AmbientOcclusion = false;
                    break;
                case GraphicsQuality.High:
                    RenderScale = 1f;
                    AntiAliasing = AntiAliasing.Msaa;
                    Shadows = ShadowLevel.High;
                    ShadowDistance = 60f;
                    Bloom = true;
                    AmbientOcclusion = true;
                    break;
                default:
                    RenderScale = 1f;
                    AntiAliasing = AntiAliasing.Fxaa;
                    Shadows = ShadowLevel.Low;
                    ShadowDistance = 35f;
                    Bloom = true;
                    AmbientOcclusion = true;
                    break;
            }
        }

        /// <summary>Put one menu page back to the game's own defaults, leaving the other pages alone.</summary>
        public void ResetPage(SettingsPage page)
        {
            // A fresh instance holds the field initialisers, so the defaults live in one place.
            var d = new GameSettings();
            switch (page)
            {
                case SettingsPage.Sound:
                    MasterVolume = d.MasterVolume;
                    VoiceVolume = d.VoiceVolume;
                    EffectsVolume = d.EffectsVolume;
                    MusicVolume = d.MusicVolume;
                    UiVolume = d.UiVolume;
                    MuteEveryone = d.MuteEveryone;
                    MicDevice = d.MicDevice;
                    PushToTalk = d.PushToTalk;
                    MicThreshold = d.MicThreshold;
                    break;
                case SettingsPage.Controls:
                    MouseSensitivity = d.MouseSensitivity;
                    InvertY = d.InvertY;
                    PlayerFights = d.PlayerFights;
                    ResetBindings();
                    break;
                case SettingsPage.Display:
                    ResolutionWidth = d.ResolutionWidth;
                    ResolutionHeight = d.ResolutionHeight;
                    Window = d.Window;
                    VSync = d.VSync;
                    FpsLimit = d.FpsLimit;
                    break;
                case SettingsPage.Graphics:
                    // Graphics resets through the preset, so RenderScale, shadows and the rest
                    // follow Medium rather than each field's initialiser.
                    ApplyQualityPreset(d.Quality);
                    Brightness = d.Brightness;
                    break;
                case SettingsPage.Camera:
                    FieldOfView = d.FieldOfView;
                    CameraShake = d.CameraShake;
                    FallCamera = d.FallCamera;
                    Crosshair = d.Crosshair;
                    CrosshairSize = d.CrosshairSize;
                    break;
                case SettingsPage.Interface:
                    UiScale = d.UiScale;
                    KeyHints = d.KeyHints;
                    HintTextSize = d.HintTextSize;
                    break;
            }
        }

        /// <summary>Copy of the settings, for a menu to edit before applying.</summary>
        public GameSettings Clone()
        {
            // MemberwiseClone shares the list, so it gets its own copy here; without that, menu
            // edits to bindings would leak into the live settings before applying.
            var c = (GameSettings)MemberwiseClone();
            c.BindingOverrides = new List<string>(BindingOverrides ?? new List<string>());
            return c;
        }

        public static string QualityName(GraphicsQuality q) => Loc.T(
            q == GraphicsQuality.High ? "High" : q == GraphicsQuality.Low ? "Low" : "Medium");

        public static string WindowName(WindowMode m) => Loc.T(
            m == WindowMode.Windowed ? "Windowed" : m == WindowMode.Fullscreen ? "Fullscreen" : "Borderless");

        public static string AntiAliasingName(AntiAliasing a) => a switch
        {
            AntiAliasing.Smaa => "SMAA",
            AntiAliasing.Fxaa => "FXAA",
            AntiAliasing.Off => Loc.T("Off"),
            _ => "MSAA 4x",
        };

        public static string ShadowName(ShadowLevel q) => Loc.T(
            q == ShadowLevel.Low ? "shadows|Low" : q == ShadowLevel.Off ? "shadows|Off" : "shadows|High");

        public static string FpsName(int limit) => limit > 0 ? limit.ToString() : Loc.T("Unlimited");

        /// <summary>Two actions share a key? Swap, so nothing stops working: if the new
        /// key was used somewhere else, that action takes this one's old key.</summary>
        public void SetBinding(string action, string path)
        {
            // Read before any store, since storing the other action could change what this lookup
            // returns.
            var previous = Binding(action);
            foreach (var other in KeyBindings.Rebindable)
                if (other != action && Binding(other) == path) Store(other, previous);
            Store(action, path);
        }

        /// <summary>A control's binding with the player's overrides on top.</summary>
        public string Binding(string action)
        {
            // The "=" in the prefix keeps "Crouch" from matching "CrouchAlt=...".
            var prefix = action + "=";
            foreach (var b in BindingOverrides)
                if (b.StartsWith(prefix)) return b.Substring(prefix.Length);
            return KeyBindings.Default(action);
        }

        /// <summary>Back to every key's own default.</summary>
        public void ResetBindings() => BindingOverrides.Clear();

        void Store(string action, string path)
        {
            // At most one override per action; a path equal to the default is not stored, so the
            // list only ever holds real changes.
            BindingOverrides.RemoveAll(o => o.StartsWith(action + "="));
            if (path != KeyBindings.Default(action)) BindingOverrides.Add(action + "=" + path);
        }
    }

    /// <summary>Which bus a sound effect plays on.</summary>
    public static class SoundBuses
    {
        /// <summary>The bus an effect plays on. Default is the effects bus.</summary>
        public static SoundBus Of(SfxId id) => id switch
        {
            SfxId.Click or SfxId.Boot98 or SfxId.BootXP or SfxId.Boot7 or SfxId.Boot11
                or SfxId.ErrorBeep => SoundBus.Ui,
            // The win and the loss play on the music bus.
            SfxId.Win or SfxId.Lose => SoundBus.Music,
            _ => SoundBus.Effects,
        };
    }

    /// <summary>The rebindable controls, their default keys and their names in the menu.</summary>
    public static class KeyBindings
    {
        // Actions: the names the game reads keys through.
        public const string Interact = "Interact";
        public const string Throw = "Throw";
        public const string Push = "Push";
        public const string Place = "Place";
        public const string Jump = "Jump";
        public const string Sprint = "Sprint";
        public const string Mute = "Mute";
        public const string Slap = "Slap";
        public const string MoveStation = "MoveStation";
        /// <summary>Crouch is hold-to-crouch; either of its two keys crouches.</summary>
        public const string Crouch = "Crouch";
        public const string CrouchAlt = "CrouchAlt";

        /// <summary>The keys a control plays out of the box, as the input system writes a path.</summary>
        public static string Default(string action) => action switch
        {
            Interact => "<Keyboard>/e",
            Throw => "<Keyboard>/f",
            Push => "<Mouse>/rightButton",
            Place => "<Keyboard>/q",
            Jump => "<Keyboard>/space",
            Sprint => "<Keyboard>/leftShift",
            Mute => "<Keyboard>/v",
            Slap => "<Mouse>/leftButton",
            MoveStation => "<Keyboard>/g",
            Crouch => "<Keyboard>/c",
            CrouchAlt => "<Keyboard>/leftCtrl",
            _ => "",
        };

        public static string Label(string action) => Loc.T(LabelKey(action));

        /// <summary>The menu's own name for a control, untranslated: its word-table key.</summary>
        public static string LabelKey(string action) => action switch
        {
            Interact => "Grab / use",
            Throw => Throw,
            Push => "Shove",
            Place => "Put on table / shelf",
            Jump => Jump,
            Sprint => Sprint,
            Mute => "Microphone (mute / push to talk)",
            Slap => "Slap / punch (hold)",
            MoveStation => "Move machine (hold)",
            Crouch => "Crouch (hold)",
            CrouchAlt => "Crouch, second key (hold)",
            _ => action,
        };

        /// <summary>Keys the game reads that aren't up for rebinding: movement, the number keys and Escape.</summary>
        static readonly string[] Reserved =
        {
            "<Keyboard>/w", "<Keyboard>/a", "<Keyboard>/s", "<Keyboard>/d",
            "<Keyboard>/1", "<Keyboard>/2", "<Keyboard>/3", "<Keyboard>/escape",
        };

        /// <summary>Every control in the order the menu lists them.</summary>
        public static readonly string[] Rebindable =
        {
            Interact, Throw, Push, Place, Slap, MoveStation, Jump, Sprint, Crouch, CrouchAlt, Mute,
        };

        public static bool IsReserved(string path) => Array.IndexOf(Reserved, path) >= 0;

        /// <summary>A key's name for the settings screen, eg "Space", "Left Shift", "Left click".</summary>
        public static string DisplayName(string path)
        {
            switch (path)
            {
                case "<Mouse>/leftButton": return Loc.T("Left click");
                case "<Mouse>/rightButton": return Loc.T("Right click");
                case "<Mouse>/middleButton": return Loc.T("Middle click");
            }
            // A path with no slash is used whole.
            int cut = path.LastIndexOf('/');
            string key = cut < 0 ? path : path.Substring(cut + 1);
            // left/right take the key's side; "Left Shift", not "Leftshift".
            foreach (var side in new[] { ("left", "Left {0}"), ("right", "Right {0}") })
            {
                // The length check keeps a bare "left" or "right" key from turning into an empty
                // name.
                if (key.StartsWith(side.Item1) && key.Length > side.Item1.Length)
                    return Loc.F(side.Item2, Capitalize(key.Substring(side.Item1.Length)));
            }
            // Single characters are upper-cased whole; eg "<Keyboard>/e" shows as "E" and
            // "leftShift" as "Left Shift".
            return key.Length == 1 ? key.ToUpperInvariant() : Capitalize(key);
        }

        static string Capitalize(string s) => s.Length == 0 ? s
            : char.ToUpperInvariant(s[0]) + s.Substring(1);
    }

    /// <summary>
    /// Build versions stamped from a date, and their comparison. A version that
    /// doesn't parse is never newer.
    /// </summary>
    public static class GameVersion
    {
        /// <summary>year.MMdd.HHmm (eg. 2026.712.1659).</summary>
        public static string For(System.DateTime t) => string.Format(
            "{0}.{1}.{2}", t.Year, t.Month * 100 + t.Day, t.Hour * 100 + t.Minute);

        public static bool IsNewer(string remote, string local)
        {
            // Both must parse; a bad local version also makes the result false.
            return Version.TryParse(remote, out var r)
                && Version.TryParse(local, out var l)
                && r > l;
        }
    }
}
