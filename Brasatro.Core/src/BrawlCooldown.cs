/*
 * Limits how often a player can slap or punch. Each successful TryUse moves the ready time forward
 * by that attack's cooldown, and the MinValue start makes the first use always succeed.
 */
namespace Brasatro.Core;

public sealed class BrawlCooldown
{
    private double _readyAt = double.MinValue;

    public bool Ready(double now) => now >= _readyAt;

    public bool TryUse(double now, bool punch)
    {
        if (!Ready(now)) return false;
        _readyAt = now + BrawlRules.Cooldown(punch);
        return true;
    }
}
