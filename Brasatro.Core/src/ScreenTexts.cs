/*
 * Supplies the text for machine screens: a localized label, a hex color and a needs-help flag for
 * each machine state. It also builds the page count and header of the paged machine list and the
 * shift summary, with colored values embedded as rich-text color tags.
 */
namespace Brasatro.Core;

public static class ScreenTexts
{
    /// <summary>
    /// The default arm covers TooCold and any state not listed.
    /// </summary>
    public static string StateLabel(MachineState s) => s switch
    {
        MachineState.Idle => Loc.T("IDLE"),
        MachineState.Working => Loc.T("WORKING"),
        MachineState.Done => Loc.T("DONE"),
        MachineState.Broken => Loc.T("BROKEN"),
        MachineState.Clogged => Loc.T("CLOGGED"),
        MachineState.NoFlour => Loc.T("NO FLOUR"),
        MachineState.TooHot => Loc.T("TOO HOT"),
        _ => Loc.T("TOO COLD"),
    };

    public static string StateColor(MachineState s) => s switch
    {
        MachineState.Idle => "#9AA39C",
        MachineState.Working => "#5CF05A",
        MachineState.Done => "#5ED8FF",
        MachineState.Broken => "#FF3B30",
        MachineState.Clogged => "#FF9A2E",
        MachineState.NoFlour => "#FFE14D",
        MachineState.TooHot => "#FF5A2E",
        _ => "#8EC9FF",
    };

    public static bool NeedsHelp(MachineState s) =>
        s is MachineState.Broken or MachineState.Clogged or MachineState.NoFlour
      or MachineState.TooHot or MachineState.TooCold;

    /// <summary>Pocet stranok pre daný pocet riadkov.</summary>
    public static int PageCount(int items, int rowsPerPage)
    {
        // An empty list still counts as one page. Otherwise the division rounds up: 7 items at 3
        // per page gives 3 pages.
        if (items <= 0) return 1;
        return (items + rowsPerPage - 1) / rowsPerPage;
    }

    /// <summary>Titulok listovacieho skrina.</summary>
    public static string Title(int page, int pages, int count)
    {
        if (pages <= 1)
            return count == 0
                ? Loc.T("<b>MACHINES</b> <color=#6B8F6E>no machines</color>")
                : Loc.F("<b>MACHINES</b> <color=#6B8F6E>{0}</color>", count);
        // page is zero-based, so it is shown as page + 1.
        return Loc.F("<b>MACHINES</b> <color=#6B8F6E>{0} · page {1}/{2}</color>", count, page + 1, pages);
    }

    /// <summary>Riadok smeny.</summary>
    public static string Shift(int shift, int delivered, int required, int money,
                               float timeLeft, int rejects)
    {
        // The time rounds up, so 0.2 s shows 0:01; a negative time shows 0:00.
        int s = (int)System.Math.Ceiling(System.Math.Max(0f, timeLeft));
        // For example, 125 s becomes "2:05".
        var t = $"{s / 60}:{s % 60:00}";
        // The time turns red below 30 s, and the rejects count turns orange once it is above zero.
        var tc = timeLeft < 30f ? "#FF5A2E" : "#E8F5E9";
        return Loc.F("<color=#5CF05A><b>SHIFT {0}</b></color>\n" +
               "Orders <color=#FFE14D>{1}/{2}</color>\n" +
               "Money <color=#FFE14D>{3} $</color>\n" +
               "Time <color={4}>{5}</color>\n" +
               "Rejects <color={6}>{7}</color>",
               shift, delivered, required, money, tc, t,
               rejects > 0 ? "#FF9A2E" : "#E8F5E9", rejects);
    }

    public static string NoShift => Loc.T("<color=#5CF05A><b>SHIFT</b></color>\n" +
        "<color=#6B8F6E>—</color>");

    public static string Alarm =>
        Loc.T("<color=#FFFFFF><b>!!! EMERGENCY !!!</b></color>\nSomeone pressed\nthe red button.");
}
