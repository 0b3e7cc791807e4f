/*
 * A flour silo that stores its fill as a float. Fills may be partial, but draws come out in whole
 * portions.
 */
namespace Brasatro.Core;

/// <summary>Silo na múku.</summary>
public sealed class SiloTank
{
    public const int SmallCapacity = 60;
    public const int LargeCapacity = 200;

    public SiloTank(int capacity, float start)
    {
        Capacity = capacity;
        Level = System.Math.Min(capacity, System.Math.Max(0f, start));
    }

    public int Capacity { get; }
    public float Level { get; private set; }

    /// <summary>
    /// The tiny offset lets a level just below a whole number, such as 2.99995, count as 3
    /// portions.
    /// </summary>
    public int Portions => (int)System.Math.Floor(Level + 0.0001f);

    public float Fill01 => Capacity > 0 ? Level / Capacity : 0f;

    public bool IsFull => Level >= Capacity - 0.0001f;

    public float Fill(float amount)
    {
        if (amount <= 0) return 0f;
        // Only what fits is added, and the return value says how much was accepted.
        var added = System.Math.Min(amount, Capacity - Level);
        Level += added;
        return added;
    }

    public bool TryDraw(int n)
    {
        if (n <= 0 || Portions < n) return false;
        // Each draw removes exactly n whole portions from the float level.
        Level -= n;
        return true;
    }

    public static string Detail(float fill01) => Loc.F("Silo {0}%", (int)System.Math.Round(fill01 * 100));
}
