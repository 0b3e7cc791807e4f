namespace Brasatro.Core;

/// <summary>
/// The bakery's saved progress: the building level (up to 4), the money earned, the shifts won toward
/// the next move, and the upgrades bought.
/// </summary>
[System.Serializable]
public sealed class BakeryProgress
{
    public const int MaxLevel = 4;

    public int level = 1;
    public int money;
    public int shiftsWon;
    public System.Collections.Generic.List<string> upgrades = new();   // UpgradeId.ToString() values

    /// <summary>
    /// It is cleaned on load by StationLayout.Clean, and nothing else here reads it.
    /// </summary>
    public System.Collections.Generic.List<string> movedStations = new();

    /// <summary>Bakery level, which is the same thing as the building number.</summary>
    public int Level => level;
    public int Money => money;
    public int ShiftsWon => shiftsWon;

    /// <summary>The money and shift thresholds for the next level.</summary>
    public LevelTarget Target => LevelTarget.For(level);

    public bool HasNextLevel => level < MaxLevel;

    /// <summary>Moving on needs the money <i>and</i> the shifts.</summary>
    public bool CanMoveOn => HasNextLevel && money >= Target.Money && shiftsWon >= Target.Shifts;

    /// <summary>
    /// Upgrades are stored by enum name, so renaming an UpgradeId member loses it from existing
    /// saves.
    /// </summary>
    public bool Owns(UpgradeId id) => upgrades.Contains(id.ToString());

    public int UpgradeMask
    {
        get
        {
            var m = 0;
            foreach (var u in Upgrades.All) if (Owns(u.Id)) m |= Upgrades.Bit(u.Id);
            return m;
        }
    }

    /// <summary>Builds a snapshot from plain state values and an upgrade mask.</summary>
    public static BakeryProgress FromState(int level, int money, int shiftsWon, int upgradeMask)
    {
        var p = new BakeryProgress { level = level, money = money, shiftsWon = shiftsWon };
        foreach (var u in Upgrades.All) if (Upgrades.Has(upgradeMask, u.Id)) p.upgrades.Add(u.Id.ToString());
        return p;
    }

    /// <summary>
    /// Zero or negative amounts are ignored, so Earn never lowers the money.
    /// </summary>
    public void Earn(int amount) { if (amount > 0) money += amount; }

    /// <summary>Spends <paramref name="amount"/> if it's there. False otherwise and the money is left alone.</summary>
    public bool TrySpend(int amount)
    {
        // A negative amount is refused so that spending can never add money.
        if (amount < 0 || money < amount) return false;
        money -= amount;
        return true;
    }

    /// <summary>Counts a won shift toward the move-on goal.</summary>
    public void RecordShift(bool won) { if (won) shiftsWon++; }

    public BuyResult CanBuy(UpgradeId id)
    {
        var u = Upgrades.Get(id);
        if (Owns(id)) return BuyResult.AlreadyOwned;
        // Level is the building the upgrade needs, so an upgrade from a later building is refused
        // until the move.
        if (u.Level > level) return BuyResult.WrongLevel;      // bought it a building early
        if (money < u.Price) return BuyResult.NotEnoughMoney;
        return BuyResult.Ok;
    }

    public BuyResult TryBuy(UpgradeId id)
    {
        var b = CanBuy(id);
        if (b != BuyResult.Ok) return b;
        money -= Upgrades.Get(id).Price;
        upgrades.Add(id.ToString());
        return BuyResult.Ok;
    }

    /// <summary>Moves you to the next building. Shift counter resets so the next goal reads from zero.</summary>
    public bool TryMoveOn()
    {
        if (!CanMoveOn) return false;
        level++;
        // Money is not reset, so the bank carries over to the next building.
        shiftsWon = 0;
        return true;
    }

    public string ToJson() => UnityEngine.JsonUtility.ToJson(this, prettyPrint: true);

    public static BakeryProgress FromJson(string json)
    {
        var p = new BakeryProgress();
        if (!string.IsNullOrWhiteSpace(json))
        {
            // FromJsonOverwrite fills only the fields in the file. Missing fields keep the
            // defaults set above, level 1 included.
            try { UnityEngine.JsonUtility.FromJsonOverwrite(json, p); }
            catch (System.Exception) { p = new BakeryProgress(); }   // corrupt file: start over
        }
        // Whatever is in the file is still data off disk, so sanitise all of it, not just a few fields.
        p.level    = System.Math.Max(1, System.Math.Min(MaxLevel, p.level));
        p.money    = System.Math.Max(0, p.money);
        p.shiftsWon = System.Math.Max(0, p.shiftsWon);
        var sane = new System.Collections.Generic.List<string>();
        // A null list from the file is treated as empty.
        foreach (var s in p.upgrades ?? new System.Collections.Generic.List<string>())
            if (System.Enum.TryParse(s, out UpgradeId id) && System.Enum.IsDefined(typeof(UpgradeId), id)
                && !sane.Contains(id.ToString())) sane.Add(id.ToString());
        p.upgrades = sane;                                     // unknown names and duplicates are dropped
        p.movedStations = StationLayout.Clean(p.movedStations);
        return p;
    }

    public void Save(string path)
    {
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        var tmp = path + ".tmp";
        // Writing to a temporary file first means the old save is never partly overwritten. A
        // crash between Delete and Move leaves only the .tmp file.
        System.IO.File.WriteAllText(tmp, ToJson());
        if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
        System.IO.File.Move(tmp, path);
    }

    public static BakeryProgress Load(string path)
    {
        // Only IO errors are caught here. Bad content is handled inside FromJson, and an
        // unsupported path still throws.
        try { return System.IO.File.Exists(path) ? FromJson(System.IO.File.ReadAllText(path)) : new BakeryProgress(); }
        catch (System.IO.IOException) { return new BakeryProgress(); }   // unreadable save: start over rather than crash the menu
    }
}
