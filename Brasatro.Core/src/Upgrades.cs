/*
 * Keeps the catalogue of equipment that can be bought and the int bit mask that records which
 * pieces are owned. Each UpgradeInfo holds an id, a price, the building level it needs, and
 * English name and description texts that are translated when read. Get looks entries up in All.
 * Bit and Has map each id to one bit of the mask, which BakeryProgress builds through UpgradeMask
 * and reads back in FromState. KneadMultiplier reads that mask to pick the kneading speed.
 */
namespace Brasatro.Core;

/// <summary>One thing that can be bought: what it is, what it costs, what level it needs first.</summary>
public readonly struct UpgradeInfo
{
    public readonly UpgradeId Id;
    public readonly int Price;

    /// <summary>The building level this needs first.</summary>
    public readonly int Level;

    /// <summary>
    /// Kept in English; Name and Description pass them through Loc.T on every read, so the text
    /// follows whatever language is current.
    /// </summary>
    readonly string _name, _description;

    public UpgradeInfo(UpgradeId id, string name, string description, int price, int level)
        { Id = id; _name = name; _description = description; Price = price; Level = level; }

    public string Name => Loc.T(_name);
    public string Description => Loc.T(_description);
}

/// <summary>
/// The equipment that can be bought, and the bit mask that records what is owned.
/// </summary>
public static class Upgrades
{
    /// <summary>
    /// Get scans this array from the start, so if an id were listed twice, its first entry would
    /// win.
    /// </summary>
    public static readonly UpgradeInfo[] All =
    {
        new(UpgradeId.SecondOven,     "Second oven",
            "Bake two baguettes at once.", price: 400, level: 1),
        new(UpgradeId.FastMixer,      "Faster mixer",
            "Kneading goes 1.5x faster.", price: 250, level: 1),
        new(UpgradeId.CoolingRack,    "Cooling rack",
            "Keeps 4 baguettes off the floor.", price: 150, level: 1),
        new(UpgradeId.WaterHose,      "Water hose",
            "Fill the mixers straight from the tap. No more jugs.", price: 120, level: 1),
        new(UpgradeId.AutoSifter,     "Automatic sifter",
            "Pour in the flour and it sifts by itself.", price: 350, level: 1),

        new(UpgradeId.SecondProofer,  "Bigger proofer",
            "4 more places in every proofer.", price: 300, level: 2),
        new(UpgradeId.FastDelivery,   "Fast delivery",
            "Ordered flour arrives twice as fast.", price: 200, level: 2),
        new(UpgradeId.BigOrder,       "Big order",
            "One order brings 8 sacks instead of 4.", price: 150, level: 2),

        new(UpgradeId.FastPump,       "Strong pump",
            "The pump fills the silo twice as fast.", price: 350, level: 3),
        new(UpgradeId.Thermostat,     "Digital thermostat",
            "The conveyor oven tells you if it is too hot or too cold.", price: 500, level: 2),
        new(UpgradeId.RotaryOven,     "Rotary oven",
            "A rack with 8 places and adjustable temperature.", price: 1500, level: 3),
        new(UpgradeId.FastBelts,      "Faster motors",
            "Conveyor belts run 50% faster.", price: 600, level: 3),

        new(UpgradeId.MaintenanceKit, "Maintenance kit",
            "Machines break half as often and are repaired faster.", price: 2000, level: 4),
        new(UpgradeId.BigBoxes,       "Big boxes",
            "The packer puts 6 loaves in a box, not 4.", price: 1200, level: 4),
    };

    /// <summary>How much faster kneading goes with the Faster mixer.</summary>
    public const float FastMixerSpeed = 1.5f;

    public static UpgradeInfo Get(UpgradeId id)
    {
        foreach (var u in All) if (u.Id == id) return u;
        // Reached when no entry in All has this id; CanBuy and TryBuy call Get first, so they
        // throw in that case too.
        throw new System.ArgumentOutOfRangeException(nameof(id));
    }

    /// <summary>
    /// The bit position is the enum's numeric value; for example, an id with value 3 gives 1
    /// &lt;&lt; 3 = 8.
    /// </summary>
    public static int Bit(UpgradeId id) => 1 << (int)id;
    /// <summary>
    /// For example, mask 8 and an id with value 3 give 8 &amp; 8, which is not zero, so the id
    /// counts as owned.
    /// </summary>
    public static bool Has(int mask, UpgradeId id) => (mask & Bit(id)) != 0;

    /// <summary>The kneading speed factor for an owned-upgrades mask.</summary>
    public static float KneadMultiplier(int mask) => Has(mask, UpgradeId.FastMixer) ? FastMixerSpeed : 1f;
}
