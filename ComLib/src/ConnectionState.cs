namespace ComLib
{
    /// <summary>
    /// Indicates the current <see cref="IBleProduct.ConnectionState"/>.
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// No connection established and no connections attempts yet.
        /// </summary>
        Idle = 0,
        
        /// <summary>
        /// Trying to establish BLE link.
        /// </summary>
        EstablishLink,
        
        /// <summary>
        /// Discovering GATT services on the BLE device.
        /// </summary>
        DiscoveringServices,
        
        /// <summary>
        /// DataPointService requires initialization.
        /// </summary>
        Initialize,
        
        /// <summary>
        /// Connection is ready for read/write DataPoint transactions.
        /// </summary>
        Ready,
        
        /// <summary>
        /// Tearing down an established BLE connection.
        /// </summary>
        TearDownLink,
        
        /// <summary>
        /// OTA Update is in progress.
        /// </summary>
        Update
    }
}
