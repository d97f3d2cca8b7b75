namespace ComLib.DataPoint
{
    /// <summary>
    /// Represents a data point with its definition and values.
    /// Clone returns an independent data point so a caller can change Data without touching the
    /// original.
    /// </summary>
    public interface IDataPoint
    {
        /// <summary>
        /// Data point address. (combination of <see cref="IDataPointDefinition.ParameterId"/> and instance)
        /// </summary>
        DataPointAddress Address { get; }
        byte[] Data { get; set; }

        /// <summary>
        /// Data point definition.
        /// </summary>
        IDataPointDefinition Definition { get; }
        IDataPoint Clone();
    }
}
