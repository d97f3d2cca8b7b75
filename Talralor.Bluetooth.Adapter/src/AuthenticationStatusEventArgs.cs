using System;
using Talralor.Bluetooth.Core.Smp;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///   Authentication status event argument
    /// </summary>
    public class AuthenticationStatusEventArgs : EventArgs
    {
        /// <summary>
        ///   Peer id keys
        /// </summary>
        public IdKey PeerIdKey { get; }

        /// <summary>
        ///   Peer enc keys
        /// </summary>
        public EncKey PeerEncKey { get; }

        /// <summary>
        ///   Own enc keys
        /// </summary>
        public EncKey OwnEncKey { get; }

        /// <summary>
        ///   Set of parameters for how keys will shared in authentication
        /// </summary>
        /// <param name="peerIdKey">Peer id keys</param>
        /// <param name="peerEncKey">Peer enc keys</param>
        /// <param name="ownEncKey">Own enc keys</param>
        public AuthenticationStatusEventArgs(IdKey peerIdKey, EncKey peerEncKey, EncKey ownEncKey)
        {
            // Each key may be passed as null; the constructor stores all three unchecked, so
            // handlers must test them before use.
            PeerIdKey = peerIdKey;
            PeerEncKey = peerEncKey;
            OwnEncKey = ownEncKey;
        }
    }
}
