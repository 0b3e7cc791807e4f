/*
 * Checks DividerRules: it accepts one kneaded dough at a time, cuts it into Pieces pieces at one
 * per 1.5 s of ticks while the output is free, and holds a cut piece while the output is blocked.
 */
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

public class DividerRulesTests
{
    [Fact]
    public void Takes_one_kneaded_dough_at_a_time()
    {
        var d = new DividerRules();
        Assert.False(d.Accept(DoughState.Baked));
        Assert.True(d.Accept(DoughState.Kneaded));
        Assert.False(d.Accept(DoughState.Kneaded));
        Assert.Equal(MachineState.Working, d.State);

        int pieces = 0;
        // 40 ticks of 0.5 s give 20 s, enough for every piece; after that the divider is Idle and
        // takes dough again.
        for (int i = 0; i < 40; i++) if (d.Tick(0.5f, true)) pieces++;
        Assert.Equal(DividerRules.Pieces, pieces);
        Assert.Equal(MachineState.Idle, d.State);
        Assert.False(d.Tick(5f, true));
        Assert.True(d.Accept(DoughState.Kneaded));
    }

    [Fact]
    public void Cuts_every_one_and_a_half_seconds()
    {
        var d = new DividerRules();
        d.Accept(DoughState.Kneaded);
        // 1 s cuts nothing, 0.5 s more cuts one, and another 1 s doesn't; 3 of the 4 remain.
        Assert.False(d.Tick(1f, true));
        Assert.True(d.Tick(0.5f, true));
        Assert.False(d.Tick(1f, true));
        Assert.Equal(3, d.Left);
    }

    [Fact]
    public void A_blocked_output_holds_the_piece_without_banking_time()
    {
        var d = new DividerRules();
        d.Accept(DoughState.Kneaded);
        // Ten blocked seconds give no piece and no banked time: the held piece comes out on a zero
        // tick once the output is free, and the next cut again needs a full 1.5 s.
        Assert.False(d.Tick(10f, false));
        Assert.Equal(4, d.Left);
        Assert.True(d.Tick(0f, true));
        Assert.False(d.Tick(1f, true));
        Assert.Equal(3, d.Left);
    }
}
