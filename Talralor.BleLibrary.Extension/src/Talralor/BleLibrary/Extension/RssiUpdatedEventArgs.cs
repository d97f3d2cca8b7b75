/*
 * Event data carrying one RSSI reading as an integer.
 */
using System;

namespace Talralor.BleLibrary.Extension
{
    public class RssiUpdatedEventArgs : EventArgs
    {
        public int Rssi { get; private set; }

        public RssiUpdatedEventArgs(int rssi)
        {
            Rssi = rssi;
        }
    }
}
