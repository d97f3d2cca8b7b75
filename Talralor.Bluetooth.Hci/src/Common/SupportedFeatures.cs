/*
 * Wraps the 8-byte LE feature bitmask and exposes its first 16 bits as Booleans. The properties
 * read octet 0 and then octet 1, testing masks 0x01 up to 0x80 in order. The constructor rejects
 * null and any length other than 8, then stores the caller's array by reference, and Bitmask
 * returns that same array.
 */
using System;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Common
{
    public class SupportedFeatures : ISupportedFeatures
    {
        readonly byte[] bitmask;
        /// <summary>
        /// Returns the stored array itself, so writing through it changes what the properties below
        /// report.
        /// </summary>
        public byte[] Bitmask { get { return bitmask; } }

        public Boolean LEEncryption { get { return (Bitmask[0] & 0x1) != 0; } }
        public Boolean ConnectionParametersRequestProcedure { get { return (Bitmask[0] & 0x2) != 0; } }
        public Boolean ExtendedRejectIndication { get { return (Bitmask[0] & 0x4) != 0; } }
        public Boolean SlaveInitiatedFeaturesExchange { get { return (Bitmask[0] & 0x8) != 0; } }
        public Boolean LEPing { get { return (Bitmask[0] & 0x10) != 0; } }
        public Boolean LEDataPacketLengthExtension { get { return (Bitmask[0] & 0x20) != 0; } }
        public Boolean LLPrivacy { get { return (Bitmask[0] & 0x40) != 0; } }
        public Boolean ExtendedScannerFilterPolicies { get { return (Bitmask[0] & 0x80) != 0; } }

        /// <summary>
        /// Octet 1 starts again at mask 0x1. For example, a value of 0x09 makes LE2MPHY and
        /// LECodedPHY true and the rest of octet 1 false.
        /// </summary>
        public Boolean LE2MPHY { get { return (Bitmask[1] & 0x1) != 0; } }
        public Boolean StableModulationIndexTransmitter { get { return (Bitmask[1] & 0x2) != 0; } }
        public Boolean StableModulationIndexReceiver { get { return (Bitmask[1] & 0x4) != 0; } }
        public Boolean LECodedPHY { get { return (Bitmask[1] & 0x8) != 0; } }
        public Boolean LEExtendedAdvertising { get { return (Bitmask[1] & 0x10) != 0; } }
        public Boolean LEPeriodicAdvertising { get { return (Bitmask[1] & 0x20) != 0; } }
        public Boolean ChannelSelectionAlgorithm2 { get { return (Bitmask[1] & 0x40) != 0; } }
        public Boolean LEPowerClass1 { get { return (Bitmask[1] & 0x80) != 0; } }

        internal SupportedFeatures(byte[] bitmask)
        {
            if (bitmask == null)
            {
                throw new ArgumentNullException("bitmask");
            }

            // Exactly 8 bytes are required, but only octets 0 and 1 are ever read, and octets 2 to
            // 7 are accepted without being checked.
            if (bitmask.Length != 8)
            {
                throw new ArgumentException("Feature bitmask is expected to be 8 bytes long", "bitmask");
            }

            this.bitmask = bitmask;
        }
    }
}
