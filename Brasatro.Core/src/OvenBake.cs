namespace Brasatro.Core;

/// <summary>One oven chamber.</summary>
public sealed class OvenBake
{
    /// <summary>8 s in the oven bakes what was put in.</summary>
    public const float BakedAt = 8f;

    /// <summary>16 s is far too long; it comes out burnt.</summary>
    public const float BurntAt = 16f;

    /// <summary>24 s: the oven catches fire.</summary>
    public const float FireAt = 24f;

    /// <summary>Whether the bread in this chamber is burning now.</summary>
    public bool OnFire => IsOccupied && Elapsed >= FireAt;

    /// <summary>Whether the current recipe needs the proofer. Set by whoever decides which oven this is.</summary>
    public bool ProofRequired { get; set; }

    /// <summary>What would come out now: the input until it is baked, the baked result until it burns, then the burnt result.</summary>
    public DoughState Contents => Elapsed < BakedAt ? Input
                                : Elapsed < BurntAt ? Baking.Result(Input, ProofRequired)
                                : Baking.BurntResult(Input);

    public bool IsOccupied { get; private set; }
    public float Elapsed { get; private set; }

    public DoughState Input { get; private set; } = DoughState.Kneaded;

    /// <summary>Put something bakeable in. Refuses if the oven is busy.</summary>
    public bool Insert(DoughState s)
    {
        // Only kneaded, proofed, raw-croissant and proofed-croissant dough is accepted. Anything
        // else is refused even in an empty oven.
        if (IsOccupied || !Baking.CanBake(s)) return false;
        IsOccupied = true;
        Input      = s;
        Elapsed    = 0f;
        return true;
    }

    public void Tick(float dt)
    {
        if (IsOccupied) Elapsed += dt;
    }

    /// <summary>
    /// Open the door. If the oven was occupied you get the bread out; <paramref name="s"/> is whatever it came out as.
    /// </summary>
    public bool TryRemove(out DoughState s)
    {
        // s is set before the occupancy check, so an empty oven still reports its idle Contents,
        // which is Kneaded, while the method returns false.
        s = Contents;
        if (!IsOccupied) return false;
        IsOccupied = false;
        Elapsed    = 0f;
        // The reset to Kneaded and 0 puts Contents back to its idle value.
        Input      = DoughState.Kneaded;
        return true;
    }
}
