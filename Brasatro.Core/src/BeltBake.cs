/*
 * Models baking in a tunnel. Temperature sets a rate, and the rate times chamber length divided by
 * belt speed gives a dose. That dose, compared with a BakeProfile's thresholds, decides both the
 * machine verdict and each piece's resulting state. The class also clamps and steps the set
 * temperature and cycles belt speeds, giving each speed a localized label.
 */
namespace Brasatro.Core;

/// <summary>
/// Tunel na pečenie. Rýchlosť pečenia sa zdvojnásobí každých 40 °C, pod 100 °C sa nepečie.
/// </summary>
public static class BeltBake
{
    public const int MinTemp = 160, MaxTemp = 260, Step = 10, DefaultTemp = 200;
    public const float RefTemp = 200f;
    public const float DoublingDegrees = 40f;
    public const float ColdBelow = 100f;
    public const float RoomTemp = 20f;

    /// <summary>
    /// For example, 200 °C gives rate 1, 240 °C gives 2 and 160 °C gives 0.5. Below 100 °C the rate
    /// drops straight to 0 instead of continuing the curve.
    /// </summary>
    public static float Rate(float temp) =>
        temp < ColdBelow ? 0f : (float)System.Math.Pow(2, (temp - RefTemp) / DoublingDegrees);

    public static int ClampTemp(int t) => System.Math.Max(MinTemp, System.Math.Min(MaxTemp, t));
    /// <summary>
    /// Only the sign of direction counts, so any positive value steps up by 10. The result stays
    /// within 160–260.
    /// </summary>
    public static int StepTemp(int t, int direction) => ClampTemp(t + System.Math.Sign(direction) * Step);

    public static float Speed(BeltSpeed s) => s switch
    {
        BeltSpeed.Slow => 0.12f,
        BeltSpeed.Fast => 0.25f,
        _ => 0.18f, // Normal.
    };

    /// <summary>
    /// Speeds cycle Slow → Normal → Fast → Slow. Any value not listed also goes to Slow.
    /// </summary>
    public static BeltSpeed Next(BeltSpeed s) => s switch
    {
        BeltSpeed.Slow => BeltSpeed.Normal,
        BeltSpeed.Normal => BeltSpeed.Fast,
        _ => BeltSpeed.Slow, // Fast.
    };

    public static string SpeedName(BeltSpeed s) => s switch
    {
        BeltSpeed.Slow => Loc.T("Slow"),
        BeltSpeed.Fast => Loc.T("Fast"),
        _ => Loc.T("belt|Normal"),
    };

    public static bool Bakeable(DoughState s) => Baking.CanBake(s);
    public static DoughState BakedOf(DoughState start, int level) => Baking.Result(start, Baking.ProofRequired(level));

    public static DoughState BurntOf(DoughState start) => Baking.BurntResult(start);

    public static bool IsDone(DoughState s) => Products.IsGood(s) || s == DoughState.Hard;
    public static bool IsBurnt(DoughState s) => s == DoughState.Burnt || s == DoughState.CroissantBurnt;

    /// <summary>
    /// Only croissant states get the Croissant profile; every other state uses Baguette, so Bread
    /// is never picked here.
    /// </summary>
    public static BakeProfile ProfileFor(DoughState s) =>
        Products.IsCroissant(s) ? BakeProfiles.Croissant : BakeProfiles.Baguette;

    /// <summary>
    /// A piece that is already done starts at BakedAt and a burnt one at BurntAt, so further dose
    /// pushes a done piece toward burning sooner.
    /// </summary>
    public static float StartDose(DoughState s, BakeProfile p) =>
        IsDone(s) ? p.BakedAt : IsBurnt(s) ? p.BurntAt : 0f;

    /// <summary>
    /// Checks run in a fixed order: burnt pieces stay as they are; anything neither done nor
    /// bakeable stays as it is; the burn threshold is tested before the bake threshold. For a
    /// Baguette, a dose of 10 bakes the piece and a dose of 16 burns it.
    /// </summary>
    public static DoughState Result(DoughState start, float dose, BakeProfile p, int level = 1)
    {
        if (IsBurnt(start)) return start;
        if (!IsDone(start) && !Bakeable(start)) return start;
        if (dose >= p.BurntAt) return BurntOf(start);
        // A piece that is already done keeps its state instead of being baked again.
        if (dose >= p.BakedAt) return IsDone(start) ? start : BakedOf(start, level);
        return start;
    }

    public static float PredictDose(float temp, float speed, float chamberLength)
    {
        // A stopped belt gives an infinite dose, which Verdict reports as TooHot.
        if (speed <= 0) return float.PositiveInfinity;
        // For example, 240 °C (rate 2), chamber length 3 and speed 0.18 give 2·3/0.18 ≈ 33.3.
        return Rate(temp) * chamberLength / speed;
    }

    public static MachineState Verdict(float temp, float speed, float chamberLength,
                                       BakeProfile p)
    {
        float dose = PredictDose(temp, speed, chamberLength);
        // A dose exactly equal to BakedAt counts as Working, and a dose exactly equal to BurntAt
        // counts as TooHot.
        if (dose < p.BakedAt) return MachineState.TooCold;
        if (dose >= p.BurntAt) return MachineState.TooHot;
        return MachineState.Working;
    }

    public static string VerdictText(MachineState s) => s switch
    {
        MachineState.TooHot => Loc.T("Too hot"),
        MachineState.TooCold => Loc.T("Too cold"),
        _ => Loc.T("Just right"),
    };
}
