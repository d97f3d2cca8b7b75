/*
 * Defines the JSON shape that ConfigurationManager writes on export and reads on import: a version
 * string plus one entry per data point address with its value as text.
 */
using System.Collections.Generic;
using ComLib.DataPoint;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ComLib.Configuration
{
    public class DpConfiguration
    {
        [JsonConverter(typeof (StringEnumConverter))]
        public DpId DpId { get; set; }

        public byte? Instance { get; set; }

        public string Type { get; set; }

        public string Data { get; set; }

    }

    public class DpConfigurationList
    {
        public string Version { get; set; }

        public List<DpConfiguration> DpList { get; set; }
    }
}
