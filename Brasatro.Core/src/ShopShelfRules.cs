namespace Brasatro.Core;

/// <summary>
/// The shop shelf: the displayed loaves and their sales while the shift runs.
/// </summary>
public static class ShopShelfRules
{
    /// <summary>How many loaves fit on the shelf.</summary>
    public const int Capacity = 6;

    /// <summary>One loaf is sold every this often while the shift runs and the shelf isn't empty.</summary>
    public const float SaleEvery = 20f;

    /// <summary>Adds <paramref name="dt"/> to the timer and returns the new phase. Time only runs while loaves are waiting to be sold.</summary>
    public static float Tick(float timer, float dt, bool shiftRunning, bool anyDisplayed, out bool sale)
    {
        sale = false;
        // Returning 0 when the shelf empties or the shift stops resets the phase, so the first
        // sale after restocking is a full 20 s away.
        if (!shiftRunning || !anyDisplayed) return 0f;
        timer += dt;
        if (timer < SaleEvery) return timer;
        sale = true;   // the remainder carries over: a sale due at 21 s makes the next one 1 s sooner, not 20
        // Only one sale is reported per call. A dt of 45 s returns 25 s, and the next call sells
        // again.
        return timer - SaleEvery;
    }

    public static readonly ContainerTexts Texts = new()
    {
        Put      = "Put up for sale (E)",
        Full     = "The shelf is full",
        Take     = "Take from the shelf (E)",
        FromTray = "Put up for sale from the tray (E)",
    };

    public static string NotForSale => Loc.T("Reject! Can't sell this");

    /// <summary>The label shown when a sale rings up.</summary>
    public static string SaleLabel(int money) => $"+{money} $";
}
