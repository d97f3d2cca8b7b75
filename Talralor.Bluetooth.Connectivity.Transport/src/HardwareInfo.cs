/*
 * Describes the board a startup indication came from: an id, an optional major/minor version, and
 * a text description looked up from the id. TransportHdlc chooses the constructor by payload
 * length, so HasVersion tells whether Major and Minor were actually received.
 */
namespace Talralor.Bluetooth.Connectivity.Transport
{
    public class HardwareInfo
    {
        private readonly byte _id;

        private readonly bool _hasVersion;

        private readonly byte _major;

        private readonly byte _minor;

        private readonly string _description;

        public byte Id => _id;

        public bool HasVersion => _hasVersion;

        public byte Major => _major;

        public byte Minor => _minor;

        public string Description => _description;

        /// <summary>
        /// Used when the indication carries only the id byte; the version stays 0.0 and ToString
        /// leaves it out.
        /// </summary>
        public HardwareInfo(byte id)
        {
            _id = id;
            _hasVersion = false;
            this._major = (byte)0;
            this._minor = (byte)0;
            _description = HardwareInfo.GetHardwareDescription(id);
        }

        public HardwareInfo(byte id, byte major, byte minor)
        {
            _id = id;
            _hasVersion = true;
            _major = major;
            _minor = minor;
            _description = HardwareInfo.GetHardwareDescription(id);
        }

        /// <summary>
        /// Used when the payload is too short to hold an id: id 0 with Description "Unknown", and
        /// HasVersion keeps its default of false.
        /// </summary>
        public HardwareInfo()
        {
            this._id = (byte)0;
            _description = "Unknown";
        }

        /// <summary>
        /// Ids 1–5 and 7–11 have fixed texts; 0, 6 and anything above 11 give "Unknown".
        /// </summary>
        public static string GetHardwareDescription(byte hardwareId)
        {
            switch (hardwareId)
            {
                case 1:
                    return "nRF51 DK (PCA10028)";
                case 2:
                    return "nRF51 USB (PCA10031)";
                case 3:
                    return "nRF52 DK (PCA10040)";
                case 4:
                    return "nRF52810 emulated on nRF52 DK (PCA10040E)";
                case 5:
                    return "nRF52840 DK (PCA10056)";
                case 7:
                    return "nRF52840 Dongle (PCA10059)";
                case 8:
                    return "Talralor Bluetooth Tester 1.x";
                case 9:
                    return "BLT2450";
                case 10:
                    return "Generic nRF52840 Device";
                case 11:
                    return "BLT2400";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// With a version, id 3 with major 1 and minor 2 prints its description followed by "1.02";
        /// without a version only the description is printed.
        /// </summary>
        public override string ToString()
        {
            if (this.HasVersion)
                return string.Format("{0} {1}.{2:D2}", (object)this.Description, (object)this.Major, (object)this.Minor);
            return this.Description ?? "";
        }
    }
}
