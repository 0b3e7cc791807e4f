/*
 * Checks FaultClock, the seeded breakdown timer for a machine: the planned interval to the next
 * fault, how the maintenance kit changes the mean and repair time, counting down only while
 * running, repeatable faults for a seed, forced faults, and repair progress.
 */
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

public class FaultClockTests
{
    static readonly int Kit = Upgrades.Bit(UpgradeId.MaintenanceKit);

    [Fact]
    public void Planned_interval_spreads_from_half_to_one_and_a_half_times_the_mean()
    {
        float lo = float.MaxValue, hi = 0f;
        // Over 200 seeds every interval lies within 45 to 135 seconds, and the extremes reach past
        // 55 and 125, so the whole range is actually used.
        for (int seed = 0; seed < 200; seed++)
        {
            var t = new FaultClock(seed).SecondsToNextFault;
            Assert.InRange(t, 45f, 135f);
            lo = System.Math.Min(lo, t);
            hi = System.Math.Max(hi, t);
        }
        Assert.True(lo < 55f && hi > 125f);
    }

    [Theory]
    [InlineData(false, FaultClock.MeanSeconds, FaultClock.RepairSeconds)]
    [InlineData(true, FaultClock.KitMeanSeconds, FaultClock.KitRepairSeconds)]
    public void Maintenance_kit_sets_mean_and_repair_time(bool kit, float mean, float repair)
    {
        // The FastBelts bit is added so that only the kit bit decides the result.
        var mask = Upgrades.Bit(UpgradeId.FastBelts) | (kit ? Kit : 0);
        Assert.Equal(mean, FaultClock.Mean(mask));
        Assert.Equal(repair, FaultClock.RepairTime(mask));
    }

    [Fact]
    public void Only_a_running_machine_uses_up_its_time()
    {
        var c = new FaultClock(7);
        var start = c.SecondsToNextFault;
        // A stopped machine keeps its time however long the tick. A running one faults exactly
        // when its time reaches zero, Tick returns true on that tick only, and while faulty the
        // time stays frozen.
        Assert.False(c.Tick(start + 10f, running: false));
        Assert.Equal(start, c.SecondsToNextFault);
        Assert.False(c.Tick(start - 1f, running: true));
        Assert.Equal(MachineState.Working, c.Fault);
        Assert.True(c.Tick(1f, running: true));
        Assert.True(c.IsFaulty);
        var left = c.SecondsToNextFault;
        Assert.False(c.Tick(500f, running: true));
        Assert.Equal(left, c.SecondsToNextFault);
    }

    [Fact]
    public void Same_seed_gives_the_same_faults()
    {
        // Logs six faults, each cleared by one full repair, so equal seeds must give equal logs
        // and different seeds different ones.
        string Run(int seed)
        {
            var c = new FaultClock(seed);
            var log = "";
            for (int i = 0; i < 6; i++)
            {
                while (!c.Tick(1f, true)) { }
                log += c.Fault + "@" + c.SecondsToNextFault + ";";
                c.Repair(FaultClock.RepairSeconds);
            }
            return log;
        }
        Assert.Equal(Run(42), Run(42));
        Assert.NotEqual(Run(42), Run(43));
        // Across three seeds both fault kinds must appear.
        Assert.Contains("Broken", Run(42) + Run(43) + Run(44));
        Assert.Contains("Clogged", Run(42) + Run(43) + Run(44));
    }

    [Theory]
    [InlineData(MachineState.Clogged, MachineState.Clogged)]
    [InlineData(MachineState.TooHot, MachineState.Broken)]
    public void Break_records_clogged_or_broken(MachineState kind, MachineState expected)
    {
        var c = new FaultClock(1);
        // Clogged is kept as Clogged, while TooHot is recorded as Broken.
        c.Break(kind);
        Assert.Equal(expected, c.Fault);
        Assert.True(c.IsFaulty);
    }

    [Fact]
    public void Repair_builds_up_across_calls_and_replans_with_the_mean_given_at_the_fault()
    {
        var c = new FaultClock(3, 10f);
        // Repair on a working machine reports false and shows no progress.
        Assert.False(c.Repair(5f));
        Assert.Equal(0f, c.Repair01(3f));

        while (!c.Tick(1f, true, mean: 1000f)) { }
        // Repair progress adds up across calls: 1 of 2 is half, 0.5 more isn't done, and another
        // 0.5 finishes it. The next interval then uses the mean of 1000 given at the fault,
        // landing within 500 to 1500.
        Assert.False(c.Repair(1f, 2f));
        Assert.Equal(0.5f, c.Repair01(2f));
        Assert.False(c.Repair(0.5f, 2f));
        Assert.True(c.Repair(0.5f, 2f));
        Assert.Equal(MachineState.Working, c.Fault);
        Assert.Equal(0f, c.Repair01(2f));
        Assert.InRange(c.SecondsToNextFault, 500f, 1500f);
    }
}
