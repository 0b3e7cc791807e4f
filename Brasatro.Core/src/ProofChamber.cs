using System.Collections.Generic;

namespace Brasatro.Core;

/// <summary>One dough in the proofer: what it is now and how long it has been in.</summary>
public sealed class ProofSlot
{
    public ProofSlot(DoughState input) { Input = input; }

    public DoughState Input { get; }
    public float Seconds { get; internal set; }
    public DoughState State => ProofRules.After(Input, Seconds);
}

/// <summary>The proofer's chamber: its doughs in the order they went in, all ageing together.</summary>
public sealed class ProofChamber
{
    private readonly List<ProofSlot> _slots = new();

    /// <summary>Lowering it keeps the doughs already inside.</summary>
    public int Capacity { get; set; } = 4;

    public IReadOnlyList<ProofSlot> Slots => _slots;
    public int Count => _slots.Count;

    public int ReadyCount
    {
        get
        {
            int n = 0;
            foreach (var s in _slots) if (s.State == DoughState.Proofed || s.State == DoughState.CroissantProofed) n++;
            return n;
        }
    }

    public bool AnyOver => _slots.Exists(s => s.State == DoughState.OverProofed);

    /// <summary>The gauge of the dough in longest, 0 when empty.</summary>
    public float Gauge => _slots.Count == 0 ? 0f : ProofRules.Gauge(_slots[0].Seconds);

    public bool TryInsert(DoughState s)
    {
        if (_slots.Count >= Capacity || !ProofRules.CanProof(s)) return false;
        _slots.Add(new ProofSlot(s));
        return true;
    }

    public void Tick(float dt)
    {
        foreach (var s in _slots) s.Seconds += dt;
    }

    /// <summary>The dough in longest, whatever it has become.</summary>
    public bool TryTakeFirst(out DoughState s)
    {
        s = DoughState.Kneaded;
        if (_slots.Count == 0) return false;
        s = _slots[0].State;
        _slots.RemoveAt(0);
        return true;
    }

    /// <summary>The first dough that is proofed and not yet over.</summary>
    public bool TryTakeReady(out DoughState s)
    {
        s = DoughState.Kneaded;
        int i = _slots.FindIndex(x => x.State == DoughState.Proofed || x.State == DoughState.CroissantProofed);
        if (i < 0) return false;
        s = _slots[i].State;
        _slots.RemoveAt(i);
        return true;
    }
}
