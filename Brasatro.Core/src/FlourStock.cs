/*
 * Counts the flour portions in a station's sack. In unlimited mode, takes always succeed and
 * refills are refused. Refilling adds a whole sack of portions only if the whole sack fits. Hint
 * picks one prompt based on what the player holds and the sack's state.
 */
namespace Brasatro.Core;

/// <summary>Zásoba múky vo vreci pri stanici.</summary>
public sealed class FlourStock
{
    public const int StartPortions = 8;
    public const int Capacity = 24;

    public static string Empty => Loc.T("The sack is empty! Order flour at the terminal");
    public static string Refill => Loc.T("Empty the sack in here (E)");
    public static string FullText => Loc.T("The sack is full");

    public FlourStock(bool unlimited, int portions = StartPortions)
    {
        Unlimited = unlimited;
        // The starting portions are clamped to 0–24.
        Portions = System.Math.Min(Capacity, System.Math.Max(0, portions));
    }

    public bool Unlimited { get; }
    public int Portions { get; private set; }

    public bool HasFlour => Unlimited || Portions > 0;

    /// <summary>
    /// A refill needs room for all 8 portions: at 16 it is allowed, at 17 it is refused.
    /// </summary>
    public bool CanRefill => !Unlimited && Portions + FlourOrders.SackPortions <= Capacity;

    public bool TryTake(int n = 1)
    {
        // In unlimited mode this succeeds without decreasing Portions.
        if (Unlimited) return true;
        // A zero or negative n is refused rather than being treated as a free take.
        if (n <= 0 || Portions < n) return false;
        Portions -= n;
        return true;
    }

    public bool TryAddSack()
    {
        if (!CanRefill) return false;
        Portions += FlourOrders.SackPortions;
        return true;
    }

    public static string? Hint(bool unlimited, int portions, bool hasFreeSlot, bool holdingSack)
    {
        // Holding a sack takes priority. In unlimited mode that gives no hint; otherwise the hint
        // says full if a whole sack would not fit, and offers a refill if it would.
        if (holdingSack) return unlimited ? null : portions + FlourOrders.SackPortions > Capacity ? FullText : Refill;
        if (!unlimited && portions <= 0) return Empty;
        if (!hasFreeSlot) return null;
        // Only a limited sack shows its portion count next to the take prompt.
        return unlimited ? StationHints.TakeFlour : StationHints.TakeFlour + " · " + Loc.F("{0} portions", portions);
    }
}
