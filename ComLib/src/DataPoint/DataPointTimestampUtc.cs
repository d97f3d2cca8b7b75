using System;
using Talralor.DotNETLibrary.Utility;

namespace ComLib.DataPoint
{
    /// <summary>
    /// A time of type <see cref="DataPointType.TimeStampUtc"/>: seconds since 1970-01-01 as a 32-bit little-endian
    /// number.
    /// </summary>
    public class DataPointTimestampUtc : DataPointBase
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public DataPointTimestampUtc(IDataPointDefinition definition, byte? instance) : base(definition, instance, 4)
        {
        }

        public DateTime Value
        {
            get { return Epoch.AddSeconds(BufferAccess.ReadUInt32LittleEndian(Data, 0)); }
            set
            {
                var data = new byte[4];
                BufferAccess.WriteUInt32LittleEndian((uint)(value - Epoch).TotalSeconds, data, 0);
                Data = data;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} = {1:u}", Address, Value);
        }
    }
}
