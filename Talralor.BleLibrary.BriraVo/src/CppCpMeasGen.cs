/*
 * Converts measurement and vector records between field values and byte layouts in which every
 * 16-bit field starts on an even position and single bytes need no alignment. Each class is built
 * either from explicit values or by reading little-endian fields from a byte array at a ref
 * offset, which it leaves just past the last field read. Encode goes the other way. It pads a
 * DataBlock with zero bytes before each field by the same rule the reading constructor applies to
 * offset, then pads the end to the class's Alignment. The static Alignment lets an enclosing
 * structure round its own position before placing one of these records.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppCpMeas : IEncodable
    {
        /// <summary>
        /// Largest alignment among the fields: 1 for the byte field and 2 for each 16-bit one, so
        /// the nested Math.Max chain evaluates to 2.
        /// </summary>
        public static Int32 Alignment
        {
            get
            {
                return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 2), 2), 1), 2), 2), 2), 2), 2), 2), 2), 2), 2), 2), 2), 2), 2), 2);
            }
        }

        public UInt16 Flags {get; private set;}
        public Int16 InstPower {get; private set;}
        /// <summary>
        /// The only single-byte field; in the layout one pad byte follows it so AccumTorque lands
        /// on an even position.
        /// </summary>
        public Byte PedalPowerBalance {get; private set;}
        public UInt16 AccumTorque {get; private set;}
        public Int16 CumulWheelRev {get; private set;}
        public UInt16 LastWheelEvtTime {get; private set;}
        public UInt16 CumulCrankRev {get; private set;}
        public UInt16 LastCrankEvtTime {get; private set;}
        public Int16 MaxForceMagnitude {get; private set;}
        public Int16 MinForceMagnitude {get; private set;}
        public Int16 MaxTorqueMagnitude {get; private set;}
        public Int16 MinTorqueMagnitude {get; private set;}
        public UInt16 MaxAngle {get; private set;}
        public UInt16 MinAngle {get; private set;}
        public UInt16 TopDeadSpotAngle {get; private set;}
        public UInt16 BotDeadSpotAngle {get; private set;}
        public UInt16 AccumEnergy {get; private set;}

        /// <summary>
        /// Stores every argument unchanged with no checks; the instance cannot be changed from
        /// outside because every setter is private.
        /// </summary>
        public CppCpMeas(UInt16 flags, Int16 instPower, Byte pedalPowerBalance, UInt16 accumTorque, Int16 cumulWheelRev, UInt16 lastWheelEvtTime, UInt16 cumulCrankRev, UInt16 lastCrankEvtTime, Int16 maxForceMagnitude, Int16 minForceMagnitude, Int16 maxTorqueMagnitude, Int16 minTorqueMagnitude, UInt16 maxAngle, UInt16 minAngle, UInt16 topDeadSpotAngle, UInt16 botDeadSpotAngle, UInt16 accumEnergy)
        {
            Flags = flags;
            InstPower = instPower;
            PedalPowerBalance = pedalPowerBalance;
            AccumTorque = accumTorque;
            CumulWheelRev = cumulWheelRev;
            LastWheelEvtTime = lastWheelEvtTime;
            CumulCrankRev = cumulCrankRev;
            LastCrankEvtTime = lastCrankEvtTime;
            MaxForceMagnitude = maxForceMagnitude;
            MinForceMagnitude = minForceMagnitude;
            MaxTorqueMagnitude = maxTorqueMagnitude;
            MinTorqueMagnitude = minTorqueMagnitude;
            MaxAngle = maxAngle;
            MinAngle = minAngle;
            TopDeadSpotAngle = topDeadSpotAngle;
            BotDeadSpotAngle = botDeadSpotAngle;
            AccumEnergy = accumEnergy;
        }

        /// <summary>
        /// Reads the record from data starting at offset and returns, through offset, the position
        /// just past AccumEnergy. Each 16-bit field is read little-endian after rounding offset up
        /// to the next even index, counted from the start of data rather than from where the record
        /// began.
        /// </summary>
        public CppCpMeas(Byte[] data, ref Int32 offset)
        {
            // (offset + 1) / 2 * 2 rounds up to even: 7 becomes 8, while 6 stays 6. Integer
            // division does the truncation, so this relies on offset being non-negative.
            offset = (offset + 1) / 2 * 2;
            Flags = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            InstPower = Utility.ReadInt16LittleEndian(data, offset);
            offset = offset + 2;
            // offset++ reads the byte at the current index and then moves one past it, which
            // leaves offset odd whenever the record started on an even index.
            PedalPowerBalance = Utility.ReadUInt8(data, offset++);
            // With a start of 0, PedalPowerBalance sits at 4, offset becomes 5 and is rounded here
            // to 6, skipping the pad byte that Encode writes.
            offset = (offset + 1) / 2 * 2;
            AccumTorque = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            CumulWheelRev = Utility.ReadInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            LastWheelEvtTime = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            CumulCrankRev = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            LastCrankEvtTime = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            MaxForceMagnitude = Utility.ReadInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            MinForceMagnitude = Utility.ReadInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            MaxTorqueMagnitude = Utility.ReadInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            MinTorqueMagnitude = Utility.ReadInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            MaxAngle = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            MinAngle = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            TopDeadSpotAngle = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            BotDeadSpotAngle = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            AccumEnergy = Utility.ReadUInt16LittleEndian(data, offset);
            // Starting from 0 the record spans 34 bytes: three fields in 0..4, one pad byte at 5,
            // then fourteen 16-bit fields in 6..33, so offset ends at 34.
            offset = offset + 2;
        }

        /// <summary>
        /// Builds the byte form in a fresh DataBlock whose Count starts at 0, so each field's
        /// padding depends only on what this method has already added, not on where the block is
        /// placed later. If each 16-bit Add appends two bytes and a Byte appends one, the result
        /// has the 34-byte layout the other constructor reads.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock dataBlock = new DataBlock();
            // Count is 0 here, so no pad is added before Flags.
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(Flags);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(InstPower);
            // Any count is divisible by 1, so a byte field never gets leading padding.
            while (dataBlock.Count % 1 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(PedalPowerBalance);
            // With Flags and InstPower taking two bytes each, Count is 5 after PedalPowerBalance,
            // so one zero byte is added to reach 6, matching the rounding in the reading
            // constructor.
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(AccumTorque);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(CumulWheelRev);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(LastWheelEvtTime);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(CumulCrankRev);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(LastCrankEvtTime);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(MaxForceMagnitude);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(MinForceMagnitude);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(MaxTorqueMagnitude);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(MinTorqueMagnitude);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(MaxAngle);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(MinAngle);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(TopDeadSpotAngle);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(BotDeadSpotAngle);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(AccumEnergy);
            // Rounds the total up to a multiple of Alignment, which is 2; at 34 bytes Count is
            // already even, so nothing is added.
            while (dataBlock.Count % CppCpMeas.Alignment != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            return dataBlock;
        }
    }

    /// <summary>
    /// Record with two leading bytes followed by four 16-bit fields; the two bytes fill a whole
    /// even-aligned pair, so no padding falls between fields when the record begins on an even
    /// position.
    /// </summary>
    public class CppCpVector : IEncodable
    {
        public static Int32 Alignment
        {
            get
            {
                // Evaluates to 2, the width of the widest field.
                return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 1), 1), 2), 2), 2), 2);
            }
        }

        public Byte Flags {get; private set;}
        public Byte Nb {get; private set;}
        public UInt16 CumulCrankRev {get; private set;}
        public UInt16 LastCrankEvtTime {get; private set;}
        public UInt16 FirstCrankMeasAngle {get; private set;}
        public Int16 ForceTorqueMagnitude {get; private set;}

        public CppCpVector(Byte flags, Byte nb, UInt16 cumulCrankRev, UInt16 lastCrankEvtTime, UInt16 firstCrankMeasAngle, Int16 forceTorqueMagnitude)
        {
            Flags = flags;
            Nb = nb;
            CumulCrankRev = cumulCrankRev;
            LastCrankEvtTime = lastCrankEvtTime;
            FirstCrankMeasAngle = firstCrankMeasAngle;
            ForceTorqueMagnitude = forceTorqueMagnitude;
        }

        /// <summary>
        /// Reads Flags and Nb as consecutive bytes, then each 16-bit field little-endian after
        /// rounding offset up to even, leaving offset just past ForceTorqueMagnitude.
        /// </summary>
        public CppCpVector(Byte[] data, ref Int32 offset)
        {
            Flags = Utility.ReadUInt8(data, offset++);
            Nb = Utility.ReadUInt8(data, offset++);
            // From an odd start such as 3, the bytes occupy 3 and 4, offset becomes 5 and is
            // rounded to 6 here, skipping one byte; from an even start nothing is skipped.
            offset = (offset + 1) / 2 * 2;
            CumulCrankRev = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            LastCrankEvtTime = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            FirstCrankMeasAngle = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            ForceTorqueMagnitude = Utility.ReadInt16LittleEndian(data, offset);
            // From a start of 0 the record spans 10 bytes: two single bytes, then four 16-bit
            // fields at 2, 4, 6 and 8.
            offset = offset + 2;
        }

        /// <summary>
        /// Writes fields in the order the reading constructor reads them, padding before each
        /// 16-bit field until Count is even and at the end until Count is a multiple of Alignment.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock dataBlock = new DataBlock();
            while (dataBlock.Count % 1 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(Flags);
            while (dataBlock.Count % 1 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(Nb);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(CumulCrankRev);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(LastCrankEvtTime);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(FirstCrankMeasAngle);
            while (dataBlock.Count % 2 != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            dataBlock.Add(ForceTorqueMagnitude);
            // Trailing padding makes the encoded length a multiple of 2, so data appended after it
            // starts on an even position.
            while (dataBlock.Count % CppCpVector.Alignment != 0)
            {
                dataBlock.Add((Byte)(0x00));
            }
            return dataBlock;
        }
    }
}
