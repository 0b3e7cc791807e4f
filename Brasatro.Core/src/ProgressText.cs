namespace Brasatro.Core;

/// <summary>The wording behind progress: money, levels, building names, upgrades.</summary>
public static class ProgressText
{
    /// <summary>What the board says when moving to the next level is possible.</summary>
    public static string MoveOn => Loc.T("WE'RE MOVING!");

    /// <summary>What the board says at the last level: nowhere left to move.</summary>
    public static string FinalStop => Loc.T("You made it to the factory! No more moving from here.");

    /// <summary>The building's display name for a level, clamped to 1–4.</summary>
    public static string Building(int level) => LevelScenes.DisplayName(System.Math.Max(1, System.Math.Min(4, level)));

    /// <summary>Both thresholds met: the money and the shifts.</summary>
    public static bool CanMoveOn(int level, int money, int shiftsWon) =>
        BakeryProgress.FromState(level, money, shiftsWon, 0).CanMoveOn;

    /// <summary>[####------] for a progress line. <paramref name="width"/> cells, filled to the next threshold.</summary>
    public static string Bar(int have, int need, int width)
    {
        // A zero target fills the bar. Example: 450 of 1200 over 10 cells gives 3 cells, since
        // integer division rounds down. Money above the target is capped.
        var filled = need <= 0 ? width : System.Math.Min(width, have * width / need);
        // A negative have gives a negative fill, which makes the string constructor throw. Callers
        // are expected to pass money and shifts of 0 or more.
        return "[" + new string('#', filled) + new string('-', width - filled) + "]";
    }

    /// <summary>The equipment screen: where you are, what you're after, how far you've got.</summary>
    public static string Screen(int level, int money, int shiftsWon)
    {
        // Level 4 and above is the last building. There is no goal or bar, because LevelTarget.For
        // gives 0 there.
        if (level >= 4)
            return Loc.F("> EQUIPMENT · LEVEL {0}\n{1}\n{2}\nBank: {3} $\n[E] buy equipment",
                         level, Building(level).ToUpperInvariant(), FinalStop, money);
        var target = LevelTarget.For(level);
        return Loc.F("> EQUIPMENT · LEVEL {0}\nBank: {1} $\nGoal: {2} $ + {3} shifts\n",
                     level, money, target.Money, target.Shifts) +
               $"$ {Bar(money, target.Money, 10)} {System.Math.Min(money, target.Money)}/{target.Money}\n" +
               Loc.F("Shifts {0} {1}/{2}\n",
                     Bar(shiftsWon, target.Shifts, target.Shifts), System.Math.Min(shiftsWon, target.Shifts), target.Shifts) +
               (CanMoveOn(level, money, shiftsWon) ? MoveOn + " [E]" : Loc.T("[E] buy equipment"));
    }

    /// <summary>The HUD's bottom line: money, level, and what the next one wants.</summary>
    public static string Status(int level, int money, int shiftsWon)
    {
        if (level >= 4)
            return Loc.F("Bank: {0} $   ·   Level {1}: {2}\n", money, level, Building(level)) + FinalStop;
        var target = LevelTarget.For(level);
        return Loc.F("Bank: {0} $   ·   Level {1}: {2}\n", money, level, Building(level)) +
               Loc.F("To move to {0}: {1} $ in the bank and {2} won shifts (now {3} $, {4} shifts)",
                     Building(level + 1), target.Money, target.Shifts, money, shiftsWon);
    }

    /// <summary>The board's headline when it's showing a move.</summary>
    public static string MovingTitle(int level) => Loc.F("Level {0}: {1}", level, Building(level));

    /// <summary>The buy button's label.</summary>
    public static string BuyLabel(BuyResult canBuy, int price) => canBuy switch
    {
        BuyResult.Ok             => Loc.F("Buy {0} $", price),
        BuyResult.AlreadyOwned   => Loc.T("Owned"),
        BuyResult.NotEnoughMoney => Loc.F("Need money ({0} $)", price),
        _                        => Loc.T("Not yet"),
    };
}
