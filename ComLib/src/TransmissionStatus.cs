namespace ComLib
{
    /// <summary>
    /// DataPoint transmission status
    /// </summary>
    public enum TransmissionStatus : int
    {
        /// <summary>
        /// Transmission successful
        /// </summary>
        Ok = 0,

        /// <summary>
        /// DataPoint does not exist at the server.
        /// </summary>
        InvalidId,

        /// <summary>
        /// DataPoint instance does not exist at the server.
        /// </summary>
        InvalidInstance,

        /// <summary>
        /// DataPoint value does not comply with minimum or maximum value
        /// </summary>
        OutOfRange,

        /// <summary>
        /// DataPoint could not be stored.
        /// </summary>
        InvalidStorage,

        /// <summary>
        /// DataPoint is protected against write operation.
        /// </summary>
        Locked,

        /// <summary>
        /// Enabling notification for a DataPoint failed because notification is not available for this DataPoint.
        /// </summary>
        NotNotifiable,

        /// <summary>
        /// While a read(write) operation, a request to read(write) a DataPoint was received; however, reading(writing) the DataPoint is not supported. 
        /// </summary>
        OptionNotSupported,

        /// <summary>
        /// Data length does not comply with DataPoint type data length
        /// </summary>
        InvalidLength,

        /// <summary>
        /// DataPoint type is different from that requested at the server side.
        /// </summary>
        InvalidType,

        /// <summary>
        /// Datapoint behaviour does not allow write
        /// </summary>
        InvalidBehavior,
    }
}
