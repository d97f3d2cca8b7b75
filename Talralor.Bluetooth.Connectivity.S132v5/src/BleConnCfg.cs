namespace Talralor.Bluetooth.Connectivity.S132v5
{
    /// <summary>
    /// Subclasses carry a tag byte that ties the configuration to a connection configuration.
    /// </summary>
    public abstract class BleConnCfg : BleCfg
    {
        private byte m_connCfgTag;

        /// <summary>
        /// The configuration tag to assign with this configuration.
        /// </summary>
        public byte ConnCfgTag
        {
            get { return m_connCfgTag; }
            set { m_connCfgTag = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BleConnCfg"/> class.
        /// </summary>
        /// <param name="connCfgTag">The connection CFG tag.</param>
        protected BleConnCfg(byte connCfgTag)
        {
            // The tag is only stored here; subclasses decide whether and where it goes into their
            // encoding.
            ConnCfgTag = connCfgTag;
        }
    }
}
