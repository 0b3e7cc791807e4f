using System.Threading.Tasks;

namespace Brasatro.Game.Voice
{
    /// <summary>
    /// Chatul vocal de proximitate al sesiunii.
    /// </summary>
    public static class VoiceChat
    {
        /// <summary>True while this player is in a voice channel.</summary>
        public static bool InChannel { get; private set; }

        /// <summary>
        /// Ends the running voice session, if any. Called without await, so it never throws.
        /// </summary>
        public static Task StopAsync()
        {
            InChannel = false;
            return Task.CompletedTask;
        }
    }
}
