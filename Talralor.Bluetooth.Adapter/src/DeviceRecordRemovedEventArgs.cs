/*
 * Event data raised by DeviceDatabase for each record removed by Remove or Clear, exposing it
 * through its IDeviceRecord interface.
 */
using System;

namespace Talralor.Bluetooth.Adapter
{
    public class DeviceRecordRemovedEventArgs : EventArgs
    {
        private readonly IDeviceRecord _deviceRecord;
        public IDeviceRecord DeviceRecord
        {
            get
            {
                return _deviceRecord;
            }
        }

        public DeviceRecordRemovedEventArgs(IDeviceRecord deviceRecord)
        {
            _deviceRecord = deviceRecord;
        }
    }
}
