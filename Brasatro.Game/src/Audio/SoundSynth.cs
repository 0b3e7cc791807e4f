using System;
using Brasatro.Core;

namespace Brasatro.Game.Audio
{
    /// <summary>
    /// Makes every sound of the game from numbers: mono 44100 Hz samples, a tone gliding from one
    /// pitch to another mixed with noise, under a decaying envelope. Loops last one second with
    /// whole-hertz tones, so they repeat without a seam.
    /// </summary>
    public static class SoundSynth
    {
        const int Rate = 44100;
        const float Tau = (float)(Math.PI * 2);

        /// <summary>Length (s), start and end pitch (Hz), noise share 0..1, decay time (s).</summary>
        static (float len, float f0, float f1, float noise, float decay) Recipe(SfxId id) => id switch
        {
            SfxId.Step => (0.12f, 90f, 60f, 0.8f, 0.03f),
            SfxId.Pickup => (0.12f, 500f, 900f, 0f, 0.08f),
            SfxId.Throw or SfxId.Whoosh => (0.3f, 300f, 150f, 0.9f, 0.15f),
            SfxId.Thud or SfxId.Punch => (0.2f, 110f, 50f, 0.5f, 0.06f),
            SfxId.Push or SfxId.Slap => (0.15f, 200f, 120f, 0.7f, 0.04f),
            SfxId.Ding or SfxId.OvenDone => (0.8f, 1320f, 1320f, 0f, 0.3f),
            SfxId.Burnt or SfxId.ErrorBeep => (0.4f, 220f, 200f, 0.1f, 0.3f),
            SfxId.Win => (1.2f, 440f, 880f, 0f, 0.8f),
            SfxId.Lose => (1.2f, 440f, 180f, 0f, 0.8f),
            SfxId.Splash or SfxId.Water => (0.5f, 400f, 200f, 1f, 0.2f),
            SfxId.KneadDone => (0.3f, 660f, 990f, 0f, 0.15f),
            SfxId.Click => (0.05f, 1800f, 1200f, 0.2f, 0.01f),
            SfxId.FlourPuff => (0.4f, 0f, 0f, 1f, 0.12f),
            SfxId.Boot98 or SfxId.BootXP or SfxId.Boot7 or SfxId.Boot11 => (1.5f, 330f + 110f * (id - SfxId.Boot98), 660f, 0f, 1f),
            SfxId.Fart => (0.6f, 90f, 70f, 0.3f, 0.4f),
            _ => (0.2f, 440f, 440f, 0f, 0.1f),
        };

        public static float[] Make(SfxId id)
        {
            var (len, f0, f1, noise, decay) = Recipe(id);
            var s = new float[(int)(len * Rate)];
            var rng = new Random((int)id);
            float ph = 0f;
            for (int i = 0; i < s.Length; i++)
            {
                float t = i / (float)Rate;
                ph += Tau * (f0 + (f1 - f0) * t / len) / Rate;
                float v = (1f - noise) * (float)Math.Sin(ph) + noise * (float)(rng.NextDouble() * 2 - 1);
                // A 5 ms attack, then the decay; the last 5 ms fade to zero so nothing clicks.
                float env = Math.Min(1f, t / 0.005f) * (float)Math.Exp(-t / decay) * Math.Min(1f, (len - t) / 0.005f);
                s[i] = 0.8f * v * env;
            }
            return s;
        }

        public static float[] MakeLoop(SfxLoopId id)
        {
            // Pitch (whole hertz) and noise share.
            var (f, noise) = id switch
            {
                SfxLoopId.OvenHum => (60f, 0.1f),
                SfxLoopId.Fire => (40f, 0.8f),
                SfxLoopId.WaterJet => (0f, 1f),
                _ => (30f, 0.5f),
            };
            var s = new float[Rate];
            var rng = new Random((int)id + 100);
            for (int i = 0; i < s.Length; i++)
                s[i] = 0.5f * ((1f - noise) * (float)Math.Sin(Tau * f * i / Rate) + noise * (float)(rng.NextDouble() * 2 - 1));
            return s;
        }
    }
}
