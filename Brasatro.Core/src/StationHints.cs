/*
 * Chooses the localized prompt shown near the cursor at each station from what the player holds
 * and the station's state, with null meaning no prompt. Each property calls Loc.T every time it is
 * read rather than keeping the result.
 */
namespace Brasatro.Core;


/// <summary>Mesajele afișate lângă cursor la stațiile de lucru.</summary>
public static class StationHints
{
    public static string TakeFlour => Loc.T("Take flour (E)");
    public static string PourFlour => Loc.T("Pour in the flour (E)");
    public static string PourWater => Loc.T("Pour in the water (E)");
    public static string FillJug => Loc.T("Fill the jug (E)");
    public static string Knead => Loc.T("Knead (Hold E)");
    public static string TakeDough => Loc.T("Take the dough (E)");
    public static string BowlFull => Loc.T("The bowl is full");
    public static string NeedFlourAndWater => Loc.T("You need flour and water");
    public static string SiftFirst => Loc.T("Sift the flour first");
    public static string OvenIn => Loc.T("Put in the oven (E)");
    public static string OvenOut => Loc.T("Take out of the oven (E)");
    public static string Deliver => Loc.T("Deliver the order (E)");
    public static string OvenBusy => Loc.T("The oven is busy");
    public static string FreeHand => Loc.T("Pick an empty slot (1/2/3)");

    public static string? FlourSack(bool hasFreeSlot) => hasFreeSlot ? TakeFlour : null;

    public static string? Sink(bool holdingEmptyJug) => holdingEmptyJug ? FillJug : null;

    /// <summary>
    /// Checks run in priority order: a kneaded bowl, then a mixed bowl, then what is held. Holding
    /// sifted flour gives PourFlour over a Water bowl and BowlFull over a Flour bowl. Only jug ==
    /// true counts, so false or null falls through to NeedFlourAndWater.
    /// </summary>
    public static string? Mixer(BowlState bowl, DoughState? held, bool? jug, bool handFree)
    {
        if (bowl == BowlState.Kneaded) return handFree ? TakeDough : FreeHand;
        if (bowl == BowlState.Mix) return Knead;
        if (held == DoughState.Flour) return SiftFirst;
        if (held == DoughState.SiftedFlour)
            return (bowl == BowlState.Empty || bowl == BowlState.Water) ? PourFlour : BowlFull;
        if (jug == true) return (bowl == BowlState.Empty || bowl == BowlState.Flour) ? PourWater : BowlFull;
        return NeedFlourAndWater;
    }

    /// <summary>
    /// An empty oven prompts only for an item that can be baked. An occupied oven gives OvenOut to
    /// an empty hand, OvenBusy when a bakeable item is held, and FreeHand for anything else.
    /// </summary>
    public static string? Oven(bool ovenOccupied, DoughState? held)
    {
        if (!ovenOccupied)
            return held != null && Baking.CanBake(held.Value) ? OvenIn : null;
        if (held != null) return Baking.CanBake(held.Value) ? OvenBusy : FreeHand;
        return OvenOut;
    }

    public static string? Counter(DoughState? held) => held != null && Products.IsGood(held.Value) ? Deliver : null;
}
