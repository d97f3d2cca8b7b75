namespace Talralor.Bluetooth.Connectivity.S132v5
{
    /// <summary>
    /// The number of vendor specific uuid.
    /// </summary>
    public class BleCommonCfgVsUuid : BleCfg
    {
        private byte m_vsUuidCount = 0;

        /// <summary>
        /// The number of vendor specific uuid.
        /// </summary>
        public byte VsUuidCount
        {
            get { return m_vsUuidCount; }
            set { m_vsUuidCount = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BleCommonCfgVsUuid"/> class.
        /// </summary>
        public BleCommonCfgVsUuid()
        {
        }

        /// <summary>
        /// Encodes to a single byte, so the count is limited to 0-255; a new instance encodes as
        /// one zero byte.
        /// </summary>
        public override DataBlock Encode()
        {
            var block = new DataBlock();
            block.Add(VsUuidCount);
            return block;
        }
    }
}
