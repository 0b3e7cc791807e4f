namespace Brasatro.Core;

/// <summary>
/// Production quality. Ruined products (burnt, hard, over-proofed) only go in the bin. A good product
/// that lands on the floor becomes a reject: it can't be sold, and each one cuts the bonus for a won shift.
/// </summary>
public static class Rejects
{
    /// <summary>A contact below this height counts as the floor.</summary>
    public const float FloorMaxY = 0.15f;

    /// <summary>The bonus for a won shift, before rejects are taken off it.</summary>
    public const int WinBonus = 50;

    /// <summary>What each reject takes off the bonus.</summary>
    public const int PenaltyPerReject = 10;

    public static string CounterRefuses => Loc.T("Reject! Nobody wants it, bin it");
    public static string BinHint => Loc.T("Throw in the reject bin (E)");

    /// <summary>
    /// Whether a contact counts as having landed the product ON the floor. <paramref name="contactY"/> is
    /// the impact point's height and <paramref name="normalY"/> the Y of the contact normal.
    /// </summary>
    public static bool IsFloorContact(float contactY, float normalY) =>
        contactY < FloorMaxY && System.Math.Abs(normalY) > 0.6f;

    /// <summary>True when a good product just made floor contact and so turns into a reject.</summary>
    public static bool BecomesReject(DoughState s, bool alreadyReject, float contactY, float normalY) =>
        Products.IsGood(s) && !alreadyReject && IsFloorContact(contactY, normalY);

    /// <summary>Whether the shop will take this product: a good one that isn't a reject.</summary>
    public static bool Deliverable(DoughState s, bool reject) => Products.IsGood(s) && !reject;

    /// <summary>What the reject bin will take: a reject or a ruined product.</summary>
    public static bool Binnable(DoughState s, bool reject) => reject || Products.IsRuined(s);

    /// <summary>
    /// The bonus for a shift: for a win, WinBonus less PenaltyPerReject per reject, never below zero.
    /// A lost shift earns nothing.
    /// </summary>
    public static int ShiftBonus(bool won, int rejects) => won ? System.Math.Max(0, WinBonus - PenaltyPerReject * System.Math.Max(0, rejects)) : 0;
}
