/*
 * Holds bake thresholds as doses and resolves a recipe name to one of three fixed profiles. For
 * compares names only after passing both sides through RecipeBook.Normalize.
 */
namespace Brasatro.Core;

public readonly struct BakeProfile
{
    public readonly string Name;
    /// <summary>
    /// Callers treat BakedAt as the lower limit and BurntAt as the upper limit, so BakedAt must
    /// stay below BurntAt; for example, Baguette bakes at 8 and burns at 16.
    /// </summary>
    public readonly float BakedAt, BurntAt;   // dávka v sekundach zo 200 °C.

    public BakeProfile(string name, float bakedAt, float burntAt)
    { Name = name; BakedAt = bakedAt; BurntAt = burntAt; }
}

public static class BakeProfiles
{
    public static readonly BakeProfile Baguette = new("Baguette", 8f, 16f);
    public static readonly BakeProfile Croissant = new("Croissant", 6f, 12f);
    public static readonly BakeProfile Bread = new("Bread", 12f, 22f);

    /// <summary>
    /// For scans this list in order and returns the first profile whose normalized name matches.
    /// </summary>
    public static readonly System.Collections.Generic.IReadOnlyList<BakeProfile> All =
        new[] { Baguette, Croissant, Bread };

    /// <summary>Profil pre recept zo hry. Neznamy nazov ide ako bagieta.</summary>
    public static BakeProfile For(string recipe)
    {
        string key = RecipeBook.Normalize(recipe);
        foreach (var p in All)
            if (RecipeBook.Normalize(p.Name) == key) return p;
        // An unmatched or unknown recipe falls back to Baguette rather than failing.
        return Baguette;
    }
}
