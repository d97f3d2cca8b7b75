/*
 * Wraps a discovered GattcService for the library's service model and exposes the handle range
 * that bounds its attributes.
 */
using Talralor.BleLibrary.Service;
using Talralor.Bluetooth.Hci.Adapter;

namespace Talralor.BleLibrary.Hci.Service
{
    internal sealed class HciService : ServiceBase
    {
        private readonly GattcService m_GattcService;
        
        internal GattcService NativeService
        {
            get { return m_GattcService; }
        }

        /// <summary>
        /// From the service's declaration attribute handle up to EndHandle is the range that holds
        /// the service's characteristics and descriptors.
        /// </summary>
        internal ushort HandleStart
        {
            get { return this.NativeService.AttributeHandle; }
        }

        internal ushort EndHandle
        {
            get { return this.NativeService.EndGroupHandle; }
        }

        internal HciService(GattcService gattcService)
            : base(AddressConverter.ToBle(gattcService.Uuid), "Talralor.BleLibrary.Hci.Service.Service")
        {           
            m_GattcService = gattcService;
        }
    }
}
