/*
 * Checks a proof chamber that proofs dough over ticked seconds: ready dough is taken before fresh
 * dough, a lowered capacity evicts nothing, and longer ticking turns held dough over-proofed.
 */
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Stations;

public class ProofChamberTests
{
    [Fact]
    public void Ready_dough_is_taken_past_a_fresh_one_and_a_lowered_capacity_keeps_what_is_in()
    {
        var c = new ProofChamber { Capacity = 8 };
        Assert.True(c.TryInsert(DoughState.CroissantRaw));
        c.Tick(12f);
        Assert.True(c.TryInsert(DoughState.Kneaded));
        Assert.True(c.TryInsert(DoughState.Kneaded));
        Assert.Equal(1, c.ReadyCount);
        Assert.Equal(1.2f, c.Gauge, 3);

        // All three stay inside under a capacity of two; only new inserts are refused.
        c.Capacity = 2;
        Assert.Equal(3, c.Count);
        Assert.False(c.TryInsert(DoughState.Kneaded));
        Assert.True(c.TryTakeReady(out var ready));
        Assert.Equal(DoughState.CroissantProofed, ready);
        Assert.False(c.TryTakeReady(out _));

        c.Tick(25f);
        Assert.True(c.AnyOver);
        Assert.True(c.TryTakeFirst(out var first));
        Assert.Equal(DoughState.OverProofed, first);
    }
}
