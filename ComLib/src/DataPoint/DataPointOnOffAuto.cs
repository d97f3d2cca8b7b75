namespace ComLib.DataPoint
{
    /// <summary>
    /// One byte, <see cref="OnOffAuto"/>.
    /// </summary>
    public class DataPointOnOffAuto : DataPointBase
    {
        public DataPointOnOffAuto(IDataPointDefinition definition, byte? instance) : base(definition, instance, 1)
        {
        }

        public OnOffAuto Value
        {
            get { return (OnOffAuto)Data[0]; }
            set { Data = new[] { (byte)value }; }
        }

        public override string ToString()
        {
            return string.Format("{0} = {1}", Address, Value);
        }
    }
}
