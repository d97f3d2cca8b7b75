/*
 * Exports a product's data point values to a versioned JSON document and writes such a document
 * back to the product. Export picks definitions by SettingsSelection in GetAllDataPoints, expands
 * them into addresses, reads them all in one ReadAsync call, turns each value into text with
 * ToString and serializes the result. Import deserializes, checks the version, matches each entry
 * to the product's definition, filters by writability and protection, rebuilds typed points with
 * CreateDataPoint and writes them in one WriteAsync call. Only the string overloads do the work;
 * the stream overloads wrap them. Each success event fires after the device call and reports how
 * many data points were handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Talralor.DotNETLibrary.Utility;
using ComLib.DataPoint;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ComLib.Configuration
{
    public class ConfigurationManager
    {
        /// <summary>
        /// Written into every export and compared by exact string equality on import, so a document
        /// with any other version string is rejected before anything is written.
        /// </summary>
        public readonly string ConfigurationVersion = "1";
    
        /// <summary>
        /// Initialized with empty handlers so they can be raised without a null check.
        /// </summary>
        public event EventHandler<ConfigurationExportSuccessEventArgs> ConfigurationExportSuccess = (a, b) => { };
        public event EventHandler<ConfigurationImportSuccessEventArgs> ConfigurationImportSuccess = (a, b) => { };

        /// <summary>
        /// Any unknown DpId aborts the whole import before the write, while non-writable entries
        /// and entries in the wrong category are skipped without error. For example, a writable
        /// protected entry is skipped under User, a writable unprotected one is skipped under
        /// Factory, and both are kept under All.
        /// </summary>
        public async Task ImportAsync(IBleProduct product, string json, SettingsSelection selection)
        {
            var config = JsonConvert.DeserializeObject<DpConfigurationList>(json);
            if (config == null)
            {
                throw new ComLibException(ComLibCause.Unknown, "Invalid configuration file");
            }
            
            if (!config.Version.Equals(ConfigurationVersion))
            {
                throw new ComLibException(ComLibCause.Unknown, "Configuration version not compatible");
            }

            var dpList = new List<IDataPoint>();
            
            foreach (var dp in config.DpList)
            {
                // Matching uses only the parameter id; the entry's instance is passed unchanged to
                // CreateDataPoint.
                var definition = product.DataPointDefinitionList.FirstOrDefault(d => d.ParameterId == dp.DpId);
                if (definition == null)
                {
                    throw new ComLibException(ComLibCause.Unknown, $"No definition found for datapoint with id {dp.DpId}");
                }

                if (!definition.IsWritable)
                {
                    continue;
                }

                if (definition.IsProtected && selection == SettingsSelection.User)
                {
                    continue;
                }

                if (!definition.IsProtected && selection == SettingsSelection.Factory)
                {
                    continue;
                }
                
                // A value that fails to parse throws here, so nothing from this document reaches
                // the device.
                dpList.Add(CreateDataPoint(dp.DpId, dp.Instance, definition, dp.Data));
            }

            // If the write throws, the import success event is not raised.
            await product.WriteAsync(dpList);
            
            ConfigurationImportSuccess(this, new ConfigurationImportSuccessEventArgs(dpList.Count));
        }

        public async Task ImportAsync(IBleProduct product, Stream stream, SettingsSelection selection)
        {
            // Disposing the StreamReader also disposes the caller's stream. The whole text is read
            // before parsing.
            using (var streamReader = new StreamReader(stream))
            {
                var json = await streamReader.ReadToEndAsync();
                await ImportAsync(product, json, selection);
            }
        }

        public async Task ExportAsync(IBleProduct product, Stream stream, SettingsSelection selection)
        {
            // Encoding.UTF8.GetBytes emits no byte order mark. The bytes are written synchronously
            // at the stream's current position, and the stream is neither flushed nor closed.
            var json = await ExportAsync(product, selection);

            var bytes = Encoding.UTF8.GetBytes(json);

            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The count reported in the event is the number of points the read returned.
        /// </summary>
        public async Task<string> ExportAsync(IBleProduct product, SettingsSelection selection)
        {
            var allDataPoints = GetAllDataPoints(product, selection);

            var dpValues = await product.ReadAsync(allDataPoints);

            var configuration = new DpConfigurationList
            {
                Version = ConfigurationVersion
            };
            var configurationList = new List<DpConfiguration>();

            foreach (var dp in dpValues)
            {
                configurationList.Add(new DpConfiguration
                {
                    DpId = dp.Address.Id,
                    Instance = dp.Address.Instance,
                    Type = dp.Definition.Type.Name,
                    Data = ToString(dp)
                });
            }

            configuration.DpList = configurationList;

            var json = JsonConvert.SerializeObject(configuration);

            ConfigurationExportSuccess(this, new ConfigurationExportSuccessEventArgs(configurationList.Count));

            return json;
        }

        /// <summary>
        /// User takes Info and Nvm definitions, Factory takes Protected ones, and All takes all
        /// three. Status, Command and CommandLocked points are therefore never exported.
        /// </summary>
        List<DataPointAddress> GetAllDataPoints(IBleProduct product, SettingsSelection selection)
        {

            List<IDataPointDefinition> dataPointDefinitions;

            switch (selection)
            {
                case SettingsSelection.User:
                    dataPointDefinitions = product.DataPointDefinitionList.Where(d => d.Behavior == DpBehavior.Info || d.Behavior == DpBehavior.Nvm).ToList();
                    break;
                case SettingsSelection.Factory:
                    dataPointDefinitions = product.DataPointDefinitionList.Where(d => d.Behavior == DpBehavior.Protected).ToList();
                    break;
                case SettingsSelection.All:
                    dataPointDefinitions = product.DataPointDefinitionList.Where(d => d.Behavior == DpBehavior.Info || d.Behavior == DpBehavior.Nvm || d.Behavior == DpBehavior.Protected).ToList();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(selection), selection, null);
            }
            
            var result = new List<DataPointAddress>();

            foreach (var dpDefinition in dataPointDefinitions)
            {
                // A single-instance definition gets an address without an instance number.
                // Otherwise there is one address per instance, counting from 0. For example,
                // NoOfInstances 3 yields instances 0, 1 and 2, and 0 yields no address.
                if (dpDefinition.NoOfInstances == 1)
                {
                    result.Add(new DataPointAddress(dpDefinition.ParameterId));
                }
                else
                {
                    for (int i = 0; i < dpDefinition.NoOfInstances; i++)
                    {
                        result.Add(new DataPointAddress(dpDefinition.ParameterId, (byte)i));
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Compares the definition's exact Type against each listed class, so an unlisted subclass
        /// falls through to the final throw. Numeric types use uint.Parse with the current culture,
        /// so negative or non-numeric text throws OverflowException or FormatException rather than
        /// ComLibException.
        /// </summary>
        IDataPoint CreateDataPoint(DpId id, byte? instance, IDataPointDefinition definition, string data)
        {
            IDataPoint result = null;

            if (definition.Type == typeof(DataPointMilliSecond))
            {
                result = new DataPointMilliSecond(definition, instance) { Value = uint.Parse(data) };
            }
            else if (definition.Type == typeof(DataPointSecond))
            {
                result = new DataPointSecond(definition, instance) { Value = uint.Parse(data) };
            }
            else if (definition.Type == typeof(DataPointMinute))
            {
                result = new DataPointMinute(definition, instance) { Value = uint.Parse(data) };
            }
            else if (definition.Type == typeof(DataPointHour))
            {
                result = new DataPointHour(definition, instance) { Value = uint.Parse(data) };
            }
            else if (definition.Type == typeof(DataPointPermill))
            {
                result = new DataPointPermill(definition, instance) { Value = uint.Parse(data) };
            }
            else if (definition.Type == typeof(DataPointPercent))
            {
                result = new DataPointPercent(definition, instance) { Value = uint.Parse(data) };
            }
            else if (definition.Type == typeof(DataPointNumber))
            {
                result = new DataPointNumber(definition, instance) { Value = uint.Parse(data) };
            }
            else if (definition.Type == typeof(DataPointEnum))
            {
                // The text is parsed as an unsigned number and then narrowed to byte.
                result = new DataPointEnum(definition, instance) { Value = (byte)uint.Parse(data) };
            }
            else if (definition.Type == typeof(DataPointOnOff))
            {
                // Enum.TryParse accepts the member name written by export as well as numeric text.
                // Name matching is case-sensitive.
                if (!Enum.TryParse(data, out OnOff state))
                {
                    throw new ComLibException(ComLibCause.Unknown, "Failed to parse OnOff value: " + data);
                }

                result = new DataPointOnOff(definition, instance) { Value = state };
            }
            else if (definition.Type == typeof(DataPointOnOffAuto))
            {
                if (!Enum.TryParse(data, out OnOffAuto state))
                {
                    throw new ComLibException(ComLibCause.Unknown, "Failed to parse OnOffAuto value: " + data);
                }

                result = new DataPointOnOffAuto(definition, instance) { Value = state };
            }
            else if (definition.Type == typeof(DataPointTimestampLocal))
            {
                // Invariant culture is used here and in ToString, so the timestamp text does not
                // depend on the current locale.
                result = new DataPointTimestampLocal(definition, instance) { Value = DateTime.Parse(data, System.Globalization.CultureInfo.InvariantCulture) };
            }
            else if (definition.Type == typeof(DataPointTimestampUtc))
            {
                result = new DataPointTimestampUtc(definition, instance) { Value = DateTime.Parse(data, System.Globalization.CultureInfo.InvariantCulture) };
            }
            else if (definition.Type == typeof(DataPointString))
            {
                result = new DataPointString(definition, instance) { Value = data };
            }
            else if (definition.Type == typeof(DataPointSigned))
            {
                result = new DataPointSigned(definition, instance) { Value = int.Parse(data)};
            }
            else if (definition.Type == typeof(DataPointBase))
            {
                // Raw bytes travel as text through BinaryString, in both directions.
                result = new DataPointBase(definition, instance) { Data = BinaryString.GetBytes(data) };
            }
            else
            {
                throw new ComLibException(ComLibCause.Unknown, $"Dp of type {definition.Type} can not be created, not implemented");
            }

            return result;
        }

        /// <summary>
        /// The type checks run in order and the first match wins. DataPointBase is tested last, so
        /// any more specific listed type that derives from it is caught earlier. Null texts become
        /// empty strings.
        /// </summary>
        string ToString(IDataPoint dp)
        {
            if (dp is DataPointNumber dpNumber)
            {
                return $"{dpNumber.Value}";
            }
            if (dp is DataPointSigned dpSigned)
            {
                return $"{dpSigned.Value}";
            }
            if (dp is DataPointOnOff dpOnOff)
            {
                return $"{dpOnOff.Value}";
            }
            if (dp is DataPointOnOffAuto dpOnOffAuto)
            {
                return $"{dpOnOffAuto.Value}";
            }
            if (dp is DataPointEnum dpEnum)
            {
                return $"{dpEnum.Value}";
            }
            if (dp is DataPointTimestampLocal dpDateTimeLocal)
            {
                return dpDateTimeLocal.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
            }
            if (dp is DataPointTimestampUtc dpDateTimeUtc)
            {
                return dpDateTimeUtc.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
            }
            if (dp is DataPointString dpString)
            {
                return dpString.Value ?? "";
            }
            if (dp is DataPointBase dpBase)
            {
                return BinaryString.ToString(dpBase.Data) ?? "";
            }
            // Reached for a point matching none of the checks. It aborts the whole export before
            // serialization and before the success event.
            throw new ComLibException(ComLibCause.Unknown, "Dp of type dp can not be converted to string, not implemented");
        }
    }
}
