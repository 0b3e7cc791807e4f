using Brasatro.Core;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// Writes the display and graphics settings to the engine: quality level, resolution and
    /// window mode, render scale, anti-aliasing and shadows, and the effects of the global volumes.
    /// </summary>
    public static class GraphicsApply
    {
        static bool _hooked;

        public static void Apply(GameSettings s)
        {
            // The first call comes before any scene exists, so every loaded scene gets the values
            // again for its own cameras and volumes.
            if (!_hooked) { _hooked = true; SceneManager.sceneLoaded += (_, _) => Apply(SettingsStore.Current); }
            QualitySettings.SetQualityLevel((int)s.Quality, true);
            // 0 x 0 is the screen's own resolution.
            var native = Screen.currentResolution;
            Screen.SetResolution(s.ResolutionWidth > 0 ? s.ResolutionWidth : native.width,
                                 s.ResolutionHeight > 0 ? s.ResolutionHeight : native.height,
                                 s.Window == WindowMode.Fullscreen ? FullScreenMode.ExclusiveFullScreen
                                 : s.Window == WindowMode.Windowed ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow);
            ScalableBufferManager.ResizeBuffers(s.RenderScale, s.RenderScale);
            // MSAA is the engine's; FXAA and SMAA are each camera's post pass.
            QualitySettings.antiAliasing = s.AntiAliasing == AntiAliasing.Msaa ? 4 : 0;
            foreach (var cam in Object.FindObjectsByType<UniversalAdditionalCameraData>(FindObjectsSortMode.None))
                cam.antialiasing = s.AntiAliasing == AntiAliasing.Fxaa ? AntialiasingMode.FastApproximateAntialiasing
                    : s.AntiAliasing == AntiAliasing.Smaa ? AntialiasingMode.SubpixelMorphologicalAntiAliasing
                    : AntialiasingMode.None;
            QualitySettings.shadows = s.Shadows == ShadowLevel.Off ? ShadowQuality.Disable
                : s.Shadows == ShadowLevel.Low ? ShadowQuality.HardOnly : ShadowQuality.All;
            QualitySettings.shadowDistance = s.ShadowDistance;
            foreach (var v in Object.FindObjectsByType<Volume>(FindObjectsSortMode.None))
            {
                if (!v.isGlobal || v.profile == null) continue;
                if (v.profile.TryGet(out Bloom bloom)) bloom.active = s.Bloom;
                if (v.profile.TryGet(out ScreenSpaceAmbientOcclusion ao)) ao.active = s.AmbientOcclusion;
                // Brightness -1..1 is up to one stop of exposure either way.
                if (v.profile.TryGet(out ColorAdjustments color)) color.postExposure.Override(s.Brightness);
            }
        }
    }
}
