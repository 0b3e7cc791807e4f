/*
 * Plain enumerations shared by the core rules and hints: settings choices, station and item
 * states, action outcomes and sound identifiers. Members without an explicit value are numbered
 * from zero in declaration order, so inserting or reordering one changes the number of every
 * member after it.
 */
namespace Brasatro.Core;

public enum AntiAliasing
{
    Off,
    Fxaa,
    Smaa,
    Msaa,
}

public enum AutoSifterResult
{
    Ok,
    Full,
    NotFlour,
}

/// <summary>
/// BasinRules.Resolve turns Auto into a size from the scene's level, falling back to Small; the
/// other three members choose the basin dimensions and the level in BasinRules.
/// </summary>
public enum BasinSize
{
    Auto,
    Small,
    Medium,
    Large,
}

public enum BeltSpeed
{
    Slow,
    Normal,
    Fast,
}

public enum BowlState
{
    Empty,
    Flour,
    Water,
    Mix,
    Kneaded,
}

public enum BuyResult
{
    Ok,
    AlreadyOwned,
    NotEnoughMoney,
    WrongLevel,
}

/// <summary>
/// BasinRules.KindName names RubberDuck through its default branch, so a member added here would
/// also be named a rubber duck until it gets its own case.
/// </summary>
public enum ClogKind
{
    DoughLump,
    Bread,
    Sock,
    RubberDuck,
}

public enum ConveyorShape
{
    Straight,
    CurveLeft,
    CurveRight,
}

/// <summary>
/// In the station hints, Flour counts as unsifted: the mixer asks for it to be sifted first and the
/// auto sifter loads it into its hopper, while only SiftedFlour goes into the mixer.
/// </summary>
public enum DoughState
{
    Flour,
    Dough,
    Kneaded,
    Baked,
    Burnt,
    SiftedFlour,
    Proofed,
    OverProofed,
    Hard,
    CroissantRaw,
    CroissantProofed,
    Croissant,
    CroissantBurnt,
}

public enum FlourOrderKind
{
    Sacks,
    Tanker,
}

public enum GraphicsQuality
{
    Low,
    Medium,
    High,
}

public enum Language
{
    English,
    Romanian,
}

public enum MachineState
{
    Idle,
    Working,
    Done,
    Broken,
    Clogged,
    NoFlour,
    TooHot,
    TooCold,
}

public enum MicStatus
{
    On,
    Muted,
    Unavailable,
}

public enum OrderResult
{
    Ok,
    Busy,
    NotEnoughMoney,
    WrongLevel,
    NoVan,
}

public enum OsStyle
{
    Doors98,
    DoorsXP,
    Doors7,
    Doors11,
}

public enum PackResult
{
    Refused,
    Packed,
    BoxReady,
    Rejected,
}

public enum RagdollPhase : byte
{
    Animated,
    Down,
    GettingUp,
}

public enum SettingsPage
{
    Sound,
    Controls,
    Display,
    Graphics,
    Camera,
    Interface,
}

public enum SfxId
{
    Step,
    Pickup,
    Throw,
    Thud,
    Push,
    Ding,
    OvenDone,
    Burnt,
    Win,
    Lose,
    Splash,
    Water,
    KneadDone,
    Click,
    FlourPuff,
    Slap,
    Punch,
    Whoosh,
    Boot98,
    BootXP,
    Boot7,
    Boot11,
    ErrorBeep,
    Fart,
}

public enum SfxLoopId
{
    OvenHum,
    Fire,
    WaterJet,
    SifterRumble,
}

public enum ShadowLevel
{
    Off,
    Low,
    High,
}

public enum ShiftResult
{
    InProgress,
    Won,
    Lost,
}

public enum SifterState
{
    Empty,
    Loaded,
    Done,
}

public enum SoundBus
{
    Effects,
    Music,
    Ui,
}

public enum ThrownKind
{
    Flour,
    Dough,
    Baguette,
    Tray,
    Other,
}

/// <summary>
/// Every member has an explicit number, so an upgrade is identified by its value and not by where
/// it is declared; the values in use are 0–7 and 9–14.
/// </summary>
public enum UpgradeId
{
    SecondOven = 0,
    FastMixer = 1,
    CoolingRack = 2,
    SecondProofer = 9,
    FastDelivery = 10,
    BigOrder = 11,
    FastPump = 12,
    WaterHose = 13,
    AutoSifter = 14,
    RotaryOven = 3,
    FastBelts = 4,
    Thermostat = 5,
    MaintenanceKit = 6,
    BigBoxes = 7,
}

public enum VanPhase
{
    Away,
    OnTheWay,
    Arriving,
    Parked,
    Leaving,
}

public enum WindowMode
{
    Fullscreen,
    Borderless,
    Windowed,
}
