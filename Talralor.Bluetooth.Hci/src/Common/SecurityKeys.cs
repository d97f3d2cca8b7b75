/*
 * Holds the encryption, identity and signing keys, each of which starts null until assigned.
 */
using Talralor.Bluetooth.Core.Smp;

namespace Talralor.Bluetooth.Hci.Common
{
    public class SecurityKeys
    {
        public EncKey EncKey { get; set; }
        public IdKey IdKey { get; set; }
        public SignKey SignKey { get; set; }

        public SecurityKeys()
        {
            EncKey = null;
            IdKey = null;
            SignKey = null;
        }
    }
}
