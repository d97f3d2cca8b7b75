/*
 * Maps the inner object of manifest.json: each of four optional keys holds a ManifestImage that
 * names a .bin file and a .dat file. A key absent from the JSON leaves its property null, and
 * DfuFile checks for that before building an image.
 */
using Newtonsoft.Json;

namespace Talralor.BleLibrary.Service.DFU.Signed
{
    public class Manifest
    {
        private ManifestImage application;
        private ManifestImage bootloader;
        private ManifestImage softdevice;
        private ManifestImage bootloaderAndSoftdevice;

        [JsonProperty(PropertyName = "application")]
        public ManifestImage Application
        {
            get { return this.application; }
            set { this.application = value; }
        }

        [JsonProperty(PropertyName = "bootloader")]
        public ManifestImage Bootloader
        {
            get { return this.bootloader; }
            set { this.bootloader = value; }
        }

        [JsonProperty(PropertyName = "softdevice")]
        public ManifestImage Softdevice
        {
            get { return this.softdevice; }
            set { this.softdevice = value; }
        }

        /// <summary>
        /// The JSON key "softdevice_bootloader" maps here, and DfuFile turns this section into a
        /// SoftdeviceAndBootloader image.
        /// </summary>
        [JsonProperty(PropertyName = "softdevice_bootloader")]
        public ManifestImage BootloaderAndSoftdevice
        {
            get { return this.bootloaderAndSoftdevice; }
            set { this.bootloaderAndSoftdevice = value; }
        }
    }
}
