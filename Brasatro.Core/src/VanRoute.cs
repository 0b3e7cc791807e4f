/*
 * Turns a van's phase and phase timer into a position along its route from 0 to 1, easing in and
 * out. Only the three phases near the bakery are visible.
 */
namespace Brasatro.Core;

public static class VanRoute
{
    public const float DefaultEntryDistance = 18f;

    /// <summary>Poloha dodávky na trase od 0 do 1, s plynulým rozbehom a brzdením.</summary>
    public static float Progress(VanPhase phase, float timer)
    {
        float t = System.Math.Min(1f, System.Math.Max(0f, timer / DeliveryRun.DriveSeconds));
        // This smoothstep curve starts and stops gently: t = 0.25 gives about 0.156, and t = 0.5
        // gives 0.5.
        float s = t * t * (3f - 2f * t);
        // Leaving runs the same curve backwards. Away and OnTheWay stay at 0.
        return phase switch
        {
            VanPhase.Arriving => s,
            VanPhase.Parked => 1f,
            VanPhase.Leaving => 1f - s,
            _ => 0f,
        };
    }

    public static bool Visible(VanPhase phase) =>
        phase is VanPhase.Arriving or VanPhase.Parked or VanPhase.Leaving;
}
