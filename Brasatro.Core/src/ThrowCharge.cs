/*
 * Turns how long the throw button is held into a throw force. Holds shorter than 0.2 s count as
 * taps and give no force.
 */
namespace Brasatro.Core;

/// <summary>Sila hodu podľa toho, ako dlho sa drží tlačidlo.</summary>
public static class ThrowCharge
{
    public const float MinForce = 4f;
    public const float MaxForce = 14f;
    public const float ChargeSeconds = 1f;

    public const float TapSeconds = 0.2f;

    public static float Force(float heldFor)
    {
        // A tap returns 0 rather than MinForce.
        if (heldFor < TapSeconds) return 0f;
        return MinForce + (MaxForce - MinForce) * Fill01(heldFor);
    }

    public static bool Visible(float heldFor) => heldFor >= TapSeconds;

    /// <summary>
    /// The charge fills over 0.8 s and is full at a 1 s hold. For example, 0.6 s gives 0.5, so
    /// Force is 4 + 10·0.5 = 9.
    /// </summary>
    public static float Fill01(float heldFor) =>
        System.Math.Max(0f, System.Math.Min(1f, (heldFor - TapSeconds) / 0.8f));
}
