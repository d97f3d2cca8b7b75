// Stand-in for a Bluetooth LE controller (see VirtualController.cs): link encryption with the
// simulated peripheral (LE Start Encryption, whose long term key the peripheral's host supplies),
// the P-256 key pair and Diffie-Hellman key of LE Secure Connections, and the connection
// parameters request procedure the peripheral starts.
using System;
using System.Buffers.Binary;
using System.Security.Cryptography;

namespace HciController
{
    public sealed partial class VirtualController
    {
        private const byte EventEncryptionChange = 0x08;
        private const byte EventEncryptionKeyRefreshComplete = 0x30;
        private const byte PinOrKeyMissing = 0x06;
        private const byte MicFailure = 0x3D;

        private ECDiffieHellman localKey;

        private void RegisterSecurityCommands()
        {
            Async(0x2019, 28, 0, StartEncryption);
            Sync(0x2020, 33, 4, RemoteConnectionParameterRequestReply);
            Sync(0x2021, 33, 5, RemoteConnectionParameterRequestNegativeReply);
            Async(0x2025, 34, 1, ReadLocalP256PublicKey);
            Async(0x2026, 34, 2, GenerateDhKey);
        }

        /// <summary>
        /// The encryption start procedure: the peripheral's host is asked for the long term key
        /// of this EDIV and Rand; only the same key on both sides encrypts the link.
        /// </summary>
        private byte StartEncryption(byte[] p)
        {
            var handle = BinaryPrimitives.ReadUInt16LittleEndian(p);
            if (!connections.TryGetValue(handle, out var connection))
            {
                return UnknownConnection;
            }
            var rand = Slice(p, 2, 8);
            var ediv = Slice(p, 10, 2);
            var ltk = Slice(p, 12, 16);
            Post(() =>
            {
                var peerLtk = Peripheral.Security.LongTermKeyRequest(connection, ediv, rand);
                if (peerLtk == null)
                {
                    SendEvent(EventEncryptionChange, Join(new[] { PinOrKeyMissing }, U16(handle), new byte[] { 0x00 }));
                    return;
                }
                if (!AsSpanEqual(peerLtk, ltk))
                {
                    // Both sides encrypt with their own key: the first packet fails its MIC
                    // check and the link is lost.
                    connections.Remove(handle);
                    Peripheral.Connection = null;
                    SendEvent(EventDisconnectionComplete, Join(new[] { Success }, U16(handle), new[] { MicFailure }));
                    return;
                }
                var refresh = connection.Encrypted;
                connection.Encrypted = true;
                if (refresh)
                {
                    SendEvent(EventEncryptionKeyRefreshComplete, Join(new[] { Success }, U16(handle)));
                }
                else
                {
                    SendEvent(EventEncryptionChange, Join(new[] { Success }, U16(handle), new byte[] { 0x01 }));
                }
                Peripheral.Security.Encrypted(connection);
            });
            return Success;
        }

        private byte ReadLocalP256PublicKey(byte[] p)
        {
            Post(() =>
            {
                localKey?.Dispose();
                localKey = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
                SendLeMeta(0x08, Join(new[] { Success }, PublicKeyOf(localKey)));
            });
            return Success;
        }

        private byte GenerateDhKey(byte[] p)
        {
            if (localKey == null)
            {
                return CommandDisallowed;
            }
            var remote = Slice(p, 0, 64);
            Post(() =>
            {
                var dhKey = DiffieHellman(localKey, remote);
                if (dhKey == null)
                {
                    SendLeMeta(0x09, Join(new[] { InvalidParameters }, Fill(32, 0xFF)));
                    return;
                }
                SendLeMeta(0x09, Join(new[] { Success }, dhKey));
            });
            return Success;
        }

        /// <summary>
        /// The public key of a P-256 key pair as HCI and SMP carry it: X then Y, each
        /// little-endian.
        /// </summary>
        internal static byte[] PublicKeyOf(ECDiffieHellman key)
        {
            var q = key.ExportParameters(false).Q;
            return Join(Reverse(q.X), Reverse(q.Y));
        }

        /// <summary>
        /// The Diffie-Hellman key (the X coordinate of the shared point, little-endian) with a
        /// remote public key in HCI order, or null when that key is no point of the curve.
        /// </summary>
        internal static byte[] DiffieHellman(ECDiffieHellman key, byte[] remotePublicKey)
        {
            try
            {
                var parameters = new ECParameters
                {
                    Curve = ECCurve.NamedCurves.nistP256,
                    Q = new ECPoint { X = Reverse(Slice(remotePublicKey, 0, 32)), Y = Reverse(Slice(remotePublicKey, 32, 32)) }
                };
                using (var remote = ECDiffieHellman.Create(parameters))
                {
                    return Reverse(key.DeriveRawSecretAgreement(remote.PublicKey));
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Called once the host has read the peripheral's features: a peripheral with preferred
        /// connection parameters asks for them (LE Remote Connection Parameter Request).
        /// </summary>
        private void RequestPreferredConnectionParameters(VirtualConnection connection)
        {
            var preferred = Peripheral.PreferredConnectionParameters;
            if (preferred == null)
            {
                return;
            }
            SendLeMeta(0x06, Join(U16(connection.Handle), U16(preferred.IntervalMin), U16(preferred.IntervalMax), U16(preferred.Latency), U16(preferred.SupervisionTimeout)));
        }

        private byte[] RemoteConnectionParameterRequestReply(byte[] p)
        {
            var handle = BinaryPrimitives.ReadUInt16LittleEndian(p);
            var min = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(2));
            var max = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(4));
            var latency = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(6));
            var timeout = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(8));
            if (!connections.TryGetValue(handle, out var connection))
            {
                return Join(UnknownConnection, U16(handle));
            }
            if (!ConnectionParametersValid(min, max, latency, timeout))
            {
                return Join(InvalidParameters, U16(handle));
            }
            // The new parameters apply at the instant both sides agreed on.
            Post(() =>
            {
                connection.Interval = max;
                connection.Latency = latency;
                connection.SupervisionTimeout = timeout;
                SendLeMeta(0x03, Join(new[] { Success }, U16(handle), U16(max), U16(latency), U16(timeout)));
            });
            return Join(Success, U16(handle));
        }

        private byte[] RemoteConnectionParameterRequestNegativeReply(byte[] p)
        {
            var handle = BinaryPrimitives.ReadUInt16LittleEndian(p);
            return Join(connections.ContainsKey(handle) ? Success : UnknownConnection, U16(handle));
        }

        private static byte[] Fill(int count, byte value)
        {
            var result = new byte[count];
            Array.Fill(result, value);
            return result;
        }
    }
}
