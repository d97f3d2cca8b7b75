using Talralor.DotNETLibrary.Utility;

namespace ComLib.DataPoint
{
    /// <summary>
    /// A signed 32-bit number, little endian.
    /// </summary>
    public class DataPointSigned : DataPointBase
    {
        public DataPointSigned(IDataPointDefinition definition, byte? instance) : base(definition, instance, 4)
        {
        }

        public int Value
        {
            get { return BufferAccess.ReadInt32LittleEndian(Data, 0); }
            set
            {
                var data = new byte[4];
                BufferAccess.WriteInt32LittleEndian(value, data, 0);
                Data = data;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} = {1}", Address, Value);
        }
    }
}
