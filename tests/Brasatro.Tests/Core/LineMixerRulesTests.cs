/*
 * Checks LineMixerRules: the flour it can hold, and mixing one flour unit into one dough over six
 * seconds of ticks, then holding that dough until it is taken.
 */
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

public class LineMixerRulesTests
{
    [Theory]
    [InlineData(0, 4, 4)]
    [InlineData(4, 5, 2)]
    [InlineData(2, -3, 0)]
    public void AddFlour_takes_only_what_fits(int already, int units, int added)
    {
        // With 4 already in, only 2 of 5 fit, so it holds 6; a negative amount adds nothing.
        var m = new LineMixerRules();
        m.AddFlour(already);
        Assert.Equal(added, m.AddFlour(units));
        Assert.Equal(already + added, m.Flour);
    }

    [Fact]
    public void Mixes_one_dough_from_one_flour_and_waits_until_it_is_taken()
    {
        var m = new LineMixerRules();
        // Without flour it reports NoFlour and has nothing to give.
        m.Tick(10f);
        Assert.Equal(MachineState.NoFlour, m.State);
        Assert.False(m.TryTake());

        m.AddFlour(2);
        // The first tick takes one unit from 2, and after 3 of 6 seconds progress is 0.5.
        m.Tick(3f);
        Assert.Equal(MachineState.Working, m.State);
        Assert.Equal(1, m.Flour);
        Assert.Equal(0.5f, m.Progress01, 3);
        m.Tick(3f);
        Assert.Equal(MachineState.Done, m.State);
        Assert.Equal(1f, m.Progress01);

        // A finished dough waits without using more flour. Taking it empties the mixer (a second
        // take fails), and the next tick starts on the remaining unit.
        m.Tick(20f);
        Assert.Equal(1, m.Flour);
        Assert.True(m.TryTake());
        Assert.False(m.TryTake());
        Assert.Equal(MachineState.NoFlour, m.State);
        m.Tick(0.1f);
        Assert.Equal(0, m.Flour);
        Assert.Equal(MachineState.Working, m.State);
    }
}
