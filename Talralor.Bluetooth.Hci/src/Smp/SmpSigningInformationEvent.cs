/*
 * Pulls a 16-byte signature key out of a received SMP signing information packet and exposes it as
 * an event. GetEventInfo shows the key in hex after the connection handle.
 */
using System;
using System.Text;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Smp
{
    public class SmpSigningInformationEvent : SmpEvent
    {
        private byte[] mSignatureKey;

        public byte[] SignatureKey
        {
            get { return mSignatureKey; }
            set { mSignatureKey = value; }
        }

        internal SmpSigningInformationEvent(BleEventId id, ushort connectionHandle, byte[] data,
            int length, int pairingCode)
            : base(id, connectionHandle, data, length, pairingCode)
        {
            // Exactly 16 bytes are copied into a new array, starting at length + 1. The data must
            // therefore hold at least length + 17 bytes, or Array.Copy throws. Because the key has
            // its own array, later changes to data do not affect it.
            SignatureKey = new byte[16];
            Array.Copy(data, length +1, mSignatureKey, 0, SignatureKey.Length);
        }


        protected override string GetEventInfo()
        {
            var info = new StringBuilder();
            info.AppendFormat("Connection Handle:{0}", ConnectionHandle);

            // This always appends, since the handle text is already in the builder.
            if (info.Length > 0)
            {
                info.Append(", ");
            }

            info.AppendFormat("Signature Key:0x{0}", BinaryString.ToString(SignatureKey));

            return info.ToString();
        }
    }
}
