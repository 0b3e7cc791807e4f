namespace Brasatro.Core;

/// <summary>
/// A tray holds four items.
/// </summary>
public static class TrayRules
{
    /// <summary>How many items fit.</summary>
    public const int Capacity = 4;

    /// <summary>
    /// Holding E this long with a tray in hand takes just one item rather than the whole tray.
    /// </summary>
    public const float HoldToTakeOne = 0.35f;

    /// <summary>How far a tipped tray throws its items.</summary>
    public const float ScatterSpread = 1.8f;

    public static string TakeTray => Loc.T("Take the tray (E)");
    public static string TakeTrayOrOne => Loc.T("Take the tray (E)  ·  Hold E: take one item");

    /// <summary>
    /// Whether an item may be stacked onto the target: loose dough that isn't held, with room left.
    /// </summary>
    public static bool CanStack(bool targetIsDough, bool targetHeld, int count) => targetIsDough && !targetHeld && count < Capacity;

    /// <summary>A thrown tray or a fallen holder drops everything.</summary>
    public static bool Scatters(bool thrown, bool holderFell) => thrown || holderFell;

    public static readonly ContainerTexts Texts = new()
    {
        Put     = "Put on the tray (E)",
        Full    = "The tray is full",
        Take    = "Take from the tray (E)",
        FromTray = "Move onto the tray (E)",
    };
}
