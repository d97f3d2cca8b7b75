/*
 * Holds a long term key of at most 16 bytes together with two flags, Lesc and Auth, which can only
 * be set through the constructors. The array-taking constructor and the copy constructor copy the
 * key bytes into a new array, so the object never shares storage with the caller's array. The
 * default constructor starts with an empty key and both flags false. Equals and GetHashCode both
 * work on the key's byte content, not its array reference.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;

using Talralor.DotNETLibrary.Utility;


namespace Talralor.Bluetooth.Core.Smp
{
    public class EncryptionInformation
    {
        private bool lescValue;
        private bool authValue;
        private byte[] longTermKeyValue;

        public bool Lesc
        {
            get
            {
                return lescValue;
            }
            private set
            {
                lescValue = value;
            }
        }

        public bool Auth
        {
            get
            {
                return authValue;
            }
            private set
            {
                authValue = value;
            }
        }

        public byte[] LongTermKey
        {
            get
            {
                return longTermKeyValue;
            }
            private set
            {
                longTermKeyValue = value;
            }
        }

        public EncryptionInformation()
        {
            LongTermKey = new byte[0];
            Auth = false;
            Lesc = false;
        }

        public EncryptionInformation(byte[] ltk, bool auth, bool lesc)
        {
            if (ltk == null) throw new ArgumentNullException("ltk");
            // A shorter key is accepted and kept at its own length: a 7-byte key stays 7 bytes,
            // while a 17-byte key throws.
            if (ltk.Length > 16) throw new ArgumentException("LTK must be shorter or equal to 16 bytes", "ltk");
            LongTermKey = new byte[ltk.Length];
            Array.Copy(ltk, 0, LongTermKey, 0, ltk.Length);
            Auth = auth;
            Lesc = lesc;
        }

        public EncryptionInformation(EncryptionInformation source)
        {
            // If the source key is null, LongTermKey stays null here; the flags are still copied.
            if (source.LongTermKey != null)
            {
                LongTermKey = new byte[source.LongTermKey.Length];
                Array.Copy(source.LongTermKey, LongTermKey, LongTermKey.Length);
            }
            Auth = source.Auth;
            Lesc = source.Lesc;
        }

        protected bool Equals(EncryptionInformation other)
        {
            // SequenceEqual compares byte by byte, so two separate arrays that hold the same bytes
            // are equal.
            return Lesc == other.Lesc && Auth == other.Auth && LongTermKey.SequenceEqual(other.LongTermKey);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((EncryptionInformation) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = Lesc.GetHashCode();
                hashCode = (hashCode * 397) ^ Auth.GetHashCode();
                // StructuralEqualityComparer hashes the array by its elements, which keeps the
                // hash consistent with the content-based Equals; a plain array hash would differ
                // for every array instance.
                hashCode = (hashCode * 397) ^ (LongTermKey != null ? StructuralComparisons.StructuralEqualityComparer.GetHashCode(LongTermKey) : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Lesc:{0}", Lesc);
            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Auth:{0}", Auth);
            if (sb.Length > 0) sb.Append(", ");
            // For example, the output is "Lesc:False, Auth:True, LTK:0x" followed by
            // BinaryString's text for the key bytes; a null key prints "LTK:-".
            sb.AppendFormat("LTK:{0}", LongTermKey != null ? "0x" + BinaryString.ToString(LongTermKey) : "-");
            return sb.ToString();
        }
    }
}
