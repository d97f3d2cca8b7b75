using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Request to send a notification with an RSC Measurement readout to a specified peer device
    /// </summary>
    public class RscpsNtfRscMeasReq : IEncodable
    {

        /// <summary>
        /// Flags [bit 0: Instantaneous Stride Length Present;
        /// bit 1: Total Distance Present;
        /// bit 2: Walking or Running status;
        /// bit 3: Calibration status; bit 4-7: RFU]
        /// </summary>
        public byte Flags { get; private set; }

        /// <summary>
        /// Instantaneous Cadence
        /// </summary>
        public byte InstCad { get; private set; }

        /// <summary>
        /// Instantaneous Speed
        /// </summary>
        public ushort InstSpeed { get; private set; }

        /// <summary>
        /// Instantaneous Stride Length
        /// </summary>
        public ushort InstStrideLen { get; private set; }

        /// <summary>
        /// Total Distance
        /// </summary>
        public uint TotalDist { get; private set; }

        public RscpsNtfRscMeasReq(byte flags, byte instCad, ushort instSpeed, ushort instStrideLen, uint totalDist)
        {
            Flags = flags;
            InstCad = instCad;
            InstSpeed = instSpeed;
            InstStrideLen = instStrideLen;
            TotalDist = totalDist;
        }

        /// <summary>
        /// Lays fields out with natural alignment: Flags at 0, InstCad at 1, InstSpeed at 2,
        /// InstStrideLen at 4, TotalDist at 8, twelve bytes in total.
        /// </summary>
        public DataBlock Encode()
        {
            var block = new DataBlock();
            while (block.Count % sizeof(byte) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(Flags);
            while (block.Count % sizeof(byte) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(InstCad);
            // After two single bytes the length is already 2, so no padding goes before InstSpeed.
            while (block.Count % sizeof(ushort) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(InstSpeed);
            while (block.Count % sizeof(ushort) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(InstStrideLen);
            // The length is 6 here, so two zero bytes are added to put TotalDist at offset 8.
            while (block.Count % sizeof(uint) != 0)
            {
                block.Add((byte)0);
            }
            // All fields are written whatever the flag bits say, so the block length is fixed.
            block.Add(TotalDist);
            return block;
        }

    }
}
