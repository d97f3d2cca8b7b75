using System;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///    Authentication passkey entry event argument
    /// </summary>
    public class AuthenticationPasskeyEntryEventArgs:EventArgs
    {
    }
}
