/*
 * Checks BakeryProgress, the bakery's saved progress: money that only changes through valid earns
 * and spends, upgrade purchases and their refusal reasons, moving to the next level, and JSON
 * loading that sanitises bad input or starts over. File tests write into a unique temporary
 * directory, which Dispose removes with all its contents so runs don't see each other's saves.
 */
using System;
using System.IO;
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

public class BakeryProgressTests : IDisposable
{
    /// <summary>
    /// Per-instance path with a GUID in "N" form (32 hex digits, no hyphens), so each test gets its
    /// own directory.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), "brasatro-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // The check is needed because only the save and load tests ever create the directory.
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    [Fact]
    public void Money_never_goes_negative_or_up_through_spending()
    {
        // Earn(-50) is ignored, leaving 100; a negative spend and a spend of 101 are both refused;
        // spending exactly the balance is allowed and leaves 0.
        var p = new BakeryProgress();
        p.Earn(100);
        p.Earn(-50);
        Assert.False(p.TrySpend(-10));
        Assert.False(p.TrySpend(101));
        Assert.Equal(100, p.Money);
        Assert.True(p.TrySpend(100));
        Assert.Equal(0, p.Money);
    }

    [Theory]
    [InlineData(UpgradeId.CoolingRack, 1, 1000, true, BuyResult.AlreadyOwned)]
    [InlineData(UpgradeId.BigBoxes, 3, 5000, false, BuyResult.WrongLevel)]
    [InlineData(UpgradeId.SecondOven, 1, 399, false, BuyResult.NotEnoughMoney)]
    public void Buying_is_refused_without_spending(UpgradeId id, int level, int money, bool owned, BuyResult expected)
    {
        // FromState takes level, money, won shifts and upgrade mask; an owned row sets the mask to
        // just that upgrade's bit.
        var p = BakeryProgress.FromState(level, money, 0, owned ? Upgrades.Bit(id) : 0);
        // CoolingRack owned gives AlreadyOwned, BigBoxes at level 3 gives WrongLevel, SecondOven
        // with 399 gives NotEnoughMoney; each refusal leaves money and ownership unchanged.
        Assert.Equal(expected, p.TryBuy(id));
        Assert.Equal(money, p.Money);
        Assert.Equal(owned, p.Owns(id));
    }

    [Fact]
    public void Buying_spends_the_price_and_records_the_upgrade_in_the_mask()
    {
        var p = BakeryProgress.FromState(2, 500, 0, 0);
        // At level 2 with 500, FastDelivery leaves 300, so it cost 200, and the mask then holds
        // only its bit.
        Assert.Equal(BuyResult.Ok, p.TryBuy(UpgradeId.FastDelivery));
        Assert.Equal(300, p.Money);
        Assert.True(p.Owns(UpgradeId.FastDelivery));
        Assert.Equal(Upgrades.Bit(UpgradeId.FastDelivery), p.UpgradeMask);
    }

    [Fact]
    public void Moving_on_needs_money_and_shifts_and_keeps_the_bank()
    {
        // At level 1 with 1200, three won shifts aren't enough and a lost shift doesn't make them
        // enough; one more won shift does.
        var p = BakeryProgress.FromState(1, 1200, 3, 0);
        Assert.False(p.TryMoveOn());
        p.RecordShift(false);
        Assert.False(p.CanMoveOn);
        p.RecordShift(true);
        // Moving on raises the level, resets won shifts to 0 and keeps the money.
        Assert.True(p.TryMoveOn());
        Assert.Equal(2, p.Level);
        Assert.Equal(0, p.ShiftsWon);
        Assert.Equal(1200, p.Money);
        // At level 2, 2999 is too little even with 6 won shifts; at MaxLevel no amount allows
        // moving on.
        Assert.False(BakeryProgress.FromState(2, 2999, 6, 0).CanMoveOn);
        Assert.False(BakeryProgress.FromState(BakeryProgress.MaxLevel, 99999, 99, 0).TryMoveOn());
    }

    [Theory]
    [InlineData("{ \"level\": 3, \"money\": ")]
    [InlineData("[1, 2, 3]")]
    [InlineData("{ \"level\": \"three\", \"money\": 500 }")]
    public void Corrupt_json_starts_over(string json)
    {
        // Truncated JSON, an array root and a string where a number belongs all give a fresh level
        // 1 with no money or upgrades.
        var p = BakeryProgress.FromJson(json);
        Assert.Equal(1, p.Level);
        Assert.Equal(0, p.Money);
        Assert.Empty(p.upgrades);
    }

    [Fact]
    public void Hand_edited_json_is_sanitised()
    {
        var p = BakeryProgress.FromJson(@"{
            ""level"": 9, ""money"": -40, ""shiftsWon"": -2,
            ""upgrades"": [""BigBoxes"", ""Jetpack"", ""BigBoxes"", ""bigboxes"", ""99"", ""FastPump""],
            ""movedStations"": [""Oven;1.5;0;-2;90"", ""Oven;3;0;0;0"", ""Mixer;1,5;0;0;0"", ""Sink;NaN;0;0;0"",
                                ""Packer;1;0;0"", "" ;1;0;0;0"", """", ""Packer;2;0;1e3;-45""]
        }");
        // Level 9 is clamped to MaxLevel, and negative money and shift counts become 0.
        Assert.Equal(BakeryProgress.MaxLevel, p.Level);
        Assert.Equal(0, p.Money);
        Assert.Equal(0, p.ShiftsWon);
        // Unknown names, repeats, a different letter case and a numeric string are dropped; order
        // is kept.
        Assert.Equal(new[] { "BigBoxes", "FastPump" }, p.upgrades);
        // Kept: the first entry per station and an exponent number (1e3). Dropped: a repeated
        // station, a comma decimal, NaN, four fields, a blank name and an empty string.
        Assert.Equal(new[] { "Oven;1.5;0;-2;90", "Packer;2;0;1e3;-45" }, p.movedStations);
    }

    [Fact]
    public void Missing_or_null_fields_keep_safe_defaults()
    {
        // Level 0 is raised to 1, and null lists come back empty, not null.
        var p = BakeryProgress.FromJson("{ \"level\": 0, \"upgrades\": null, \"movedStations\": null }");
        Assert.Equal(1, p.Level);
        Assert.Empty(p.upgrades);
        Assert.Empty(p.movedStations);
    }

    [Fact]
    public void Save_then_load_round_trips_and_overwrites()
    {
        // The "sub" folder doesn't exist yet, so Save must create it; the second save must replace
        // the first.
        var path = Path.Combine(_dir, "sub", "progress.json");
        BakeryProgress.FromState(1, 5, 0, 0).Save(path);
        var p = BakeryProgress.FromState(3, 4200, 2, Upgrades.Bit(UpgradeId.RotaryOven) | Upgrades.Bit(UpgradeId.FastMixer));
        p.movedStations.Add("Oven;1;0;2;180");
        p.Save(path);

        var back = BakeryProgress.Load(path);
        Assert.Equal(3, back.Level);
        Assert.Equal(4200, back.Money);
        Assert.Equal(2, back.ShiftsWon);
        Assert.Equal(p.UpgradeMask, back.UpgradeMask);
        Assert.Equal(p.movedStations, back.movedStations);
        // No file named path plus ".tmp" may remain after saving.
        Assert.False(File.Exists(path + ".tmp"));
    }

    [Fact]
    public void Load_of_a_missing_corrupt_or_locked_file_starts_over()
    {
        Directory.CreateDirectory(_dir);
        var path = Path.Combine(_dir, "progress.json");
        // A missing file gives a fresh level 1, and a truncated one gives money 0.
        Assert.Equal(1, BakeryProgress.Load(path).Level);

        File.WriteAllText(path, "{\"level\":3,\"money\":7");
        Assert.Equal(0, BakeryProgress.Load(path).Money);

        File.WriteAllText(path, "{\"level\":3,\"money\":7}");
        // An exclusive FileShare.None handle makes reading fail, so Load starts over; once it is
        // released the same file loads level 3.
        using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            Assert.Equal(1, BakeryProgress.Load(path).Level);
        Assert.Equal(3, BakeryProgress.Load(path).Level);
    }
}
