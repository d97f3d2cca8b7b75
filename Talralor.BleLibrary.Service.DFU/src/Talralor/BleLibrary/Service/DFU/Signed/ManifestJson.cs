/*
 * Top-level shape of manifest.json; only its "manifest" key is mapped, to the Manifest that
 * DfuFile reads.
 */
using Newtonsoft.Json;

namespace Talralor.BleLibrary.Service.DFU.Signed
{
    public class ManifestJson
    {
        private Manifest manifest;

        [JsonProperty(PropertyName = "manifest")]
        public Manifest Manifest
        {
            get { return this.manifest; }
            set { this.manifest = value; }
        }
    }
}
