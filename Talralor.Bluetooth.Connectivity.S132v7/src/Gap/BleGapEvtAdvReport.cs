/*
 * Parses an advertising report event from a buffer: first the base event fields, then the report
 * type, peer and direct addresses, PHYs, TX power, RSSI, channel index, set id and data id. The
 * advertising data and an aux pointer follow, each read at the offset the preceding field leaves.
 * Because offset is taken by value, the caller's position does not move. GetEventInfo turns the
 * parsed fields into one comma-separated line.
 */
using System;
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
	public class BleGapEvtAdvReport : BleGapEvt
	{
		public BleGapAdvReportType Type
		{
			get;
			private set;
		}
		public BleGapAddress PeerAddress
		{
			get;
			private set;
		}
		public BleGapAddress DirectAddress
		{
			get;
			private set;
		}
		public BleGapPhy PrimaryPhy
		{
			get;
			private set;
		}
		public BleGapPhy SecondaryPhy
		{
			get;
			private set;
		}
		public sbyte TxPower
		{
			get;
			private set;
		}
		public sbyte Rssi
		{
			get;
			private set;
		}
		public byte ChIndex
		{
			get;
			private set;
		}
		public byte SetId
		{
			get;
			private set;
		}
		public ushort DataId
		{
			get;
			private set;
		}
		public BleData Data
		{
			get;
			private set;
		}
		public BleGapAuxPointer AuxPointer
		{
			get;
			private set;
		}
		public BleGapEvtAdvReport(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
		{
			this.Type = new BleGapAdvReportType(data, ref offset);
			BleGapAddress peerAddress;
			if (BleGapAddress.TryRead(data, ref offset, out peerAddress))
			{
				this.PeerAddress = peerAddress;
			}
			else
			{
				this.PeerAddress = new BleGapAddress(Core.BluetoothAddressType.Public, new byte[6], Core.Endianness.Little);
				offset += 7;
			}
			BleGapAddress directAddress;
			if (BleGapAddress.TryRead(data, ref offset, out directAddress))
			{
				this.DirectAddress = directAddress;
			}
			else
			{
				this.DirectAddress = new BleGapAddress(Core.BluetoothAddressType.Public, new byte[6], Core.Endianness.Little);
				offset += 7;
			}
			this.PrimaryPhy = (BleGapPhy)data[offset++];
			this.SecondaryPhy = (BleGapPhy)data[offset++];
			// The sbyte casts reinterpret each raw byte as signed, so 196 becomes -60.
			this.TxPower = (sbyte)data[offset++];
			this.Rssi = (sbyte)data[offset++];
			this.ChIndex = data[offset++];
			this.SetId = data[offset++];
			// Keeps only the low 12 bits, so a raw 0xF123 yields 0x123.
			this.DataId = (ushort)(Talralor.DotNETLibrary.Utility.BufferAccess.ReadUInt16LittleEndian(data, offset) & 4095);
			offset += 2;
			// Data and AuxPointer come last, and each parser advances offset itself.
			this.Data = new BleData(data, ref offset);
			this.AuxPointer = new BleGapAuxPointer(data, ref offset);
		}
		protected override string GetEventInfo()
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (stringBuilder.Length > 0)
			{
				stringBuilder.Append(", ");
			}
			stringBuilder.AppendFormat("Type:{0}", this.Type);
			if (stringBuilder.Length > 0)
			{
				stringBuilder.Append(", ");
			}
			stringBuilder.AppendFormat("Peer:{0}", this.PeerAddress);
			// The direct address is printed only when it is present and reports itself valid.
			if (this.DirectAddress != null && this.DirectAddress.Valid)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append(", ");
				}
				stringBuilder.AppendFormat("Direct:{0}", this.DirectAddress);
			}
			if (stringBuilder.Length > 0)
			{
				stringBuilder.Append(", ");
			}
			stringBuilder.AppendFormat("Rssi:{0}", this.Rssi);
			if (stringBuilder.Length > 0)
			{
				stringBuilder.Append(", ");
			}
			// The payload is rendered through BinaryString, or as "-" when Data.Data is null.
			if (this.Data.Data != null)
			{
				stringBuilder.AppendFormat("Data:{0}", Talralor.DotNETLibrary.Utility.BinaryString.ToString(this.Data.Data));
			}
			else
			{
				stringBuilder.AppendFormat("Data:-", new object[0]);
			}
			return stringBuilder.ToString();
		}
	}
}
