namespace Brasatro.Core;

/// <summary>
/// What one container is for.
/// </summary>
public enum ProductFilter
{
    /// <summary>Anything.</summary>
    Any,

    GoodGoods,

    CroissantsOnly,

    FlourOnly,

    DoughOnly,
}

/// <summary>Pure decisions about what a container will accept and what its prompt should say.</summary>
public static class ProductStack
{
    const byte RejectBit = 128;

    /// <summary>
    /// The product sits in the low seven bits and the reject flag in bit 7. This relies on every
    /// DoughState value being below 128.
    /// </summary>
    public static byte Encode(DoughState s, bool reject) => (byte)((byte)s | (reject ? RejectBit : 0));

    /// <summary>
    /// Masking off bit 7 recovers the state whatever the reject flag was.
    /// </summary>
    public static DoughState State(byte b) => (DoughState)(b & ~RejectBit);

    public static bool IsReject(byte b) => (b & RejectBit) != 0;

    /// <summary>Whether <paramref name="f"/> takes this product. Any takes everything; every other filter takes only its own kind, and no rejects.</summary>
    public static bool Accepts(ProductFilter f, DoughState s, bool reject) => f switch
    {
        ProductFilter.Any => true,
        ProductFilter.CroissantsOnly => s == DoughState.Croissant && !reject,
        ProductFilter.FlourOnly => (s == DoughState.Flour || s == DoughState.SiftedFlour) && !reject,
        ProductFilter.DoughOnly => (s == DoughState.Dough || s == DoughState.Kneaded || s == DoughState.Proofed) && !reject,
        _ => Rejects.Deliverable(s, reject),
    };

    /// <summary>Whether this container takes this product right now: it takes the kind, and a slot is free.</summary>
    public static bool CanPut(ProductFilter f, DoughState s, bool reject, int count, int capacity)
        => count < capacity && Accepts(f, s, reject);

    /// <summary>
    /// The prompt of a container: what the player can do at it, given what he holds and what it has.
    /// Null means there is nothing to do.
    /// </summary>
    public static string Hint(ContainerTexts t, ProductFilter f, DoughState? held, bool heldReject,
                              bool trayInHand, bool trayHasFitting, int count, int capacity)
    {
        // When a tray is in hand, it takes priority over anything else held. Without a fitting
        // item on the tray there is no prompt at all.
        if (trayInHand) return trayHasFitting ? Loc.T(count < capacity ? t.FromTray : t.Full) : null;
        if (held is { } s)
            return !Accepts(f, s, heldReject)
                ? (Products.IsGood(s) && heldReject ? ShopShelfRules.NotForSale : null)   // a reject still announces the refusal
                : Loc.T(count < capacity ? t.Put : t.Full);
        // With empty hands the Take prompt appears only while the container holds something.
        return count <= 0 ? null : Loc.T(t.Take);
    }
}

/// <summary>A container's prompts, in English; they are translated when shown.</summary>
public sealed class ContainerTexts
{
    public string Put;
    public string Full;
    public string Take;
    public string FromTray;
}
