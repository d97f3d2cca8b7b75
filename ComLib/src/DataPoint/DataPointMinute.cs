namespace ComLib.DataPoint
{
    /// <summary>
    /// A number of type <see cref="DataPointType.Minutes"/>.
    /// </summary>
    public class DataPointMinute : DataPointNumber
    {
        public DataPointMinute(IDataPointDefinition definition, byte? instance) : base(definition, instance)
        {
        }
    }
}
