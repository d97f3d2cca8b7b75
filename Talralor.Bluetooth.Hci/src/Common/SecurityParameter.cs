/*
 * Represents pairing security parameters as read-only fields together with their 6-byte wire form.
 * One constructor builds Raw from options, and the other rebuilds the options from 6 bytes at an
 * offset. KeyDistribution handles the two key distribution bytes. The minimum key size has no
 * place in the 6 bytes, so it survives only when the object is built from options.
 */
using System;
using System.Text;
using Talralor.Bluetooth.Core;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Common
{
    public class SecurityParameter
    {
        private readonly Boolean mBond;
        private readonly Boolean mMitm;
        private readonly Boolean mLesc;
        private readonly Boolean mKeypress;
        private readonly IoCapabilities mIoCaps;
        private readonly Boolean mOob;
        private readonly Byte mMinKeySize;
        private readonly Byte mMaxKeySize;
        private readonly KeyDistribution mKdistInitiator;
        private readonly KeyDistribution mKdistResponder;
        private readonly Byte mAuthReq;
        private readonly Byte[] mRaw;

        public Boolean Bond { get { return mBond; } }
        public Boolean Mitm { get { return mMitm; } }
        public Boolean Lesc { get { return mLesc; } }
        public Boolean Keypress { get { return mKeypress; } }
        public IoCapabilities IoCaps { get { return mIoCaps; } }
        public Boolean Oob { get { return mOob; } }
        public Byte MinKeySize { get { return mMinKeySize; } }
        public Byte MaxKeySize { get { return mMaxKeySize; } }
        public KeyDistribution KdistInitiator { get { return mKdistInitiator; } }
        public KeyDistribution KdistResponder { get { return mKdistResponder; } }
        public Byte AuthReq { get { return mAuthReq; } }
        public Byte[] Raw { get { return mRaw; } }
        

        /// <summary>
        /// Null key distributions become all-false instances, so the properties and Raw[4] and
        /// Raw[5] never need a null check.
        /// </summary>
        public SecurityParameter(
            Boolean bond = true,
            Boolean mitm = false,
            Boolean lesc = false,
            Boolean keypress = false,
            IoCapabilities ioCaps = IoCapabilities.NoInputNoOutput,
            Boolean oob = false,
            Byte minKeySize = 0,
            Byte maxKeySize = 16,
            KeyDistribution kdistInitiator = null,
            KeyDistribution kdistResponder = null)
        {
            if (kdistInitiator == null) kdistInitiator = new KeyDistribution();
            if (kdistResponder == null) kdistResponder = new KeyDistribution();
            mBond = bond;
            mMitm = mitm;
            mLesc = lesc;
            mKeypress = keypress;
            mIoCaps = ioCaps;
            mOob = oob;
            mMinKeySize = minKeySize;
            mMaxKeySize = maxKeySize;
            mKdistInitiator = kdistInitiator;
            mKdistResponder = kdistResponder;
            // Raw layout: IO capabilities, OOB flag, AuthReq, max key size, initiator
            // distribution, responder distribution.
            mRaw = new byte[6];
            Raw[0] = (Byte)IoCaps;
            Raw[1] = (Byte)(Oob ? 0x01 : 0x00);
            // AuthReq packs Bond as 0x01, Mitm as 0x04, Lesc as 0x08 and Keypress as 0x10; bonding
            // with LESC and nothing else gives 0x01 | 0x08 = 0x09.
            mAuthReq = 0x00;
            if (Bond) mAuthReq |= 0x01;
            if (Mitm) mAuthReq |= 0x04;
            if (Lesc) mAuthReq |= 0x08;
            if (Keypress) mAuthReq |= 0x10;
            mAuthReq |= 0x00;
            Raw[2] = AuthReq;
            Raw[3] = MaxKeySize;
            Raw[4] = KdistInitiator.Raw;
            Raw[5] = KdistResponder.Raw;
        }

        /// <summary>
        /// Copies exactly 6 bytes starting at offset, so data must hold offset + 6 bytes; Raw keeps
        /// the copy rather than the caller's array.
        /// </summary>
        internal SecurityParameter(Byte[] data, Int32 offset)
        {
            mRaw = new byte[6];
            Array.Copy(data, offset, Raw, 0, Raw.Length);
            mIoCaps = (IoCapabilities)Raw[0];
            // OOB is true only for exactly 0x01; any other value reads as false.
            mOob = (Raw[1] == 0x01);
            mAuthReq = Raw[2];
            mBond = ((AuthReq & 0x01) != 0);
            mMitm = ((AuthReq & 0x04) != 0);
            mLesc = ((AuthReq & 0x08) != 0);
            mKeypress = ((AuthReq & 0x10) != 0);
            // MinKeySize has no byte in Raw, so parsed parameters always report 0.
            mMinKeySize = 0;
            mMaxKeySize = Raw[3];
            mKdistInitiator = new KeyDistribution(Raw, 4);
            mKdistResponder = new KeyDistribution(Raw, 5);
        }
        public override String ToString()
        {
            var sb = new StringBuilder();
            // The first check sees an empty builder, so the output has no leading separator and
            // every later field is preceded by ", ".
            if (sb.Length > 0) sb.Append(", ");
            sb.Append(String.Format("IO Caps:{0}", IoCaps));
            if (sb.Length > 0) sb.Append(", ");
            sb.Append(String.Format("OOB:{0}", Oob));
            if (sb.Length > 0) sb.Append(", ");
            sb.Append(String.Format("Bond:{0}", Bond));
            if (sb.Length > 0) sb.Append(", ");
            sb.Append(String.Format("Mitm:{0}", Mitm));
            if (sb.Length > 0) sb.Append(", ");
            sb.Append(String.Format("Lesc:{0}", Lesc));
            if (sb.Length > 0) sb.Append(", ");
            sb.Append(String.Format("Keypress:{0}", Keypress));
            if (sb.Length > 0) sb.Append(", ");
            sb.Append(String.Format("Max Keysize:{0}", MaxKeySize));
            if (sb.Length > 0) sb.Append(", ");
            sb.Append(String.Format("Own Dist::{0}", KdistInitiator));
            if (sb.Length > 0) sb.Append(", ");
            sb.Append(String.Format("Remote Dist::{0}", KdistResponder));
            return sb.ToString();
        }
    }
}
