namespace Brasatro.Core;

/// <summary>Proofing by hand: kneaded dough and raw croissants are ready after
/// <see cref="ReadySeconds"/> and over-proofed after <see cref="OverSeconds"/>.</summary>
public static class ProofRules
{
    public const float ReadySeconds = 10f;
    public const float OverSeconds = 25f;

    public static bool CanProof(DoughState s) => s == DoughState.Kneaded || s == DoughState.CroissantRaw;

    /// <summary>How far a dough has proofed: 1 is ready, 2.5 is over.</summary>
    public static float Gauge(float seconds) => seconds / ReadySeconds;

    /// <summary>What a dough put in as <paramref name="input"/> is after that many seconds.</summary>
    public static DoughState After(DoughState input, float seconds)
    {
        if (seconds >= OverSeconds) return DoughState.OverProofed;
        if (seconds < ReadySeconds) return input;
        return input == DoughState.CroissantRaw ? DoughState.CroissantProofed : DoughState.Proofed;
    }
}
