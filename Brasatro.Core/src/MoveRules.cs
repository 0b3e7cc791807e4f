namespace Brasatro.Core;

/// <summary>
/// The prompts for moving a machine: looking at one, carrying it where it fits, and where it doesn't.
/// </summary>
public static class MoveRules
{
    public static string PlaceHint => Loc.T("Put the machine down (G) · Rotate (wheel)");

    public static string BlockedHint => Loc.T("It doesn't fit here · Rotate (wheel)");

    /// <summary>
    /// Adds the move prompt to the machine's own; while the move key is held only the move prompt shows.
    /// </summary>
    public static string LookHint(string hint, bool moveKeyHeld)
    {
        var move = Loc.T("Move the machine (hold G)");
        return moveKeyHeld || string.IsNullOrEmpty(hint) ? move : $"{hint}  ·  {move}";
    }
}
