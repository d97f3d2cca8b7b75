using System;
using System.Text;

namespace Talralor.BleLibrary.BriraVo.Driver.App
{
    /// <summary>
    /// LED Command
    /// 
    /// Some LED operations can be combined, some not. Only these
    /// Red-On/Blue-Off and Blue-On/Red-Off may be combined. All other
    /// combinations are invalid.
    /// </summary>
    public class AppLedCmd : IEncodable
    {
        private readonly LedOperation redLedOperation;
        private readonly LedOperation blueLedOperation;

        public LedOperation RedLedOperation { get { return redLedOperation; } }
        public LedOperation BlueLedOperation { get { return blueLedOperation; } }

        public AppLedCmd(LedOperation redLedOperation, LedOperation blueLedOperation)
        {
            this.redLedOperation = redLedOperation;
            this.blueLedOperation = blueLedOperation;
        }

        public DataBlock Encode()
        {
            // Byte one is a mask of LEDs to switch on and byte two a mask of LEDs to switch off,
            // with bit 0 for red and bit 1 for blue. Toggle sets the LED's bit in both masks. For
            // example, red Toggle with blue Off gives on = 0x01 and off = 0x03.
            byte on = 0;
            byte off = 0;
            if (RedLedOperation == LedOperation.On || RedLedOperation == LedOperation.Toggle)
            {
                on |= 0x01;
            }
            if (RedLedOperation == LedOperation.Off || RedLedOperation == LedOperation.Toggle)
            {
                off |= 0x01;
            }
            if (BlueLedOperation == LedOperation.On || BlueLedOperation == LedOperation.Toggle)
            {
                on |= 0x02;
            }
            if (BlueLedOperation == LedOperation.Off || BlueLedOperation == LedOperation.Toggle)
            {
                off |= 0x02;
            }

            return new DataBlock()
            {
                on,
                off
            };
        }
    }

    /// <summary>
    /// LED Response
    /// </summary>
    public class AppLedResp
    {
        public byte Status { get; private set; }

        public AppLedResp(byte[] data, ref int offset)
        {
            // Reads one status byte and moves offset past it. The index throws if offset is at or
            // beyond the end of data.
            Status = data[offset];
            offset += 1;
        }
    }

    /// <summary>
    /// Set TX Power Command
    /// </summary>
    public class AppTxPwrCmd : IEncodable
    {
        public enum TxPowerLevel
        {
            Level0dBm = 0,
            Level3dBm = 1,
            Level6dBm = 2,
        }

        public enum TxPowerAtten
        {
            Atten0dBm = 0,
            Atten1_5dBm = 1,
            Atten3dBm = 2,
            Atten4_5dBm = 3,
            Atten6dBm = 4,
            Atten7_5dBm = 5,
            Atten9dBm = 6,
            Atten10_5dBm = 7,
            Atten12dBm = 8,
            Atten13_5dBm = 9,
            Atten15dBm = 10,
            Atten16_5dBm = 11,
            Atten18dBm = 12,
        }

        private readonly TxPowerLevel level;
        private readonly TxPowerAtten atten;

        public TxPowerLevel Level { get { return level; } }
        public TxPowerAtten Atten { get { return atten; } }

        public AppTxPwrCmd(byte level, byte atten)
        {
            // Plain enum casts perform no range check, so a byte outside the defined values is
            // stored and later encoded unchanged.
            this.level = (TxPowerLevel)level;
            this.atten = (TxPowerAtten)atten;
        }

        public AppTxPwrCmd(TxPowerLevel level, TxPowerAtten atten)
        {
            this.level = level;
            this.atten = atten;
        }

        public DataBlock Encode()
        {
            // Two bytes, level then attenuation, each taken as the enum's numeric value.
            return new DataBlock()
            {
                (byte)Level,
                (byte)Atten,
            };
        }
    }

    /// <summary>
    /// Set TX Power Command, legacy version
    /// 
    /// In mXS003 the level and attenuation were merged into one value. This was not really
    /// intuitive since it caused confusion about the operation of this service and there 
    /// were too many values to be displayed nicely on a remote control.
    /// 
    /// With mXS004 the levels and attenuations are two distinct values now. The important 
    /// change is the service version number, which will be increased:
    /// 
    /// - Version 1: as used by mXS003
    /// - Version 2: all versions beyond version 1, e.g. as has been used since mXS004
    /// 
    /// The maximum value with this service is verstion 2. Future versions will be added 
    /// with a suffix.
    /// </summary>
    public class AppTxPwrCmdV2 : IEncodable
    {
        private readonly byte level;
    
        public byte Level { get { return level; } }

        public AppTxPwrCmdV2(byte level)
        {
            this.level = level;
        }

        public DataBlock Encode()
        {
            // A single byte holding the merged level value, written without any range check.
            return new DataBlock()
            {
                Level,
            };
        }
    }

    /// <summary>
    /// TX Power Response
    /// </summary>
    public class AppTxPwrResp
    {
        public byte Status { get; private set; }

        public AppTxPwrResp(byte[] data, ref int offset)
        {
            Status = data[offset];
            offset += 1;
        }
    }

    /// <summary>
    /// Empty Command
    /// </summary>
    public class AppVersionCmd : IEncodable
    {
        public AppVersionCmd()
        {
        }

        public DataBlock Encode()
        {
            // The command carries no payload, so it encodes to an empty block.
            return new DataBlock();
        }
    }

    /// <summary>
    /// Firmware Version Response
    /// </summary>
    public class AppVersionResp
    {
        public string AppId { get; private set; }
        public string AppVersion { get; private set; }
        public string RwipFirmwareVersion { get; private set; }
        public string RwipHardwareVersion { get; private set; }
        public string SystemLibraryVersion { get; private set; }
        public string RSL10ChipId { get; private set; }
        public string RSL10RomVersion { get; private set; }


        /// <summary>
        /// Fixed layout of 24 bytes: a 6-byte AppId, a 2-byte AppVersion, 4-byte firmware and
        /// hardware versions, a 2-byte library version, a 2-byte chip id and a 4-byte ROM version.
        /// A short buffer throws partway through, and offset stays at whatever value it had
        /// reached.
        /// </summary>
        public AppVersionResp(byte[] data, ref int offset)
        {
            byte[] buffer = new byte[6];
            Array.Copy(data, offset, buffer, 0, 6);
            // The 6 bytes are taken as they are, so any trailing zero bytes remain in the string.
            AppId = Encoding.ASCII.GetString(buffer);
            offset += 6;

            UInt16 tmp = Utility.ReadUInt16LittleEndian(data, offset);
            // Packed as a 4-bit major, a 4-bit minor and an 8-bit build. For example, 0x1203 gives
            // "1.2.3".
            AppVersion = string.Format("{0}.{1}.{2}", (tmp >> 12) & 0xf, (tmp >> 8) & 0xf, tmp & 0xff);
            offset += 2;

            RwipFirmwareVersion = string.Format("{0}.{1}.{2}.{3}", data[offset + 3], data[offset + 2], data[offset + 1], data[offset]);
            offset += 4;

            RwipHardwareVersion = string.Format("{0}.{1}.{2}.{3}", data[offset + 3], data[offset + 2], data[offset + 1], data[offset]);
            offset += 4;

            tmp = Utility.ReadUInt16LittleEndian(data, offset);
            SystemLibraryVersion = string.Format("{0}.{1}.{2}", (tmp >> 12) & 0xf, (tmp >> 8) & 0xf, tmp & 0xff);
            offset += 2;

            RSL10ChipId = string.Format("0x{0:X4}", Utility.ReadUInt16LittleEndian(data, offset));
            offset += 2;

            RSL10RomVersion = string.Format("0x{0:X8}", Utility.ReadUInt32LittleEndian(data, offset));
            offset += 4;
        }
    }
}
