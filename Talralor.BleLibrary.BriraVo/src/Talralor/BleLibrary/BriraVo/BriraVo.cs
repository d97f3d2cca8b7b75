using System;
using Talralor.BleLibrary;
using Talralor.DotNETLibrary;

namespace Talralor.BleLibrary.BriraVo { 
namespace Driver { 
namespace Ceva { 
    /// <summary>
    /// AdvData := [u8; 28]
    ///     28 * 1 = 28 Byte
    /// 
    /// 28 Byte align 1
    /// </summary>
    public class AdvDataArray : IEncodable { 
        
        public static readonly int ArrayLength = 28;
        
        public static int Alignment { 
            get { 
                return 1;
            }
        }
        byte[] arrayInst;
        public byte[] ArrayInst { 
            get { 
                return this.arrayInst;
            }
            private set { 
                this.arrayInst = value;
            }
        }
        /// <summary>
        /// Creates an instance from given parameters.
        /// </summary>
        public AdvDataArray(byte[] data) { 
            // The array is stored as given, with no length check. Arrays shorter than 28 bytes are
            // padded by Encode, and longer ones throw there.
            this.ArrayInst = data;
        }
        
        /// <summary>
        /// Creates an instance from given data.
        /// </summary>
        public AdvDataArray(byte[] data, ref int offset) { 
            // This rounds the offset up to a multiple of Alignment, using integer division. With
            // an alignment of 1 the offset never changes, but the same formula is used everywhere
            // so that the layout stays consistent.
            offset = (offset + AdvDataArray.Alignment - 1) / AdvDataArray.Alignment * AdvDataArray.Alignment;
            // Fewer than 28 bytes left from the aligned offset is rejected before copying. For
            // example, a 30-byte buffer at offset 3 has only 27 bytes left and throws.
            if (data.Length - offset < AdvDataArray.ArrayLength) { 
                throw new ArgumentOutOfRangeException();
            }
            // The bytes are copied into a new array, so later changes to the caller's buffer do
            // not affect this instance.
            this.ArrayInst = new byte[AdvDataArray.ArrayLength];
            Array.Copy(data, offset, this.ArrayInst, 0, AdvDataArray.ArrayLength);
            offset += AdvDataArray.ArrayLength;
        }
        
        /// <summary>
        /// Encodes the instance.
        /// </summary>
        public DataBlock Encode() { 
            DataBlock retVal = new DataBlock();
            // Arrays longer than 28 bytes are refused. Shorter ones, including empty ones, are
            // zero-filled up to exactly 28 bytes.
            if (this.ArrayInst.Length > AdvDataArray.ArrayLength) { 
                throw new ArgumentOutOfRangeException();
            }
            retVal.Add(this.ArrayInst);
            for (int i = this.ArrayInst.Length; i < AdvDataArray.ArrayLength; i++) { 
                retVal.Add((byte)0);
            }
            return retVal;
        }
    }
    
    /// <summary>
    /// AdvReport := {
    ///     EvtType: AdvType (1 Byte)
    ///     AdvAddrType: u8 (1 Byte)
    ///     AdvAddr: BdAddr (6 Byte)
    ///     DataLen: u8 (1 Byte)
    ///     Data: ScanRspData (31 Byte)
    ///     Rssi: u8 (1 Byte)
    /// }
    /// 
    /// 1 Byte align 1
    /// 1 Byte align 1
    /// 6 Byte align { struct alignment = 1 }
    /// 1 Byte align 1
    /// 31 Byte align { struct alignment = 1 }
    /// 1 Byte align 1
    /// </summary>
    public class AdvReport : IEncodable { 
        
        public static int Alignment { 
            get { 
                // The struct alignment is the largest alignment of any field. Per the layout notes
                // every field aligns to 1, so the result is 1 and AdvReport is a packed 41-byte
                // record: 1 + 1 + 6 + 1 + 31 + 1.
                return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 1), BdAddr.Alignment), 1), ScanRspDataArray.Alignment), 1);
            }
        }
        /// <summary>
        /// Type of advertising report.
        /// </summary>
        AdvType evtType;
        public AdvType EvtType { 
            get { 
                return this.evtType;
            }
            private set { 
                this.evtType = value;
            }
        }
        byte advAddrType;
        public byte AdvAddrType { 
            get { 
                return this.advAddrType;
            }
            private set { 
                this.advAddrType = value;
            }
        }
        BdAddr advAddr;
        public BdAddr AdvAddr { 
            get { 
                return this.advAddr;
            }
            private set { 
                this.advAddr = value;
            }
        }
        byte dataLen;
        public byte DataLen { 
            get { 
                return this.dataLen;
            }
            private set { 
                this.dataLen = value;
            }
        }
        ScanRspDataArray data;
        public ScanRspDataArray Data { 
            get { 
                return this.data;
            }
            private set { 
                this.data = value;
            }
        }
        byte rssi;
        public byte Rssi { 
            get { 
                return this.rssi;
            }
            private set { 
                this.rssi = value;
            }
        }
        /// <summary>
        /// Creates an instance from given parameters.
        /// </summary>
        public AdvReport(AdvType evtType, byte advAddrType, BdAddr advAddr, byte dataLen, ScanRspDataArray data, byte rssi) { 
            this.EvtType = evtType;
            this.AdvAddrType = advAddrType;
            this.AdvAddr = advAddr;
            this.DataLen = dataLen;
            this.Data = data;
            this.Rssi = rssi;
        }
        
        /// <summary>
        /// Creates an instance from given data.
        /// </summary>
        public AdvReport(byte[] data, ref int offset) { 
            // The fields are read in wire order, with each 1-byte read advancing the offset
            // through the post-increment. The EvtType byte is cast to AdvType without any range
            // check.
            this.EvtType = (AdvType)Utility.ReadUInt8(data, offset++);
            this.AdvAddrType = Utility.ReadUInt8(data, offset++);
            // The offset is aligned before each nested struct so that decoding matches the padding
            // Encode inserts.
            offset = (offset + BdAddr.Alignment - 1) / BdAddr.Alignment * BdAddr.Alignment;
            this.AdvAddr = new BdAddr(data, ref offset);
            // DataLen is stored as read, and nothing checks it against the 31-byte Data block that
            // always follows.
            this.DataLen = Utility.ReadUInt8(data, offset++);
            offset = (offset + ScanRspDataArray.Alignment - 1) / ScanRspDataArray.Alignment * ScanRspDataArray.Alignment;
            this.Data = new ScanRspDataArray(data, ref offset);
            this.Rssi = Utility.ReadUInt8(data, offset++);
        }

        /// <summary>
        /// Ranks reports by signal strength: the one received with the higher RSSI (a signed
        /// dBm value) is greater.
        /// </summary>
        public static bool operator >(AdvReport a, AdvReport b) {
            return (sbyte)a.Rssi > (sbyte)b.Rssi;
        }

        public static bool operator <(AdvReport a, AdvReport b) {
            return (sbyte)a.Rssi < (sbyte)b.Rssi;
        }
        
        /// <summary>
        /// Encodes the instance.
        /// </summary>
        public DataBlock Encode() { 
            DataBlock retVal = new DataBlock();
            retVal.Add((byte)this.EvtType);
            // Taking a count modulo 1 is always 0, so this loop never runs. It only keeps the
            // per-field padding pattern used throughout these encoders.
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.AdvAddrType);
            while (retVal.Count % BdAddr.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.AdvAddr.Encode());
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.DataLen);
            while (retVal.Count % ScanRspDataArray.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.Data.Encode());
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.Rssi);
            // Trailing padding rounds the total up to the struct alignment, so arrays of this
            // struct would stay aligned.
            while (retVal.Count % AdvReport.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            return retVal;
        }
    }
    
    /// <summary>
    /// AnpcAnsContent := {
    ///     Svc: PrfSvc (2 Byte)
    ///     Chars: [AnpcChar; 5] (45 Byte)
    ///     Descs: [AnpcDesc; 2] (6 Byte)
    /// }
    /// 
    /// 2 Byte align { struct alignment = 1 }
    /// 45 Byte align { struct alignment = 1 }
    /// 6 Byte align { struct alignment = 1 }
    /// </summary>
    public class AnpcAnsContent : IEncodable { 
        
        public static int Alignment { 
            get { 
                // Every member struct aligns to 1, so the content is packed at 2 + 45 + 6 = 53
                // bytes, which is the size AnpcEnableReq and AnpcEnableRsp expect.
                return Math.Max(Math.Max(Math.Max(1, PrfSvc.Alignment), Chars5Array.Alignment), Descs2Array.Alignment);
            }
        }
        /// <summary>
        /// Service available on peer device
        /// </summary>
        PrfSvc svc;
        public PrfSvc Svc { 
            get { 
                return this.svc;
            }
            private set { 
                this.svc = value;
            }
        }
        /// <summary>
        /// Characteristics of each AlertCategory we have found in AlertNotificationService
        /// </summary>
        Chars5Array chars;
        public Chars5Array Chars { 
            get { 
                return this.chars;
            }
            private set { 
                this.chars = value;
            }
        }
        /// <summary>
        /// Alert Notification Control Point Enable Notification Descriptor for, if found,
        /// New Alert and Unread Alert Status Characteristic
        /// </summary>
        Descs2Array descs;
        public Descs2Array Descs { 
            get { 
                return this.descs;
            }
            private set { 
                this.descs = value;
            }
        }
        /// <summary>
        /// Creates an instance from given parameters.
        /// </summary>
        public AnpcAnsContent(PrfSvc svc, Chars5Array chars, Descs2Array descs) { 
            this.Svc = svc;
            this.Chars = chars;
            this.Descs = descs;
        }
        
        /// <summary>
        /// Creates an instance from given data.
        /// </summary>
        public AnpcAnsContent(byte[] data, ref int offset) { 
            // Decoding follows the same order and alignment as Encode, Svc then Chars then Descs.
            // Reordering either method alone would misalign every later field.
            offset = (offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment * PrfSvc.Alignment;
            this.Svc = new PrfSvc(data, ref offset);
            offset = (offset + Chars5Array.Alignment - 1) / Chars5Array.Alignment * Chars5Array.Alignment;
            this.Chars = new Chars5Array(data, ref offset);
            offset = (offset + Descs2Array.Alignment - 1) / Descs2Array.Alignment * Descs2Array.Alignment;
            this.Descs = new Descs2Array(data, ref offset);
        }
        
        /// <summary>
        /// Encodes the instance.
        /// </summary>
        public DataBlock Encode() { 
            DataBlock retVal = new DataBlock();
            while (retVal.Count % PrfSvc.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.Svc.Encode());
            while (retVal.Count % Chars5Array.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.Chars.Encode());
            while (retVal.Count % Descs2Array.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.Descs.Encode());
            while (retVal.Count % AnpcAnsContent.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            return retVal;
        }
    }
    
    /// <summary>
    /// AnpCatIdBitMask := {
    ///     CatIdMask0: u8 (1 Byte) - Bit set for services to support. LSB has a value of 1. 
    ///       It equals to the categories implemented 0 through 7
    ///     CatIdMask1: u8 (1 Byte) - Category 8
    /// }
    /// 
    /// 1 Byte align 1
    /// 1 Byte align 1
    /// </summary>
    public class AnpCatIdBitMask : IEncodable { 
        
        public static int Alignment { 
            get { 
                // Both mask bytes align to 1, so this record is always exactly 2 bytes.
                return Math.Max(Math.Max(1, 1), 1);
            }
        }
        /// <summary>
        /// Category 0-7
        /// 
        /// Bit set for services to support. LSB has a value of 1. 
        /// It equals to the categories implemented 0 through 7
        /// </summary>
        byte catIdMask0;
        public byte CatIdMask0 { 
            get { 
                return this.catIdMask0;
            }
            private set { 
                this.catIdMask0 = value;
            }
        }
        /// <summary>
        /// Category 8
        /// </summary>
        byte catIdMask1;
        public byte CatIdMask1 { 
            get { 
                return this.catIdMask1;
            }
            private set { 
                this.catIdMask1 = value;
            }
        }
        /// <summary>
        /// Creates an instance from given parameters.
        /// </summary>
        public AnpCatIdBitMask(byte catIdMask0, byte catIdMask1) { 
            this.CatIdMask0 = catIdMask0;
            this.CatIdMask1 = catIdMask1;
        }
        
        /// <summary>
        /// Creates an instance from given data.
        /// </summary>
        public AnpCatIdBitMask(byte[] data, ref int offset) { 
            // The byte with categories 0 to 7 comes first, and the byte for category 8 follows it.
            this.CatIdMask0 = Utility.ReadUInt8(data, offset++);
            this.CatIdMask1 = Utility.ReadUInt8(data, offset++);
        }
        
        /// <summary>
        /// Encodes the instance.
        /// </summary>
        public DataBlock Encode() { 
            DataBlock retVal = new DataBlock();
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            // In the first mask byte the least significant bit stands for category 0. Category 8
            // goes in bit 0 of CatIdMask1.
            retVal.Add(this.CatIdMask0);
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.CatIdMask1);
            while (retVal.Count % AnpCatIdBitMask.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            return retVal;
        }
    }
    
    /// <summary>
    /// AnpcCmpEvt := {
    ///     Operation: u8 (1 Byte)
    ///     Status: u8 (1 Byte)
    /// }
    /// 
    /// 1 Byte align 1
    /// 1 Byte align 1
    /// </summary>
    public class AnpcCmpEvt : IEncodable { 
        
        byte operation;
        public byte Operation { 
            get { 
                return this.operation;
            }
            private set { 
                this.operation = value;
            }
        }
        byte status;
        public byte Status { 
            get { 
                return this.status;
            }
            private set { 
                this.status = value;
            }
        }
        /// <summary>
        /// Creates an instance from given parameters.
        /// </summary>
        public AnpcCmpEvt(byte operation, byte status) { 
            this.Operation = operation;
            this.Status = status;
        }
        
        /// <summary>
        /// Encodes the instance.
        /// </summary>
        public DataBlock Encode() { 
            DataBlock retVal = new DataBlock();
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.Operation);
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.Status);
            // No trailing padding is added because the struct is only ever byte-aligned. The
            // result is always 2 bytes.
            return retVal;
        }
    }
    
    /// <summary>
    /// AnpcEnableReq := {
    ///     ConType: u8 (1 Byte) - Type of connection.
    ///     NewAlertEnable: AnpCatIdBitMask (2 Byte) - New Alert categories to enable
    ///     UnreadAlertEnable: AnpCatIdBitMask (2 Byte) - Unread Alert Status categories to enable
    ///     Ans: AnpcAnsContent (53 Byte) - Alert Notification Service
    /// }
    /// 
    /// 1 Byte align 1
    /// 2 Byte align { struct alignment = 1 }
    /// 2 Byte align { struct alignment = 1 }
    /// 53 Byte align { struct alignment = 1 }
    /// </summary>
    public class AnpcEnableReq : IEncodable { 
        
        /// <summary>
        /// Type of connection.
        /// </summary>
        byte conType;
        public byte ConType { 
            get { 
                return this.conType;
            }
            private set { 
                this.conType = value;
            }
        }
        /// <summary>
        /// New Alert categories to enable
        /// </summary>
        AnpCatIdBitMask newAlertEnable;
        public AnpCatIdBitMask NewAlertEnable { 
            get { 
                return this.newAlertEnable;
            }
            private set { 
                this.newAlertEnable = value;
            }
        }
        /// <summary>
        /// Unread Alert Status categories to enable
        /// </summary>
        AnpCatIdBitMask unreadAlertEnable;
        public AnpCatIdBitMask UnreadAlertEnable { 
            get { 
                return this.unreadAlertEnable;
            }
            private set { 
                this.unreadAlertEnable = value;
            }
        }
        /// <summary>
        /// Alert Notification Service
        /// </summary>
        AnpcAnsContent ans;
        public AnpcAnsContent Ans { 
            get { 
                return this.ans;
            }
            private set { 
                this.ans = value;
            }
        }
        /// <summary>
        /// Creates an instance from given parameters.
        /// </summary>
        public AnpcEnableReq(byte conType, AnpCatIdBitMask newAlertEnable, AnpCatIdBitMask unreadAlertEnable, AnpcAnsContent ans) { 
            this.ConType = conType;
            this.NewAlertEnable = newAlertEnable;
            this.UnreadAlertEnable = unreadAlertEnable;
            this.Ans = ans;
        }
        
        /// <summary>
        /// Encodes the instance.
        /// </summary>
        public DataBlock Encode() { 
            DataBlock retVal = new DataBlock();
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.ConType);
            // The two category masks follow ConType directly, with no gap because their alignment
            // is 1. ConType takes 1 byte and each mask takes 2, so Ans starts at byte 5 and the
            // request totals 58 bytes.
            while (retVal.Count % AnpCatIdBitMask.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.NewAlertEnable.Encode());
            while (retVal.Count % AnpCatIdBitMask.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.UnreadAlertEnable.Encode());
            while (retVal.Count % AnpcAnsContent.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            // Nothing checks that NewAlertEnable, UnreadAlertEnable or Ans is non-null, so a null
            // field throws when Encode reaches it.
            retVal.Add(this.Ans.Encode());
            return retVal;
        }
    }
    
    /// <summary>
    /// AnpcEnableRsp := {
    ///     Status: u8 (1 Byte)
    ///     Ans: AnpcAnsContent (53 Byte) - Alert Notification Service
    /// }
    /// 
    /// 1 Byte align 1
    /// 53 Byte align { struct alignment = 1 }
    /// </summary>
    public class AnpcEnableRsp { 
        /// <summary>
        /// Status of the discovery of Alert Notification service
        /// </summary>
        byte status;
        public byte Status { 
            get { 
                return this.status;
            }
            private set { 
                this.status = value;
            }
        }
        /// <summary>
        /// Alert Notification Service
        /// </summary>
        AnpcAnsContent ans;
        public AnpcAnsContent Ans { 
            get { 
                return this.ans;
            }
            private set { 
                this.ans = value;
            }
        }
        /// <summary>
        /// Creates an instance from given data.
        /// </summary>
        public AnpcEnableRsp(byte[] data, ref int offset) { 
            // Status occupies byte 0. Ans starts after it, aligned to AnpcAnsContent.Alignment,
            // which makes the start byte 1.
            this.Status = Utility.ReadUInt8(data, offset++);
            offset = (offset + AnpcAnsContent.Alignment - 1) / AnpcAnsContent.Alignment * AnpcAnsContent.Alignment;
            this.Ans = new AnpcAnsContent(data, ref offset);
        }
    }
    
    /// <summary>
    /// AnpcReadCmd := {
    ///     Operation: u8 (1 Byte)
    ///     ReadCode: u8 (1 Byte)
    /// }
    /// 
    /// 1 Byte align 1
    /// 1 Byte align 1
    /// </summary>
    public class AnpcReadCmd : IEncodable { 
        
        byte operation;
        public byte Operation { 
            get { 
                return this.operation;
            }
            private set { 
                this.operation = value;
            }
        }
        byte readCode;
        public byte ReadCode { 
            get { 
                return this.readCode;
            }
            private set { 
                this.readCode = value;
            }
        }
        /// <summary>
        /// Creates an instance from given parameters.
        /// </summary>
        public AnpcReadCmd(byte operation, byte readCode) { 
            this.Operation = operation;
            this.ReadCode = readCode;
        }
        
        /// <summary>
        /// Encodes the instance.
        /// </summary>
        public DataBlock Encode() { 
            DataBlock retVal = new DataBlock();
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.Operation);
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.ReadCode);
            return retVal;
        }
    }
    
    /// <summary>
    /// AnpCtnlPt := { 
    /// 	CmdId: u8
    /// 	CatId: u8
    /// }
    /// 
    /// 1 Byte align 1
    /// 1 Byte align 1
    /// </summary>
    public class AnpCtnlPt : IEncodable { 
        
        public static int Alignment { 
            get { 
                return Math.Max(Math.Max(1, 1), 1);
            }
        }
        byte cmdId;
        public byte CmdId { 
            get { 
                return this.cmdId;
            }
            private set { 
                this.cmdId = value;
            }
        }
        byte catId;
        public byte CatId { 
            get { 
                return this.catId;
            }
            private set { 
                this.catId = value;
            }
        }
        /// <summary>
        /// Creates an instance from given parameters.
        /// </summary>
        public AnpCtnlPt(byte cmdId, byte catId) { 
            this.CmdId = cmdId;
            this.CatId = catId;
        }
        
        /// <summary>
        /// Creates an instance from given data.
        /// </summary>
        public AnpCtnlPt(byte[] data, ref int offset) { 
            // CmdId comes first and CatId second, and the offset always advances by exactly 2.
            this.CmdId = Utility.ReadUInt8(data, offset++);
            this.CatId = Utility.ReadUInt8(data, offset++);
        }
        
        /// <summary>
        /// Encodes the instance.
        /// </summary>
        public DataBlock Encode() { 
            DataBlock retVal = new DataBlock();
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.CmdId);
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.CatId);
            while (retVal.Count % AnpCtnlPt.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            return retVal;
        }
    }
    
    /// <summary>
    /// AnpcValueInd := { 
    /// 	AttCode: u8
    /// 	Value: AnpcValueTag
    /// }
    /// 
    /// 1 Byte align 1
    /// 4 Byte align { struct alignment = 2 }
    /// 
    /// Max size per variant:
    /// 
    /// 	SuppCat -> Value: AnpCatIdBitMask = 2 Byte
    /// 	NewAlert -> Value: AnpNewAlert = 4 Byte
    /// 	UnreadAlert -> Value: AnpUnreadAlert = 2 Byte
    /// 	NtfCfg -> Value: u16(2 Byte)
    /// </summary>
    public class AnpcValueInd { 
        /// <summary>
        /// Attribute code
        /// </summary>
        byte attCode;
        public byte AttCode { 
            get { 
                return this.attCode;
            }
            private set { 
                this.attCode = value;
            }
        }
        AnpcValueTag value;
        public AnpcValueTag Value { 
            get { 
                return this.value;
            }
            private set { 
                this.value = value;
            }
        }
        /// <summary>
        /// Creates an instance from given data.
        /// </summary>
        public AnpcValueInd(byte[] data, ref int offset) { 
            // The value starts at an even offset after AttCode. AttCode is 1 byte, so one pad byte
            // follows it and the value starts at byte 2.
            this.AttCode = Utility.ReadUInt8(data, offset++);
            offset = (offset + AnpcValueTag.Alignment - 1) / AnpcValueTag.Alignment * AnpcValueTag.Alignment;
            // AnpcValueTag does not advance the offset, so after this call the offset still points
            // at the start of the value, not past it.
            this.Value = new AnpcValueTag(data, ref offset);
        }
    }
    
    /// <summary>
    /// AnpcValueTag := { 
    /// 	SuppCat: AnpCatIdBitMask
    /// 	NewAlert: AnpNewAlert
    /// 	UnreadAlert: AnpUnreadAlert
    /// 	NtfCfg: u16
    /// }
    /// 
    /// 4 Byte align 2
    /// 
    /// Is variant AnpcValueTag.SuppCat = 2 Byte
    /// Is variant AnpcValueTag.NewAlert = 4 Byte
    /// Is variant AnpcValueTag.UnreadAlert = 2 Byte
    /// Is variant AnpcValueTag.NtfCfg = 2 Byte
    /// </summary>
    public class AnpcValueTag : IEncodable { 
        
        /// <summary>
        /// Enumeration of variant names.
        /// </summary>
        private VariantName entryName;
        
        public static int Alignment { 
            get { 
                return 2;
            }
        }
        /// <summary>
        /// Supported New Alert category ID Bit Mask
        /// </summary>
        AnpCatIdBitMask suppCat;
        public AnpCatIdBitMask SuppCat { 
            get { 
                return this.suppCat;
            }
            private set { 
                this.suppCat = value;
            }
        }
        /// <summary>
        /// New Alert
        /// </summary>
        AnpNewAlert newAlert;
        public AnpNewAlert NewAlert { 
            get { 
                return this.newAlert;
            }
            private set { 
                this.newAlert = value;
            }
        }
        /// <summary>
        /// Unread Alert Status
        /// </summary>
        AnpUnreadAlert unreadAlert;
        public AnpUnreadAlert UnreadAlert { 
            get { 
                return this.unreadAlert;
            }
            private set { 
                this.unreadAlert = value;
            }
        }
        /// <summary>
        /// Alert Notification Control Point Enable Notification Descriptor
        /// </summary>
        System.UInt16 ntfCfg;
        public System.UInt16 NtfCfg { 
            get { 
                return this.ntfCfg;
            }
            private set { 
                this.ntfCfg = value;
            }
        }
        /// <summary>
        /// Creates an instance of variant SuppCat from given parameters.
        /// </summary>
        public AnpcValueTag(AnpCatIdBitMask suppCat) { 
            // Each variant constructor clears the other variants, leaving null or zero, so only
            // the chosen member carries a value.
            this.entryName = VariantName.SuppCat;
            this.SuppCat = suppCat;
            this.NewAlert = null;
            this.UnreadAlert = null;
            this.NtfCfg = 0;
        }
        
        /// <summary>
        /// Creates an instance of variant NewAlert from given parameters.
        /// </summary>
        public AnpcValueTag(AnpNewAlert newAlert) { 
            this.entryName = VariantName.NewAlert;
            this.SuppCat = null;
            this.NewAlert = newAlert;
            this.UnreadAlert = null;
            this.NtfCfg = 0;
        }
        
        /// <summary>
        /// Creates an instance of variant UnreadAlert from given parameters.
        /// </summary>
        public AnpcValueTag(AnpUnreadAlert unreadAlert) { 
            this.entryName = VariantName.UnreadAlert;
            this.SuppCat = null;
            this.NewAlert = null;
            this.UnreadAlert = unreadAlert;
            this.NtfCfg = 0;
        }
        
        /// <summary>
        /// Creates an instance of variant NtfCfg from given parameters.
        /// </summary>
        public AnpcValueTag(System.UInt16 ntfCfg) { 
            this.entryName = VariantName.NtfCfg;
            this.SuppCat = null;
            this.NewAlert = null;
            this.UnreadAlert = null;
            this.NtfCfg = ntfCfg;
        }
        
        /// <summary>
        /// Creates an instance from given data.
        /// </summary>
        public AnpcValueTag(byte[] data, ref int offset) { 
            // Decoding tries every variant from the same start offset, because the bytes carry no
            // tag saying which one is present. Each try works on a copy of the offset, so the
            // caller's offset never advances past the value. Any variant whose read throws stays
            // at its previous value, which is null or zero.
            try { 
                
                int equiv_tmp = offset;
                
                this.SuppCat = new AnpCatIdBitMask(data, ref equiv_tmp);
            }
                catch { 
            }
            try { 
                
                int equiv_tmp = offset;
                
                this.NewAlert = new AnpNewAlert(data, ref equiv_tmp);
            }
                catch { 
            }
            try { 
                
                int equiv_tmp = offset;
                
                this.UnreadAlert = new AnpUnreadAlert(data, ref equiv_tmp);
            }
                catch { 
            }
            try { 
                
                // The u16 variant rounds the offset up to an even address before reading, to match
                // the tag's alignment of 2. For example, offset 5 becomes ((5 + 1) / 2) * 2 = 6.
                // Offset 4 stays at 4.
                int equiv_tmp = ((offset + 1) / 2) * 2;
                
                // Any exception here is swallowed, so NtfCfg keeps its default of zero when fewer
                // than two bytes remain.
                this.NtfCfg = Utility.ReadUInt16LittleEndian(data, equiv_tmp);
            }
                catch { 
            }
        }
        
        /// <summary>
        /// Encodes the instance.
        /// </summary>
        public DataBlock Encode() { 
            DataBlock retVal = new DataBlock();
            DataBlock temp = new DataBlock();
            // Encoding uses only the variant chosen by the constructor. Because the data-reading
            // constructor never sets entryName, it stays at its default first enum member,
            // SuppCat. In that case SuppCat must not be null, or the call to Encode below throws.
            switch (this.entryName) { 
                case VariantName.SuppCat:
                    temp = this.SuppCat.Encode();
                    break;
                case VariantName.NewAlert:
                    temp = this.NewAlert.Encode();
                    break;
                case VariantName.UnreadAlert:
                    temp = this.UnreadAlert.Encode();
                    break;
                case VariantName.NtfCfg:
                    temp.Add(this.NtfCfg);
                    break;
                default:
                    temp = new DataBlock();
                    break;
            }
            retVal.Add(temp);
            // This loop starts at temp.Count, which is never negative, and stops below 0, so it
            // adds no padding. The tag's output is therefore as long as the chosen variant: 2
            // bytes for SuppCat, UnreadAlert or NtfCfg, and 4 bytes for NewAlert.
            for (int i = temp.Count; i < 0; i++) { 
                retVal.Add((byte)0);
            }
            return retVal;
        }
        
        /// <summary>
        /// The order of these members matters because the first one, SuppCat, is the default for
        /// instances decoded from bytes.
        /// </summary>
        private enum VariantName { 
            
            SuppCat,
            
            NewAlert,
            
            UnreadAlert,
            
            NtfCfg,
        }
    }
    
    /// <summary>
    /// AnpcWriteCmd := { 
    /// 	Operation: u8
    /// 	WriteCode: u8
    /// 	Value: AnpcWriteValueTag
    /// }
    /// 
    /// 1 Byte align 1
    /// 1 Byte align 1
    /// 2 Byte align { struct alignment = 2 }
    /// </summary>
    public class AnpcWriteCmd : IEncodable { 
        
        byte operation;
        public byte Operation { 
            get { 
                return this.operation;
            }
            private set { 
                this.operation = value;
            }
        }
        byte writeCode;
        public byte WriteCode { 
            get { 
                return this.writeCode;
            }
            private set { 
                this.writeCode = value;
            }
        }
        AnpcWriteValueTag value;
        public AnpcWriteValueTag Value { 
            get { 
                return this.value;
            }
            private set { 
                this.value = value;
            }
        }
        /// <summary>
        /// Creates an instance from given parameters.
        /// </summary>
        public AnpcWriteCmd(byte operation, byte writeCode, AnpcWriteValueTag value) { 
            this.Operation = operation;
            this.WriteCode = writeCode;
            this.Value = value;
        }
        
        /// <summary>
        /// Encodes the instance.
        /// </summary>
        public DataBlock Encode() { 
            DataBlock retVal = new DataBlock();
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.Operation);
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.WriteCode);
            // The value tag is aligned to 2. After the two 1-byte fields the count is already 2,
            // so normally no pad byte is inserted and the command is 4 bytes long.
            while (retVal.Count % AnpcWriteValueTag.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.Value.Encode());
            return retVal;
        }
    }
    
    /// <summary>
    /// AnpcWriteValueTag := { 
    /// 	CtnlPt: AnpCtnlPt
    /// 	NewAlertNtfCfgOrUnreadAlertStatusNtfCfg: u16
    /// }
    /// 
    /// 2 Byte align 2
    /// 
    /// Is variant AnpcWriteValueTag.CtnlPt = 2 Byte
    /// Is variant AnpcWriteValueTag.NewAlertNtfCfgOrUnreadAlertStatusNtfCfg = 2 Byte
    /// </summary>
    public class AnpcWriteValueTag : IEncodable { 
        
        /// <summary>
        /// Enumeration of variant names.
        /// </summary>
        private VariantName entryName;
        
        public static int Alignment { 
            get { 
                return 2;
            }
        }
        /// <summary>
        /// Alert Notification Control Point
        /// </summary>
        AnpCtnlPt ctnlPt;
        public AnpCtnlPt CtnlPt { 
            get { 
                return this.ctnlPt;
            }
            private set { 
                this.ctnlPt = value;
            }
        }
        /// <summary>
        /// New Alert - Notification Enable
        /// Unread Alert Status - Notification Enable
        /// </summary>
        System.UInt16 newAlertNtfCfgOrUnreadAlertStatusNtfCfg;
        public System.UInt16 NewAlertNtfCfgOrUnreadAlertStatusNtfCfg { 
            get { 
                return this.newAlertNtfCfgOrUnreadAlertStatusNtfCfg;
            }
            private set { 
                this.newAlertNtfCfgOrUnreadAlertStatusNtfCfg = value;
            }
        }
        /// <summary>
        /// Creates an instance of variant CtnlPt from given parameters.
        /// </summary>
        public AnpcWriteValueTag(AnpCtnlPt ctnlPt) { 
            this.entryName = VariantName.CtnlPt;
            // Building a CtnlPt variant zeroes the u16 field, and building the u16 variant nulls
            // CtnlPt, so only the selected variant holds data.
            this.CtnlPt = ctnlPt;
            this.NewAlertNtfCfgOrUnreadAlertStatusNtfCfg = 0;
        }
        
        /// <summary>
        /// Creates an instance of variant NewAlertNtfCfgOrUnreadAlertStatusNtfCfg from given parameters.
        /// </summary>
        public AnpcWriteValueTag(System.UInt16 newAlertNtfCfgOrUnreadAlertStatusNtfCfg) { 
            this.entryName = VariantName.NewAlertNtfCfgOrUnreadAlertStatusNtfCfg;
            this.NewAlertNtfCfgOrUnreadAlertStatusNtfCfg = newAlertNtfCfgOrUnreadAlertStatusNtfCfg;
            this.CtnlPt = null;
        }
        
        /// <summary>
        /// Creates an instance from given data.
        /// </summary>
        public AnpcWriteValueTag(byte[] data, ref int offset) { 
            // This constructor works like AnpcValueTag's data constructor. Each variant is read
            // from a copy of the offset, failures are ignored, and the caller's offset is left
            // unchanged.
            try { 
                
                int equiv_tmp = offset;
                
                this.CtnlPt = new AnpCtnlPt(data, ref equiv_tmp);
            }
                catch { 
            }
            try { 
                
                // Offset 3 is rounded up to 4 before the little-endian u16 is read. An even offset
                // is read in place.
                int equiv_tmp = ((offset + 1) / 2) * 2;
                
                this.NewAlertNtfCfgOrUnreadAlertStatusNtfCfg = Utility.ReadUInt16LittleEndian(data, equiv_tmp);
            }
                catch { 
            }
        }
        
        /// <summary>
        /// Encodes the instance.
        /// </summary>
        public DataBlock Encode() { 
            DataBlock retVal = new DataBlock();
            DataBlock temp = new DataBlock();
            // The variant comes from the constructor that was used. An instance built from bytes
            // keeps the default first member, CtnlPt, so its CtnlPt must be non-null for Encode to
            // succeed.
            switch (this.entryName) { 
                case VariantName.CtnlPt:
                    temp = this.CtnlPt.Encode();
                    break;
                case VariantName.NewAlertNtfCfgOrUnreadAlertStatusNtfCfg:
                    temp.Add(this.NewAlertNtfCfgOrUnreadAlertStatusNtfCfg);
                    break;
                default:
                    temp = new DataBlock();
                    break;
            }
            retVal.Add(temp);
            // This loop starts at temp.Count, which is never negative, and stops below 0, so it
            // never adds padding. Both variants encode to exactly 2 bytes.
            for (int i = temp.Count; i < 0; i++) { 
                retVal.Add((byte)0);
            }
            return retVal;
        }
        
        private enum VariantName { 
            
            CtnlPt,
            
            NewAlertNtfCfgOrUnreadAlertStatusNtfCfg,
        }
    }
    
    /// <summary>
    /// AnpNewAlert := {
    ///     InfoStrLen: u8 (1 Byte) - Lenght of InformationStr
    ///     CatId: u8 (1 Byte) - Category of Alert
    ///     NbNewAlert: u8 (1 Byte) - number of new Alert
    ///     StrInfo: u8 (1 Byte) - Optional string related to the most recent new alert event
    /// }
    /// 
    /// 1 Byte align 1
    /// 1 Byte align 1
    /// 1 Byte align 1
    /// 1 Byte align 1
    /// </summary>
    public class AnpNewAlert : IEncodable { 
        
        public static int Alignment { 
            get { 
                // All four fields are single bytes, so the alignment is 1 and the record is 4
                // bytes. StrInfo holds only one byte, whatever InfoStrLen says.
                return Math.Max(Math.Max(Math.Max(Math.Max(1, 1), 1), 1), 1);
            }
        }
        /// <summary>
        /// Lenght of InformationStr
        /// </summary>
        byte infoStrLen;
        public byte InfoStrLen { 
            get { 
                return this.infoStrLen;
            }
            private set { 
                this.infoStrLen = value;
            }
        }
        /// <summary>
        /// Category of Alert
        /// </summary>
        byte catId;
        public byte CatId { 
            get { 
                return this.catId;
            }
            private set { 
                this.catId = value;
            }
        }
        /// <summary>
        /// number of new Alert
        /// </summary>
        byte nbNewAlert;
        public byte NbNewAlert { 
            get { 
                return this.nbNewAlert;
            }
            private set { 
                this.nbNewAlert = value;
            }
        }
        /// <summary>
        /// Optional string related to the most recent new alert event
        /// </summary>
        byte strInfo;
        public byte StrInfo { 
            get { 
                return this.strInfo;
            }
            private set { 
                this.strInfo = value;
            }
        }
        /// <summary>
        /// Creates an instance from given parameters.
        /// </summary>
        public AnpNewAlert(byte infoStrLen, byte catId, byte nbNewAlert, byte strInfo) { 
            this.InfoStrLen = infoStrLen;
            this.CatId = catId;
            this.NbNewAlert = nbNewAlert;
            this.StrInfo = strInfo;
        }
        
        /// <summary>
        /// Creates an instance from given data.
        /// </summary>
        public AnpNewAlert(byte[] data, ref int offset) { 
            // The fields are read in wire order. InfoStrLen is stored as read and does not control
            // how many StrInfo bytes are consumed, which is always one.
            this.InfoStrLen = Utility.ReadUInt8(data, offset++);
            this.CatId = Utility.ReadUInt8(data, offset++);
            this.NbNewAlert = Utility.ReadUInt8(data, offset++);
            this.StrInfo = Utility.ReadUInt8(data, offset++);
        }
        
        /// <summary>
        /// Encodes the instance.
        /// </summary>
        public DataBlock Encode() { 
            DataBlock retVal = new DataBlock();
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.InfoStrLen);
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.CatId);
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.NbNewAlert);
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.StrInfo);
            while (retVal.Count % AnpNewAlert.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            return retVal;
        }
    }
    
    /// <summary>
    /// AnpsCmpEvt := {
    ///     Operation: u8 (1 Byte)
    ///     Status: u8 (1 Byte)
    /// }
    /// 
    /// 1 Byte align 1
    /// 1 Byte align 1
    /// </summary>
    public class AnpsCmpEvt : IEncodable { 
        
        byte operation;
        public byte Operation { 
            get { 
                return this.operation;
            }
            private set { 
                this.operation = value;
            }
        }
        byte status;
        public byte Status { 
            get { 
                return this.status;
            }
            private set { 
                this.status = value;
            }
        }
        /// <summary>
        /// Creates an instance from given parameters.
        /// </summary>
        public AnpsCmpEvt(byte operation, byte status) { 
            this.Operation = operation;
            this.Status = status;
        }
        
        /// <summary>
        /// Encodes the instance.
        /// </summary>
        public DataBlock Encode() { 
            DataBlock retVal = new DataBlock();
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.Operation);
            while (retVal.Count % 1 != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.Status);
            return retVal;
        }
    }
    
    /// <summary>
    /// AnpsDbCfg := {
    ///     SuppNewAlertCat: AnpCatIdBitMask (2 Byte) - Supported New Alert category characteristic
    ///     SuppUnreadAlertCat: AnpCatIdBitMask (2 Byte) - Supported Unread Alert category characteristic
    /// }
    /// 
    /// 2 Byte align { struct alignment = 1 }
    /// 2 Byte align { struct alignment = 1 }
    /// </summary>
    public class AnpsDbCfg : IEncodable { 
        /// <summary>
        /// Supported New Alert category characteristic
        /// </summary>
        AnpCatIdBitMask suppNewAlertCat;
        public AnpCatIdBitMask SuppNewAlertCat { 
            get { 
                return this.suppNewAlertCat;
            }
            private set { 
                this.suppNewAlertCat = value;
            }
        }
        /// <summary>
        /// Supported Unread Alert category characteristic
        /// </summary>
        AnpCatIdBitMask suppUnreadAlertCat;
        public AnpCatIdBitMask SuppUnreadAlertCat { 
            get { 
                return this.suppUnreadAlertCat;
            }
            private set { 
                this.suppUnreadAlertCat = value;
            }
        }
        /// <summary>
        /// Creates an instance from given parameters.
        /// </summary>
        public AnpsDbCfg(AnpCatIdBitMask suppNewAlertCat, AnpCatIdBitMask suppUnreadAlertCat) { 
            this.SuppNewAlertCat = suppNewAlertCat;
            this.SuppUnreadAlertCat = suppUnreadAlertCat;
        }
        
        /// <summary>
        /// Encodes the instance.
        /// </summary>
        public DataBlock Encode() { 
            DataBlock retVal = new DataBlock();
            // The two masks are packed back to back at alignment 1, giving exactly 4 bytes. New
            // Alert comes first and Unread Alert second.
            while (retVal.Count % AnpCatIdBitMask.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.SuppNewAlertCat.Encode());
            while (retVal.Count % AnpCatIdBitMask.Alignment != 0) { 
                retVal.Add((byte)0);
            }
            retVal.Add(this.SuppUnreadAlertCat.Encode());
            return retVal;
        }
    }
}}}
