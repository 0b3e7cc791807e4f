/*
 * The oven's set temperature and actual temperature. Tick moves the actual temperature toward the
 * set value when the oven is on, or toward room temperature when it is off, without overshooting.
 * It heats at 20 °C/s and cools at 6 °C/s. Rate turns the actual temperature into a bake rate
 * through BeltBake.Rate.
 */
namespace Brasatro.Core;

/// <summary>Termostat pece. Skutočná teplota sa k nastavenej blíži postupne.</summary>
public sealed class OvenThermo
{
    public const float HeatPerSecond = 20f; // Ohrievanie.
    public const float CoolPerSecond = 6f;  // Chladenie.

    public bool On { get; set; }
    public int Set { get; private set; } = BeltBake.DefaultTemp;
    public float Actual { get; private set; } = BeltBake.RoomTemp;

    public void SetTemp(int t) => Set = BeltBake.ClampTemp(t);
    public void Nudge(int direction) => Set = BeltBake.StepTemp(Set, direction);

    /// <summary>
    /// Settle jumps straight to the target, skipping the gradual approach.
    /// </summary>
    public void Settle() => Actual = On ? Set : BeltBake.RoomTemp;

    public void Tick(float dt)
    {
        float target = On ? Set : BeltBake.RoomTemp;
        bool heating = Actual < target;
        float rate = heating ? HeatPerSecond : CoolPerSecond;
        // For example, heating from 20 to 200 takes 9 s, and cooling back takes 30 s.
        Actual = heating
            ? System.Math.Min(target, Actual + rate * dt)
            : System.Math.Max(target, Actual - rate * dt);
    }

    public float Rate => On ? BeltBake.Rate(Actual) : 0f;
}
