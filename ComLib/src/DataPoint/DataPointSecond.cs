namespace ComLib.DataPoint
{
    /// <summary>
    /// A number of type <see cref="DataPointType.Seconds"/>.
    /// </summary>
    public class DataPointSecond : DataPointNumber
    {
        public DataPointSecond(IDataPointDefinition definition, byte? instance) : base(definition, instance)
        {
        }
    }
}
