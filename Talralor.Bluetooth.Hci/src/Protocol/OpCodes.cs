/*
 * Holds HCI command opcodes as 16-bit constants. Each is built by shifting a 6-bit group code
 * (OGF) into the top bits and OR-ing a 10-bit command code (OCF) into the low bits. GetText splits
 * any opcode back into these two parts for display, and Build does the reverse for values not
 * listed. The class is abstract and has only static members, so it is never instantiated directly.
 */
namespace Talralor.Bluetooth.Hci.Protocol
{
    public abstract class OpCodes
    {
        /// <summary>
        /// Masks the top six bits, 15 to 10, where the OGF sits after shifting left by 10.
        /// </summary>
        private const int kOgf = 0xFC00;

        private const int kOgfShift = 10;
        /// <summary>
        /// Masks the low ten bits, which hold the OCF unshifted.
        /// </summary>
        private const int kOcf = 0x03FF;
        private const int kOcfShift = 0;

        /// <summary>
        /// These are group codes before shifting. For example, 0x08 shifted left by 10 gives
        /// 0x2000, the base of every LE command below.
        /// </summary>
        private const ushort cOgfLinkControlCommands = 0x01;
        private const ushort cOgfControllerBasebandCommands = 0x03;
        private const ushort cOgfInformationalParameters = 0x04;
        private const ushort cOgfStatusParameters = 0x05;
        private const ushort cOgfLiEcontrollerCommands = 0x08;
        private const ushort cOgfVendorCommands = 0x3F;

        // Bluetooth OpCodes (see Bluetooth Core V5.0 spec)
        public const ushort
            Disconnect = (cOgfLinkControlCommands << kOgfShift) |
                         0x06; // BLUETOOTH_DISCONNECT_CONTROL_COMMAND

        public const ushort AuthenticationRequestedCommand =
            (cOgfLinkControlCommands << kOgfShift) | 0x11;

        public const ushort
            SetEventMask = (cOgfControllerBasebandCommands << kOgfShift) |
                           0x01; // BLUETOOTH_SET_EVENT_MASK_CONTROLLER_BASEBAND_COMMAND

        /// <summary>
        /// (0x03 &lt;&lt; 10) | 0x03 gives 0x0C03.
        /// </summary>
        public const ushort
            Reset = (cOgfControllerBasebandCommands << kOgfShift) | 0x03; // BLUETOOTH_RESET_CONTROLLER_BASEBAND_COMMAND

        public const ushort ReadLocalVersionInformation =
            (cOgfInformationalParameters << kOgfShift) | 0x01;

        public const ushort ReadLocalSupportedCommands =
            (cOgfInformationalParameters << kOgfShift) | 0x02;

        public const ushort ReadBufferSize = (cOgfInformationalParameters << kOgfShift) | 0x05;
        /// <summary>
        /// (0x04 &lt;&lt; 10) | 0x09 gives 0x1009.
        /// </summary>
        public const ushort ReadBdAddr = (cOgfInformationalParameters << kOgfShift) | 0x09;

        // Status Parameters
        public const ushort ReadRssi = (cOgfStatusParameters << kOgfShift) | 0x05;

        // LE Controller Commands
        public const ushort LeSetEventMask = (cOgfLiEcontrollerCommands << kOgfShift) | 0x01;
        /// <summary>
        /// With the LE group each value is 0x2000 plus the OCF, so this one is 0x2002 and
        /// LeSetExtendedScanEnable is 0x2042.
        /// </summary>
        public const ushort LeReadBufferSize = (cOgfLiEcontrollerCommands << kOgfShift) | 0x02;
        public const ushort LeReadLocalSupportedFeatures = (cOgfLiEcontrollerCommands << kOgfShift) | 0x03;
        public const ushort LeSetRandomAddress = (cOgfLiEcontrollerCommands << kOgfShift) | 0x05;
        public const ushort LeSetAdvertisingParameters = (cOgfLiEcontrollerCommands << kOgfShift) | 0x06;
        public const ushort LeSetAdvertisingData = (cOgfLiEcontrollerCommands << kOgfShift) | 0x08;
        public const ushort LeSetScanResponseData = (cOgfLiEcontrollerCommands << kOgfShift) | 0x09;
        public const ushort LeSetAdvertisingEnable = (cOgfLiEcontrollerCommands << kOgfShift) | 0x0A;
        public const ushort LeSetScanParameters = (cOgfLiEcontrollerCommands << kOgfShift) | 0x0B;
        public const ushort LeSetScanEnable = (cOgfLiEcontrollerCommands << kOgfShift) | 0x0C;
        public const ushort LeCreateConnection = (cOgfLiEcontrollerCommands << kOgfShift) | 0x0D;
        public const ushort LeCreateConnectionCancel = (cOgfLiEcontrollerCommands << kOgfShift) | 0x0E;
        public const ushort LeConnectionUpdate = (cOgfLiEcontrollerCommands << kOgfShift) | 0x13;
        public const ushort LeReadRemoteFeatures = (cOgfLiEcontrollerCommands << kOgfShift) | 0x16;
        public const ushort LeEncrypt = (cOgfLiEcontrollerCommands << kOgfShift) | 0x17;
        public const ushort LeStartEncryption = (cOgfLiEcontrollerCommands << kOgfShift) | 0x19;
        public const ushort LeLongTermKeyRequestReply = (cOgfLiEcontrollerCommands << kOgfShift) | 0x1A;
        public const ushort LeLongTermKeyRequestNegativeReply = (cOgfLiEcontrollerCommands << kOgfShift) | 0x1B;
        public const ushort LeReceiverTest = (cOgfLiEcontrollerCommands << kOgfShift) | 0x1D;
        public const ushort LeTransmitterTest = (cOgfLiEcontrollerCommands << kOgfShift) | 0x1E;
        public const ushort LeTestEnd = (cOgfLiEcontrollerCommands << kOgfShift) | 0x1F;

        public const ushort
            LeRemoteConnectionParameterRequestReply = (cOgfLiEcontrollerCommands << kOgfShift) | 0x20;

        public const ushort LeRemoteConnectionParameterRequestNegativeReply =
            (cOgfLiEcontrollerCommands << kOgfShift) | 0x21;

        public const ushort LeSetDataLength = (cOgfLiEcontrollerCommands << kOgfShift) | 0x22;
        public const ushort LeWriteSuggestedDefaultDataLength = (cOgfLiEcontrollerCommands << kOgfShift) | 0x24;
        public const ushort LeReadLocalP256PublicKey = (cOgfLiEcontrollerCommands << kOgfShift) | 0x25;
        public const ushort LeGenerateDHKey = (cOgfLiEcontrollerCommands << kOgfShift) | 0x26;
        public const ushort LeReadMaximumDataLength = (cOgfLiEcontrollerCommands << kOgfShift) | 0x2F;
        public const ushort LeSetPhy = (cOgfLiEcontrollerCommands << kOgfShift) | 0x32;
        public const ushort LeEnhancedReceiverTest = (cOgfLiEcontrollerCommands << kOgfShift) | 0x33;
        public const ushort LeEnhancedTransmitterTest = (cOgfLiEcontrollerCommands << kOgfShift) | 0x34;
        public const ushort LeSetExtendedScanParameters = (cOgfLiEcontrollerCommands << kOgfShift) | 0x41;
        public const ushort LeSetExtendedScanEnable = (cOgfLiEcontrollerCommands << kOgfShift) | 0x42;

        /// <summary>
        /// For example, 0x0C03 gives "OGF:0x03/OCF:0x003". The OCF uses three hex digits because it
        /// can reach 0x3FF.
        /// </summary>
        public static string GetText(ushort opCode)
        {
            var ogf = (opCode & kOgf) >> kOgfShift;
            var ocf = (opCode & kOcf) >> kOcfShift;
            return string.Format("OGF:0x{0:X2}/OCF:0x{1:X3}", ogf, ocf);
        }


        /// <summary>
        /// Each part is masked to its own field, so out-of-range bits are dropped and not carried
        /// into the other field. For example, Build(0x08, 0x0C) gives 0x200C, equal to
        /// LeSetScanEnable.
        /// </summary>
        public static ushort Build(ushort ogf, ushort ocf)
        {
            return (ushort) (((ocf << kOcfShift) & kOcf) | ((ogf << kOgfShift) & kOgf));
        }
    }
}
