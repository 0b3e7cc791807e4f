/*
 * A state machine for one delivery van. Start is accepted only while the van is Away. Tick then
 * moves it OnTheWay (waiting Delay) → Arriving (DriveSeconds) → Parked → Leaving → Away. A sack
 * van unloads once and Tick reports that moment by returning true. A tanker stays parked while
 * DrawTank removes portions, and leaves when it is empty or has waited too long. Go resets Timer
 * at every phase change, so each phase measures its own time.
 */
namespace Brasatro.Core;

/// <summary>Dodávka s múkou: cesta, príjazd, vykládka a odchod.</summary>
public sealed class DeliveryRun
{
    public const float DriveSeconds = 6f;
    public const float UnloadAfter = 1.5f;
    public const float LeaveAfterUnload = 3f;

    public const float TankerMaxWait = 150f;

    public VanPhase Phase { get; private set; }
    public FlourOrderKind Kind { get; private set; }
    public float Timer { get; private set; }
    public float Delay { get; private set; }

    public int Sacks { get; private set; }

    public float TankPortions { get; private set; }

    public bool Unloaded { get; private set; }

    public bool Busy => Phase != VanPhase.Away;

    /// <summary>
    /// For example, with delay 20 and Timer 5 while on the way, arrival is 15 + 6 = 21 s away.
    /// </summary>
    public float SecondsToArrival => Phase switch
    {
        VanPhase.OnTheWay => System.Math.Max(0, Delay - Timer) + DriveSeconds,
        VanPhase.Arriving => System.Math.Max(0, DriveSeconds - Timer),
        _ => 0f,
    };

    public bool Start(FlourOrderKind kind, int sacks, float delay)
    {
        if (Busy) return false;
        Kind = kind;
        // Only the quantity that matches the kind is kept; the other one is zeroed.
        Sacks = kind == FlourOrderKind.Sacks ? sacks : 0;
        TankPortions = kind == FlourOrderKind.Tanker ? FlourOrders.TankerPortions : 0f;
        // A negative delay becomes 0, so the first Tick moves straight to Arriving.
        Delay = System.Math.Max(0, delay);
        Unloaded = false;
        Go(VanPhase.OnTheWay);
        return true;
    }

    private void Go(VanPhase p) { Phase = p; Timer = 0f; }

    /// <summary>Vráti true v okamihu, keď sa vrecia vyložia.</summary>
    public bool Tick(float dt)
    {
        if (Phase == VanPhase.Away) return false;
        // When a phase changes, Go resets Timer to 0 and the leftover dt is dropped. At most one
        // phase change happens per Tick.
        Timer += dt;
        switch (Phase)
        {
            case VanPhase.OnTheWay:
                if (Timer >= Delay) Go(VanPhase.Arriving);
                break;
            case VanPhase.Arriving:
                if (Timer >= DriveSeconds) Go(VanPhase.Parked);
                break;
            case VanPhase.Parked:
                if (Kind == FlourOrderKind.Sacks)
                {
                    // This returns true exactly once per sack delivery, on the tick when unloading
                    // happens.
                    if (!Unloaded && Timer >= UnloadAfter) { Unloaded = true; return true; }
                    // The van leaves 3 s after unloading, which is 4.5 s after it parked.
                    if (Unloaded && Timer >= UnloadAfter + LeaveAfterUnload) Go(VanPhase.Leaving);
                }
                else if (TankPortions <= 0 || Timer >= TankerMaxWait)
                    Go(VanPhase.Leaving);
                break;
            case VanPhase.Leaving:
                // Away is the idle phase again, so Start takes a new order after this.
                if (Timer >= DriveSeconds) Go(VanPhase.Away);
                break;
        }
        return false;
    }

    public float DrawTank(float amount)
    {
        if (Phase != VanPhase.Parked || Kind != FlourOrderKind.Tanker || amount <= 0) return 0f;
        // Never draws more than is left. The return value is what was actually taken, and it may
        // be less than asked.
        var drawn = System.Math.Min(amount, TankPortions);
        TankPortions -= drawn;
        return drawn;
    }

    public bool TankerReady => Phase == VanPhase.Parked && Kind == FlourOrderKind.Tanker && TankPortions > 0f;

    /// <summary>
    /// The doors open linearly over 0.8 s of being parked.
    /// </summary>
    public float DoorsOpen => Phase == VanPhase.Parked
        ? System.Math.Min(1f, Timer / 0.8f)
        : 0f;
}
