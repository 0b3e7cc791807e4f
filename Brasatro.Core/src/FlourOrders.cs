/*
 * Sets the price, sack count, delivery delay and minimum level for flour orders. Sack orders and
 * tanker orders differ, and the BigOrder and FastDelivery bits in the upgrade mask change them.
 * Check combines these with the level, money and van state into a single OrderResult, which
 * ResultText turns into a message.
 */
namespace Brasatro.Core;

/// <summary>Objednávky múky z terminálu.</summary>
public static class FlourOrders
{
    public const int SackPortions = 8;
    public const int SacksPerOrder = 4;
    public const int SackPrice = 30;
    public const int TankerPortions = 60;
    public const int TankerPrice = 200;

    public const float DeliverySeconds = 20f;

    /// <summary>
    /// BigOrder doubles the order from 4 sacks to 8.
    /// </summary>
    public static int Sacks(int upgradeMask) =>
        Upgrades.Has(upgradeMask, UpgradeId.BigOrder) ? SacksPerOrder * 2 : SacksPerOrder;

    /// <summary>
    /// Every kind except Tanker is priced as sacks: 4·30 = 120, or 240 with BigOrder. A tanker
    /// costs a flat 200.
    /// </summary>
    public static int Price(FlourOrderKind kind, int upgradeMask) =>
        kind != FlourOrderKind.Tanker ? Sacks(upgradeMask) * SackPrice : TankerPrice;

    /// <summary>
    /// FastDelivery halves the 20 s wait to 10 s.
    /// </summary>
    public static float Delay(int upgradeMask) =>
        Upgrades.Has(upgradeMask, UpgradeId.FastDelivery) ? DeliverySeconds / 2f : DeliverySeconds;

    /// <summary>
    /// Sacks unlock at level 2 and tankers at level 3.
    /// </summary>
    public static int MinLevel(FlourOrderKind kind) => kind != FlourOrderKind.Tanker ? 2 : 3;

    /// <summary>
    /// The order of the checks decides which message the player sees. A low level is reported even
    /// when the van is also busy, and a busy van is reported before a lack of money.
    /// </summary>
    public static OrderResult Check(FlourOrderKind kind, int level, int money, int upgradeMask, bool vanBusy)
    {
        if (level < MinLevel(kind)) return OrderResult.WrongLevel;
        if (vanBusy) return OrderResult.Busy;
        if (money < Price(kind, upgradeMask)) return OrderResult.NotEnoughMoney;
        return OrderResult.Ok;
    }

    public static string Label(FlourOrderKind kind, int upgradeMask) => kind != FlourOrderKind.Tanker
        ? Loc.F("{0} flour sacks · {1} $", Sacks(upgradeMask), Price(kind, upgradeMask))
        : Loc.F("Tanker {0} portions · {1} $", TankerPortions, TankerPrice);

    public static string ResultText(OrderResult r) => r switch
    {
        OrderResult.Ok => Loc.T("The order is on its way!"),
        OrderResult.Busy => Loc.T("A delivery is already on the way"),
        OrderResult.NotEnoughMoney => Loc.T("Not enough money in the bank"),
        OrderResult.NoVan => Loc.T("There is no delivery van"),
        _ => Loc.T("Not possible yet at this level"),
    };
}
