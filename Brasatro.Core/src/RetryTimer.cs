namespace Brasatro.Core;

/// <summary>Reîncercări cu pauză: cel mult <see cref="MaxTries"/>, la câte <see cref="Interval"/> secunde.</summary>
public sealed class RetryTimer
{
    public const int MaxTries = 15;
    public const float Interval = 1f;

    private int _left; // reîncercări rămase; 0 = gata
    private float _next; // momentul următoarei reîncercări

    public bool Active => _left > 0;

    /// <summary>
    /// The first retry comes one Interval after arming, not at once. Arming again refills all 15
    /// tries.
    /// </summary>
    public void Arm(float now) { _left = MaxTries; _next = now + Interval; }

    public void Stop() => _left = 0;

    /// <summary>True dacă e timpul pentru o reîncercare — și o consumă.</summary>
    public bool Due(float now)
    {
        // Each call uses at most one try, so a long frame gap never fires several retries
        // together.
        if (_left <= 0 || now < _next) return false;
        _left--;
        _next = now + Interval;
        return true;
    }
}
