// Stand-in for the package (Unity Gaming Services core): initialisation, done locally with no network.
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }

    public sealed class InitializationOptions
    {
        internal string Profile = "default";
    }

    public static class InitializationOptionsExtensions
    {
        public static InitializationOptions SetProfile(this InitializationOptions options, string profile)
        {
            options.Profile = profile;
            return options;
        }
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        /// <summary>The profile the services were started with (read by the sign-in).</summary>
        internal static string Profile { get; private set; }

        public static Task InitializeAsync(InitializationOptions options = null)
        {
            Profile = (options ?? new InitializationOptions()).Profile;
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}
