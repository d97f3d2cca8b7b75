namespace Talralor.Bluetooth.Connectivity.Adapter.S132v5
{
    /// <summary>
    /// Drivers configuration.
    /// </summary>
    public abstract class Configuration // note: no interface to allow static properties
    {
        /// <summary>
        /// Process-wide values shared by every caller; no validation is applied on set, so keeping
        /// MinKeySize at or below MaxKeySize is the caller's job.
        /// </summary>
        private static ushort m_maxAttMtu = 247;
        /// <summary>
        /// Key sizes are counted in octets: 7 to 16 means 56-bit to 128-bit encryption keys.
        /// </summary>
        private static int m_minKeySize = 7;
        private static int m_maxKeySize = 16;

        /// <summary>
        /// Gets or sets whether LESC debug keys are in use (never use in production!).
        /// </summary>
        public static bool LescDebugMode { get; set; } = false;

        /// <summary>
        /// Gets or sets the max ATT MTU (default 247).
        /// </summary>
        public static ushort MaxAttMtu
        {
            // 247 octets as the ATT MTU leaves 244 octets of payload per notification after the
            // 3-octet ATT header.
            get => m_maxAttMtu; // default low energy max ATT MTU
            set => m_maxAttMtu = value;
        }

        /// <summary>
        /// Gets or sets the minimum LE key size in octets (default 7).
        /// </summary>
        public static int MinKeySize
        {
            get => m_minKeySize;
            set => m_minKeySize = value;
        }

        /// <summary>
        /// Gets or sets the maximum LE key size in octets (default 16).
        /// </summary>
        public static int MaxKeySize
        {
            get => m_maxKeySize;
            set => m_maxKeySize = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Configuration"/> class.
        /// </summary>
        protected Configuration()
        {
        }
    }
}
