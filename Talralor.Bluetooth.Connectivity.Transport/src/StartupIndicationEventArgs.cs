/*
 * Bundles the five records decoded from one startup indication. Handlers therefore keep a
 * consistent set even after TransportHdlc's own properties are replaced by the next indication.
 */
using System;

namespace Talralor.Bluetooth.Connectivity.Transport
{
    public class StartupIndicationEventArgs : EventArgs
    {
        private readonly SoftdeviceInfo _softdeviceInfo;

        private readonly BootloaderInfo _bootloaderInfo;

        private readonly ApplicationInfo _applicationInfo;

        private readonly HardwareInfo _hardwareInfo;

        private readonly ResetInfo _resetInfo;

        public SoftdeviceInfo SoftdeviceInfo => _softdeviceInfo;

        public BootloaderInfo BootloaderInfo => _bootloaderInfo;

        public ApplicationInfo ApplicationInfo => _applicationInfo;

        public HardwareInfo HardwareInfo => _hardwareInfo;

        /// <summary>
        /// Null when the indication was too short to carry reset data; when TransportHdlc decodes
        /// an indication it always sets the other four.
        /// </summary>
        public ResetInfo ResetInfo => _resetInfo;

        public StartupIndicationEventArgs(SoftdeviceInfo softdeviceInfo, BootloaderInfo bootloaderInfo, ApplicationInfo applicationInfo, HardwareInfo hardwareInfo, ResetInfo resetInfo)
        {
            _softdeviceInfo = softdeviceInfo;
            _bootloaderInfo = bootloaderInfo;
            _applicationInfo = applicationInfo;
            _hardwareInfo = hardwareInfo;
            _resetInfo = resetInfo;
        }
    }
}
