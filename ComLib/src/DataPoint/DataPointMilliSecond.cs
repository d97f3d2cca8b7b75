namespace ComLib.DataPoint
{
    /// <summary>
    /// A number of type <see cref="DataPointType.MilliSeconds"/>.
    /// </summary>
    public class DataPointMilliSecond : DataPointNumber
    {
        public DataPointMilliSecond(IDataPointDefinition definition, byte? instance) : base(definition, instance)
        {
        }
    }
}
