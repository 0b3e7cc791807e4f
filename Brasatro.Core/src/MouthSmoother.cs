namespace Brasatro.Core;

/// <summary>
/// Slewed mouth opening: opens fast enough to catch a syllable, closes slowly enough to look like
/// a mouth and not a switch.
/// </summary>
public sealed class MouthSmoother
{
    public const float OpenSeconds  = 0.05f;
    public const float CloseSeconds = 0.12f;

    public float Value { get; private set; }

    /// <summary>
    /// Value moves toward target by at most dt/OpenSeconds when opening, or dt/CloseSeconds when
    /// closing, and never overshoots. A full 0→1 opening takes 0.05 s and a full close takes 0.12
    /// s.
    /// </summary>
    public float Update(float target, float dt)
    {
        Value = target > Value
            ? System.Math.Min(target, Value + dt / OpenSeconds)
            : System.Math.Max(target, Value - dt / CloseSeconds);
        return Value;
    }
}
