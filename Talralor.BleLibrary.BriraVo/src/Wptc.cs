/*
 * Provides byte-array wrappers for fixed-count word arrays and variable-length UUIDs, together
 * with several command, event and control records. Every record's Encode fills a DataBlock field
 * by field and inserts zero bytes only where a multi-byte field needs an even position. Decoding
 * constructors read from a byte array at a ref offset and leave it just past the bytes they
 * consumed, so calls can be chained over one buffer. The word arrays fix their element count,
 * padding short input with zero words and rejecting long input. The UUID wrapper takes its length
 * from the byte just before its data.
 */
using System;


namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Holds a UUID of 2, 4 or 16 bytes; Encode passes the stored array to the DataBlock as is,
    /// without checking its length.
    /// </summary>
    public class VariableLengthUuid : IEncodable
    {
        public static int Alignment
        {
            get { return 1; }
        }

        public byte[] ArrayInst { get; private set; }

        public VariableLengthUuid(byte[] data)
        {
            this.ArrayInst = data;
        }

        /// <summary>
        /// The length comes from the byte just before offset, so a length byte must already sit
        /// there and offset must be at least 1. Lengths 2, 4 and 16 are accepted; any other length,
        /// or fewer remaining bytes than the length, throws ArgumentOutOfRangeException. E.g.
        /// data[offset - 1] = 16 copies 16 bytes and moves offset forward by 16.
        /// </summary>
        public VariableLengthUuid(byte[] data, ref int offset)
        {
            int tmpArrayLen = data[offset - 1];
            switch (tmpArrayLen)
            {
                case 2:
                case 4:
                case 16:
                    if (data.Length - offset < tmpArrayLen)
                        throw new ArgumentOutOfRangeException();
                    this.ArrayInst = new byte[tmpArrayLen];
                    Array.Copy(data, offset, this.ArrayInst, 0, tmpArrayLen);
                    offset += tmpArrayLen;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public DataBlock Encode()
        {
            return new DataBlock() { ArrayInst };
        }
    }
    /// <summary>
    /// Fixed count of two 16-bit words, aligned to 2 bytes and occupying 4 bytes.
    /// </summary>
    public class Word2Array : IEncodable
    {
        public static readonly int ArrayLength = 2;

        public static int Alignment
        {
            get { return 2; }
        }

        public ushort[] ArrayInst { get; private set; }

        public Word2Array(ushort[] data)
        {
            this.ArrayInst = data;
        }

        public Word2Array(byte[] data, ref int offset)
        {
            // Rounds offset up to even, then requires 4 bytes to remain; e.g. offset 5 becomes 6,
            // the words are read from 6 and 8, and offset ends at 10.
            offset = (offset + 2 - 1) / 2 * 2;
            if (data.Length - offset < 2 * Word2Array.ArrayLength)
                throw new ArgumentOutOfRangeException();
            this.ArrayInst = new ushort[Word2Array.ArrayLength];
            for (int i = 0; i < Word2Array.ArrayLength; i++)
                this.ArrayInst[i] = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt16LittleEndian(data, offset + i * 2);
            offset += Word2Array.ArrayLength * 2;
        }

        public DataBlock Encode()
        {
            DataBlock data = new DataBlock();
            // Arrays longer than ArrayLength throw; shorter ones are padded below with zero words,
            // so the output always holds exactly ArrayLength words (one input word becomes that
            // word plus 0x0000).
            if (this.ArrayInst.Length > Word2Array.ArrayLength)
                throw new ArgumentOutOfRangeException();
            data.Add(this.ArrayInst);
            for (int i = this.ArrayInst.Length; i < Word2Array.ArrayLength; i++)
                data.Add((ushort)0x0000);
            return data;
        }
    }
    /// <summary>
    /// Same layout and rules as Word2Array but with four words, occupying 8 bytes after the
    /// even-offset rounding.
    /// </summary>
    public class Word4Array : IEncodable
    {
        public static readonly int ArrayLength = 4;

        public static int Alignment
        {
            get { return 2; }
        }

        public ushort[] ArrayInst { get; private set; }

        public Word4Array(ushort[] data)
        {
            this.ArrayInst = data;
        }

        public Word4Array(byte[] data, ref int offset)
        {
            // Even rounding, then a check that 8 bytes remain; words are read at offset, +2, +4
            // and +6, and offset then advances by 8.
            offset = (offset + 2 - 1) / 2 * 2;
            if (data.Length - offset < 2 * Word4Array.ArrayLength)
                throw new ArgumentOutOfRangeException();
            this.ArrayInst = new ushort[Word4Array.ArrayLength];
            for (int i = 0; i < Word4Array.ArrayLength; i++)
                this.ArrayInst[i] = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt16LittleEndian(data, offset + i * 2);
            offset += Word4Array.ArrayLength * 2;
        }

        public DataBlock Encode()
        {
            DataBlock data = new DataBlock();
            if (this.ArrayInst.Length > Word4Array.ArrayLength)
                throw new ArgumentOutOfRangeException();
            data.Add(this.ArrayInst);
            for (int i = this.ArrayInst.Length; i < Word4Array.ArrayLength; i++)
                data.Add((ushort)0x0000);
            return data;
        }
    }
    /// <summary>
    /// Encode-only record of two bytes, operation then status; the modulo-1 loops never add
    /// padding.
    /// </summary>
    public class WptcCmpEvt : IEncodable
    {
        public byte Operation { get; private set; }

        public byte Status { get; private set; }

        public WptcCmpEvt(byte operation, byte status)
        {
            this.Operation = operation;
            this.Status = status;
        }

        public DataBlock Encode()
        {
            DataBlock data = new DataBlock();
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.Operation);
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.Status);
            return data;
        }
    }
    public class WptcEnableCmd : IEncodable
    {
        public byte Operation { get; private set; }

        public ushort StartHdl { get; private set; }

        public byte Registration { get; private set; }

        public WptcEnableCmd(byte operation, ushort startHdl, byte registration)
        {
            this.Operation = operation;
            this.StartHdl = startHdl;
            this.Registration = registration;
        }

        public DataBlock Encode()
        {
            DataBlock data = new DataBlock();
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.Operation);
            // After the one-byte Operation, Count is 1, so one zero byte is inserted and StartHdl
            // begins at offset 2; Registration then follows the handle with no pad.
            while (data.Count % 2 != 0)
                data.Add((byte)0x00);
            data.Add(this.StartHdl);
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.Registration);
            return data;
        }
    }
    /// <summary>
    /// One alert byte; with Alignment 1, both encoding and decoding handle exactly one byte.
    /// </summary>
    public class WptcPruAlert : IEncodable
    {
        public static int Alignment
        {
            get { return Math.Max(1, 1); }
        }

        public byte Alert { get; private set; }

        public WptcPruAlert(byte alert)
        {
            this.Alert = alert;
        }

        public WptcPruAlert(byte[] data, ref int offset)
        {
            this.Alert = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
        }

        public DataBlock Encode()
        {
            DataBlock data = new DataBlock();
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.Alert);
            while (data.Count % Alignment != 0)
                data.Add((byte)0x00);
            return data;
        }
    }
    /// <summary>
    /// Five single-byte fields in fixed order, encoded and decoded byte for byte; since Alignment
    /// is 1, no padding is ever added.
    /// </summary>
    public class WptcPruControl : IEncodable
    {
        public static int Alignment
        {
            get { return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 1), 1), 1), 1), 1); }
        }

        public byte EnableOutput { get; private set; }

        public byte EnableChargeIndicator { get; private set; }

        public byte AdjustPowerCommand { get; private set; }

        public byte Permission { get; private set; }

        public byte TimeSet { get; private set; }

        public WptcPruControl(byte enableOutput, byte enableChargeIndicator, byte adjustPowerCommand, byte permission, byte timeSet)
        {
            this.EnableOutput = enableOutput;
            this.EnableChargeIndicator = enableChargeIndicator;
            this.AdjustPowerCommand = adjustPowerCommand;
            this.Permission = permission;
            this.TimeSet = timeSet;
        }

        /// <summary>
        /// Reads the five bytes in field order and leaves offset five past where it began.
        /// </summary>
        public WptcPruControl(byte[] data, ref int offset)
        {
            this.EnableOutput = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
            this.EnableChargeIndicator = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
            this.AdjustPowerCommand = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
            this.Permission = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
            this.TimeSet = Talralor.BleLibrary.BriraVo.Driver.Utility.ReadUInt8(data, offset++);
        }

        public DataBlock Encode()
        {
            DataBlock data = new DataBlock();
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.EnableOutput);
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.EnableChargeIndicator);
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.AdjustPowerCommand);
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.Permission);
            while (data.Count % 1 != 0)
                data.Add((byte)0x00);
            data.Add(this.TimeSet);
            while (data.Count % Alignment != 0)
                data.Add((byte)0x00);
            return data;
        }
    }
}
