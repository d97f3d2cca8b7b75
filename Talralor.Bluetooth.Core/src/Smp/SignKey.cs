/*
 * Keeps its own copy of a CSRK after checking that it is non-null and exactly 16 bytes long; the
 * Csrk getter returns that copy's array itself.
 */
using System;

namespace Talralor.Bluetooth.Core.Smp
{
    public class SignKey
    {
        private byte[] _csrk;
        public byte[] Csrk
        {
            get { return _csrk; }
            private set { _csrk = value; }
        }

        public SignKey(byte[] csrk)
        {
            if (csrk == null)
            {
                throw new ArgumentNullException("csrk");
            }

            if(csrk.Length != 16)
            {
                throw new ArgumentException("CSRK must be 16 bytes long", "csrk");
            }

            Csrk = new byte[16];
            Array.Copy(csrk, 0, Csrk, 0, 16);
        }
    }
}
