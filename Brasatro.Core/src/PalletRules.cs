/*
 * Limits how many flour sacks a pallet can hold and supplies its prompt texts.
 */
namespace Brasatro.Core;

/// <summary>Paleta s vrecami múky.</summary>
public static class PalletRules
{
    public const int Capacity = 8;

    public static string Take => Loc.T("Take a flour sack (E)");
    public static string EmptyText => Loc.T("The pallet is empty");

    /// <summary>
    /// For example, a count of 6 with 4 incoming accepts 2. An overfull pallet or a negative
    /// incoming count accepts 0.
    /// </summary>
    public static int Accept(int count, int incoming) =>
        System.Math.Max(0, System.Math.Min(incoming, Capacity - count));
}
