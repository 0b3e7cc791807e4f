/*
 * Steps the flour delivery van, DeliveryRun, with fixed time slices and checks its phases, the
 * single sack unload, and how the tanker is drawn down and gives up after a time limit.
 */
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

public class DeliveryRunTests
{
    /// <summary>
    /// Ticks until the phase is reached, counting ticks that return true (an unload). The max of
    /// 1000 turns a phase that never comes into a failed assert instead of an endless loop.
    /// </summary>
    static int TickUntil(DeliveryRun van, VanPhase phase, float dt = 0.5f, int max = 1000)
    {
        int unloads = 0;
        for (int i = 0; i < max && van.Phase != phase; i++)
            if (van.Tick(dt)) unloads++;
        Assert.Equal(phase, van.Phase);
        return unloads;
    }

    [Fact]
    public void Sack_run_goes_through_every_phase_and_unloads_once()
    {
        var van = new DeliveryRun();
        Assert.False(van.Busy);
        // Starting makes the van busy, and a second Start while busy is refused.
        Assert.True(van.Start(FlourOrderKind.Sacks, 4, 10f));
        Assert.Equal(4, van.Sacks);
        Assert.False(van.Start(FlourOrderKind.Sacks, 4, 10f));

        // With a 10 s delay, arrival is 16 s out: 12 s remain after 4 s, Arriving begins at 10 s,
        // 4 s remain at 12 s, and the van parks at 16 s.
        van.Tick(4f);
        Assert.Equal(VanPhase.OnTheWay, van.Phase);
        Assert.Equal(12f, van.SecondsToArrival);
        van.Tick(6f);
        Assert.Equal(VanPhase.Arriving, van.Phase);
        van.Tick(2f);
        Assert.Equal(4f, van.SecondsToArrival);
        van.Tick(4f);
        Assert.Equal(VanPhase.Parked, van.Phase);
        Assert.Equal(0f, van.DoorsOpen);
        // The doors are half open 0.4 s after parking.
        van.Tick(0.4f);
        Assert.Equal(0.5f, van.DoorsOpen, 3);

        // Between parking and leaving the sacks unload exactly once, and a sack van gives nothing
        // from DrawTank.
        Assert.Equal(1, TickUntil(van, VanPhase.Leaving, 0.25f));
        Assert.True(van.Unloaded);
        Assert.Equal(0f, van.DrawTank(5f));
        TickUntil(van, VanPhase.Away);
        Assert.False(van.Busy);
    }

    [Fact]
    public void A_second_order_starts_after_the_van_has_left()
    {
        var van = new DeliveryRun();
        van.Start(FlourOrderKind.Sacks, 8, 0f);
        TickUntil(van, VanPhase.Away);

        // A new order is accepted once the van is Away. The negative delay becomes 0, the sack
        // count is ignored for a tanker, the tank is refilled, and the unload flag is cleared.
        Assert.True(van.Start(FlourOrderKind.Tanker, 8, -5f));
        Assert.Equal(VanPhase.OnTheWay, van.Phase);
        Assert.Equal(0f, van.Delay);
        Assert.Equal(0, van.Sacks);
        Assert.Equal((float)FlourOrders.TankerPortions, van.TankPortions);
        Assert.False(van.Unloaded);
    }

    [Fact]
    public void Tanker_gives_out_what_it_has_and_leaves_once_empty()
    {
        var van = new DeliveryRun();
        van.Start(FlourOrderKind.Tanker, 0, 0f);
        // Drawing before the tanker parks gives 0, and a tanker run never counts an unload.
        Assert.Equal(0f, van.DrawTank(10f));
        Assert.Equal(0, TickUntil(van, VanPhase.Parked));
        Assert.True(van.TankerReady);
        // A negative draw gives 0. Draws of 50 then 50 return 50 and 10, so this full tank holds
        // 60; once it is empty the next tick sends the van off.
        Assert.Equal(0f, van.DrawTank(-3f));
        Assert.Equal(50f, van.DrawTank(50f));
        Assert.Equal(10f, van.DrawTank(50f));
        Assert.False(van.TankerReady);
        van.Tick(0.1f);
        Assert.Equal(VanPhase.Leaving, van.Phase);
    }

    [Fact]
    public void Tanker_with_flour_left_gives_up_after_the_max_wait()
    {
        var van = new DeliveryRun();
        van.Start(FlourOrderKind.Tanker, 0, 0f);
        TickUntil(van, VanPhase.Parked);
        // The van stays parked until a full TankerMaxWait has passed, then leaves even with flour
        // still in the tank.
        van.Tick(DeliveryRun.TankerMaxWait - 1f);
        Assert.Equal(VanPhase.Parked, van.Phase);
        van.Tick(1f);
        Assert.Equal(VanPhase.Leaving, van.Phase);
        Assert.True(van.TankPortions > 0f);
    }
}
