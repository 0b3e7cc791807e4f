namespace Brasatro.Core;

/// <summary>The hand sifter: one portion of flour in, cranked for <see cref="KneadProgress.Seconds"/>
/// of work, sifted flour out.</summary>
public sealed class SifterRules
{
    private readonly KneadProgress _work = new();

    public SifterState State { get; private set; } = SifterState.Empty;

    /// <summary>0..1 while sifting, 1 until the sifted flour is taken, then 0.</summary>
    public float Progress01 => State == SifterState.Empty ? 0f : _work.Progress01;

    /// <summary>Only unsifted flour, and only into an empty sifter.</summary>
    public bool TryLoad(DoughState s)
    {
        if (State != SifterState.Empty || !Recipe.TrySift(s, out _)) return false;
        _work.Reset();
        State = SifterState.Loaded;
        return true;
    }

    /// <summary>Seconds of cranking, already scaled by the crankers' speed.</summary>
    public void Sift(float work)
    {
        if (State == SifterState.Loaded && _work.Tick(work)) State = SifterState.Done;
    }

    public bool TryTake()
    {
        if (State != SifterState.Done) return false;
        _work.Reset();
        State = SifterState.Empty;
        return true;
    }
}
