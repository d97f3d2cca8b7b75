/*
 * Immutable application version, built by TransportHdlc from startup-indication bytes 14–20 and
 * formatted by ToString for logging.
 */
namespace Talralor.Bluetooth.Connectivity.Transport
{
    public class ApplicationInfo
    {
        private readonly byte _major;

        private readonly byte _minor;

        private readonly ushort _build;

        private readonly ushort _revision;

        private readonly bool _modified;

        public byte Major => _major;

        public byte Minor => _minor;

        public ushort Build => _build;

        public ushort Revision => _revision;

        public bool Modified => _modified;

        public ApplicationInfo(byte major, byte minor, ushort build, ushort revision, bool modified)
        {
            _major = major;
            _minor = minor;
            _build = build;
            _revision = revision;
            _modified = modified;
        }

        /// <summary>
        /// Pads Minor to two digits and Revision to four hex digits, and appends "M" when Modified
        /// is false; 1, 2, 35, 0x1A, true gives "1.02 35 0x001A".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}.{1:D2} {2} 0x{3:X4}{4}", (object)this.Major, (object)this.Minor, (object)this.Build, (object)this.Revision, (object)(this.Modified ? "" : "M"));
        }
    }
}
