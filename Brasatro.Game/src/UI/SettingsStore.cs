using System;
using Brasatro.Core;
using UnityEngine;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// Holds the current player settings: persisted locally with PlayerPrefs
    /// as JsonUtility JSON, exposed as a Brasatro.Core.GameSettings object for
    /// the menu UI, with change event.
    /// Applies audio, graphics settings and language in engine.
    /// </summary>
    public static class SettingsStore
    {
        const string Key = "brasatro.setari";

        /// <summary>
        /// Starts as defaults so readers before Load see a valid object; Set always replaces it
        /// with a clamped copy, never the caller's instance.
        /// </summary>
        public static GameSettings Current { get; private set; } = new GameSettings();

        /// <summary>Triggered when the settings change.</summary>
        public static event Action Changed;

        /// <summary>
        /// Runs before the first scene loads, so menus and HUD read stored values from their first
        /// frame.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Load()
        {
            var s = new GameSettings();
            var json = PlayerPrefs.GetString(Key, "");
            // An empty string means nothing was stored; the defaults are then applied without
            // writing them back.
            if (json.Length > 0)
            {
                try { JsonUtility.FromJsonOverwrite(json, s); }
                catch (Exception e) { Debug.LogWarning("Setarile salvate nu se pot citi, revin la cele de baza: " + e.Message); s = new GameSettings(); }
            }
            Set(s, save: false);
        }

        /// <summary>Applies from outside the menu, e.g. when the host sends their rules.</summary>
        public static void Set(GameSettings settings, bool save = true)
        {
            // Copies before clamping so the caller's object is never modified and later edits to
            // it cannot reach Current.
            var s = settings.Clone();
            s.Clamp();
            Current = s;
            // Language is set before Changed fires, so listeners already read text in the new
            // language.
            Loc.Set(s.Language);
            if (save) { PlayerPrefs.SetString(Key, JsonUtility.ToJson(s)); PlayerPrefs.Save(); }
            ApplyEngine(s);
            Changed?.Invoke();
        }

        public static void Edit(Action<GameSettings> change, bool save = true)
        {
            // Edits a copy; Current only changes through Set, after clamping.
            var s = Current.Clone();
            change(s);
            Set(s, save);
        }

        /// <summary>Saves and applies the current values.</summary>
        public static void Save() => Set(Current, save: true);

        static void ApplyEngine(GameSettings s)
        {
            AudioListener.volume = s.MasterVolume;
            QualitySettings.vSyncCount = s.VSync ? 1 : 0;
            Application.targetFrameRate = s.TargetFrameRate;
            // Only in play mode; the other engine values above are applied in every case.
            if (Application.isPlaying) GraphicsApply.Apply(s);
        }
    }
}
