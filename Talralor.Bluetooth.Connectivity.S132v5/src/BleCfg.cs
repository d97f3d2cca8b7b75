namespace Talralor.Bluetooth.Connectivity.S132v5
{
    /// <summary>
    /// Represents a configuration for Bluetooth Low Energy Drivers.
    /// </summary>
    public abstract class BleCfg : IEncodable
    {
        /// <summary>
        /// Each subclass returns its own byte layout, which callers append as-is when building a
        /// command.
        /// </summary>
        public abstract DataBlock Encode();
    }
}
