/*
 * Event arguments carrying a received byte payload, one type for indications and one for
 * notifications; outside code cannot reassign Data once the constructor has set it.
 */
using System;

namespace Talralor.BleLibrary.Service
{
    public class IndicationReceivedEventArgs : EventArgs
    {
        public byte[] Data { get; private set; }

        public IndicationReceivedEventArgs(byte[] data)
        {
            Data = data;
        }
    }

    public class NotificationReceivedEventArgs : EventArgs
    {
        public byte[] Data { get; private set; }

        public NotificationReceivedEventArgs(byte[] data)
        {
            Data = data;
        }
    }
}
