namespace Brasatro.Core;

/// <summary>
/// The order board shows how many items the customer wants and how long we have. Baked baguettes
/// count toward it, and so do croissants and boxes when some are ordered.
/// </summary>
public sealed class OrderBoard
{
    readonly int _moneyPerItem;

    public OrderBoard(int required = 2, float seconds = 180f, int moneyPerItem = 100, int croissants = 0, int boxes = 0)
    {
        Required      = required;
        TimeLeft      = seconds;
        _moneyPerItem = moneyPerItem;
        // Boxes take their share first and croissants get what is left, so boxes + croissants
        // never exceed required. Negative counts become 0.
        RequiredBoxes        = System.Math.Max(0, System.Math.Min(boxes, required));
        RequiredCroissants   = System.Math.Max(0, System.Math.Min(croissants, required - RequiredBoxes));
    }

    /// <summary>This shift's board with some of it ordered as croissants.</summary>
    public OrderBoard WithCroissants(int croissants) => new(Required, TimeLeft, _moneyPerItem, croissants, RequiredBoxes);

    /// <summary>Level N's shift (1-based). Each one asks for a little more than the last.</summary>
    public static OrderBoard ForLevel(int level)
    {
        // Level 1 asks for 2 items in 180 s. Each level adds one item up to 6, and 25 s up to 280
        // s from level 5 on.
        var n = level < 1 ? 0 : level - 1;
        return new(required: System.Math.Min(2 + n, 6), seconds: 180f + 25f * System.Math.Min(n, 4));
    }

    /// <summary>Everything on this board: baguettes, croissants and boxes together.</summary>
    public int Required { get; }

    public int RequiredCroissants { get; }
    public int DeliveredCroissants { get; private set; }

    /// <summary>Boxes on this board.</summary>
    public int RequiredBoxes { get; }

    /// <summary>Boxes delivered.</summary>
    public int DeliveredBoxes { get; private set; }

    /// <summary>Baguettes on this board: the rest of the order, after croissants and boxes.</summary>
    public int RequiredBaguettes => Required - RequiredCroissants - RequiredBoxes;
    /// <summary>
    /// Baguettes are not counted on their own; they are whatever remains of Delivered after
    /// croissants and boxes.
    /// </summary>
    public int DeliveredBaguettes => Delivered - DeliveredCroissants - DeliveredBoxes;

    /// <summary>True while the customer is waiting on a box.</summary>
    public bool WantsBox => Result == ShiftResult.InProgress && DeliveredBoxes < RequiredBoxes;

    /// <summary>A box was handed over. False if none are left to ask for.</summary>
    public bool DeliverBox()
    {
        if (!WantsBox) return false;
        DeliveredBoxes++;
        // Count raises Delivered, so a box lowers the baguette total by nothing, because
        // DeliveredBaguettes subtracts it straight back.
        Count();
        return true;
    }

    /// <summary>Whether the customer wants this product now: baked baguettes and croissants, each up to its share of the order.</summary>
    public bool Wants(DoughState s) => Result == ShiftResult.InProgress
        && (s == DoughState.Baked     ? DeliveredBaguettes < RequiredBaguettes
          : s == DoughState.Croissant ? DeliveredCroissants < RequiredCroissants
          : false);

    /// <summary>What one delivered item is worth.</summary>
    public int MoneyPerItem => _moneyPerItem;
    public int Delivered { get; private set; }
    public int Money { get; private set; }
    public float TimeLeft { get; private set; }
    public ShiftResult Result { get; private set; }

    /// <summary>Ticks the shift clock. Running out of time loses the shift.</summary>
    public void Tick(float dt)
    {
        // Once the shift is won or lost, the clock stops and TimeLeft stays where it was.
        if (Result != ShiftResult.InProgress) return;
        TimeLeft -= dt;
        if (TimeLeft <= 0) { TimeLeft = 0; Result = ShiftResult.Lost; }
    }

    /// <summary>True when <paramref name="s"/> is the right product for this board. Counts toward the win.</summary>
    public bool Deliver(DoughState s)
    {
        // Wants refuses anything once the result is settled and any kind whose share is full, so
        // overflow is never counted.
        if (!Wants(s)) return false;
        if (s == DoughState.Croissant) DeliveredCroissants++;
        Count();
        return true;
    }

    void Count()
    {
        Delivered++;
        Money += _moneyPerItem;
        // The win only looks at the total. The share checks in Wants and WantsBox are what keep
        // the mix right.
        if (Delivered >= Required) Result = ShiftResult.Won;
    }
}
