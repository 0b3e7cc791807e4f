/*
 * Checks the packer's rules: pieces fill a box until it closes, a closed box blocks further pieces
 * until taken, unsellable or rejected pieces are turned away without counting, and the box size
 * follows the big-box upgrade.
 */
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

public class PackerRulesTests
{
    [Fact]
    public void Fills_a_box_then_refuses_until_it_is_taken()
    {
        var p = new PackerRules();
        Assert.Equal(MachineState.Idle, p.State);
        // BoxSize - 1 pieces just pack; the next one closes the box and the count goes back to
        // zero.
        for (int i = 1; i < PackerRules.BoxSize; i++) Assert.Equal(PackResult.Packed, p.Add(DoughState.Baked, false));
        Assert.Equal(MachineState.Working, p.State);
        // A croissant can fill the last place, so a box may mix kinds.
        Assert.Equal(PackResult.BoxReady, p.Add(DoughState.Croissant, false));
        Assert.Equal(0, p.InBox);
        Assert.Equal(MachineState.Done, p.State);
        Assert.Equal(PackResult.Refused, p.Add(DoughState.Baked, false));
        Assert.Equal(1, p.BoxesWaiting);

        Assert.True(p.TakeBox());
        Assert.False(p.TakeBox());
        Assert.Equal(PackResult.Packed, p.Add(DoughState.Baked, false));
    }

    [Theory]
    [InlineData(DoughState.Burnt, false)]
    [InlineData(DoughState.Hard, false)]
    [InlineData(DoughState.Kneaded, false)]
    [InlineData(DoughState.Baked, true)]
    public void Undeliverable_pieces_are_rejected_without_counting(DoughState s, bool reject)
    {
        var p = new PackerRules();
        p.Add(DoughState.Baked, false);
        Assert.Equal(PackResult.Rejected, p.Add(s, reject));
        Assert.Equal(1, p.InBox);
    }

    [Fact]
    public void Big_boxes_hold_six_and_a_lowered_size_closes_on_the_next_piece()
    {
        var p = new PackerRules { Size = PackerRules.SizeFor(Upgrades.Bit(UpgradeId.BigBoxes)) };
        for (int i = 1; i < 6; i++) Assert.Equal(PackResult.Packed, p.Add(DoughState.Baked, false));
        Assert.Equal(PackResult.BoxReady, p.Add(DoughState.Baked, false));
        p.TakeBox();

        Assert.Equal(PackerRules.BoxSize, PackerRules.SizeFor(Upgrades.Bit(UpgradeId.FastBelts)));
        // Three pieces are already in when the size drops to 2, yet the next piece still closes
        // the box.
        for (int i = 0; i < 3; i++) p.Add(DoughState.Baked, false);
        p.Size = 2;
        Assert.Equal(PackResult.BoxReady, p.Add(DoughState.Baked, false));
    }
}
