using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.BriraVo.Driver;
using Of = Talralor.BleLibrary.BriraVo.Driver.Ceva;
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	// BassBattLevelNtfCfgInd

	public class BassBattLevelNtfCfgInd
	{
		private byte conidx;
		private byte ntfCfg;

		/// <summary>
		///      Connection index
		/// </summary>
		public byte Conidx { get { return conidx; } private set { conidx = value; } }

		/// <summary>
		///      - PRF_CFG_FLAG_NTF_DISABLE if notification has been stopped
		///      - PRF_CFG_FLAG_NTF_ENABLE if notification has been started
		///      - PRF_CFG_FLAG_IND_DISABLE if indication has been stopped
		///      - PRF_CFG_FLAG_IND_ENABLE if indication has been started
		///      - PRF_CFG_FLAG_UNCHANGED otherwise
		/// </summary>
		public byte NtfCfg { get { return ntfCfg; } private set { ntfCfg = value; } }

		public BassBattLevelNtfCfgInd(byte[] data, ref int offset)
		{
			Conidx = data[offset++];
			NtfCfg = data[offset++];
		}
	}

	// BassBattLevelUpdReq

	public class BassBattLevelUpdReq : IEncodable
	{
		private byte basInstance;
		private byte battLevel;

		/// <summary>
		///      The instance of the Battery service.
		/// </summary>
		public byte BasInstance { get { return basInstance; } private set { basInstance = value; } }

		/// <summary>
		///      New Battery Level value
		/// </summary>
		public byte BattLevel { get { return battLevel; } private set { battLevel = value; } }

		public BassBattLevelUpdReq(byte basInstance, byte battLevel)
		{
			this.BasInstance = basInstance;
			this.BattLevel = battLevel;
		}

		public DataBlock Encode()
		{
			DataBlock v1 = new DataBlock();
			while (v1.Count % (1) != 0) { v1.Add((byte)0); }
			v1.Add(BasInstance);
			while (v1.Count % (1) != 0) { v1.Add((byte)0); }
			v1.Add(BattLevel);
			return v1;
		}
	}

	// BassBattLevelUpdRsp

	public class BassBattLevelUpdRsp
	{
		private byte status;

		/// <summary>
		///      Response Status code
		/// </summary>
		public byte Status { get { return status; } private set { status = value; } }

		public BassBattLevelUpdRsp(byte[] data, ref int offset)
		{
			Status = data[offset++];
		}
	}

	// BassEnableReq

	public class BassEnableReq : IEncodable
	{
		private byte conidx;
		private byte ntfCfg;
		private OldBattLvlArray oldBattLvl;

		/// <summary>
		///      Connection index
		/// </summary>
		public byte Conidx { get { return conidx; } private set { conidx = value; } }

		/// <summary>
		///      Notification Configuration.
		///      - PRF_CFG_FLAG_NTF_DISABLE if notification has been stopped
		///      - PRF_CFG_FLAG_NTF_ENABLE if notification has been started
		///      - PRF_CFG_FLAG_IND_DISABLE if indication has been stopped
		///      - PRF_CFG_FLAG_IND_ENABLE if indication has been started
		/// </summary>
		public byte NtfCfg { get { return ntfCfg; } private set { ntfCfg = value; } }

		/// <summary>
		///      Old battery level values for all instances, to restore if enable fails
		/// </summary>
		public OldBattLvlArray OldBattLvl { get { return oldBattLvl; } private set { oldBattLvl = value; } }

		public BassEnableReq(byte conidx, byte ntfCfg, OldBattLvlArray oldBattLvl)
		{
			this.Conidx = conidx;
			this.NtfCfg = ntfCfg;
			this.OldBattLvl = oldBattLvl;
		}

		public DataBlock Encode()
		{
			DataBlock v1 = new DataBlock();
			while (v1.Count % (1) != 0) { v1.Add((byte)0); }
			v1.Add(Conidx);
			while (v1.Count % (1) != 0) { v1.Add((byte)0); }
			v1.Add(NtfCfg);
			// Padding to OldBattLvlArray.Alignment comes after the two byte fields, at offset 2.
			while (v1.Count % (OldBattLvlArray.Alignment) != 0) { v1.Add((byte)0); }
			v1.Add(OldBattLvl.Encode());
			return v1;
		}
	}

	// BassEnableRsp

	public class BassEnableRsp
	{
		private byte conidx;
		private byte status;

		/// <summary>
		///      Connection index
		/// </summary>
		public byte Conidx { get { return conidx; } private set { conidx = value; } }

		/// <summary>
		///      Status Value
		/// </summary>
		public byte Status { get { return status; } private set { status = value; } }

		public BassEnableRsp(byte[] data, ref int offset)
		{
			Conidx = data[offset++];
			Status = data[offset++];
		}
	}

	// BdAddr

	public class BdAddr : IEncodable
	{
		public static readonly int ArrayLength = 6;
		public static int Alignment { get { return (1); } }

		private byte[] arrayInst;

		public byte[] ArrayInst { get { return arrayInst; } private set { arrayInst = value; } }

		public BdAddr(byte[] data)
		{
			this.ArrayInst = data;
		}

		public BdAddr(byte[] data, ref int offset)
		{
			// With an alignment of 1, this leaves offset unchanged.
			offset = (offset + 1 - 1) / 1;
			// If fewer than 6 bytes remain, this throws ArgumentOutOfRangeException instead of
			// reading past the end.
			if ((data.Length - offset) < ArrayLength) { throw new ArgumentOutOfRangeException(); }
			ArrayInst = new byte[ArrayLength];
			Array.Copy(data, offset, ArrayInst, 0, ArrayLength);
			offset = offset + ArrayLength;
		}

		public DataBlock Encode()
		{
			DataBlock v1 = new DataBlock();
			// An address longer than 6 bytes is rejected. A shorter one is padded with trailing
			// zeros up to 6 bytes.
			if (ArrayInst.Length > ArrayLength) { throw new ArgumentOutOfRangeException(); }
			v1.Add(ArrayInst);
			for (int i = ArrayInst.Length; i < ArrayLength; i++)
			{
				v1.Add((byte)0);
			}
			return v1;
		}
	}

	// BlpcBpMeasInd

	public class BlpcBpMeasInd
	{
		private ushort flagIntermCp;
		private ByteArray measVal;

		/// <summary>
		/// Flags field of Characteristic value (BP_FLAGS_PR_SIZE, measurement field supported)
		/// (see BlpPressFlag)
		/// </summary>
		public ushort FlagIntermCp { get { return flagIntermCp; } private set { flagIntermCp = value; } }

		/// <summary>
		/// BlpPressureData array
		/// </summary>
		public ByteArray MeasVal { get { return measVal; } private set { measVal = value; } }

		public BlpcBpMeasInd(byte[] data, ref int offset)
		{
			// The flags ushort is read at an even offset, and the rounding moves an odd offset up
			// by one.
			offset = (offset + 1) / 2 * 2;
			FlagIntermCp = BitConverter.ToUInt16(data, offset);
			offset = offset + 2;
			// The measurement array starts at the next multiple of ByteArray.Alignment after the
			// flags.
			offset = (offset + ByteArray.Alignment - 1) / ByteArray.Alignment * ByteArray.Alignment;
			MeasVal = new ByteArray(data, ref offset);
		}
	}
}
