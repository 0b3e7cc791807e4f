namespace Brasatro.Core;

/// <summary>
/// A rack by the oven with four places: free hands take the next one off, a good product goes on.
/// </summary>
public static class CoolingRackRules
{
    /// <summary>Four places.</summary>
    public const int Capacity = 4;

    public static string Put => Loc.T("Put on the rack (E)");
    public static string Take => Loc.T("Take a baguette from the rack (E)");
    public static string Full => Loc.T("The rack is full");

    /// <summary>What to print when the rack is pointed at, given what is held and what it has.</summary>
    public static string Hint(DoughState? held, bool heldReject, int count) =>
        held is { } s && Products.IsGood(s) && !heldReject
            ? count < Capacity ? Put : Full
        : held is not null ? null                            // holding something the rack won't take: say nothing
        : count > 0 ? Take
        : null;

    /// <summary>Whether a product may go on: a good one that isn't a reject, with room left.</summary>
    public static bool CanPut(DoughState s, bool reject, int count) => Products.IsGood(s) && !reject && count < Capacity;

    /// <summary>Whether there is something on it for a free hand.</summary>
    public static bool CanTake(bool handFree, int count) => handFree && count > 0;
}
