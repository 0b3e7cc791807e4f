/*
 * Maps the game level to a mock desktop OS style and supplies that style's name, look and texts.
 * It also provides a fake install progress bar and step text that cannot reach 100% until loading
 * has finished.
 */
namespace Brasatro.Core;

public static class DoorsOs
{
    public const string ProgramName = "Utilaje.exe";

    /// <summary>
    /// The level is clamped to 1–4 and then reduced by one, so this relies on the enum order. Level
    /// 0 gives Doors98, and level 9 gives enum value 3, which Name shows as "Doors 11".
    /// </summary>
    public static OsStyle For(int level) => (OsStyle)(System.Math.Max(1, System.Math.Min(4, level)) - 1);

    public static string Name(OsStyle s) => s switch
    {
        OsStyle.Doors98 => "Doors 98",
        OsStyle.DoorsXP => "Doors XP",
        OsStyle.Doors7 => "Doors 7",
        _ => "Doors 11",
    };

    public static bool CrtMonitor(int level) => level <= 2;

    public static bool PixelFont(OsStyle s) => s == OsStyle.Doors98;

    public static int CornerRadius(OsStyle s) => s switch
    {
        OsStyle.Doors98 => 0,
        OsStyle.DoorsXP => 10,
        OsStyle.Doors7 => 8,
        _ => 6,
    };

    /// <summary>
    /// This relies on enum order: only Doors98 and DoorsXP show a Start label.
    /// </summary>
    public static string StartLabel(OsStyle s) => s <= OsStyle.DoorsXP ? Loc.T("start|Start") : "";

    public static string NoMoneyTitle => Loc.T("Error");

    public static string NoMoney => Loc.T("Insufficient funds. Try again after the shift.");

    public static string Installing(OsStyle s, int percent) =>
        Loc.F("Installing {0}... {1}%", Name(s), System.Math.Max(0, System.Math.Min(100, percent)));

    /// <summary>Pokrok inštalácie. Kým nie je načítané, zostane najviac na 99.</summary>
    public static int InstallPercent(float seconds, bool loaded)
    {
        if (loaded) return 100;
        if (seconds <= 0f) return 0;
        // This approaches 99 exponentially. At 1.1 s the value is 99·(1 − e⁻¹) ≈ 62.6, which
        // becomes 62. Because the cast truncates, the bar sits at 98 or 99 until loaded is true.
        var v = 99f * (1f - (float)System.Math.Exp(-seconds / 1.1f));
        return System.Math.Min(99, (int)v);
    }

    public static string InstallStep(int percent)
    {
        string[] steps =
        {
            "Copying croissants...", "Kneading the registry...", "Preheating the drivers...",
            "Removing crumbs from the keyboard...", "Almost done. Probably.",
        };
        // With five steps, 0–19% shows step 0 and 80–99% shows step 4. At 100%, the index would be
        // 5, so it is clamped to 4.
        var i = System.Math.Max(0, System.Math.Min(steps.Length - 1, percent * steps.Length / 100));
        return Loc.T(steps[i]);
    }
}
