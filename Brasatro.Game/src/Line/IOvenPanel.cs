using Brasatro.Core;
using Brasatro.Game.Player;

namespace Brasatro.Game.Line
{
    public enum OvenControlKind { Power, TempUp, TempDown, Speed, Intake }

    /// <summary>Implemented by the oven machine: gives hints for its controls
    /// and applies them on the server.</summary>
    public interface IOvenPanel
    {
        /// <summary>
        /// held is null when the hands are empty; the text is only shown, never applied.
        /// </summary>
        string ControlHint(OvenControlKind kind, PlayerHands hands, DoughState? held);
        /// <summary>
        /// Runs on the server; hands identifies the acting player for controls that depend on what
        /// they hold.
        /// </summary>
        void ServerControl(OvenControlKind kind, PlayerHands hands);
    }
}
