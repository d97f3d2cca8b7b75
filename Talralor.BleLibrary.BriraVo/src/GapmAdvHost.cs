/*
 * Describes host-supplied advertising settings: mode, filter policy, advertising data with its
 * length byte, scan response data with its length byte, and a peer address. The byte constructor
 * and Encode follow the same field order and alignment rules, padding with zeros before each field
 * that needs a larger boundary. Encode also pads the end to the record alignment.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    using System;
    using System.Linq;

    public class GapmAdvHost : IEncodable
    {
        /// <summary>
        /// The record alignment is the largest alignment of any field, and each single-byte field
        /// contributes 1.
        /// </summary>
        public static int Alignment
        {
            get
            {
                return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 1), AdvDataArray.Alignment), 1), ScanRspDataArray.Alignment), GapBdaddr.Alignment);
            }
        }

        public GapAdvMode Mode { get; private set; }

        public AdvFilterPolicy AdvFilterPolicy { get; private set; }

        /// <summary>
        /// This length byte is stored apart from the array and is never checked against the array's
        /// size.
        /// </summary>
        public byte AdvDataLen { get; private set; }

        public AdvDataArray AdvData { get; private set; }

        public byte ScanRspDataLen { get; private set; }

        public ScanRspDataArray ScanRspData { get; private set; }

        public GapBdaddr PeerAddr { get; private set; }
        
        public GapmAdvHost(GapAdvMode mode, AdvFilterPolicy advFilterPolicy, byte advDataLen, AdvDataArray advData, byte scanRspDataLen, ScanRspDataArray scanRspData, GapBdaddr peerAddr)
        {
            this.Mode = mode;
            this.AdvFilterPolicy = advFilterPolicy;
            this.AdvDataLen = advDataLen;
            this.AdvData = advData;
            this.ScanRspDataLen = scanRspDataLen;
            this.ScanRspData = scanRspData;
            this.PeerAddr = peerAddr;
        }
        
        /// <summary>
        /// Fields are read in wire order, and each nested decoder advances the offset. The position
        /// of each later field therefore depends on how many bytes the earlier decoders consumed.
        /// </summary>
        public GapmAdvHost(byte[] data, ref int offset)
        {
            this.Mode = (GapAdvMode)Utility.ReadUInt8(data, offset++);
            this.AdvFilterPolicy = (AdvFilterPolicy)Utility.ReadUInt8(data, offset++);

            this.AdvDataLen = Utility.ReadUInt8(data, offset++);

            // Rounds up to the array's alignment, so an alignment of 1 leaves the offset
            // unchanged.
            offset = ((offset + AdvDataArray.Alignment - 1) / AdvDataArray.Alignment) * AdvDataArray.Alignment;
            this.AdvData = new AdvDataArray(data, ref offset);

            // The scan response length is read directly at wherever the advertising data decoder
            // left the offset.
            this.ScanRspDataLen = Utility.ReadUInt8(data, offset++);

            offset = ((offset + ScanRspDataArray.Alignment - 1) / ScanRspDataArray.Alignment) * ScanRspDataArray.Alignment;
            this.ScanRspData = new ScanRspDataArray(data, ref offset);

            offset = ((offset + GapBdaddr.Alignment - 1) / GapBdaddr.Alignment) * GapBdaddr.Alignment;
            this.PeerAddr = new GapBdaddr(data, ref offset);
        }
        
        public DataBlock Encode()
        {
            DataBlock res = new DataBlock();

            res.Add((byte)this.Mode);
            res.Add((byte)this.AdvFilterPolicy);

            // Any count modulo 1 is zero, so this loop adds no bytes and the length byte follows
            // the policy byte directly.
            while (res.Count % 1 != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.AdvDataLen);

            while (res.Count % AdvDataArray.Alignment != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.AdvData.Encode());

            while (res.Count % 1 != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.ScanRspDataLen);

            while (res.Count % ScanRspDataArray.Alignment != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.ScanRspData.Encode());

            while (res.Count % GapBdaddr.Alignment != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.PeerAddr.Encode());

            // Trailing zeros make the total length a multiple of Alignment.
            while (res.Count % Alignment != 0)
            {
                res.Add((byte)0);
            }

            return res;
        }
    }
}
