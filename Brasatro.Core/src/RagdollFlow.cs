namespace Brasatro.Core;

/// <summary>
/// The fall-recover-up cycle of a body: Animated, then Down for the fall's seconds, then
/// GettingUp while the rig blends back, then Animated again.
/// </summary>
public sealed class RagdollFlow
{
    /// <summary>As long as the rig's 0.4 s blend back into the animated pose.</summary>
    public const float GetUpSeconds = 0.4f;

    private float _left;

    public RagdollPhase Phase { get; private set; } = RagdollPhase.Animated;

    /// <summary>0 when the get-up starts, 1 when it is done (and while not getting up).</summary>
    public float GetUpProgress => Phase == RagdollPhase.GettingUp ? 1f - _left / GetUpSeconds : 1f;

    /// <summary>Goes down for <paramref name="seconds"/>; false if not standing.</summary>
    public bool Begin(float seconds)
    {
        if (Phase != RagdollPhase.Animated) return false;
        Phase = RagdollPhase.Down;
        _left = seconds;
        return true;
    }

    public RagdollPhase Tick(float dt)
    {
        if (Phase == RagdollPhase.Animated) return Phase;
        _left -= dt;
        if (_left > 0f) return Phase;
        if (Phase == RagdollPhase.Down) { Phase = RagdollPhase.GettingUp; _left = GetUpSeconds; }
        else Reset();
        return Phase;
    }

    public void Reset()
    {
        Phase = RagdollPhase.Animated;
        _left = 0f;
    }
}
