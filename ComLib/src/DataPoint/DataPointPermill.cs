namespace ComLib.DataPoint
{
    /// <summary>
    /// A number of type <see cref="DataPointType.Permill"/>.
    /// </summary>
    public class DataPointPermill : DataPointNumber
    {
        public DataPointPermill(IDataPointDefinition definition, byte? instance) : base(definition, instance)
        {
        }
    }
}
