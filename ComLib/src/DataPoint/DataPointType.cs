namespace ComLib.DataPoint
{
    /// <summary>
    /// Enumeration of supported data point types.
    /// </summary>
    public enum DataPointType
    {
        #region [Constants]

        /// <summary>
        /// Not used.
        /// </summary>
        Unused = 0,

        /// <summary>
        /// Values of this type are of type byte[]
        /// </summary>
        Binary,

        /// <summary>
        /// Values of this type are within [milliseconds].
        /// </summary>
        MilliSeconds,

        /// <summary>
        /// Values of this type are within [seconds].
        /// </summary>
        Seconds,

        /// <summary>
        /// Values of this type are within [minutes].
        /// </summary>
        Minutes,

        /// <summary>
        /// Values of this type are within [hours].
        /// </summary>
        Hours,

        /// <summary>
        /// Values of this type are within [0.1%].
        /// </summary>
        Permill,

        /// <summary>
        /// Values of this type are within [%].
        /// </summary>
        Percent,

        /// <summary>
        /// Values of this type are within [null-terminated byte string].
        /// </summary>
        String,

        /// <summary>
        /// Deprecated.
        /// </summary>
        Counter,

        /// <summary>
        /// Values of this type are within enumeration
        /// </summary>
        Enum,

        /// <summary>
        /// Values of this type are 0 or 1.
        /// </summary>
        OffOn,

        /// <summary>
        /// Values of this type are 0, 1 or 2.
        /// </summary>
        OffOnAuto,

        /// <summary>
        /// Values of this type are The UTC time.
        /// </summary>
        TimeStampUtc,

        /// <summary>
        /// Values of this type are The Local time.
        /// </summary>
        TimeStampLocal,

        /// <summary>
        /// Values are of type int
        /// </summary>
        Signed,

        #endregion
    }
}
