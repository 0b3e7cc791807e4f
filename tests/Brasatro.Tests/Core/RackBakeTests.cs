/*
 * Covers the rack oven's slots: only bakeable dough goes in, up to the capacity; each slot keeps
 * the dose from the ticks it was present for; pieces come out in the order they went in; and the
 * rack reports its worst piece.
 */
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

public class RackBakeTests
{
    [Fact]
    public void Takes_only_bakeable_dough_up_to_capacity()
    {
        var r = new RackBake();
        Assert.False(r.Insert(DoughState.Flour));
        Assert.False(r.Insert(DoughState.Baked));
        for (int i = 0; i < RackBake.Capacity; i++) Assert.True(r.Insert(DoughState.Kneaded));
        Assert.True(r.Full);
        Assert.False(r.Insert(DoughState.Kneaded));
    }

    [Fact]
    public void Each_slot_keeps_its_own_dose_and_profile_and_comes_out_in_order()
    {
        var r = new RackBake();
        r.Insert(DoughState.Kneaded);
        // Only the first slot sees this tick, which is why it ends 4 ahead of the second (10
        // against 6).
        r.Tick(4f, 1f);
        r.Insert(DoughState.CroissantRaw);
        r.Tick(2f, 0f);
        r.Tick(2f, -1f);
        Assert.Equal(DoughState.Kneaded, r[0]);
        r.Tick(3f, 2f);   // doses: 10 and 6
        Assert.Equal(DoughState.Baked, r[0]);
        Assert.Equal(DoughState.Croissant, r[1]);

        Assert.True(r.TryTake(out var first));
        Assert.Equal(DoughState.Baked, first);
        Assert.True(r.TryTake(out var second));
        Assert.Equal(DoughState.Croissant, second);
        Assert.False(r.TryTake(out _));
    }

    [Fact]
    public void Unproofed_dough_turns_hard_from_level_two()
    {
        // From level 2, kneaded dough that was never proofed turns hard, while proofed dough bakes
        // as usual.
        var r = new RackBake { Level = 2 };
        r.Insert(DoughState.Kneaded);
        r.Insert(DoughState.Proofed);
        r.Tick(9f, 1f);
        Assert.Equal(DoughState.Hard, r[0]);
        Assert.Equal(DoughState.Baked, r[1]);
    }

    [Fact]
    public void Worst_reports_burnt_first_then_the_last_finished()
    {
        var r = new RackBake();
        // An empty rack reports Kneaded, as does a rack with nothing finished yet.
        Assert.Equal(DoughState.Kneaded, r.Worst());
        r.Insert(DoughState.Kneaded);
        r.Tick(6f, 1f);
        r.Insert(DoughState.CroissantRaw);
        Assert.Equal(DoughState.Kneaded, r.Worst());
        r.Tick(6f, 1f);   // doses: 12 and 6
        // Both pieces are done now, and the croissant, which went in later, is reported.
        Assert.Equal(DoughState.Croissant, r.Worst());
        r.Insert(DoughState.Kneaded);
        r.Tick(5f, 1f);   // doses: 17, 11, 5
        Assert.Equal(DoughState.Burnt, r.Worst());
    }
}
