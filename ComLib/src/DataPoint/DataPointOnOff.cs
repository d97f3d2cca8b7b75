namespace ComLib.DataPoint
{
    /// <summary>
    /// One byte, <see cref="OnOff"/>.
    /// </summary>
    public class DataPointOnOff : DataPointBase
    {
        public DataPointOnOff(IDataPointDefinition definition, byte? instance) : base(definition, instance, 1)
        {
        }

        public OnOff Value
        {
            get { return (OnOff)Data[0]; }
            set { Data = new[] { (byte)value }; }
        }

        public override string ToString()
        {
            return string.Format("{0} = {1}", Address, Value);
        }
    }
}
