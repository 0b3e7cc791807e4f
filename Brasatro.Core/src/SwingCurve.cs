namespace Brasatro.Core;

/// <summary>
/// Gives a swing's weight over its normalized time: it ramps up to 1 by 0.3, holds until 0.5, then
/// falls back to 0 at 1. For example, 0.75 gives 0.5, and times outside 0–1 give 0.
/// </summary>
public static class SwingCurve
{
    public static float Weight(float t01)
    {
        if (t01 <= 0f || t01 >= 1f) return 0f;
        if (t01 < 0.3f) return t01 / 0.3f;
        if (t01 < 0.5f) return 1f;
        return 1f - (t01 - 0.5f) / 0.5f;
    }
}
