// Stand-in for the third-party sign-in services (Google, Facebook): their SDKs and servers can't be had here, so this
// plain stand-in refuses every sign-in, handing back the reason as a service reports a sign-in it could not do.
using System;

namespace SignInServices
{
    public static class SignInService
    {
        /// <summary>Asks the service (by name) to sign the user in; here it always refuses, calling onRefused with the reason.</summary>
        public static void SignIn(string service, Action<string> onRefused)
        {
            onRefused?.Invoke(service + " sign-in is not available.");
        }
    }
}
