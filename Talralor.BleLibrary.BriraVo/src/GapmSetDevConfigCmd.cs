/*
 * Builds the byte image of a device configuration command by writing its eighteen settings in a
 * fixed order into a DataBlock. The constructor only stores the values, and Encode reads them back
 * in order. Before each multi-byte or composite field, Encode appends zero bytes until the block
 * length is a multiple of that field's alignment, so the field starts on such an offset. Address,
 * key and flag values contribute their own Encode output.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmSetDevConfigCmd : IEncodable
    {
        public GapmOperationFlags Operation { get; private set; }
        public GapRole Role { get; private set; }
        public ushort RenewDur { get; private set; }
        public BdAddr Addr { get; private set; }
        public GapSecKey Irk { get; private set; }
        public GapmAddrType AddrType { get; private set; }
        public GapmPairingMode PairingMode { get; private set; }
        public ushort GapStartHdl { get; private set; }
        public ushort GattStartHdl { get; private set; }
        public GapmAttCfgFlag AttCfg { get; private set; }
        public ushort SuggMaxTxOctets { get; private set; }
        public ushort SuggMaxTxTime { get; private set; }
        public ushort MaxMtu { get; private set; }
        public ushort MaxMps { get; private set; }
        public byte MaxNbLecb { get; private set; }
        public GapmAudioCfgFlag AudioCfg { get; private set; }
        public GapRate TxPrefRates { get; private set; }
        public GapRate RxPrefRates { get; private set; }

        public GapmSetDevConfigCmd(GapmOperationFlags operation, GapRole role, ushort renewDur, BdAddr addr, GapSecKey irk, GapmAddrType addrType, GapmPairingMode pairingMode, ushort gapStartHdl, ushort gattStartHdl, GapmAttCfgFlag attCfg, ushort suggMaxTxOctets, ushort suggMaxTxTime, ushort maxMtu, ushort maxMps, byte maxNbLecb, GapmAudioCfgFlag audioCfg, GapRate txPrefRates, GapRate rxPrefRates)
        {
            Operation = operation;
            Role = role;
            RenewDur = renewDur;
            Addr = addr;
            Irk = irk;
            AddrType = addrType;
            PairingMode = pairingMode;
            GapStartHdl = gapStartHdl;
            GattStartHdl = gattStartHdl;
            AttCfg = attCfg;
            SuggMaxTxOctets = suggMaxTxOctets;
            SuggMaxTxTime = suggMaxTxTime;
            MaxMtu = maxMtu;
            MaxMps = maxMps;
            MaxNbLecb = maxNbLecb;
            AudioCfg = audioCfg;
            TxPrefRates = txPrefRates;
            RxPrefRates = rxPrefRates;
        }

        public DataBlock Encode()
        {
            // Field order and padding together fix the layout. Each pad depends on the running
            // length, so adding, removing or reordering a field shifts every later offset.
            var b = new DataBlock();
            b.Add((byte) Operation);
            b.Add((byte) Role);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(RenewDur);
            while (b.Count % BdAddr.Alignment != 0) b.Add((byte) 0);

            b.Add(Addr.Encode());
            while (b.Count % GapSecKey.Alignment != 0) b.Add((byte) 0);

            b.Add(Irk.Encode());
            // AddrType and PairingMode follow the key as single bytes with no alignment step. The
            // pad after them brings the length back to even before GapStartHdl.
            b.Add((byte) AddrType);
            b.Add((byte) PairingMode);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(GapStartHdl);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(GattStartHdl);
            while (b.Count % GapmAttCfgFlag.Alignment != 0) b.Add((byte) 0);

            b.Add(AttCfg.Encode());
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(SuggMaxTxOctets);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(SuggMaxTxTime);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(MaxMtu);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(MaxMps);
            while (b.Count % 1 != 0) b.Add((byte) 0);

            // An alignment of 1 means the loop above never adds bytes, since a byte field can sit
            // at any offset.
            b.Add(MaxNbLecb);
            while (b.Count % GapmAudioCfgFlag.Alignment != 0) b.Add((byte) 0);

            b.Add(AudioCfg.Encode());
            // Both rate values are cast to single bytes and appended last without padding, so the
            // block can end at an odd length.
            b.Add((byte) TxPrefRates);
            b.Add((byte) RxPrefRates);
            return b;
        }
    }
}
