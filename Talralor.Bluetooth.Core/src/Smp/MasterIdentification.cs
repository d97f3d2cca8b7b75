/*
 * Holds the 2-byte Ediv and 8-byte Rand values that identify a key, with equality based on their
 * byte content. Every constructor allocates new arrays and copies into them. The default
 * constructor leaves both arrays all zero. The one-argument constructor fills Rand from a
 * cryptographic random generator, while the two-argument constructor copies a given Rand.
 */
using System;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Talralor.DotNETLibrary.Utility;


namespace Talralor.Bluetooth.Core.Smp
{
    public class MasterIdentification
    {
        /// <summary>
        /// readonly fixes only the array references; the bytes inside can still be changed through
        /// the Ediv and Rand getters, which return these same arrays.
        /// </summary>
        private readonly byte[] edivBytes;
        private readonly byte[] randBytes;

        public byte[] Ediv
        {
            get
            {
                return edivBytes;
            }
        }

        public byte[] Rand
        {
            get
            {
                return randBytes;
            }
        }

        public MasterIdentification()
        {
            edivBytes = new byte[2];
            randBytes = new byte[8];
        }

        public MasterIdentification(MasterIdentification source)
        {
            edivBytes = new byte[2];
            Array.Copy(source.Ediv, 0, Ediv, 0, 2);
            // If the source Rand is null, Rand is left null, and ToString then prints "-" for it.
            if (source.Rand != null)
            {
                randBytes = new byte[8];
                Array.Copy(source.Rand, Rand, 8);
            }
        }

        public MasterIdentification(byte[] ediv)
        {
            edivBytes = new byte[2];
            // Only bytes 0 and 1 of ediv are taken, so a 4-byte input keeps its first two bytes;
            // an input shorter than 2 bytes makes Array.Copy throw.
            Array.Copy(ediv, 0, Ediv, 0, 2);
            randBytes = new byte[8];
            // The generator writes 8 random bytes into the new Rand array and is disposed as soon
            // as the using block ends.
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(Rand);
            }
        }

        public MasterIdentification(byte[] ediv, byte[] rand)
        {
            edivBytes = new byte[2];
            Array.Copy(ediv, 0, Ediv, 0, 2);
            randBytes = new byte[8];
            // Copies the first 8 bytes of rand; a rand shorter than 8 bytes throws.
            Array.Copy(rand, Rand, 8);
        }

        protected bool Equals(MasterIdentification other)
        {
            return Ediv.SequenceEqual(other.Ediv) && Rand.SequenceEqual(other.Rand);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((MasterIdentification)obj);
        }

        public override int GetHashCode()
        {
            // Both arrays are hashed by content, in step with Equals; the first hash is multiplied
            // by 397 so that swapping Ediv and Rand changes the result.
            unchecked { return ((Ediv != null ? StructuralComparisons.StructuralEqualityComparer.GetHashCode(Ediv) : 0) * 397) ^ (Rand != null ? StructuralComparisons.StructuralEqualityComparer.GetHashCode(Rand) : 0); }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Ediv:0x{0}", BinaryString.ToString(Ediv));
            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Rand:{0}", Rand != null ? "0x" + BinaryString.ToString(Rand) : "-");
            return sb.ToString();
        }
    }
}
