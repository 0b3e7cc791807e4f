/*
 * Builds three mono sound buffers at 44100 samples per second. Gurgle sums random short bursts
 * that rise in pitch, Siren alternates two tones, and Clunk is a falling, quickly decaying tone.
 * Each result goes through Finish, which scales the loudest sample to a target peak and fades out
 * the last 20 ms. Each call allocates and returns a new array.
 */
namespace Brasatro.Core;

public static class BasinSounds
{
    private const float Tau = (float)(System.Math.PI * 2);

    /// <summary>Bublanie.</summary>
    public static float[] Gurgle()
    {
        // This is 70560 samples. Bursts start only while t is below 1.4 s, which leaves room for
        // the last burst to finish.
        const int n = (int)(1.6f * 44100);      // 1.6 s.
        var s = new float[n];
        // The fixed seed makes Gurgle produce the same samples on every call.
        var r = new System.Random(77);
        float t = 0;
        while (t < 1.4f)
        {
            float f0 = 180f + (float)r.NextDouble() * 420f;
            float len = 0.04f + (float)r.NextDouble() * 0.07f;
            float amp = 0.5f + 0.5f * (float)r.NextDouble();
            int start = (int)(t * 44100), ln = (int)(len * 44100);
            float ph = 0;
            // The start + i < n check stops a burst from writing past the end of the buffer.
            for (int i = 0; i < ln && start + i < n; i++)
            {
                float u = (float)i / ln;
                float f = f0 * (1f + 1.8f * u);     // posiel nahor, to je to blub.
                ph += Tau * f / 44100;
                // The sin(π·u) envelope starts and ends each burst at zero, so bursts do not
                // click. Overlapping bursts add together and may go past 1, which Finish then
                // scales back down.
                s[start + i] += amp * (float)System.Math.Sin(ph) *
                                (float)System.Math.Sin(System.Math.PI * u);
            }
            // Gaps are 0.02–0.09 s and bursts last 0.04–0.11 s, so neighbouring bursts often
            // overlap.
            t += 0.02f + (float)r.NextDouble() * 0.07f;
        }
        return Finish(s, 0.7f);
    }

    /// <summary>Siréna. Dvojtón sa strieda každých 0,3 s.</summary>
    public static float[] Siren()
    {
        const float len = 2.4f;
        var n = (int)(len * 44100);
        var s = new float[n];
        float ph = 0;
        for (int i = 0; i < n; i++)
        {
            // seg counts 0.3 s segments: even segments play 880 Hz and odd ones 660 Hz. The 2.4 s
            // buffer gives eight segments.
            float seg = (i / 44100f) / 0.3f;
            float f = ((int)seg % 2) == 0 ? 880f : 660f;
            // Adding to the phase keeps the waveform continuous when the frequency switches, so
            // the tone changes without a jump.
            ph += Tau * f / 44100;
            // This mixes a square wave (the sign of the sine) with the sine itself, so the sum
            // peaks at 1.0 before the 0.5 scale.
            float y = (float)System.Math.Sign(System.Math.Sin(ph)) * 0.6f
                    + 0.4f * (float)System.Math.Sin(ph);
            s[i] = y * 0.5f;
        }
        return Finish(s, 0.6f);
    }

    /// <summary>Cvaknutie tlačidla. Klesajúci tón od 220 Hz, útlm 30 ms.</summary>
    public static float[] Clunk()
    {
        const float len = 0.18f;
        var n = (int)(len * 44100);
        var s = new float[n];
        float ph = 0;
        for (int i = 0; i < n; i++)
        {
            float t = i / 44100f;
            // The frequency falls linearly: at the end, 220 − 300·0.18 = 166 Hz.
            float f = 220f - 300f * t;
            ph += Tau * f / 44100;
            // The decay has a 30 ms time constant, so the final sample is scaled by about e⁻⁶ ≈
            // 0.0025.
            s[i] = (float)System.Math.Sin(ph) * (float)System.Math.Exp(-t / 0.03f);
        }
        return Finish(s, 0.8f);
    }

    /// <summary>Normalizuje na špičku a stlmí koniec v 20 ms.</summary>
    private static float[] Finish(float[] s, float peak)
    {
        float m = 0f;
        foreach (var v in s) m = System.Math.Max(m, System.Math.Abs(v));
        // A silent buffer gets a gain of 0, which avoids dividing by zero.
        float gain = m > 0 ? peak / m : 0f;
        // The fade is 882 samples long, or the whole buffer if the buffer is shorter.
        int ramp = System.Math.Min(s.Length, (int)(0.02f * 44100));
        for (int i = 0; i < s.Length; i++)
        {
            s[i] *= gain;
            int back = s.Length - 1 - i;
            // The last sample is multiplied by 0 and the one before it by (ramp − 1)/ramp, so the
            // fade ends exactly at silence.
            if (back < ramp) s[i] *= back / (float)ramp;
        }
        return s;
    }
}
