namespace ComLib.DataPoint
{
    /// <summary>
    /// One byte out of an enumeration.
    /// </summary>
    public class DataPointEnum : DataPointBase
    {
        public DataPointEnum(IDataPointDefinition definition, byte? instance) : base(definition, instance, 1)
        {
        }

        public byte Value
        {
            get { return Data[0]; }
            set { Data = new[] { value }; }
        }

        public override string ToString()
        {
            return string.Format("{0} = {1}", Address, Value);
        }
    }
}
