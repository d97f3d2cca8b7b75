namespace ComLib.DataPoint
{
    /// <summary>
    /// Represents a data point with its definition and values.
    /// </summary>
    public interface IDataPoint
    {
        /// <summary>
        /// Data point address. (combination of <see cref="IDataPointDefinition.ParameterId"/> and instance)
        /// </summary>
        DataPointAddress Address { get; }
        
        /// <summary>
        /// Data point definition.
        /// </summary>
        IDataPointDefinition Definition { get; }
    }
}
