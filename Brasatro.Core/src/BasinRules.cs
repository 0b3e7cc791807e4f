namespace Brasatro.Core;


/// <summary>Dimensiunile bazinului (m).</summary>
public readonly struct BasinDims
{
    public const float WallT = 0.15f;
    public const float CurbH = 0.30f;
    public const float CurbT = 0.20f;
    public const float WaterBelowFloor = 0.30f;

    public readonly float Width;
    public readonly float Length;
    public readonly float Depth;

    public BasinDims(float width, float length, float depth)
    {
        Width = width;
        Length = length;
        Depth = depth;
    }

    /// <summary>
    /// The hole is wider than the water by the walls on both sides: for Small, 2.5 + 2·0.15 = 2.8
    /// m.
    /// </summary>
    public float HoleWidth => Width + 2f * WallT;
    public float HoleLength => Length + 2f * WallT;
    public float OuterWidth => Width + 2f * CurbT;
    public float OuterLength => Length + 2f * CurbT;
    /// <summary>
    /// Small gives 2.3 − 0.3 = 2.0 m of water height, Large gives 2.7 m.
    /// </summary>
    public float WaterHeight => Depth - WaterBelowFloor;
}

/// <summary>Regulile bazinului: blocări, desfundare și nivelul apei. Timpii sunt în secunde.</summary>
public static class BasinRules
{
    /// <summary>De la începutul nivelului, timp în care nu se blochează nimic.</summary>
    public const float GraceSeconds = 60f;

    /// <summary>Cât durează desfundarea — același timp pentru orice blocare.</summary>
    public const float UnclogSeconds = 3f;

    /// <summary>Cât se ridică cel mult apa cât e bazinul blocat (m).</summary>
    public const float MaxRise = 0.2f;

    /// <summary>În cât timp urcă apa până la <see cref="MaxRise"/> cât e bazinul blocat.</summary>
    public const float RiseSeconds = 40f;

    /// <summary>În cât timp se tulbură apa de tot cât e bazinul blocat.</summary>
    public const float MurkSeconds = 15f;

    /// <summary>În cât timp se limpezește și coboară apa după desfundare.</summary>
    public const float ClearSeconds = 5f;

    /// <summary>Cât de aproape de scurgere trebuie să stai ca s-o desfunzi.</summary>
    public const float ReachFromDrain = 1.6f;

    /// <summary>
    /// Levels at or below 1 have no basin. Every level above 3 uses Large.
    /// </summary>
    public static BasinSize? ForLevel(int level) => level switch
    {
        <= 1 => null,
        2 => BasinSize.Small,
        3 => BasinSize.Medium,
        _ => BasinSize.Large,
    };

    /// <summary>
    /// Only levels 1 to 4 are searched; an unknown scene gives 0, which ForLevel maps to null.
    /// </summary>
    public static int LevelOfScene(string sceneName)
    {
        for (int level = 1; level <= 4; level++)
            if (LevelScenes.For(level) == sceneName) return level;
        return 0;
    }

    /// <summary>Cu <see cref="BasinSize.Auto"/> mărimea vine din nivelul scenei; altfel rămâne cea aleasă.</summary>
    public static BasinSize Resolve(BasinSize chosen, string sceneName)
        => chosen != BasinSize.Auto ? chosen : ForLevel(LevelOfScene(sceneName)) ?? BasinSize.Small;

    public static BasinDims Dims(BasinSize size) => size switch
    {
        BasinSize.Medium => new BasinDims(3.5f, 3f, 2.6f),
        BasinSize.Large => new BasinDims(5f, 4f, 3f),
        _ => new BasinDims(2.5f, 2.5f, 2.3f),
    };

    /// <summary>
    /// This inverts ForLevel for the basin sizes; Auto and Small both give level 2.
    /// </summary>
    public static int LevelOf(BasinSize size) => size switch
    {
        BasinSize.Medium => 3,
        BasinSize.Large => 4,
        _ => 2,
    };

    /// <summary>Mereu mai des: la nivelul 2 cam o dată la 3 min 30 s, la 3 — 2 min 30 s, la 4 — 1 min 40 s.</summary>
    public static float MeanSecondsBetweenClogs(int level) => level switch
    {
        <= 2 => 210f,
        3 => 150f,
        _ => 100f,
    };

    /// <summary>De la blocajul acesta la următorul: ±40% în jurul mediei. <paramref name="roll"/> în [0, 1].</summary>
    public static float NextClogDelay(int level, float roll) => MeanSecondsBetweenClogs(level) * (0.6f + 0.8f * Clamp01(roll));

    /// <summary>
    /// The duck is the default arm, so any unlisted kind is named as a rubber duck.
    /// </summary>
    public static string KindName(ClogKind k) => Loc.T(k switch
    {
        ClogKind.DoughLump => "a lump of dough",
        ClogKind.Bread => "a fallen loaf",
        ClogKind.Sock => "a sock",
        _ => "a rubber duck",
    });

    private static float Clamp01(float v) => v < 0f ? 0f : (v > 1f ? 1f : v);
}

/// <summary>Starea bazinului în timpul jocului: când se blochează, cât e de blocat, cât s-a desfundat.</summary>
public sealed class BasinState
{
    private readonly int _level;
    private float _unclog;

    public bool Clogged { get; private set; }
    public ClogKind Kind { get; private set; }

    /// <summary>0..1 — cât din desfundare s-a făcut.</summary>
    public float Unclog01 => _unclog / BasinRules.UnclogSeconds;

    /// <summary>0..1 — cât e de tulbure apa; crește cât e blocat, scade după desfundare.</summary>
    public float Murk { get; private set; }

    /// <summary>0..<see cref="BasinRules.MaxRise"/> — cât s-a ridicat apa; urcă încet la blocare, coboară după desfundare.</summary>
    public float Rise { get; private set; }

    /// <summary>Cât mai e (s) până la următoarea blocare.</summary>
    public float UntilClog { get; private set; }

    public BasinState(int level, float firstRoll)
    {
        _level = level;
        // The first clog comes after the grace period plus a normal random delay. At level 2 with
        // roll 0.5, that is 60 + 210 = 270 s.
        UntilClog = BasinRules.GraceSeconds + BasinRules.NextClogDelay(level, firstRoll);
    }

    /// <summary>Un pas de timp (s); <paramref name="running"/> — dacă curge numărătoarea până la blocare. Întoarce true când tocmai s-a blocat.</summary>
    public bool Tick(float dt, bool running, float roll, ClogKind kindIfClogs)
    {
        // While clogged, the countdown is frozen and roll and kind are ignored; only water rise
        // and murk advance.
        if (Clogged)
        {
            // The rate is MaxRise/RiseSeconds = 0.005 m/s, so the water reaches its full 0.2 m
            // after 40 s.
            Rise = Min(BasinRules.MaxRise, Rise + dt * BasinRules.MaxRise / BasinRules.RiseSeconds);
            Murk = Min(1f, Murk + dt / BasinRules.MurkSeconds);
            return false;
        }

        // Clearing runs every tick while unclogged, even with running false, so the water settles
        // during pauses. 0.2 m drains at 0.04 m/s, in 5 s.
        Rise = Max(0f, Rise - dt * BasinRules.MaxRise / BasinRules.ClearSeconds);
        Murk = Max(0f, Murk - dt / BasinRules.ClearSeconds);
        if (!running) return false;

        UntilClog -= dt;
        // Leftover negative time is dropped. The next delay starts fresh and has no grace period.
        if (UntilClog > 0f) return false;

        Clog(kindIfClogs);
        UntilClog = BasinRules.NextClogDelay(_level, roll);
        return true;
    }

    /// <summary>
    /// Calling Clog again restarts the unclog progress and replaces the kind. The countdown is left
    /// alone.
    /// </summary>
    public void Clog(ClogKind kind)
    {
        Clogged = true;
        Kind = kind;
        _unclog = 0f;
    }

    /// <summary>Un pas de timp (s); <paramref name="speed"/> — multiplicatorul vitezei de desfundare. Întoarce true când s-a desfundat.</summary>
    public bool Work(float dt, float speed)
    {
        // Zero or negative speed never lowers progress. Work on an open basin does nothing.
        if (!Clogged || speed <= 0f) return false;
        _unclog += dt * speed;
        // With speed 2, the 3 s unclog takes 1.5 s. Murk and rise are not reset here; they fall
        // later through Tick.
        if (_unclog < BasinRules.UnclogSeconds) return false;

        Clogged = false;
        _unclog = 0f;
        return true;
    }

    private static float Min(float a, float b) => a < b ? a : b;

    private static float Max(float a, float b) => a > b ? a : b;
}

/// <summary>Alimentarea cu apă: curge doar cât nicio sursă nu e blocată.</summary>
public static class WaterSupply
{
    public static bool Flowing => CloggedSources.Count == 0;

    /// <summary>Marchează sursa <paramref name="source"/> ca blocată sau nu; mai multe surse pot fi blocate deodată.</summary>
    public static void Set(object source, bool clogged)
    {
        // The HashSet ignores duplicates. One clear call frees a source however many times it was
        // set clogged.
        if (clogged) CloggedSources.Add(source);
        else CloggedSources.Remove(source);
    }

    /// <summary>Între niveluri: o sursă rămasă blocată de la nivelul trecut nu mai are cine s-o desfunde.</summary>
    public static void Clear() => CloggedSources.Clear();

    public static string NoWaterHint => Loc.T("No water! The water tank is clogged");

    /// <summary>
    /// This set is static and shared process-wide, and it also keeps the source objects alive until
    /// they are removed or cleared.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<object> CloggedSources = new();
}

/// <summary>Înotul: viteza verticală cu scufundare, împingere în sus și frânare.</summary>
public static class SwimRules
{
    public const float SinkGravity = -3f;
    public const float UpAccel = 9f;
    public const float MaxDown = -1.6f;
    public const float MaxUp = 2.5f;
    /// <summary>Frânarea vitezei verticale, pe secundă.</summary>
    public const float Drag = 2f;
    public const float PlanarFactor = 0.6f;
    public const float ExitJumpSpeed = 6.5f;
    public const float ClimbSpeed = 2.2f;

    /// <summary>Un pas de înot → viteza verticală nouă.</summary>
    public static float Step(float vy, bool swimUp, float dt)
    {
        vy += (SinkGravity + (swimUp ? UpAccel : 0f)) * dt;
        // The drag is applied after the push. Steady speed while sinking is about -1.5 m/s, which
        // stays inside MaxDown.
        vy -= vy * Drag * dt;
        // The clamp is applied last. A large dt cannot go past -1.6 or 2.5 m/s.
        return vy < MaxDown ? MaxDown : (vy > MaxUp ? MaxUp : vy);
    }
}

/// <summary>Furtunul de apă: peste <see cref="Length"/> trage, peste <see cref="RipAt"/> se rupe.</summary>
public static class HoseRules
{
    /// <summary>Cât se umple recipientul pe secundă sub jet.</summary>
    public const float FlowPerSecond = 0.5f;

    public enum Tension { Free, Pull, Rip }

    /// <summary>Lungimea furtunului (m): peste asta trage; peste <see cref="RipAt"/> se rupe.</summary>
    public const float Length = 9f;

    public const float RipAt = 11f;

    public const float PullImpulse = 2.2f;

    public const float Reach = 4.5f;

    public const float SplashImpulse = 1.6f;

    public const float SplashEvery = 0.25f;

    public const float FartEvery = 1.1f;

    public static Tension TensionAt(float distance)
        => distance > RipAt ? Tension.Rip : (distance > Length ? Tension.Pull : Tension.Free);

    public static string TakeHose => Loc.T("Take the hose (E)");
    public static string PutBack => Loc.T("Hang the hose back (E)");
    public static string Spray => Loc.T("Spray water (Hold E / click)");
    public static string NoWater => Loc.T("Only air comes out! The water tank is clogged");
    public static string BowlEnough => Loc.T("The bowl has enough water! More spills over");
    /// <summary>"Hold E" cu nivelul la sută.</summary>
    public static string Fill(float level01) => Loc.T("Fill the bowl (Hold E)") + " · " + ((int)(level01 * 100f + 0.5f)) + "%";
}

/// <summary>Apa din recipientul mixerului: se umple treptat, iar peste plin se revarsă în bălți.</summary>
public sealed class MixerWaterFill
{
    public const float Full = 1f;
    /// <summary>Cât mai încape peste plin înainte să se reverse.</summary>
    public const float SpillGrace = 0.25f;
    /// <summary>Câtă apă revărsată face o baltă.</summary>
    public const float PuddleEvery = 0.4f;

    private float _overflow;

    public float Level { get; private set; }
    public float Fill01 => Level >= Full ? 1f : Level / Full;

    /// <summary>Toarnă apă; întoarce câte bălți noi s-au format din apa revărsată.</summary>
    public int Pour(float amount, bool bowlTakesWater, out bool filled)
    {
        filled = false;
        if (amount <= 0f) return 0;
        // A bowl that refuses water counts as already full, so everything poured goes toward the
        // overflow and filled stays false.
        if (!bowlTakesWater && Level < Full) Level = Full;

        float before = Level;
        Level += amount;
        // filled is true only on the pour that crosses Full, never again while the bowl is already
        // at or past it.
        if (bowlTakesWater && before < Full && Level >= Full) filled = true;

        float spillAt = Full + SpillGrace;
        if (Level <= spillAt) return 0;

        // Level is capped at 1.25 and the excess is kept across pours. Pouring 0.6 onto 1.25 gives
        // 1 puddle and carries 0.2 to the next pour.
        _overflow += Level - spillAt;
        Level = spillAt;
        int puddles = 0;
        while (_overflow >= PuddleEvery) { _overflow -= PuddleEvery; puddles++; }
        return puddles;
    }

    public void Reset() { Level = 0f; _overflow = 0f; }
}

/// <summary>Sita automată: făina din buncăr se cerne pe tavă, câte o porție la <see cref="SecondsPerPortion"/> secunde.</summary>
public sealed class AutoSifterRules
{
    public const int HopperCapacity = 12;
    public const int TrayCapacity = 4;
    public const float SecondsPerPortion = 4f;
    private float _t;
    public int Hopper { get; private set; }
    public int Tray { get; private set; }
    public bool Running { get; private set; }
    public bool Working => Running && Hopper > 0 && Tray < TrayCapacity;
    public float Progress01 => Working ? _t / SecondsPerPortion : 0f;
    /// <summary>Încape doar dacă nu depășește capacitatea buncărului.</summary>
    public bool CanLoad(int portions) => portions > 0 && Hopper + portions <= HopperCapacity;
    public bool Load(int portions) { if (!CanLoad(portions)) return false; Hopper += portions; return true; }
    /// <summary>Pornește sau oprește sita; la oprire se pierde progresul porției curente.</summary>
    public void SetRunning(bool on) { Running = on; if (!on) _t = 0f; }
    /// <summary>Un pas de timp (s): fiecare porție cernută trece din buncăr pe tavă. Întoarce câte porții s-au cernut.</summary>
    public int Tick(float dt)
    {
        // When the sifter is idle, a stopped, empty or full-tray state drops the partial portion.
        if (!Working) { _t = 0f; return 0; }
        _t += dt;
        int produced = 0;
        // A big dt can sift several portions in one tick, but stops once the hopper is empty or
        // the tray is full.
        while (_t >= SecondsPerPortion && Working)
        {
            _t -= SecondsPerPortion;
            Hopper--;
            Tray++;
            produced++;
        }
        if (!Working) _t = 0f;
        return produced;
    }
    public bool TryTake() { if (Tray <= 0) return false; Tray--; return true; }

    public static string LoadHint => Loc.T("Pour the flour into the hopper (E)");
    public static string LoadSackHint => Loc.T("Empty the sack into the hopper (E)");
    public static string HopperFull => Loc.T("The hopper is full");
    public static string TakeHint => Loc.T("Take the sifted flour (E)");
    public static string TurnOn => Loc.T("Turn the sifter on (E)");
    public static string TurnOff => Loc.T("Turn the sifter off (E)");
    public static string NeedFlour => Loc.T("Pour unsifted flour into the hopper");
    /// <summary>Mesajul la sită, după ce ține jucătorul în mână și după starea buncărului și a tăvii.</summary>
    public static string? Hint(int hopper, int tray, bool running, DoughState? held, bool sack, bool handFree)
    {
        if (sack)
            return hopper + FlourOrders.SackPortions <= HopperCapacity ? LoadSackHint : HopperFull;
        if (held == DoughState.Flour)
            return hopper < HopperCapacity ? LoadHint : HopperFull;
        // With a busy hand, the only hint is to free it when flour is waiting. Otherwise nothing
        // is shown.
        if (!handFree) return tray > 0 ? StationHints.FreeHand : null;
        if (tray > 0) return TakeHint;
        if (hopper == 0) return NeedFlour;
        return running ? TurnOff : TurnOn;
    }
    /// <summary>Starea sitei: porțiile din buncăr și cele gata pe tavă.</summary>
    public static string Detail(int hopper, int tray) => Loc.T("hopper") + " " + hopper + " · " + Loc.T("ready") + " " + tray;
}

public static class WorldRules
{
    /// <summary>Sub acest Y jucătorul reapare.</summary>
    public const float FallY = -10f;

    /// <summary>
    /// Strictly below: a Y of exactly -10 does not respawn.
    /// </summary>
    public static bool ShouldRespawn(float y) => y < FallY;
}
