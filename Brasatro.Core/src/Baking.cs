namespace Brasatro.Core;

/// <summary>What goes into an oven and what comes out.</summary>
public static class Baking
{
    /// <summary>From level 2 on, dough has to be proofed before it is baked.</summary>
    public static bool ProofRequired(int buildingLevel) => buildingLevel >= 2;

    public static bool CanBake(DoughState s) =>
        s == DoughState.Kneaded || s == DoughState.Proofed || s == DoughState.CroissantRaw || s == DoughState.CroissantProofed;

    /// <summary>The baked result. Unproofed dough turns hard where proofing is required.</summary>
    public static DoughState Result(DoughState input, bool proofRequired) => input switch
    {
        DoughState.Proofed          => DoughState.Baked,
        DoughState.CroissantProofed => DoughState.Croissant,
        DoughState.Kneaded          => proofRequired ? DoughState.Hard : DoughState.Baked,
        DoughState.CroissantRaw     => proofRequired ? DoughState.Hard : DoughState.Croissant,
        _                           => input,
    };

    public static DoughState BurntResult(DoughState input) =>
        Products.IsCroissant(input) ? DoughState.CroissantBurnt : DoughState.Burnt;
}
