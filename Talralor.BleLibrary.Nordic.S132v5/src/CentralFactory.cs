using System;
using Talralor.BleLibrary.Local;

namespace Talralor.BleLibrary.Nordic.S132v5
{
    /// <summary>
    /// Entry of the Nordic S132v5 back end. Its central needs an S132v5 softdevice driver and
    /// adapter, which are not in this source (only the data model, 014, and the adapter's
    /// settings, 011, are), so no central can be opened.
    /// </summary>
    public static class CentralFactory
    {
        public static ICentral GetCentral(string port, string logpath)
        {
            throw new System.NotSupportedException("The Nordic S132v5 stack (its softdevice driver, adapter and central) is not in this source.");
        }
    }
}
