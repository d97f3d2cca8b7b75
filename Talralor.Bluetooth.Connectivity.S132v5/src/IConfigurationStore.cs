/*
 * Declares a store that loads configuration from bytes or text, saves text, reports whether
 * loaded, and clears.
 */
using Talralor.Bluetooth.Connectivity.S132v5;
using Talralor.Bluetooth.Connectivity.S132v5.Gap;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5
{
    interface IConfigurationStore
    {
        void Load(byte[] data);
        void Load(string data);
        void Save(string data);
        bool IsLoaded();
        void Clear();
    }
}
