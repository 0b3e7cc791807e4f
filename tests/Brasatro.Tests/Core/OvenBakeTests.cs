/*
 * Covers the single-load oven: which dough it takes, how its contents change with the time inside,
 * and how removing a piece empties it so a new load starts fresh.
 */
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

public class OvenBakeTests
{
    [Fact]
    public void Refuses_unbakeable_dough_and_a_second_load()
    {
        var o = new OvenBake();
        Assert.False(o.Insert(DoughState.Dough));
        Assert.False(o.IsOccupied);
        Assert.True(o.Insert(DoughState.CroissantProofed));
        // A second load is refused while one is inside, and the first input is kept.
        Assert.False(o.Insert(DoughState.Kneaded));
        Assert.Equal(DoughState.CroissantProofed, o.Input);
    }

    /// <summary>
    /// 8 seconds is the turning point for kneaded dough: unchanged at 7.9, baked at exactly 8, and
    /// hard when proofing is required.
    /// </summary>
    [Theory]
    [InlineData(DoughState.Kneaded, false, 7.9f, DoughState.Kneaded, false)]
    [InlineData(DoughState.Kneaded, false, 8f, DoughState.Baked, false)]
    [InlineData(DoughState.Kneaded, true, 8f, DoughState.Hard, false)]
    [InlineData(DoughState.CroissantRaw, false, 16f, DoughState.CroissantBurnt, false)]
    [InlineData(DoughState.Proofed, true, 24f, DoughState.Burnt, true)]
    public void Contents_follow_the_time_inside(DoughState input, bool proof, float seconds, DoughState expected, bool fire)
    {
        var o = new OvenBake { ProofRequired = proof };
        o.Insert(input);
        o.Tick(seconds);
        Assert.Equal(expected, o.Contents);
        Assert.Equal(fire, o.OnFire);
    }

    [Fact]
    public void Removing_empties_the_oven_and_an_empty_oven_gives_nothing()
    {
        var o = new OvenBake();
        o.Tick(30f);
        Assert.False(o.TryRemove(out _));
        o.Insert(DoughState.Kneaded);
        o.Tick(10f);
        Assert.True(o.TryRemove(out var bread));
        Assert.Equal(DoughState.Baked, bread);
        Assert.False(o.IsOccupied);
        Assert.False(o.TryRemove(out _));
        Assert.True(o.Insert(DoughState.Kneaded));
        // The new load reads as unbaked kneaded dough, so no time carries over from the earlier
        // bake.
        Assert.Equal(DoughState.Kneaded, o.Contents);
    }
}
