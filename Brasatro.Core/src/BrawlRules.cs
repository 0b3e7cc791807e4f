/*
 * Tuning values and formulas for melee and thrown hits. How long the button is held decides slap
 * versus punch and the punch strength. Launch turns a facing direction into a flat push plus some
 * upward lift. A thrown object's hit strength comes from its speed and kind, but only within a
 * time window after the throw.
 */
namespace Brasatro.Core;

public static class BrawlRules
{
    public const float Reach = 1.7f;
    public const float HitRadius = 0.35f;

    public const float TapSeconds = 0.25f;
    public const float PunchFullSeconds = 0.9f;

    public const float SlapImpulse = 4.5f;
    public const float PunchMinImpulse = 8f;
    public const float PunchMaxImpulse = 15f;

    public const float Lift = 0.45f;

    public const float SlapCooldown = 0.5f;
    public const float PunchCooldown = 1.2f;
    public const float SwingSeconds = 0.32f;

    public const float ThrownMinSpeed = 3f;
    public const float ThrownWindow = 3f;
    public const float SelfHitGrace = 0.4f;

    public static string SlapHint => Loc.T("Slap (click) · Punch (hold click)");

    public static bool IsPunch(float heldFor) => heldFor >= TapSeconds;

    public static float Charge01(float heldFor)
    {
        // Charge rises from 0 at 0.25 s to 1 at 0.9 s. For example, holding 0.575 s gives
        // 0.325/0.65 = 0.5.
        var raw = (heldFor - TapSeconds) / (PunchFullSeconds - TapSeconds);
        return Clamp01(raw);
    }

    /// <summary>
    /// Holding 0.575 s gives 8 + 7·0.5 = 11.5. Any hold shorter than 0.25 s gives the fixed slap
    /// value of 4.5.
    /// </summary>
    public static float Impulse(float heldFor) =>
        !IsPunch(heldFor) ? SlapImpulse : PunchMinImpulse + (PunchMaxImpulse - PunchMinImpulse) * Charge01(heldFor);

    public static float Cooldown(bool punch) => punch ? PunchCooldown : SlapCooldown;

    public static System.Numerics.Vector3 Launch(System.Numerics.Vector3 direction, float impulse)
    {
        var flat = new System.Numerics.Vector3(direction.X, 0, direction.Z);
        // If the direction has no horizontal part, it falls back to +Z so that a zero vector is
        // never normalized.
        flat = flat.LengthSquared() < 1e-6f ? System.Numerics.Vector3.UnitZ : System.Numerics.Vector3.Normalize(flat);
        // The upward part is 0.45 of the impulse: an impulse of 10 gives a horizontal push of 10
        // and an upward push of 4.5.
        return flat * impulse + System.Numerics.Vector3.UnitY * impulse * Lift;
    }

    public static float ThrownFactor(ThrownKind kind) => kind switch
    {
        ThrownKind.Tray => 1.0f,
        ThrownKind.Baguette => 0.75f,
        ThrownKind.Flour => 0.65f,
        ThrownKind.Dough => 0.6f,
        _ => 0.8f,
    };

    public static float ThrownImpulse(ThrownKind kind, float speed, float sinceThrow, bool hitsThrower)
    {
        // Objects moving slower than 3, or thrown more than 3 s ago, give no impulse.
        if (speed < ThrownMinSpeed || sinceThrow > ThrownWindow) return 0f;
        // In the first 0.4 s after a throw, the object cannot hit the player who threw it.
        if (hitsThrower && sinceThrow < SelfHitGrace) return 0f;
        // For example, Dough at speed 5 gives 5·0.6 = 3.
        return speed * ThrownFactor(kind);
    }

    public static ThrownKind KindOf(bool isDough, DoughState state, bool isTray)
    {
        if (isTray) return ThrownKind.Tray;
        if (!isDough) return ThrownKind.Other;
        // Only Baked and Burnt count as Baguette; every other dough state, including croissant
        // states, falls to Dough.
        return state switch
        {
            DoughState.Flour or DoughState.SiftedFlour => ThrownKind.Flour,
            DoughState.Baked or DoughState.Burnt => ThrownKind.Baguette,
            _ => ThrownKind.Dough,
        };
    }

    private static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
}
