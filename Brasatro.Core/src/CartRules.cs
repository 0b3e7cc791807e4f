namespace Brasatro.Core;

/// <summary>
/// The push cart: how much it holds, how it is pushed, and what tips it over.
/// </summary>
public static class CartRules
{
    /// <summary>How many items fit.</summary>
    public const int Capacity = 8;

    /// <summary>The speed a push on the handle brings the cart up to.</summary>
    public const float PushSpeed = 2.2f;

    /// <summary>An impulse at least this strong tips the cart.</summary>
    public const float ShoveTipImpulse = 5f;

    /// <summary>A crash at this speed or more tips the cart.</summary>
    public const float CrashTipSpeed = 3.2f;

    /// <summary>Below this up-axis Y the cart counts as tipped.</summary>
    public const float TippedUpY = 0.64f;

    /// <summary>
    /// Nothing here uses HoldSpeedScale, HandleGap, StuckDistance or StuckSeconds, so their meaning
    /// comes only from where they are read.
    /// </summary>
    public const float HoldSpeedScale = 0.75f;

    public const float HandleGap = 0.45f;

    /// <summary>The cart turns at most this far a second.</summary>
    public const float MaxTurnRate = 5f;

    /// <summary>Turning at this speed or more can tip the cart.</summary>
    public const float TurnTipSpeed = 3.4f;

    /// <summary>Speed times turn rate at or above this tips the cart.</summary>
    public const float TurnTipAccel = 9f;

    /// <summary>The lowest speed limit while someone holds the cart.</summary>
    public const float HoldWalkLimit = 3f;

    public const float StuckDistance = 0.9f;

    public const float StuckSeconds = 0.6f;

    public static readonly ContainerTexts Texts = new()
    {
        Put      = "Put on the cart (E)",
        Full     = "The cart is full",
        Take     = "Take from the cart (E)",
        FromTray = "Unload the tray onto the cart (E)",
    };

    /// <summary>The prompt for a tipped cart.</summary>
    public static string RightIt => Loc.T("Stand the cart up (E)");

    public static bool ShoveTips(float impulse) => impulse >= ShoveTipImpulse;

    public static bool CrashTips(float speed) => speed >= CrashTipSpeed;

    /// <summary>Whether a transform's up has gone far enough off vertical to call it tipped.</summary>
    public static bool IsTipped(float upY) => upY < TippedUpY;

    /// <summary>How much speed a push still adds, given the speed along the push.</summary>
    public static float PushBoost(float speedAlong) => System.Math.Max(0f, PushSpeed - speedAlong);

    public static string GrabHint => Loc.T("Grab the cart (G)");

    public static string ReleaseHint => Loc.T("Let go of the cart (G)");

    public static string BusyHint => Loc.T("The cart is taken");

    /// <summary>Turning hard at speed tips the cart over.</summary>
    public static bool TurnTips(float speed, float turnRate) => speed >= TurnTipSpeed
                                                             && speed * System.Math.Abs(turnRate) >= TurnTipAccel;

    /// <summary>
    /// The most the cart may go while someone is holding it: a little faster than the holder, never below HoldWalkLimit.
    /// </summary>
    public static float HoldSpeedLimit(float holderSpeed) => System.Math.Max(HoldWalkLimit, holderSpeed + 0.5f);

    /// <summary>Appends the handle prompt (grab or let go) to the cart's hint, when there is one.</summary>
    public static string WithHandle(string hint, bool mine, bool canGrab)
    {
        // Owning the handle wins over being able to grab it, so the holder always sees the release
        // prompt.
        var handle = mine ? ReleaseHint : canGrab ? GrabHint : null;
        if (handle == null) return hint;
        return string.IsNullOrEmpty(hint) ? handle : $"{hint}  ·  {handle}";
    }
}
