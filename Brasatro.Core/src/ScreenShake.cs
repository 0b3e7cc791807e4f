/*
 * Adds up impact strength, capped at 1, and fades it linearly over time.
 */
namespace Brasatro.Core;

/// <summary>Otrasenie obrazovky pri nárazoch.</summary>
public sealed class ScreenShake
{
    public const float FadePerSecond = 3.5f;

    private float _amount;

    public void Kick(float strength) => _amount = System.Math.Min(1f, _amount + strength);

    /// <summary>
    /// Returns the amount from before this tick's fade. Full strength fades out in about 0.29 s.
    /// </summary>
    public float Tick(float dt)
    {
        var now = _amount;
        _amount = System.Math.Max(0f, _amount - FadePerSecond * dt);
        return now;
    }
}
