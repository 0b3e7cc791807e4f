namespace Brasatro.Core;

/// <summary>
/// How far the mouth is open, taken from the loudness of the voice.
/// </summary>
public static class MouthLevel
{
    /// <summary>
    /// Loudness below Closed keeps the mouth shut, and at Open or above it is fully open.
    /// </summary>
    public const float Closed = 0.02f;
    public const float Open   = 0.25f;

    /// <summary>
    /// channels is not used, because RMS over interleaved samples equals RMS over all channels
    /// together.
    /// </summary>
    public static float Rms(float[] samples, int channels)
    {
        if (samples == null || samples.Length == 0) return 0f;
        double sum = 0;
        foreach (var s in samples) sum += s * s;
        return (float)System.Math.Sqrt(sum / samples.Length);   // interleaved channels don't change it
    }

    /// <summary>0 shut, 1 wide open, linear between the two levels.</summary>
    public static float Target(float rms)
    {
        // Example: an RMS of 0.135 is halfway, (0.135 − 0.02) / 0.23 = 0.5.
        var t = (rms - Closed) / (Open - Closed);
        return t < 0 ? 0 : t > 1 ? 1 : t;
    }
}
