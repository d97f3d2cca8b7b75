/*
 * Combines an EncryptionInformation and a MasterIdentification into one key record that compares
 * by value. The default constructor starts both parts from their own defaults. The copy
 * constructor rebuilds each part through that part's copy constructor. The two-argument
 * constructor checks for nulls and then keeps the given instances. Equality and hashing are built
 * from the two parts' own Equals and GetHashCode, so two records match when both parts match.
 */
using System;
using System.Text;

namespace Talralor.Bluetooth.Core.Smp
{
    public class EncKey
    {
        private EncryptionInformation encInfo;
        private MasterIdentification masterIdentification;

        public EncryptionInformation EncInfo
        {
            get
            {
                return encInfo;
            }
            private set
            {
                encInfo = value;
            }
        }

        public MasterIdentification MasterIdentification
        {
            get
            {
                return masterIdentification;
            }
            private set
            {
                masterIdentification = value;
            }
        }

        public EncKey()
        {
            EncInfo = new EncryptionInformation();
            MasterIdentification = new MasterIdentification();
        }

        /// <summary>
        /// Each part is rebuilt through its own copy constructor, so the new record holds its own
        /// key arrays rather than sharing the source's; a null source throws
        /// NullReferenceException.
        /// </summary>
        public EncKey(EncKey source)
        {
            EncInfo = new EncryptionInformation(source.EncInfo);
            MasterIdentification = new MasterIdentification(source.MasterIdentification);
        }

        public EncKey(EncryptionInformation encInfo, MasterIdentification masterIdentification)
        {
            if (encInfo == null) throw new ArgumentNullException("encInfo");
            if (masterIdentification == null) throw new ArgumentNullException("masterIdentification");

            // These objects are kept by reference, not copied, so the caller still shares them
            // with this record.
            EncInfo = encInfo;
            MasterIdentification = masterIdentification;
        }

        protected bool Equals(EncKey other)
        {
            // The static object.Equals handles null parts and then defers to each part's
            // overridden Equals.
            return Equals(EncInfo, other.EncInfo) && Equals(MasterIdentification, other.MasterIdentification);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Comparing exact runtime types stops a subclass instance from equaling a base-class
            // instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((EncKey)obj);
        }

        public override int GetHashCode()
        {
            // Multiplying the first hash by 397 before the XOR means swapped part hashes give
            // different results; unchecked lets the product wrap instead of throwing.
            unchecked { return ((EncInfo != null ? EncInfo.GetHashCode() : 0) * 397) ^ (MasterIdentification != null ? MasterIdentification.GetHashCode() : 0); }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (EncInfo != null) sb.AppendFormat("{0}", EncInfo);
            if (MasterIdentification != null)
            {
                // The space is added only when EncInfo was written first.
                if (sb.Length > 0) sb.Append(" ");
                sb.AppendFormat("{0}", MasterIdentification);
            }
            return sb.ToString();
        }
    }
}
