using System;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///    Authentication passkey display event argument
    /// </summary>
    public class AuthenticationPasskeyDisplayEventArgs : EventArgs
    {
        /// <summary>
        ///    Passkey will be displayed
        /// </summary>
        public string Passkey { get; private set; }

        /// <summary>
        ///    Passkey match request
        /// </summary>
        public bool MatchRequest { get; private set; }

        /// <summary>
        ///    Set of parameters for requested passkey.
        /// </summary>
        /// <param name="passkey">Passkey for display</param>
        /// <param name="matchRequest">Passkey match request</param>
        public AuthenticationPasskeyDisplayEventArgs(string passkey, bool matchRequest = false)
        {
            // Passkey is kept as a string as given, with no formatting or length check applied
            // here.
            Passkey = passkey;
            // MatchRequest defaults to false, so callers that only display a passkey need not pass
            // it.
            MatchRequest = matchRequest;
        }
    }
}
