namespace Brasatro.Core;

/// <summary>What each dough state counts as, and what it is called.</summary>
public static class Products
{
    /// <summary>A finished product a customer can buy.</summary>
    public static bool IsGood(DoughState s) => s == DoughState.Baked || s == DoughState.Croissant;

    /// <summary>
    /// Every croissant stage counts, including burnt, so burning keeps the croissant line.
    /// </summary>
    public static bool IsCroissant(DoughState s) =>
        s == DoughState.CroissantRaw || s == DoughState.CroissantProofed || s == DoughState.Croissant || s == DoughState.CroissantBurnt;

    /// <summary>Burnt, hard or over-proofed: good for nothing but the bin.</summary>
    public static bool IsRuined(DoughState s) =>
        s == DoughState.Burnt || s == DoughState.CroissantBurnt || s == DoughState.Hard || s == DoughState.OverProofed;

    /// <summary>The display name of a product, translated.</summary>
    public static string Name(DoughState s, bool reject) => Loc.T(s switch
    {
        DoughState.Flour            => "Flour",
        DoughState.SiftedFlour      => "Sifted flour",
        DoughState.Dough            => "Dough",
        DoughState.Kneaded          => "Kneaded dough",
        DoughState.Baked            => reject ? "Reject" : "Baguette",
        DoughState.Burnt            => "Burnt baguette",
        DoughState.Proofed          => "Proofed dough",
        DoughState.OverProofed      => "Over-proofed dough",
        DoughState.Hard             => "Hard bread",
        DoughState.CroissantRaw     => "Raw croissant",
        DoughState.CroissantProofed => "Proofed croissant",
        DoughState.Croissant        => reject ? "Reject" : "Croissant",
        DoughState.CroissantBurnt   => "Burnt croissant",
        _                           => "?",
    });
}
