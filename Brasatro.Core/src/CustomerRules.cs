/*
 * Gameplay numbers and checks for customers: how many may walk at once, movement speeds,
 * knock-over thresholds, fall speed and the choice of look.
 */
namespace Brasatro.Core;

public static class CustomerRules
{
    public const int MaxAtOnce = 3;

    public const float WalkSpeed = 1.8f;
    public const float TurnDegPerSec = 360f;
    public const float BuySeconds = 1.2f;

    public const float BumpSpeed = 2.5f;
    public const float HitSpeed = 4f;

    public const int Looks = 4;

    public static bool BumpKnocks(float playerSpeed) => playerSpeed >= BumpSpeed;
    public static bool HitKnocks(float relativeSpeed) => relativeSpeed >= HitSpeed;

    /// <summary>
    /// The impulse is clamped to 3–10, so weak hits still visibly topple a customer.
    /// </summary>
    public static float FallSpeed(float impulse) => System.Math.Max(3f, System.Math.Min(10f, impulse));

    public static bool CanSend(int walking) => walking < MaxAtOnce;

    /// <summary>
    /// The double modulo wraps negative numbers too: −1 gives 3 and 5 gives 1.
    /// </summary>
    public static int LookFor(int n) => ((n % Looks) + Looks) % Looks;
}
