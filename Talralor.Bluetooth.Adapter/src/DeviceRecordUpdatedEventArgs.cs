/*
 * Event data raised by DeviceDatabase when Add finds an existing record and updates it in place,
 * exposing it as IDeviceRecord.
 */
using System;

namespace Talralor.Bluetooth.Adapter
{
    public class DeviceRecordUpdatedEventArgs : EventArgs
    {
        private readonly IDeviceRecord _deviceRecord;
        public IDeviceRecord DeviceRecord
        {
            get
            {
                return _deviceRecord;
            }
        }

        public DeviceRecordUpdatedEventArgs(IDeviceRecord deviceRecord)
        {
            _deviceRecord = deviceRecord;
        }
    }
}
