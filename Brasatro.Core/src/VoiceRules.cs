namespace Brasatro.Core;

using System;

/// <summary>Regulile microfonului pentru chatul vocal — independent de Unity și de tastatură.</summary>
public static class VoiceRules
{
    /// <summary>Microfonul după intrarea într-o cameră: pornit dacă există un dispozitiv și nu e dezactivat.</summary>
    public static MicStatus MicAfterJoin(bool hasInputDevice, bool inputMuted)
    {
        // A missing device wins over the mute flag, so a muted player without a microphone reads
        // Unavailable.
        if (!hasInputDevice) return MicStatus.Unavailable;
        return inputMuted ? MicStatus.Muted : MicStatus.On;
    }

    /// <summary>Mod push-to-talk: microfonul e dezactivat dacă tasta nu e apăsată; altfel, dacă l-a dezactivat utilizatorul.</summary>
    public static bool InputMuted(bool pushToTalk, bool talkKeyHeld, bool userMuted)
        => pushToTalk ? !talkKeyHeld : userMuted;

    /// <summary>Sensibilitatea detecției vocii (procente) pentru pragul 0..1: 0.1 → 10, 0.9 → 90.</summary>
    public static int VadSensitivity(float threshold01)
        => (int)Math.Round(Math.Min(1f, Math.Max(0f, threshold01)) * 100f);
}
