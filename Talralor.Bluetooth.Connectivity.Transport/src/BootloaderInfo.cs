/*
 * Immutable bootloader version, built by TransportHdlc from startup-indication bytes 7–13 and
 * formatted by ToString for logging.
 */
namespace Talralor.Bluetooth.Connectivity.Transport
{
    public class BootloaderInfo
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

        public BootloaderInfo(byte major, byte minor, ushort build, ushort revision, bool modified)
        {
            _major = major;
            _minor = minor;
            _build = build;
            _revision = revision;
            _modified = modified;
        }

        /// <summary>
        /// Same format as ApplicationInfo: 2, 5, 100, 0xBEEF, false gives "2.05 100 0xBEEFM",
        /// because the "M" suffix is added only when Modified is false.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}.{1:D2} {2} 0x{3:X4}{4}", (object)this.Major, (object)this.Minor, (object)this.Build, (object)this.Revision, (object)(this.Modified ? "" : "M"));
        }
    }
}
