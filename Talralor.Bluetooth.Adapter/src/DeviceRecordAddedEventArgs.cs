/*
 * Event data raised by DeviceDatabase when a new record is stored, exposing that record only
 * through its IDeviceRecord interface.
 */
using System;

namespace Talralor.Bluetooth.Adapter
{
    public class DeviceRecordAddedEventArgs : EventArgs
    {
        private readonly IDeviceRecord _deviceRecord;
        public IDeviceRecord DeviceRecord
        {
            get
            {
                return _deviceRecord;
            }
        }

        public DeviceRecordAddedEventArgs(IDeviceRecord deviceRecord)
        {
            _deviceRecord = deviceRecord;
        }
    }
}
