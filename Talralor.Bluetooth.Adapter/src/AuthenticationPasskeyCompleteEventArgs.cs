using System;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///    Authentication passkey complete event argument
    /// </summary>
    public class AuthenticationPasskeyCompleteEventArgs : EventArgs
    {
    }
}
