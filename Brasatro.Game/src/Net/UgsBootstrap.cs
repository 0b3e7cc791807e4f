/*
 * Prepares Unity Gaming Services before any relay host or join. It initializes once with a random
 * profile per launch, then signs in anonymously if not already signed in. It is called before each
 * session call, and repeat calls skip the steps that are already done.
 */
using System;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;

namespace Brasatro.Game.Net
{
    public static class UgsBootstrap
    {
        public static async Task InitAsync()
        {
            if (UnityServices.State == ServicesInitializationState.Uninitialized)
            {
                var options = new InitializationOptions();
                // Profil nou la fiecare pornire, ca doua instante pe acelasi
                // calculator sa nu fie acelasi jucator.
                options.SetProfile("p" + Guid.NewGuid().ToString("N").Substring(0, 12));
                await UnityServices.InitializeAsync(options);
            }

            if (!AuthenticationService.Instance.IsSignedIn)
                await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }

        public static string PlayerId => AuthenticationService.Instance.PlayerId;
    }
}
