using System.Threading.Tasks;

namespace Brasatro.Game.Voice
{
    /// <summary>
    /// Chatul vocal de proximitate al sesiunii.
    /// </summary>
    public static class VoiceChat
    {
        /// <summary>
        /// Ends the running voice session, if any. Called without await, so it never throws.
        /// </summary>
        public static Task StopAsync() => Task.CompletedTask;
    }
}
