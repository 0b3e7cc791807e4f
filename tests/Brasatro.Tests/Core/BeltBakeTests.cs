/*
 * Pins the belt oven's pure rules in BeltBake and BakeProfiles: bake rate by temperature, stepping
 * temperature and speed, how an accumulated dose turns a dough state into a result, the machine
 * verdict, starting doses, and looking up a profile by recipe name.
 */
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

public class BeltBakeTests
{
    [Theory]
    [InlineData(240f, 2f)]
    [InlineData(160f, 0.5f)]
    [InlineData(100f, 0.1768f)]
    [InlineData(99.9f, 0f)]
    public void Rate_doubles_every_40_degrees_and_stops_below_100(float temp, float rate)
    {
        // The rows fit rate = 2^((temp - 200) / 40): 240 gives 2, 160 gives 0.5, and 100 gives
        // 2^-2.5 ≈ 0.1768. Below 100 the rate is 0.
        Assert.Equal(rate, BeltBake.Rate(temp), 3);
    }

    [Theory]
    [InlineData(200, 5, 210)]
    [InlineData(200, -100, 190)]
    [InlineData(200, 0, 200)]
    [InlineData(260, 1, 260)]
    [InlineData(160, -1, 160)]
    public void StepTemp_moves_one_step_by_sign_within_range(int t, int dir, int expected)
    {
        // Only the sign of dir counts: one 10-degree step, so -100 gives 190. The result stays
        // within 160 to 260.
        Assert.Equal(expected, BeltBake.StepTemp(t, dir));
    }

    [Fact]
    public void Speed_steps_cycle_back_to_slow()
    {
        // Slow, Normal, Fast, then back to Slow.
        var s = BeltSpeed.Slow;
        s = BeltBake.Next(s);
        Assert.Equal(BeltSpeed.Normal, s);
        s = BeltBake.Next(s);
        Assert.Equal(BeltSpeed.Fast, s);
        Assert.Equal(BeltSpeed.Slow, BeltBake.Next(s));
    }

    [Theory]
    [InlineData(DoughState.Kneaded, 7.9f, 1, DoughState.Kneaded)]
    [InlineData(DoughState.Kneaded, 8f, 1, DoughState.Baked)]
    [InlineData(DoughState.Kneaded, 8f, 2, DoughState.Hard)]
    [InlineData(DoughState.Proofed, 8f, 2, DoughState.Baked)]
    [InlineData(DoughState.Kneaded, 30f, 1, DoughState.Burnt)]
    [InlineData(DoughState.CroissantRaw, 16f, 1, DoughState.CroissantBurnt)]
    [InlineData(DoughState.Baked, 10f, 2, DoughState.Baked)]
    [InlineData(DoughState.Hard, 16f, 2, DoughState.Burnt)]
    [InlineData(DoughState.Burnt, 0f, 1, DoughState.Burnt)]
    [InlineData(DoughState.Flour, 30f, 1, DoughState.Flour)]
    public void Result_follows_the_dose_limits(DoughState start, float dose, int level, DoughState expected)
    {
        // With the baguette profile, a dose of 8 bakes kneaded dough at level 1 but makes it Hard
        // at level 2 unless it was proofed; 30 burns it. Raw croissant at 16 burns to
        // CroissantBurnt, Hard at 16 goes to Burnt, and Baked, Burnt and Flour stay as they are.
        Assert.Equal(expected, BeltBake.Result(start, dose, BakeProfiles.Baguette, level));
    }

    [Theory]
    [InlineData(200f, 0.18f, MachineState.Working)]
    [InlineData(160f, 0.18f, MachineState.TooCold)]
    [InlineData(260f, 0.18f, MachineState.TooHot)]
    [InlineData(200f, 0f, MachineState.TooHot)]
    public void Verdict_predicts_the_dose_against_the_profile(float temp, float speed, MachineState expected)
    {
        // At speed 0.18, 200 degrees is Working, 160 TooCold and 260 TooHot; at 200 a stopped belt
        // is also TooHot.
        Assert.Equal(expected, BeltBake.Verdict(temp, speed, 1.8f, BakeProfiles.Baguette));
    }

    [Theory]
    [InlineData(DoughState.Kneaded, 0f)]
    [InlineData(DoughState.Hard, 8f)]
    [InlineData(DoughState.Croissant, 6f)]
    [InlineData(DoughState.CroissantBurnt, 12f)]
    public void StartDose_shows_finished_and_burnt_items_at_once(DoughState s, float dose)
    {
        // Kneaded dough starts at 0, but Hard, Croissant and CroissantBurnt start at doses of 8, 6
        // and 12 under their own profiles, so they show their state at once.
        Assert.Equal(dose, BeltBake.StartDose(s, BeltBake.ProfileFor(s)));
    }

    [Theory]
    [InlineData("Croissant", "Croissant")]
    [InlineData("  CROISSANT ", "Croissant")]
    [InlineData("bréad", "Bread")]
    [InlineData("\u0301 bread", "Bread")]
    [InlineData("Brioche", "Baguette")]
    [InlineData("", "Baguette")]
    [InlineData(null, "Baguette")]
    public void BakeProfiles_For_ignores_case_and_accents_and_falls_back_to_baguette(string recipe, string profile)
    {
        // Lookup trims spaces, ignores case, accents and a leading combining mark; unknown, empty
        // or null names give Baguette.
        Assert.Equal(profile, BakeProfiles.For(recipe).Name);
    }
}
