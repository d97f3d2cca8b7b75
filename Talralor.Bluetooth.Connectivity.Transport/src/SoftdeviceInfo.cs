/*
 * Immutable softdevice description. TransportHdlc builds Name as "S" plus payload byte 1, and the
 * 16-bit Id from bytes 5–6 with the low byte first.
 */
namespace Talralor.Bluetooth.Connectivity.Transport
{
    public class SoftdeviceInfo
    {
        private readonly string _name;

        private readonly byte _major;

        private readonly byte _minor;

        private readonly byte _bugfix;

        private readonly ushort _id;

        public string Name => _name;

        public byte Major => _major;

        public byte Minor => _minor;

        public byte Bugfix => _bugfix;

        public ushort Id => _id;

        public SoftdeviceInfo(string name, byte major, byte minor, byte bugfix, ushort id)
        {
            _name = name;
            _major = major;
            _minor = minor;
            _bugfix = bugfix;
            _id = id;
        }

        /// <summary>
        /// Name "S3" with 1, 2, 3 and Id 0x1F prints "S3 API:1.2.3 ID:0x001F".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} API:{1}.{2}.{3} ID:0x{4:X4}", (object)this.Name, (object)this.Major, (object)this.Minor, (object)this.Bugfix, (object)this.Id);
        }
    }
}
