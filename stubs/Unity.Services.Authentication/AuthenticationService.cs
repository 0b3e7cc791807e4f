// Stand-in for the package (Unity Gaming Services authentication): anonymous sign-in, done locally;
// each sign-in is a new player with a random id.
using System;
using System.Threading.Tasks;
using Unity.Services.Core;

namespace Unity.Services.Authentication
{
    public sealed class SignInOptions { }

    public interface IAuthenticationService
    {
        bool IsSignedIn { get; }
        string PlayerId { get; }
        string Profile { get; }
        Task SignInAnonymouslyAsync(SignInOptions options = null);
    }

    public static class AuthenticationService
    {
        public static IAuthenticationService Instance { get; } = new LocalAuthentication();

        sealed class LocalAuthentication : IAuthenticationService
        {
            public bool IsSignedIn => PlayerId != null;
            public string PlayerId { get; private set; }
            public string Profile => UnityServices.Profile;

            public Task SignInAnonymouslyAsync(SignInOptions options = null)
            {
                if (UnityServices.State != ServicesInitializationState.Initialized)
                    return Task.FromException(new InvalidOperationException("Unity Services are not initialized"));
                // Signing in again gives a new id here, while the service refuses to sign in a
                // player who is already signed in.
                PlayerId = Guid.NewGuid().ToString("N").Substring(0, 28);
                return Task.CompletedTask;
            }
        }
    }
}
