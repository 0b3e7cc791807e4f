/*
 * Builds the settings screen each time Open is called and wires every control to the saved
 * settings. Open creates a full-screen root, one tab button and one page object for each
 * SettingsPage value, and lets Build fill each page through a Rows component. Each row registers a
 * redraw action with Rows. Every edit goes through Rows.Change, which has SettingsStore apply and
 * save it and then redraws every row on every page. Rows.Page must be called before Build for each
 * page, because rows are placed on the current page at a running height.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brasatro.Core;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// The settings screen, built in code: a tab for each SettingsPage, a row for each setting the
    /// page holds, "Defaults" for the open page and "Back". Every change goes through SettingsStore,
    /// which saves it.
    /// </summary>
    public static class SettingsPanel
    {
        /// <summary>
        /// Anchors everything at the top centre, so each y offset below is measured downward from
        /// the top edge.
        /// </summary>
        static readonly Vector2 Top = new Vector2(0.5f, 1f);

        /// <summary>
        /// Each call builds a fresh panel under canvas. Back destroys it and then calls onClose.
        /// </summary>
        public static void Open(Transform canvas, Action onClose)
        {
            var root = UiFactory.Box(canvas, "SettingsPanel", UiFactory.Background, Top, Vector2.zero, Vector2.zero).gameObject;
            UiFactory.Stretch(root, canvas);
            UiFactory.LocText(root.transform, "SettingsTitle", "SETTINGS", 56, UiFactory.Green, Top, new Vector2(0, -50), new Vector2(800, 70));
            // Rows lives on the root, so its Update, which listens for keys to bind, runs only
            // while this panel exists.
            var rows = root.AddComponent<Rows>();
            var pages = new Dictionary<SettingsPage, GameObject>();
            // Captured by both Show and the Defaults handler, so Defaults resets whichever page is
            // visible when it is clicked.
            var shown = SettingsPage.Sound;
            // Shows exactly one page and hides all the others.
            void Show(SettingsPage p)
            {
                shown = p;
                foreach (var kv in pages) kv.Value.SetActive(kv.Key == p);
            }

            // Tab x is −750 + 300 × the enum's integer value: a page with value 2 sits at −150.
            // Tabs are 280 wide and 300 apart, which leaves 20 between them.
            foreach (SettingsPage p in Enum.GetValues(typeof(SettingsPage)))
            {
                var tab = UiFactory.Button(root.transform, "Tab" + p, p.ToString(), Top,
                                           new Vector2(-750 + 300 * (int)p, -130), new Vector2(280, 56));
                // The foreach variable is fresh on each pass, so each tab's lambda keeps its own
                // page.
                tab.onClick.AddListener(() => Show(p));
                var page = new GameObject("Page" + p, typeof(RectTransform));
                UiFactory.Stretch(page, root.transform);
                pages[p] = page;
                // Points Rows at the new page and restarts its row count before Build, so the
                // first row of every page sits at y = −210.
                rows.Page(page.transform);
                Build(rows, p);
            }

            var reset = UiFactory.Button(root.transform, "SettingsDefaults", "Defaults", new Vector2(0.5f, 0f), new Vector2(-160, 60), new Vector2(280, 60));
            // Goes through rows.Change, so the reset values are saved and every row shows them at
            // once.
            reset.onClick.AddListener(() => rows.Change(s => s.ResetPage(shown)));
            var back = UiFactory.Button(root.transform, "SettingsBack", "Back", new Vector2(0.5f, 0f), new Vector2(160, 60), new Vector2(280, 60));
            // Destroying the root also removes the tabs, pages and Rows, and any pending key
            // binding goes with them.
            back.onClick.AddListener(() => { UnityEngine.Object.Destroy(root); onClose(); });
            Show(SettingsPage.Sound);
            // The rows start empty; this first Refresh fills every value and label from the
            // current settings.
            rows.Refresh();
        }

        static void Build(Rows r, SettingsPage page)
        {
            // Choice steps through options in order, so a click on "Yes" gives "No" and a click on
            // "No" wraps back to "Yes".
            var yesNo = new[] { true, false };
            string YesNo(bool b) => Loc.T(b ? "Yes" : "No");
            // 0.75 shows as "75%".
            string Percent(float v) => Mathf.RoundToInt(v * 100f) + "%";
            // Uses the invariant culture so 1.5 always reads "1.50" and never "1,50".
            string Number(float v) => v.ToString("0.00", CultureInfo.InvariantCulture);
            string Degrees(float v) => Mathf.RoundToInt(v) + "°";
            switch (page)
            {
                case SettingsPage.Sound:
                    r.Slider(nameof(GameSettings.MasterVolume), "Master volume", 0f, 1f, s => s.MasterVolume, (s, v) => s.MasterVolume = v, Percent);
                    r.Slider(nameof(GameSettings.VoiceVolume), "Voice volume", 0f, 1f, s => s.VoiceVolume, (s, v) => s.VoiceVolume = v, Percent);
                    r.Slider(nameof(GameSettings.EffectsVolume), "Effects volume", 0f, 1f, s => s.EffectsVolume, (s, v) => s.EffectsVolume = v, Percent);
                    r.Slider(nameof(GameSettings.MusicVolume), "Music volume", 0f, 1f, s => s.MusicVolume, (s, v) => s.MusicVolume = v, Percent);
                    r.Slider(nameof(GameSettings.UiVolume), "Interface volume", 0f, 1f, s => s.UiVolume, (s, v) => s.UiVolume = v, Percent);
                    r.Choice(nameof(GameSettings.MuteEveryone), "Mute everyone", yesNo, s => s.MuteEveryone, (s, v) => s.MuteEveryone = v, s => YesNo(s.MuteEveryone));
                    // The list starts with an empty name, which the label shows as the system
                    // default, followed by the devices present when the panel was built.
                    r.Choice(nameof(GameSettings.MicDevice), "Microphone", new[] { "" }.Concat(Microphone.devices).ToArray(), s => s.MicDevice,
                             (s, v) => s.MicDevice = v, s => s.MicDevice.Length == 0 ? Loc.T("Default (system)") : s.MicDevice);
                    r.Choice(nameof(GameSettings.PushToTalk), "Mic mode", yesNo, s => s.PushToTalk, (s, v) => s.PushToTalk = v,
                             s => Loc.T(s.PushToTalk ? "Push to talk" : "Open mic"));
                    r.Slider(nameof(GameSettings.MicThreshold), "Open mic threshold", 0f, 1f, s => s.MicThreshold, (s, v) => s.MicThreshold = v, Percent);
                    break;
                case SettingsPage.Controls:
                    r.Slider(nameof(GameSettings.MouseSensitivity), "Mouse sensitivity", GameSettings.MinSensitivity, GameSettings.MaxSensitivity,
                             s => s.MouseSensitivity, (s, v) => s.MouseSensitivity = v, Number);
                    r.Choice(nameof(GameSettings.InvertY), "Invert mouse Y", yesNo, s => s.InvertY, (s, v) => s.InvertY = v, s => YesNo(s.InvertY));
                    r.Choice(nameof(GameSettings.PlayerFights), "Player fights (host decides)", yesNo, s => s.PlayerFights,
                             (s, v) => s.PlayerFights = v, s => YesNo(s.PlayerFights));
                    // One key row for each rebindable action, each placed on its own row below the
                    // last.
                    foreach (var action in KeyBindings.Rebindable) r.Key(action);
                    // Adds a button only, with no label, and registers no redraw.
                    r.Command("DefaultKeys", "Default keys", s => s.ResetBindings());
                    break;
                case SettingsPage.Display:
                    // (0, 0) comes first and means native resolution. A saved size that is not in
                    // this list has an index of −1, so the next click picks index 0, native.
                    var sizes = new[] { (0, 0) }.Concat(Screen.resolutions.Select(x => (x.width, x.height))).ToArray();
                    // The tuple deconstruction sets width and height together in one edit.
                    r.Choice("Resolution", "Resolution", sizes, s => (s.ResolutionWidth, s.ResolutionHeight),
                             (s, v) => (s.ResolutionWidth, s.ResolutionHeight) = v,
                             s => s.ResolutionWidth == 0 ? Loc.T("Native (screen)") : s.ResolutionWidth + " x " + s.ResolutionHeight);
                    r.Choice(nameof(GameSettings.Window), "Window mode", (WindowMode[])Enum.GetValues(typeof(WindowMode)), s => s.Window,
                             (s, v) => s.Window = v, s => GameSettings.WindowName(s.Window));
                    r.Choice(nameof(GameSettings.VSync), "Vertical sync (VSync)", yesNo, s => s.VSync, (s, v) => s.VSync = v, s => YesNo(s.VSync));
                    // Under VSync the limit does nothing, so it is shown as such and can't be changed.
                    r.Choice(nameof(GameSettings.FpsLimit), "FPS limit", GameSettings.FpsLimits, s => s.FpsLimit, (s, v) => s.FpsLimit = v,
                             s => s.FpsLimitEditable ? GameSettings.FpsName(s.FpsLimit) : Loc.T("VSync on"), s => s.FpsLimitEditable);
                    break;
                case SettingsPage.Graphics:
                    r.Choice(nameof(GameSettings.Quality), "Graphics quality", (GraphicsQuality[])Enum.GetValues(typeof(GraphicsQuality)),
                             s => s.Quality, (s, v) => s.ApplyQualityPreset(v), s => GameSettings.QualityName(s.Quality));
                    r.Slider(nameof(GameSettings.RenderScale), "Render scale", GameSettings.MinRenderScale, 1f, s => s.RenderScale,
                             (s, v) => s.RenderScale = v, Percent);
                    r.Choice(nameof(GameSettings.AntiAliasing), "Anti-aliasing", (AntiAliasing[])Enum.GetValues(typeof(AntiAliasing)),
                             s => s.AntiAliasing, (s, v) => s.AntiAliasing = v, s => GameSettings.AntiAliasingName(s.AntiAliasing));
                    r.Choice(nameof(GameSettings.Shadows), "Shadows", (ShadowLevel[])Enum.GetValues(typeof(ShadowLevel)), s => s.Shadows,
                             (s, v) => s.Shadows = v, s => GameSettings.ShadowName(s.Shadows));
                    r.Slider(nameof(GameSettings.ShadowDistance), "Shadow distance", GameSettings.MinShadowDistance, GameSettings.MaxShadowDistance,
                             s => s.ShadowDistance, (s, v) => s.ShadowDistance = v, v => Mathf.RoundToInt(v) + " m");
                    r.Choice(nameof(GameSettings.Bloom), "Bloom", yesNo, s => s.Bloom, (s, v) => s.Bloom = v, s => YesNo(s.Bloom));
                    r.Choice(nameof(GameSettings.AmbientOcclusion), "Ambient occlusion (SSAO)", yesNo, s => s.AmbientOcclusion,
                             (s, v) => s.AmbientOcclusion = v, s => YesNo(s.AmbientOcclusion));
                    r.Slider(nameof(GameSettings.Brightness), "Brightness", -1f, 1f, s => s.Brightness, (s, v) => s.Brightness = v, Number);
                    break;
                case SettingsPage.Camera:
                    r.Slider(nameof(GameSettings.FieldOfView), "Field of view", GameSettings.MinFov, GameSettings.MaxFov, s => s.FieldOfView,
                             (s, v) => s.FieldOfView = v, Degrees);
                    r.Slider(nameof(GameSettings.CameraShake), "Camera shake", 0f, 1f, s => s.CameraShake, (s, v) => s.CameraShake = v, Percent);
                    r.Slider(nameof(GameSettings.FallCamera), "Camera motion when falling", 0f, 1f, s => s.FallCamera, (s, v) => s.FallCamera = v, Percent);
                    r.Choice(nameof(GameSettings.Crosshair), "Crosshair", yesNo, s => s.Crosshair, (s, v) => s.Crosshair = v, s => YesNo(s.Crosshair));
                    r.Slider(nameof(GameSettings.CrosshairSize), "Crosshair size", GameSettings.MinCrosshair, GameSettings.MaxCrosshair,
                             s => s.CrosshairSize, (s, v) => s.CrosshairSize = v, Number);
                    break;
                case SettingsPage.Interface:
                    r.Choice(nameof(GameSettings.UiScale), "Interface size", GameSettings.UiScales, s => s.UiScale, (s, v) => s.UiScale = v,
                             s => Percent(s.UiScale));
                    r.Choice(nameof(GameSettings.KeyHints), "Key hints", yesNo, s => s.KeyHints, (s, v) => s.KeyHints = v, s => YesNo(s.KeyHints));
                    var sizeNames = new[] { "Small", "Normal", "Large", "Extra large" };
                    r.Choice(nameof(GameSettings.HintTextSize), "Key hint text size", GameSettings.TextSizes, s => s.HintTextSize,
                             (s, v) => s.HintTextSize = v,
                             s => Loc.T(s.KeyHints ? sizeNames[Array.IndexOf(GameSettings.TextSizes, s.HintTextSize)] : "hints off"), s => s.KeyHints);
                    r.Choice(nameof(GameSettings.Language), "Language", (Language[])Enum.GetValues(typeof(Language)), s => s.Language,
                             (s, v) => s.Language = v, s => Loc.Name(s.Language));
                    break;
            }
        }

        /// <summary>Builds the rows of a page, redraws them from the current settings, and listens for a key to bind.</summary>
        sealed class Rows : MonoBehaviour
        {
            /// <summary>
            /// One action per slider, choice or key row across all pages, in build order. Command
            /// rows add none.
            /// </summary>
            readonly List<Action> _redraw = new List<Action>();
            Transform _page;
            int _row;
            /// <summary>
            /// The action waiting for a key press, or null when no key is being bound.
            /// </summary>
            string _binding;

            /// <summary>
            /// Starts a new page at its top row.
            /// </summary>
            public void Page(Transform page) { _page = page; _row = 0; }

            /// <summary>
            /// Redraws all pages, not just the visible one, because a change such as VSync or
            /// Defaults can alter what other rows show.
            /// </summary>
            public void Change(Action<GameSettings> change)
            {
                SettingsStore.Edit(change);
                Refresh();
            }

            public void Refresh() { foreach (var r in _redraw) r(); }

            /// <summary>The height of the next row down the page.</summary>
            float RowY() => -210 - 52 * _row++;

            /// <summary>
            /// Adds a left-aligned label at x = −330 and returns its y, so the control goes on the
            /// same line. Rows fall 52 apart: row 0 is at −210 and row 3 at −366.
            /// </summary>
            float NextRow(string name, string key)
            {
                float y = RowY();
                UiFactory.LocText(_page, name + "Label", key, 28, UiFactory.Green, Top, new Vector2(-330, y), new Vector2(600, 48),
                                  TMPro.TextAlignmentOptions.Left);
                return y;
            }

            public void Slider(string name, string key, float min, float max, Func<GameSettings, float> get,
                               Action<GameSettings, float> set, Func<float, string> show)
            {
                float y = NextRow(name, key);
                var slider = UiFactory.Slider(_page, name, Top, new Vector2(200, y), new Vector2(400, 48), min, max);
                var value = UiFactory.Text(_page, name + "Value", "", 28, UiFactory.Green, Top, new Vector2(520, y), new Vector2(200, 48));
                // SetValueWithoutNotify keeps a redraw from firing onValueChanged, which would
                // loop back into Change and Refresh. The value text is taken from the slider
                // itself, after the slider has clamped it to min..max.
                _redraw.Add(() => { slider.SetValueWithoutNotify(get(SettingsStore.Current)); value.text = show(slider.value); });
                // Every movement of the slider edits and saves the setting.
                slider.onValueChanged.AddListener(v => Change(s => set(s, v)));
            }

            /// <summary>A button showing the value; a click takes the next of the options.</summary>
            public void Choice<T>(string name, string key, IList<T> options, Func<GameSettings, T> get, Action<GameSettings, T> set,
                                  Func<GameSettings, string> show, Func<GameSettings, bool> editable = null)
            {
                // NextRow is called inside the argument list, so the label and the button share
                // one row.
                var b = UiFactory.Button(_page, name, "", Top, new Vector2(320, NextRow(name, key)), new Vector2(500, 48));
                var label = UiFactory.Label(b);
                _redraw.Add(() =>
                {
                    label.text = show(SettingsStore.Current);
                    // When no editable function is given, the button is always clickable.
                    b.interactable = editable?.Invoke(SettingsStore.Current) ?? true;
                });
                // Picks the option after the current one and wraps around: with 3 options and
                // index 2, (2 + 1) % 3 = 0. A value not in the list gives −1 + 1 = 0, the first
                // option.
                b.onClick.AddListener(() => Change(s => set(s, options[(options.IndexOf(get(s)) + 1) % options.Count])));
            }

            public void Key(string action)
            {
                var b = UiFactory.Button(_page, "Key" + action, "", Top, new Vector2(320, NextRow("Key" + action, KeyBindings.LabelKey(action))),
                                         new Vector2(500, 48));
                var label = UiFactory.Label(b);
                // Only the action waiting for a key shows the prompt; every other key row shows
                // its saved binding.
                _redraw.Add(() => label.text = _binding == action ? Loc.T("Press a key...")
                                             : KeyBindings.DisplayName(SettingsStore.Current.Binding(action)));
                // Clicking marks this action as pending and redraws. Clicking another key row
                // moves the pending state to that action.
                b.onClick.AddListener(() => { _binding = action; Refresh(); });
            }

            public void Command(string name, string key, Action<GameSettings> change)
            {
                // Uses RowY directly, so there is no side label; key becomes the text on a centred
                // button.
                var b = UiFactory.Button(_page, name, key, Top, new Vector2(0, RowY()), new Vector2(500, 48));
                b.onClick.AddListener(() => Change(change));
            }

            void Update()
            {
                // Scans input only while an action is waiting for a key.
                if (_binding == null) return;
                // The first key or mouse button pressed that the game doesn't keep for itself.
                foreach (var c in Keyboard.current.allControls.Concat(Mouse.current.allControls).OfType<ButtonControl>())
                {
                    // Keyboard controls come before mouse ones, so a key wins when both are
                    // pressed in the same frame.
                    if (!c.wasPressedThisFrame) continue;
                    // Builds a path such as "<Keyboard>/space" from the device layout and the
                    // control name.
                    var path = "<" + c.device.layout + ">/" + c.name;
                    // A reserved input is skipped, and the scan goes on to the next pressed
                    // control.
                    if (KeyBindings.IsReserved(path)) continue;
                    // The action is copied and _binding cleared before Change, so the redraw
                    // inside Change shows the new binding and not the prompt.
                    var action = _binding;
                    _binding = null;
                    Change(s => s.SetBinding(action, path));
                    // Only the first usable press is bound; the rest of the frame's input is
                    // ignored.
                    return;
                }
            }
        }
    }
}
