namespace ComLib.DataPoint
{
    /// <summary>
    /// An unsigned number, little endian in as many bytes as the data holds (4 for a new data point).
    /// </summary>
    public class DataPointNumber : DataPointBase
    {
        public DataPointNumber(IDataPointDefinition definition, byte? instance) : base(definition, instance, 4)
        {
        }

        public uint Value
        {
            get
            {
                uint value = 0;
                for (var i = Data.Length > 4 ? 3 : Data.Length - 1; i >= 0; i--)
                    value = (value << 8) | Data[i];
                return value;
            }
            set
            {
                var data = new byte[Data.Length > 0 && Data.Length < 4 ? Data.Length : 4];
                for (var i = 0; i < data.Length; i++)
                    data[i] = (byte)(value >> (8 * i));
                Data = data;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} = {1}", Address, Value);
        }
    }
}
