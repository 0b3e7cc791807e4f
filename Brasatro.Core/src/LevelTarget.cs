namespace Brasatro.Core;

/// <summary>
/// What one level asks for before moving on: how much money in the bank, and how many won shifts.
/// </summary>
public readonly struct LevelTarget
{
    public readonly int Money;
    public readonly int Shifts;

    public LevelTarget(int money, int shifts) { Money = money; Shifts = shifts; }

    /// <summary>The target for a level; levels without a next one get zero.</summary>
    public static LevelTarget For(int level) => level switch
    {
        1 => new(1200, 4),
        2 => new(3000, 6),
        3 => new(6000, 8),
        _ => new(0, 0),
    };
}
