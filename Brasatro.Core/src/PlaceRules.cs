namespace Brasatro.Core;

/// <summary>
/// When can the carried item be put down, and what does the prompt say.
/// </summary>
public static class PlaceRules
{
    /// <summary>Surfaces at most this much off vertical are table, counter or floor.</summary>
    public const float MinNormalY = 0.8f;

    /// <summary>A surface has to be at least this high to count.</summary>
    public const float MinHeight = 0.3f;

    /// <summary>An impact stronger than this knocks the item off whatever it was standing on.</summary>
    public const float KnockSpeed = 1.5f;

    public const float FreeShrink = 0.85f;

    public static string Hint => Loc.T("Put here (Q)");

    /// <summary>Appended to another prompt, so the one line also says what Q does.</summary>
    public static string HintSuffix => Loc.T("  ·  Put (Q)");

    /// <summary>
    /// Both limits are inclusive, so a surface at exactly 0.8 normal Y and 0.3 height counts.
    /// </summary>
    public static bool IsSurface(float normalY, float height) => normalY >= MinNormalY && height >= MinHeight;

    /// <summary>An item counts as loose only when it is neither held nor placed.</summary>
    public static bool CountsAsLoose(bool held, bool placed) => !held && !placed;

    /// <summary>
    /// Whether a collision of this strength takes the item off whatever it was standing on.
    /// </summary>
    public static bool Knocked(float relativeSpeed) => relativeSpeed >= KnockSpeed;
}
