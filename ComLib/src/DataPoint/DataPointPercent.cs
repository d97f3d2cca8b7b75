namespace ComLib.DataPoint
{
    /// <summary>
    /// A number of type <see cref="DataPointType.Percent"/>.
    /// </summary>
    public class DataPointPercent : DataPointNumber
    {
        public DataPointPercent(IDataPointDefinition definition, byte? instance) : base(definition, instance)
        {
        }
    }
}
