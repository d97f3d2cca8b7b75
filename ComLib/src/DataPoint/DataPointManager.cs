using System;
using System.Collections.Generic;
using System.Linq;

namespace ComLib.DataPoint
{
    /// <summary>
    /// Holds the data point definitions of a product (filled by the inventory) and creates data points
    /// from the addresses and payloads the product sends.
    /// </summary>
    internal class DataPointManager
    {
        public List<IDataPointDefinition> DataPointDefinitionList { get; } = new List<IDataPointDefinition>();

        /// <summary>
        /// Returns null when the product has no definition for the address.
        /// </summary>
        public IDataPoint CreateDataPoint(DataPointAddress address, byte[] payload)
        {
            IDataPointDefinition definition;
            lock (this)
                definition = DataPointDefinitionList.FirstOrDefault(d => d.ParameterId == address.Id);
            if (definition == null)
                return null;
            var dataPoint = (IDataPoint)Activator.CreateInstance(definition.Type, definition, address.Instance);
            dataPoint.Data = payload;
            return dataPoint;
        }
    }
}
