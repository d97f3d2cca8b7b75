/*
 * Holds the bin_file and dat_file names from one manifest section. DfuFile uses them as exact,
 * case-sensitive keys into the archive entries it has read.
 */
using Newtonsoft.Json;

namespace Talralor.BleLibrary.Service.DFU.Signed
{
    public class ManifestImage
    {
        private string binFile;
        private string datFile;

        [JsonProperty(PropertyName = "bin_file")]
        public string BinaryFile
        {
            get { return this.binFile; }
            set { this.binFile = value; }
        }

        [JsonProperty(PropertyName = "dat_file")]
        public string DataFile
        {
            get { return this.datFile; }
            set { this.datFile = value; }
        }
    }
}
