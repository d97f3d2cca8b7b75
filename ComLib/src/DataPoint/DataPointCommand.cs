namespace ComLib.DataPoint
{
    /// <summary>
    /// A command (<see cref="DataPointType.Unused"/>): writing it, with no data, triggers the action.
    /// </summary>
    public class DataPointCommand : DataPointBase
    {
        public DataPointCommand(IDataPointDefinition definition, byte? instance = null) : base(definition, instance, 0)
        {
        }
    }
}
