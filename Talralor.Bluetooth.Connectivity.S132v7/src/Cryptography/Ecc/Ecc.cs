using System;
using System.Security.Cryptography;

namespace Talralor.Bluetooth.Connectivity.S132v7.Cryptography.Ecc
{
    /// <summary>
    /// Elliptic-curve Diffie-Hellman on a curve, with keys in the softdevice's byte order: the
    /// private key 32 bytes, the public key X then Y, 32 bytes each, all little-endian.
    /// </summary>
    public class Ecc
    {
        private readonly CurveSecP256R1 curve;

        public Ecc(CurveSecP256R1 curve)
        {
            if (curve == null)
            {
                throw new ArgumentNullException("curve");
            }
            this.curve = curve;
        }

        /// <summary>
        /// Public key (X || Y) of the given private key.
        /// </summary>
        public byte[] ComputePublicKey(byte[] privateKey)
        {
            using (ECDiffieHellman key = this.Import(privateKey))
            {
                ECParameters parameters = key.ExportParameters(false);
                byte[] publicKey = new byte[this.Size * 2];
                Array.Copy(Reversed(parameters.Q.X), 0, publicKey, 0, this.Size);
                Array.Copy(Reversed(parameters.Q.Y), 0, publicKey, this.Size, this.Size);
                return publicKey;
            }
        }

        /// <summary>
        /// Shared secret (the DH key, X coordinate of privateKey * peerPublicKey).
        /// </summary>
        public byte[] ComputeSharedSecret(byte[] privateKey, byte[] peerPublicKey)
        {
            ECParameters peer = new ECParameters
            {
                Curve = this.curve.Curve,
                Q = new ECPoint
                {
                    X = Reversed(peerPublicKey, 0, this.Size),
                    Y = Reversed(peerPublicKey, this.Size, this.Size)
                }
            };
            using (ECDiffieHellman key = this.Import(privateKey))
            using (ECDiffieHellman peerKey = ECDiffieHellman.Create(peer))
            {
                return Reversed(key.DeriveRawSecretAgreement(peerKey.PublicKey));
            }
        }

        private int Size
        {
            get { return this.curve.BitCount / 8; }
        }

        private ECDiffieHellman Import(byte[] privateKey)
        {
            ECDiffieHellman key = ECDiffieHellman.Create(this.curve.Curve);
            byte[] d = Reversed(privateKey, 0, this.Size);
            // The public point is derived from D when it is left out.
            key.ImportParameters(new ECParameters { Curve = this.curve.Curve, D = d });
            return key;
        }

        private static byte[] Reversed(byte[] data)
        {
            return Reversed(data, 0, data.Length);
        }

        private static byte[] Reversed(byte[] data, int offset, int length)
        {
            byte[] result = new byte[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = data[offset + length - 1 - i];
            }
            return result;
        }
    }
}
