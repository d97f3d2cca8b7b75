/*
 * Holds a BLE connection's min and max interval, slave latency and supervision timeout as raw unit
 * counts, and moves them to and from a byte buffer. The buffer constructor reads the four values
 * as little-endian 16-bit fields, and Encode emits them in the same order, so the two forms match.
 * ToString converts back to milliseconds at 1.25 ms per interval unit and 10 ms per timeout unit.
 * Check tests whether another parameter set falls inside the range this one allows.
 */
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
	public class BleGapConnParams : IEncodable
	{
		public ushort MinInterval
		{
			get;
			set;
		}
		public ushort MaxInterval
		{
			get;
			set;
		}
		public ushort SlaveLatency
		{
			get;
			set;
		}
		public ushort SupervisionTimeout
		{
			get;
			set;
		}
		/// <summary>
		/// The defaults are written in milliseconds (15 ms, 30 ms and 1000 ms) and converted to the
		/// unit counts the fields hold.
		/// </summary>
		public BleGapConnParams()
		{
			this.MinInterval = (ushort)Utility.MsToTimeunit(15, Timeunit.Unit_1_25ms);
			this.MaxInterval = (ushort)Utility.MsToTimeunit(30, Timeunit.Unit_1_25ms);
			this.SlaveLatency = 0;
			this.SupervisionTimeout = (ushort)Utility.MsToTimeunit(1000, Timeunit.Unit_10ms);
		}
		/// <summary>
		/// Takes raw unit counts, not milliseconds; each cast to ushort keeps only the low 16 bits,
		/// so 65536 becomes 0.
		/// </summary>
		public BleGapConnParams(int minInterval, int maxInterval, int slaveLatency, int supervisionTimeout)
		{
			this.MinInterval = (ushort)minInterval;
			this.MaxInterval = (ushort)maxInterval;
			this.SlaveLatency = (ushort)slaveLatency;
			this.SupervisionTimeout = (ushort)supervisionTimeout;
		}
		/// <summary>
		/// Reads 8 bytes starting at offset and moves offset past them, so the caller can parse
		/// whatever follows.
		/// </summary>
		public BleGapConnParams(byte[] buffer, ref int offset)
		{
			this.MinInterval = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
			this.MaxInterval = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 2);
			this.SlaveLatency = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 4);
			this.SupervisionTimeout = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 6);
			offset += 8;
		}
		public DataBlock Encode()
		{
			return new DataBlock
			{
				this.MinInterval,
				this.MaxInterval,
				this.SlaveLatency,
				this.SupervisionTimeout
			};
		}
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != typeof(BleGapConnParams))
			{
				return false;
			}
			BleGapConnParams compareObject = (BleGapConnParams)obj;
			return this.MinInterval == compareObject.MinInterval && this.MaxInterval == compareObject.MaxInterval && this.SlaveLatency == compareObject.SlaveLatency && this.SupervisionTimeout == compareObject.SupervisionTimeout;
		}
		/// <summary>
		/// Mixes the same four fields that Equals compares, so equal objects hash alike; with all
		/// fields zero the result is 13 times 7 to the fourth, 31213.
		/// </summary>
		public override int GetHashCode()
		{
			int result = 13;
			result = result * 7 + this.MinInterval;
			result = result * 7 + this.MaxInterval;
			result = result * 7 + this.SlaveLatency;
			return result * 7 + this.SupervisionTimeout;
		}
		/// <summary>
		/// Treats this object as an allowed range: intervals 12..24 accept 16..20 but reject
		/// 10..20, while latency and timeout must match exactly.
		/// </summary>
		public bool Check(BleGapConnParams compareObject)
		{
			return this.MinInterval <= compareObject.MinInterval && this.MaxInterval >= compareObject.MaxInterval && this.SlaveLatency == compareObject.SlaveLatency && this.SupervisionTimeout == compareObject.SupervisionTimeout;
		}
		public override string ToString()
		{
			// With MinInterval 12 this prints "Min:15ms", and with SupervisionTimeout 100 it
			// prints "Timeout:1000ms".
			return string.Format("Min:{0}ms Max:{1}ms Latency:{2} Timeout:{3}ms", new object[]
			{
				1.25 * (double)this.MinInterval,
				1.25 * (double)this.MaxInterval,
				this.SlaveLatency,
				10 * (int)this.SupervisionTimeout
			});
		}
	}
}
