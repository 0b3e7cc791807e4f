/*
 * A rack that holds up to 8 pieces, taken out first-in, first-out. Each piece stores its raw state
 * and the dose it has collected. A piece's current state is worked out on every read by
 * BeltBake.Result, using the profile that matches the piece's own state. Tick adds dose only while
 * the rate is positive.
 */
namespace Brasatro.Core;

/// <summary>Rošt s kapacitou 8 kusov. Každý kus má vlastnú dávku pečenia.</summary>
public sealed class RackBake
{
    public const int Capacity = 8;

    private readonly System.Collections.Generic.List<(DoughState State, float Age)> _slots = new();
    private readonly BakeProfile _profile;
    public int Level { get; set; } = 1;

    public RackBake(BakeProfile profile) => _profile = profile;
    public RackBake() : this(BakeProfiles.Baguette) { }

    public int Count => _slots.Count;
    public bool Full => _slots.Count >= Capacity;

    /// <summary>
    /// The stored state stays raw, so a piece turns baked or burnt only as the dose grows past each
    /// threshold.
    /// </summary>
    public DoughState this[int i] =>
        BeltBake.Result(_slots[i].State, _slots[i].Age,
                        BeltBake.ProfileFor(_slots[i].State), Level);

    public bool Insert(DoughState s)
    {
        if (Full || !BeltBake.Bakeable(s)) return false;
        _slots.Add((s, 0f));
        return true;
    }

    public void Tick(float dt, float rate)
    {
        // A zero or negative rate adds nothing, so a cold oven never takes dose away.
        if (rate <= 0) return;
        for (int i = 0; i < _slots.Count; i++)
            _slots[i] = (_slots[i].State, _slots[i].Age + rate * dt);
    }

    public bool TryTake(out DoughState s)
    {
        // When the rack is empty, s is Kneaded and the method returns false.
        s = DoughState.Kneaded;
        if (_slots.Count == 0) return false;
        // The oldest piece comes out first, already resolved to its current state.
        s = this[0];
        _slots.RemoveAt(0);
        return true;
    }

    /// <summary>
    /// Any burnt piece is returned immediately. Otherwise the result is the last done piece found,
    /// or Kneaded if none are done.
    /// </summary>
    public DoughState Worst()
    {
        var w = DoughState.Kneaded;
        for (int i = 0; i < _slots.Count; i++)
        {
            var s = this[i];
            if (BeltBake.IsBurnt(s)) return s;
            if (BeltBake.IsDone(s)) w = s;
        }
        return w;
    }
}
