namespace ComLib.DataPoint
{
    /// <summary>
    /// A number of type <see cref="DataPointType.Hours"/>.
    /// </summary>
    public class DataPointHour : DataPointNumber
    {
        public DataPointHour(IDataPointDefinition definition, byte? instance) : base(definition, instance)
        {
        }
    }
}
