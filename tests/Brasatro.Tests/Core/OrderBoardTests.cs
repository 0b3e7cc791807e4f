/*
 * Exercises the shift's order board: how an order splits into boxes, croissants and baguettes, how
 * size and time grow by level, which deliveries count, and how a win freezes the clock while
 * running out of time ends the shift.
 */
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

public class OrderBoardTests
{
    /// <summary>
    /// Negative shares count as zero, so a required 2 with shares of -1 and -3 falls wholly to
    /// baguettes.
    /// </summary>
    [Theory]
    [InlineData(4, 1, 2, 1, 2, 1)]
    [InlineData(3, 5, 2, 1, 2, 0)]   // boxes take their share first
    [InlineData(2, 0, 5, 0, 2, 0)]
    [InlineData(2, -1, -3, 0, 0, 2)]
    public void Shares_never_exceed_the_order(int required, int croissants, int boxes, int expCroissants, int expBoxes, int expBaguettes)
    {
        var b = new OrderBoard(required, croissants: croissants, boxes: boxes);
        Assert.Equal(expCroissants, b.RequiredCroissants);
        Assert.Equal(expBoxes, b.RequiredBoxes);
        Assert.Equal(expBaguettes, b.RequiredBaguettes);
    }

    /// <summary>
    /// From level 5 on the board stays at 6 items and 280 seconds, as level 9 shows.
    /// </summary>
    [Theory]
    [InlineData(0, 2, 180f)]
    [InlineData(3, 4, 230f)]
    [InlineData(5, 6, 280f)]
    [InlineData(9, 6, 280f)]
    public void ForLevel_grows_then_caps(int level, int required, float seconds)
    {
        var b = OrderBoard.ForLevel(level);
        Assert.Equal(required, b.Required);
        Assert.Equal(seconds, b.TimeLeft);
    }

    [Fact]
    public void Each_kind_is_taken_up_to_its_share_and_the_win_stops_the_clock()
    {
        // Three items with one croissant and one box leave one baguette; three deliveries at 50
        // each make the 150 checked below.
        var b = new OrderBoard(3, 60f, moneyPerItem: 50, croissants: 1, boxes: 1);
        Assert.False(b.Deliver(DoughState.Burnt));
        Assert.False(b.Deliver(DoughState.Kneaded));
        Assert.True(b.Deliver(DoughState.Baked));
        // The single baguette share is already filled, so a second baked loaf is refused.
        Assert.False(b.Deliver(DoughState.Baked));
        Assert.True(b.Deliver(DoughState.Croissant));
        Assert.False(b.Deliver(DoughState.Croissant));
        Assert.Equal(ShiftResult.InProgress, b.Result);
        Assert.True(b.DeliverBox());
        Assert.Equal(ShiftResult.Won, b.Result);
        Assert.Equal(3, b.Delivered);
        Assert.Equal(1, b.DeliveredBaguettes);
        Assert.Equal(150, b.Money);
        Assert.False(b.DeliverBox());
        // After the win a tick changes nothing; the 60 seconds are intact because no tick came
        // before.
        b.Tick(100f);
        Assert.Equal(ShiftResult.Won, b.Result);
        Assert.Equal(60f, b.TimeLeft);
    }

    [Fact]
    public void Running_out_of_time_loses_and_refuses_deliveries()
    {
        var b = new OrderBoard(2, 10f, croissants: 0, boxes: 1);
        b.Tick(4f);
        Assert.Equal(ShiftResult.InProgress, b.Result);
        // 4 + 7 seconds overruns the 10 given, and the time left stops at zero.
        b.Tick(7f);
        Assert.Equal(ShiftResult.Lost, b.Result);
        Assert.Equal(0f, b.TimeLeft);
        Assert.False(b.Deliver(DoughState.Baked));
        Assert.False(b.WantsBox);
        Assert.False(b.DeliverBox());
    }

    [Fact]
    public void WithCroissants_keeps_boxes_time_left_and_price()
    {
        var b = new OrderBoard(4, 100f, moneyPerItem: 30, boxes: 1);
        b.Tick(40f);
        var c = b.WithCroissants(5);
        Assert.Equal(60f, c.TimeLeft);
        Assert.Equal(1, c.RequiredBoxes);
        // Five croissants are capped at 3, what remains of the 4 items after the one box.
        Assert.Equal(3, c.RequiredCroissants);
        Assert.Equal(0, c.RequiredBaguettes);
        Assert.True(c.Deliver(DoughState.Croissant));
        Assert.Equal(30, c.Money);
    }
}
