/*
 * Decodes an SMP security request into three flags taken from one byte of the incoming data. The
 * base event receives the same arguments. GetEventInfo lists the handle and the three flags,
 * separated by commas.
 */
using System.Text;
using Talralor.Bluetooth.Hci.Common;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Smp
{
    public class SmpSecurityRequestEvent : SmpEvent
    {
        private bool mBond;
        private bool mMitm;
        private bool mLesc;

        public bool Bond
        {
            get { return mBond; }
            set { mBond = value; }
        }

        public bool Mitm
        {
            get { return mMitm; }
            set { mMitm = value; }
        }

        public bool Lesc
        {
            get { return mLesc; }
            set { mLesc = value; }
        }


        internal SmpSecurityRequestEvent(BleEventId id, ushort connectionHandle, byte[] data, int length,
            int pairingCode)
            : base(id, connectionHandle, data, length, pairingCode)
        {
            // A single byte at offset length + 1 holds all three flags.
            byte bitfield = data[length + 1];
            // Bond is set only when the low two bits are exactly 01. For example, 0x05 gives Bond
            // true, Mitm true and Lesc false, while 0x03 gives Bond false.
            Bond = (bitfield & 3) == 1;
            Mitm = (bitfield & 4) == 4; //Mitm bit
            Lesc = (bitfield & 8) == 8; //Lesc bit
        }

        protected override string GetEventInfo()
        {
            var info = new StringBuilder();
            info.AppendFormat("Connection Handle:{0}", ConnectionHandle);

            // The builder is never empty at these checks, so every separator is written, giving
            // "Connection Handle:h, Bond:x, Mitm:y, Lesc:z".
            if (info.Length > 0)
            {
                info.Append(", ");
            }

            info.Append(string.Format("Bond:{0}", Bond));

            if (info.Length > 0)
            {
                info.Append(", ");
            }

            info.Append(string.Format("Mitm:{0}", Mitm));

            if (info.Length > 0)
            {
                info.Append(", ");
            }

            info.Append(string.Format("Lesc:{0}", Lesc));


            return info.ToString();
        }
    }
}
