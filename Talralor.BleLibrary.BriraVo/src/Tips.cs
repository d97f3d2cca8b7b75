/*
 * Converts time-related messages between objects and byte buffers. Outgoing types build a
 * DataBlock through Encode, and incoming types read their fields from a byte array while moving a
 * shared ref offset forward. Before each multi-byte field, Encode writes zero padding and the
 * decoders round the offset up, so every field starts on its alignment. Nested structures such as
 * TipCurrTime and PrfDateTime supply their own Alignment. TipsRdValueTag carries one of five time
 * structures, and TipsRdCfm reads an opcode byte and then one such tag, which starts on an even
 * offset.
 */
using System;


namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Four one-byte fields placed back to back; since every member is one byte aligned, the
    /// encoded form is exactly four bytes with no padding.
    /// </summary>
    public class TipRefTimeInfo : IEncodable
    {
        /// <summary>
        /// Largest alignment among the members; all four are single bytes, so the result is 1.
        /// </summary>
        public static int Alignment
        {
            get { return Math.Max(Math.Max(Math.Max(Math.Max(1, 1), 1), 1), 1); }
        }

        public byte TimeSource { get; private set; }

        public byte TimeAccuracy { get; private set; }

        public byte DaysUpdate { get; private set; }

        public byte HoursUpdate { get; private set; }

        public TipRefTimeInfo(byte timeSource, byte timeAccuracy, byte daysUpdate, byte hoursUpdate)
        {
            this.TimeSource = timeSource;
            this.TimeAccuracy = timeAccuracy;
            this.DaysUpdate = daysUpdate;
            this.HoursUpdate = hoursUpdate;
        }

        /// <summary>
        /// Reads the four bytes in field order starting at offset, leaving offset four past where
        /// it began so the next field can be read from there.
        /// </summary>
        public TipRefTimeInfo(byte[] data, ref int offset)
        {
            this.TimeSource = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
            this.TimeAccuracy = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
            this.DaysUpdate = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
            this.HoursUpdate = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
        }

        public DataBlock Encode()
        {
            DataBlock data = new DataBlock();
            // A count modulo 1 is always zero, so these padding loops add nothing and each byte
            // follows the previous one directly.
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.TimeSource);
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.TimeAccuracy);
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.DaysUpdate);
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.HoursUpdate);
            // Trailing pad up to the struct's own Alignment, which is 1, so nothing is added here
            // either.
            while (data.Count % Alignment != 0)
                data.Add((byte)0x00);
            return data;
        }
    }
    /// <summary>
    /// Decode-only indication carrying a single 16-bit configuration value.
    /// </summary>
    public class TipsCurrentTimeCccInd
    {
        public ushort CfgVal { get; private set; }

        public TipsCurrentTimeCccInd(byte[] data, ref int offset)
        {
            // Rounds offset up to an even value before the 16-bit read; e.g. offset 3 becomes 4
            // and offset 4 stays 4, the value comes from bytes 4 and 5, and offset ends at 6.
            offset = (offset + 1) / 2 * 2;
            this.CfgVal = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }
    }
    /// <summary>
    /// Single-byte configuration; its encoding is just that one byte.
    /// </summary>
    public class TipsDbCfg : IEncodable
    {
        public byte Features { get; private set; }

        public TipsDbCfg(byte features)
        {
            this.Features = features;
        }

        public DataBlock Encode()
        {
            DataBlock data = new DataBlock();
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.Features);
            return data;
        }
    }
    public class TipsEnableReq : IEncodable
    {
        public ushort CurrentTimeNtfEn { get; private set; }

        public TipsEnableReq(ushort currentTimeNtfEn)
        {
            this.CurrentTimeNtfEn = currentTimeNtfEn;
        }

        public DataBlock Encode()
        {
            DataBlock data = new DataBlock();
            // Pads to an even count before the 16-bit value; on the freshly created block Count is
            // 0, so no pad byte is written.
            while (data.Count % 2 != 0)
                data.Add((byte)0x00);
            data.Add(this.CurrentTimeNtfEn);
            return data;
        }
    }
    public class TipsEnableRsp
    {
        public byte Status { get; private set; }

        public TipsEnableRsp(byte[] data, ref int offset)
        {
            this.Status = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
        }
    }
    /// <summary>
    /// Read confirmation: an opcode byte followed by a value tag that starts on a 2-byte boundary.
    /// </summary>
    public class TipsRdCfm
    {
        public byte OpCode { get; private set; }

        public TipsRdValueTag Value { get; private set; }

        public TipsRdCfm(byte[] data, ref int offset)
        {
            this.OpCode = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
            // Rounds up to TipsRdValueTag.Alignment (2). The opcode leaves offset odd when it
            // started even (e.g. 0, then 1, rounded to 2), so one byte is skipped before the tag.
            offset = (offset + TipsRdValueTag.Alignment - 1) / TipsRdValueTag.Alignment * TipsRdValueTag.Alignment;
            this.Value = new TipsRdValueTag(data, ref offset);
        }
    }
    public class TipsRdReqInd
    {
        public byte CharCode { get; private set; }

        public TipsRdReqInd(byte[] data, ref int offset)
        {
            this.CharCode = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
        }
    }

    /// <summary>
    /// Holds one of five time structures; ConnectedType records which one a typed constructor set
    /// and decides which property Encode writes.
    /// </summary>
    public class TipsRdValueTag : IEncodable
    {
        public static int Alignment
        {
            get { return 2; }
        }

        public TipCurrTime CurrTime { get; private set; }

        public TipLocTimeInfo LocTimeInfo { get; private set; }

        public TipRefTimeInfo RefTimeInfo { get; private set; }

        public TipTimeWithDst TimeWithDst { get; private set; }

        public TipTimeUpdState TimeUpdState { get; private set; }

        /// <summary>
        /// Selector for the held variant; within this class it is only assigned by the typed
        /// constructors and read by Encode's switch.
        /// </summary>
        private enum TalralorType
        {
            TipCurrTime = 0,
            TipLocTimeInfo = 1,
            TipRefTimeInfo = 2,
            TipTimeWithDst = 3,
            TipTimeUpdState = 4
        }

        private TalralorType ConnectedType;

        /// <summary>
        /// Each typed constructor sets its own property and the selector and nulls the other four,
        /// so exactly one property is non-null afterwards.
        /// </summary>
        public TipsRdValueTag(TipCurrTime currTime)
        {
            this.ConnectedType = TalralorType.TipCurrTime;
            this.CurrTime = currTime;
            this.LocTimeInfo = null;
            this.RefTimeInfo = null;
            this.TimeWithDst = null;
            this.TimeUpdState = null;
        }

        public TipsRdValueTag(TipLocTimeInfo locTimeInfo)
        {
            this.ConnectedType = TalralorType.TipLocTimeInfo;
            this.LocTimeInfo = locTimeInfo;
            this.CurrTime = null;
            this.RefTimeInfo = null;
            this.TimeWithDst = null;
            this.TimeUpdState = null;
        }

        public TipsRdValueTag(TipRefTimeInfo refTimeInfo)
        {
            this.ConnectedType = TalralorType.TipRefTimeInfo;
            this.RefTimeInfo = refTimeInfo;
            this.CurrTime = null;
            this.LocTimeInfo = null;
            this.TimeWithDst = null;
            this.TimeUpdState = null;
        }

        public TipsRdValueTag(TipTimeWithDst timeWithDst)
        {
            this.ConnectedType = TalralorType.TipTimeWithDst;
            this.TimeWithDst = timeWithDst;
            this.CurrTime = null;
            this.LocTimeInfo = null;
            this.RefTimeInfo = null;
            this.TimeUpdState = null;
        }

        public TipsRdValueTag(TipTimeUpdState timeUpdState)
        {
            this.ConnectedType = TalralorType.TipTimeUpdState;
            this.TimeUpdState = timeUpdState;
            this.CurrTime = null;
            this.LocTimeInfo = null;
            this.RefTimeInfo = null;
            this.TimeWithDst = null;
        }

        /// <summary>
        /// Tries to decode every variant from the same starting offset, each through its own local
        /// copy pos, and keeps whichever succeed; an exception from a variant is swallowed and
        /// leaves that property null.
        /// </summary>
        public TipsRdValueTag(byte[] data, ref int offset)
        {
            try
            {
                int pos = offset;
                this.CurrTime = new TipCurrTime(data, ref pos);
            }
            catch (Exception)
            {
            }
            try
            {
                int pos = offset;
                this.LocTimeInfo = new TipLocTimeInfo(data, ref pos);
            }
            catch (Exception)
            {
            }
            try
            {
                int pos = offset;
                this.RefTimeInfo = new TipRefTimeInfo(data, ref pos);
            }
            catch (Exception)
            {
            }
            try
            {
                int pos = offset;
                this.TimeWithDst = new TipTimeWithDst(data, ref pos);
            }
            catch (Exception)
            {
            }
            try
            {
                int pos = offset;
                this.TimeUpdState = new TipTimeUpdState(data, ref pos);
            }
            catch (Exception)
            {
            }
        }

        public DataBlock Encode()
        {
            DataBlock tmpData = new DataBlock();
            DataBlock dataInst = new DataBlock();
            // Only the property named by ConnectedType is encoded, so that property must be
            // non-null or the call on it throws NullReferenceException.
            switch (this.ConnectedType)
            {
                case TalralorType.TipCurrTime:
                    dataInst = this.CurrTime.Encode();
                    break;
                case TalralorType.TipLocTimeInfo:
                    dataInst = this.LocTimeInfo.Encode();
                    break;
                case TalralorType.TipRefTimeInfo:
                    dataInst = this.RefTimeInfo.Encode();
                    break;
                case TalralorType.TipTimeWithDst:
                    dataInst = this.TimeWithDst.Encode();
                    break;
                case TalralorType.TipTimeUpdState:
                    dataInst = this.TimeUpdState.Encode();
                    break;
            }
            tmpData.Add(dataInst);
            for (int i = dataInst.Count; i < 0; i++)
                tmpData.Add((byte)0x00);
            return tmpData;
        }
    }
    public class TipsTimeUpdCtnlPtInd
    {
        public byte Value { get; private set; }

        public TipsTimeUpdCtnlPtInd(byte[] data, ref int offset)
        {
            this.Value = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
        }
    }
    /// <summary>
    /// Update request: an embedded current-time structure followed by a one-byte notification flag.
    /// </summary>
    public class TipsUpdCurrTimeReq : IEncodable
    {
        public TipCurrTime CurrentTime { get; private set; }

        public byte EnableNtfSend { get; private set; }

        public TipsUpdCurrTimeReq(TipCurrTime currentTime, byte enableNtfSend)
        {
            this.CurrentTime = currentTime;
            this.EnableNtfSend = enableNtfSend;
        }

        public DataBlock Encode()
        {
            DataBlock data = new DataBlock();
            // Pads to TipCurrTime.Alignment before embedding; on the empty block nothing is added,
            // so the time encoding starts at byte 0.
            while (data.Count % TipCurrTime.Alignment != 0)
                data.Add((byte)0x00);
            data.Add(this.CurrentTime.Encode());
            // The flag follows the time bytes directly, and no trailing pad rounds the total to
            // any alignment.
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.EnableNtfSend);
            return data;
        }
    }
    public class TipsUpdCurrTimeRsp
    {
        public byte Status { get; private set; }

        public TipsUpdCurrTimeRsp(byte[] data, ref int offset)
        {
            this.Status = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
        }
    }
    /// <summary>
    /// Two one-byte fields, current state then result, for an encoded size of two bytes.
    /// </summary>
    public class TipTimeUpdState : IEncodable
    {
        public static int Alignment
        {
            get { return Math.Max(Math.Max(1, 1), 1); }
        }

        public byte CurrentState { get; private set; }

        public byte Result { get; private set; }

        public TipTimeUpdState(byte currentState, byte result)
        {
            this.CurrentState = currentState;
            this.Result = result;
        }

        /// <summary>
        /// Reads the two bytes in field order and advances offset by two.
        /// </summary>
        public TipTimeUpdState(byte[] data, ref int offset)
        {
            this.CurrentState = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
            this.Result = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
        }

        public DataBlock Encode()
        {
            DataBlock data = new DataBlock();
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.CurrentState);
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.Result);
            while (data.Count % Alignment != 0)
                data.Add((byte)0x00);
            return data;
        }
    }
    /// <summary>
    /// A PrfDateTime followed by a one-byte DST offset; the alignment comes from PrfDateTime, and
    /// both decoding and encoding honour it.
    /// </summary>
    public class TipTimeWithDst : IEncodable
    {
        public static int Alignment
        {
            // The larger of 1 and PrfDateTime.Alignment, so the date's boundary governs the whole
            // struct.
            get { return Math.Max(Math.Max(1, PrfDateTime.Alignment), 1); }
        }

        public PrfDateTime DateTime { get; private set; }

        public byte DstOffset { get; private set; }

        public TipTimeWithDst(PrfDateTime dateTime, byte dstOffset)
        {
            this.DateTime = dateTime;
            this.DstOffset = dstOffset;
        }

        public TipTimeWithDst(byte[] data, ref int offset)
        {
            // Rounds offset up to a multiple A of PrfDateTime.Alignment using (offset + A - 1) / A
            // * A; with A = 2, offset 3 gives 4 and offset 4 stays 4.
            offset = (offset + PrfDateTime.Alignment - 1) / PrfDateTime.Alignment * PrfDateTime.Alignment;
            this.DateTime = new PrfDateTime(data, ref offset);
            this.DstOffset = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
        }

        public DataBlock Encode()
        {
            DataBlock data = new DataBlock();
            while (data.Count % PrfDateTime.Alignment != 0)
                data.Add((byte)0x00);
            data.Add(this.DateTime.Encode());
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.DstOffset);
            // Rounds the total up to Alignment with zero bytes, so an unaligned total such as 7
            // bytes with Alignment 2 grows to 8 and a following field in an enclosing block starts
            // aligned.
            while (data.Count % Alignment != 0)
                data.Add((byte)0x00);
            return data;
        }
    }
}
