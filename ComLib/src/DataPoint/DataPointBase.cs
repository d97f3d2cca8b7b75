using System;
using Talralor.DotNETLibrary.Utility;

namespace ComLib.DataPoint
{
    /// <summary>
    /// A data point with its raw bytes (<see cref="DataPointType.Binary"/>, and the base of every typed
    /// data point). A binary data point starts with <see cref="IDataPointDefinition.Max"/> zero bytes.
    /// </summary>
    public class DataPointBase : IDataPoint
    {
        public DataPointAddress Address { get; }

        public IDataPointDefinition Definition { get; }

        public byte[] Data { get; set; }

        public DataPointBase(IDataPointDefinition definition, byte? instance)
            : this(definition, instance, Math.Max(definition.Max, 0))
        {
        }

        protected DataPointBase(IDataPointDefinition definition, byte? instance, int length)
        {
            Definition = definition;
            Address = instance.HasValue ? new DataPointAddress(definition.ParameterId, instance.Value) : new DataPointAddress(definition.ParameterId);
            Data = new byte[length];
        }

        public IDataPoint Clone()
        {
            var clone = (DataPointBase)MemberwiseClone();
            clone.Data = (byte[])Data.Clone();
            return clone;
        }

        public override string ToString()
        {
            return string.Format("{0} = {1}", Address, BinaryString.ToString(Data));
        }
    }
}
