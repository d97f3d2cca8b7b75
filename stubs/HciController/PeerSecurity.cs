// Stand-in for the Security Manager of the simulated remote peripheral (see
// VirtualPeripheral.Peer.cs): an SMP responder on L2CAP channel 0x0006 for legacy pairing and LE
// Secure Connections (Just Works, Passkey Entry with the peripheral's passkey, Numeric Comparison
// accepted by the peripheral), computed with the project's own cryptographic toolbox and a P-256
// key pair of its own. It hands its controller the long term key for each encryption start,
// distributes its keys once the link is encrypted and keeps the bonds.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Talralor.Bluetooth.Core;

namespace HciController
{
    /// <summary>
    /// What the peripheral keeps of one bonded host. Keys are little-endian, as SMP carries
    /// them.
    /// </summary>
    public sealed class PeerBond
    {
        public byte HostAddressType { get; internal set; }

        /// <summary>
        /// Most significant byte first.
        /// </summary>
        public byte[] HostAddress { get; internal set; }

        /// <summary>
        /// The key the host encrypts the link with: the one the peripheral distributed (legacy)
        /// or the one both derived (LE Secure Connections, EDIV and Rand zero).
        /// </summary>
        public byte[] Ltk { get; internal set; }

        public byte[] Ediv { get; internal set; }

        public byte[] Rand { get; internal set; }

        public bool SecureConnections { get; internal set; }

        /// <summary>
        /// The identity resolving key and identity address the host distributed, or null.
        /// </summary>
        public byte[] HostIrk { get; internal set; }

        public byte[] HostIdentityAddress { get; internal set; }

        /// <summary>
        /// The long term key the host distributed (legacy), or null.
        /// </summary>
        public byte[] HostLtk { get; internal set; }
    }

    public sealed class PeerSecurity
    {
        public const ushort Channel = 0x0006;

        private const byte PairingRequest = 0x01;
        private const byte PairingResponse = 0x02;
        private const byte PairingConfirm = 0x03;
        private const byte PairingRandom = 0x04;
        private const byte PairingFailed = 0x05;
        private const byte EncryptionInformation = 0x06;
        private const byte MasterIdentification = 0x07;
        private const byte IdentityInformation = 0x08;
        private const byte IdentityAddressInformation = 0x09;
        private const byte SigningInformation = 0x0A;
        private const byte PairingPublicKey = 0x0C;
        private const byte PairingDhKeyCheck = 0x0D;

        private const byte ConfirmValueFailed = 0x04;
        private const byte PairingNotSupported = 0x05;
        private const byte EncryptionKeySize = 0x06;
        private const byte UnspecifiedReason = 0x08;
        private const byte DhKeyCheckFailed = 0x0B;

        private const byte DisplayOnly = 0x00;
        private const byte DisplayYesNo = 0x01;
        private const byte KeyboardOnly = 0x02;
        private const byte NoInputNoOutput = 0x03;
        private const byte KeyboardDisplay = 0x04;

        private enum Method { JustWorks, Passkey, NumericComparison }

        /// <summary>
        /// One pairing with the host, from the request until the keys are exchanged.
        /// </summary>
        private sealed class Pairing
        {
            public VirtualConnection Link;
            public byte[] Preq;
            public byte[] Pres;
            public bool Lesc;
            public Method Method;
            public byte[] Tk;
            public byte[] Mconfirm;
            public byte[] Srand;
            public byte[] Stk;
            public ECDiffieHellman Key;
            public byte[] Pka;
            public byte[] Pkb;
            public byte[] DhKey;
            public byte[] Na;
            public byte[] Nb;
            public byte[] Cai;
            public int Round;
            public byte[] Ltk;
            public bool Checked;
            public bool Distributed;
            public PeerBond Bond;
            public HashSet<byte> Awaited;

            public byte InitiatorKeys => Pres[5];

            public byte ResponderKeys => Pres[6];

            public bool Bonding => (Preq[3] & Pres[3] & 0x01) != 0;
        }

        private readonly VirtualPeripheral peripheral;
        private readonly List<PeerBond> bonds = new List<PeerBond>();
        private readonly object sync = new object();
        private Pairing pairing;

        internal PeerSecurity(VirtualPeripheral peripheral)
        {
            this.peripheral = peripheral;
        }

        /// <summary>
        /// SMP IO capability: 0 DisplayOnly, 1 DisplayYesNo, 2 KeyboardOnly, 3 NoInputNoOutput,
        /// 4 KeyboardDisplay.
        /// </summary>
        public byte IoCapability { get; set; } = NoInputNoOutput;

        public bool Bondable { get; set; } = true;

        public bool Mitm { get; set; }

        public bool SecureConnections { get; set; } = true;

        /// <summary>
        /// The passkey the peripheral shows, or that its user types, in Passkey Entry.
        /// </summary>
        public uint Passkey { get; set; } = 123456;

        public IReadOnlyList<PeerBond> Bonds
        {
            get { lock (sync) return bonds.ToArray(); }
        }

        /// <summary>
        /// The reason of the last pairing failure sent or received, 0 if none.
        /// </summary>
        public byte LastFailure { get; private set; }

        internal void Receive(VirtualConnection connection, byte[] pdu)
        {
            if (pdu.Length == 0)
            {
                return;
            }
            var data = pdu.Skip(1).ToArray();
            Pairing current;
            lock (sync)
            {
                if (pdu[0] == PairingRequest)
                {
                    pairing = new Pairing { Link = connection };
                }
                current = pairing != null && ReferenceEquals(pairing.Link, connection) ? pairing : null;
            }
            if (current == null)
            {
                return;
            }
            try
            {
                switch (pdu[0])
                {
                    case PairingRequest:
                        OnRequest(current, pdu);
                        break;
                    case PairingPublicKey when current.Lesc:
                        OnPublicKey(current, data);
                        break;
                    case PairingConfirm:
                        OnConfirm(current, data);
                        break;
                    case PairingRandom:
                        OnRandom(current, data);
                        break;
                    case PairingDhKeyCheck when current.Lesc && current.DhKey != null:
                        OnDhKeyCheck(current, data);
                        break;
                    case PairingFailed:
                        LastFailure = data[0];
                        End(current);
                        break;
                    case EncryptionInformation:
                    case MasterIdentification:
                    case IdentityInformation:
                    case IdentityAddressInformation:
                    case SigningInformation:
                        OnKey(current, pdu[0], data);
                        break;
                }
            }
            catch (IndexOutOfRangeException)
            {
                Fail(current, UnspecifiedReason);
            }
        }

        private void OnRequest(Pairing p, byte[] preq)
        {
            p.Preq = preq;
            var initiatorIo = preq[1];
            var bond = Bondable && (preq[3] & 0x01) != 0;
            if (preq[4] < 7)
            {
                Fail(p, EncryptionKeySize);
                return;
            }
            if (initiatorIo > KeyboardDisplay)
            {
                Fail(p, PairingNotSupported);
                return;
            }
            p.Lesc = SecureConnections && (preq[3] & 0x08) != 0;
            var authReq = (byte)((bond ? 0x01 : 0x00) | (Mitm ? 0x04 : 0x00) | (SecureConnections ? 0x08 : 0x00));
            // The responder distributes a subset of what was asked: encryption and identity
            // keys, and takes the initiator's when bonding.
            p.Pres = new byte[] { PairingResponse, IoCapability, 0x00, authReq, 16, (byte)(bond ? preq[5] & 0x07 : 0), (byte)(bond ? preq[6] & 0x03 : 0) };
            p.Method = ChooseMethod(initiatorIo, IoCapability, p.Lesc, (preq[3] & 0x04) != 0 || Mitm);
            p.Tk = new byte[16];
            if (p.Method == Method.Passkey)
            {
                BinaryPrimitives.WriteUInt32BigEndian(p.Tk.AsSpan(12), Passkey);
            }
            p.Bond = new PeerBond { HostAddressType = p.Link.InitiatorAddressType, HostAddress = p.Link.InitiatorAddress };
            if (p.Lesc)
            {
                p.Key = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
                p.Pkb = VirtualController.PublicKeyOf(p.Key);
            }
            Send(p.Pres);
        }

        /// <summary>
        /// The association model of the IO capabilities (initiator, responder); Just Works when
        /// neither side asks for MITM protection.
        /// </summary>
        private static Method ChooseMethod(byte initiator, byte responder, bool lesc, bool mitm)
        {
            if (!mitm || initiator == NoInputNoOutput || responder == NoInputNoOutput)
            {
                return Method.JustWorks;
            }
            var display = new[] { DisplayOnly, DisplayYesNo };
            if (display.Contains(initiator) && display.Contains(responder))
            {
                return lesc && initiator == DisplayYesNo && responder == DisplayYesNo ? Method.NumericComparison : Method.JustWorks;
            }
            var yesNo = new[] { DisplayYesNo, KeyboardDisplay };
            if (lesc && yesNo.Contains(initiator) && yesNo.Contains(responder))
            {
                return Method.NumericComparison;
            }
            return Method.Passkey;
        }

        private void OnPublicKey(Pairing p, byte[] pka)
        {
            p.Pka = pka;
            p.DhKey = VirtualController.DiffieHellman(p.Key, pka);
            if (p.DhKey == null)
            {
                Fail(p, DhKeyCheckFailed);
                return;
            }
            p.DhKey = Reverse(p.DhKey);
            Send(Pdu(PairingPublicKey, p.Pkb));
            if (p.Method != Method.Passkey)
            {
                // Just Works and Numeric Comparison: the responder commits to its nonce first.
                p.Nb = Random(16);
                Send(Pdu(PairingConfirm, Reverse(CryptographicToolbox.Function_f4(X(p.Pkb), X(p.Pka), p.Nb, 0))));
            }
        }

        private void OnConfirm(Pairing p, byte[] value)
        {
            if (!p.Lesc)
            {
                p.Mconfirm = Reverse(value);
                p.Srand = Random(16);
                Send(Pdu(PairingConfirm, Reverse(CryptographicToolbox.Function_c1(Raw(p.Preq), Initiator(p), Raw(p.Pres), Responder(), p.Srand, p.Tk))));
            }
            else if (p.Method == Method.Passkey && p.Pka != null && p.Round < 20)
            {
                // One round per passkey bit: commit to a fresh nonce.
                p.Cai = Reverse(value);
                p.Nb = Random(16);
                Send(Pdu(PairingConfirm, Reverse(CryptographicToolbox.Function_f4(X(p.Pkb), X(p.Pka), p.Nb, PasskeyBit(p)))));
            }
        }

        private void OnRandom(Pairing p, byte[] value)
        {
            var random = Reverse(value);
            if (!p.Lesc)
            {
                if (p.Mconfirm == null || !CryptographicToolbox.Function_c1(Raw(p.Preq), Initiator(p), Raw(p.Pres), Responder(), random, p.Tk).SequenceEqual(p.Mconfirm))
                {
                    Fail(p, ConfirmValueFailed);
                    return;
                }
                Send(Pdu(PairingRandom, Reverse(p.Srand)));
                p.Stk = CryptographicToolbox.Function_s1(p.Tk, p.Srand, random);
                return;
            }
            if (p.Method == Method.Passkey)
            {
                if (p.Cai == null || !CryptographicToolbox.Function_f4(X(p.Pka), X(p.Pkb), random, PasskeyBit(p)).SequenceEqual(p.Cai))
                {
                    Fail(p, ConfirmValueFailed);
                    return;
                }
                p.Cai = null;
                p.Round++;
            }
            else if (p.Nb == null)
            {
                return;
            }
            p.Na = random;
            Send(Pdu(PairingRandom, Reverse(p.Nb)));
        }

        private void OnDhKeyCheck(Pairing p, byte[] value)
        {
            var a = Join(new[] { p.Link.InitiatorAddressType }, p.Link.InitiatorAddress);
            var b = Join(new[] { peripheral.AddressType }, peripheral.Address);
            CryptographicToolbox.Function_f5(p.DhKey, p.Na, p.Nb, a, b, out var macKey, out var ltk);
            var r = new byte[16];
            if (p.Method == Method.Passkey)
            {
                BinaryPrimitives.WriteUInt32BigEndian(r.AsSpan(12), Passkey);
            }
            // IOcap is AuthReq, OOB flag and IO capability, most significant first.
            var ioCapA = new[] { p.Preq[3], p.Preq[2], p.Preq[1] };
            var ioCapB = new[] { p.Pres[3], p.Pres[2], p.Pres[1] };
            if (p.Method == Method.Passkey && p.Round < 20 || !CryptographicToolbox.Function_f6(macKey, p.Na, p.Nb, r, ioCapA, a, b).SequenceEqual(Reverse(value)))
            {
                Fail(p, DhKeyCheckFailed);
                return;
            }
            p.Ltk = ltk;
            p.Checked = true;
            Send(Pdu(PairingDhKeyCheck, Reverse(CryptographicToolbox.Function_f6(macKey, p.Nb, p.Na, r, ioCapB, b, a))));
        }

        /// <summary>
        /// The controller asks for the key of an encryption start: the short term or secure
        /// connections key of a pairing on this link, else a bond's key. Null when there is none.
        /// </summary>
        internal byte[] LongTermKeyRequest(VirtualConnection connection, byte[] ediv, byte[] rand)
        {
            var zero = ediv.All(x => x == 0) && rand.All(x => x == 0);
            lock (sync)
            {
                var p = pairing != null && ReferenceEquals(pairing.Link, connection) && !pairing.Distributed ? pairing : null;
                if (p != null && zero && (p.Stk != null || p.Checked))
                {
                    return Reverse(p.Lesc ? p.Ltk : p.Stk);
                }
                var bond = bonds.FirstOrDefault(b => b.SecureConnections
                    ? zero && b.HostAddressType == connection.InitiatorAddressType && b.HostAddress.SequenceEqual(connection.InitiatorAddress)
                    : b.Ediv.SequenceEqual(ediv) && b.Rand.SequenceEqual(rand));
                return bond?.Ltk;
            }
        }

        /// <summary>
        /// The link is encrypted: after a pairing the responder distributes its keys.
        /// </summary>
        internal void Encrypted(VirtualConnection connection)
        {
            Pairing p;
            lock (sync)
            {
                p = pairing != null && ReferenceEquals(pairing.Link, connection) && !pairing.Distributed && (pairing.Stk != null || pairing.Checked) ? pairing : null;
                if (p == null)
                {
                    return;
                }
                p.Distributed = true;
            }
            p.Bond.SecureConnections = p.Lesc;
            if (p.Lesc)
            {
                p.Bond.Ltk = Reverse(p.Ltk);
                p.Bond.Ediv = new byte[2];
                p.Bond.Rand = new byte[8];
            }
            else if ((p.ResponderKeys & 0x01) != 0)
            {
                p.Bond.Ltk = Random(16);
                p.Bond.Ediv = Random(2);
                p.Bond.Rand = Random(8);
                Send(Pdu(EncryptionInformation, p.Bond.Ltk));
                Send(Pdu(MasterIdentification, p.Bond.Ediv, p.Bond.Rand));
            }
            if ((p.ResponderKeys & 0x02) != 0)
            {
                Send(Pdu(IdentityInformation, Random(16)));
                Send(Pdu(IdentityAddressInformation, new[] { peripheral.AddressType }, Reverse(peripheral.Address)));
            }
            // The PDUs of the keys the initiator distributes; in LE Secure Connections its
            // encryption key is derived, not sent.
            p.Awaited = new HashSet<byte>();
            if (!p.Lesc && (p.InitiatorKeys & 0x01) != 0)
            {
                p.Awaited.UnionWith(new[] { EncryptionInformation, MasterIdentification });
            }
            if ((p.InitiatorKeys & 0x02) != 0)
            {
                p.Awaited.UnionWith(new[] { IdentityInformation, IdentityAddressInformation });
            }
            if ((p.InitiatorKeys & 0x04) != 0)
            {
                p.Awaited.Add(SigningInformation);
            }
            Complete(p);
        }

        /// <summary>
        /// A key PDU of the initiator, taken once the responder has distributed its own.
        /// </summary>
        private void OnKey(Pairing p, byte code, byte[] data)
        {
            if (!p.Distributed || !p.Awaited.Remove(code))
            {
                return;
            }
            switch (code)
            {
                case EncryptionInformation:
                    p.Bond.HostLtk = data;
                    break;
                case IdentityInformation:
                    p.Bond.HostIrk = data;
                    break;
                case IdentityAddressInformation:
                    p.Bond.HostIdentityAddress = data;
                    break;
            }
            Complete(p);
        }

        /// <summary>
        /// Ends the pairing once every awaited key has come; a bonding pairing is kept as the
        /// host's bond, in place of an earlier one.
        /// </summary>
        private void Complete(Pairing p)
        {
            if (p.Awaited.Count != 0)
            {
                return;
            }
            if (p.Bonding && p.Bond.Ltk != null)
            {
                lock (sync)
                {
                    bonds.RemoveAll(b => b.HostAddressType == p.Bond.HostAddressType && b.HostAddress.SequenceEqual(p.Bond.HostAddress));
                    bonds.Add(p.Bond);
                }
            }
            End(p);
        }

        private void Fail(Pairing p, byte reason)
        {
            LastFailure = reason;
            Send(Pdu(PairingFailed, new[] { reason }));
            End(p);
        }

        private void End(Pairing p)
        {
            lock (sync)
            {
                if (ReferenceEquals(pairing, p))
                {
                    pairing = null;
                }
            }
            p.Key?.Dispose();
        }

        private void Send(byte[] pdu)
        {
            peripheral.Connection?.Send(Channel, pdu);
        }

        private byte PasskeyBit(Pairing p)
        {
            return (byte)(0x80 | ((Passkey >> p.Round) & 0x01));
        }

        private static BluetoothAddress Initiator(Pairing p)
        {
            return new BluetoothAddress(p.Link.InitiatorAddressType == 0, p.Link.InitiatorAddress, Endianness.BigEndian);
        }

        private BluetoothAddress Responder()
        {
            return new BluetoothAddress(peripheral.AddressType == 0, peripheral.Address, Endianness.BigEndian);
        }

        /// <summary>
        /// The six parameter bytes of a pairing request or response, most significant first, as
        /// c1 takes them.
        /// </summary>
        private static byte[] Raw(byte[] pairingPdu)
        {
            return Reverse(pairingPdu.Skip(1).Take(6).ToArray());
        }

        /// <summary>
        /// The X coordinate of a public key in SMP order, most significant first.
        /// </summary>
        private static byte[] X(byte[] publicKey)
        {
            return Reverse(publicKey.Take(32).ToArray());
        }

        private static byte[] Random(int count)
        {
            return RandomNumberGenerator.GetBytes(count);
        }

        private static byte[] Reverse(byte[] data)
        {
            var result = (byte[])data.Clone();
            Array.Reverse(result);
            return result;
        }

        private static byte[] Join(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        private static byte[] Pdu(byte code, params byte[][] parts)
        {
            return Join(new[] { code }, Join(parts));
        }
    }
}
