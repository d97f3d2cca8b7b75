namespace ComLib.DataPoint
{
    /// <summary>
    /// Clone returns an independent data point so a caller can change Data without touching the
    /// original.
    /// </summary>
    public interface IDataPoint
    {
        DataPointAddress Address { get; }
        byte[] Data { get; set; }
        IDataPointDefinition Definition { get; }
        IDataPoint Clone();
    }
}
