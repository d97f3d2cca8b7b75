/*
 * Battery service message classes that encode requests into DataBlocks and decode responses and
 * indications from a byte array at a ref offset. Encoding pads with zero bytes to each field's
 * alignment, and decoding rounds the offset up by the same rule, so a field lands at the same
 * position either way. Nested types such as BasContentArray, BasContent and BascData carry their
 * own Alignment so that enclosing messages can pad before them. BasContent also pads its own end
 * so that elements placed back to back stay aligned. BascData is a union holding a level byte, a
 * configuration ushort or a presentation format.
 */
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Of = Talralor.BleLibrary.BriraVo.Driver.Ceva;
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	// BascBattLevelInd

	public class BascBattLevelInd
	{
		private byte battLevel;
		private byte basNb;

		/// <summary>
		///     Current Battery Level
		/// </summary>
		public byte BattLevel { get { return battLevel; } private set { battLevel = value; } }

		/// <summary>
		///      Battery Service index
		/// </summary>
		public byte BasNb { get { return basNb; } private set { basNb = value; } }

		/// <summary>
		/// Reads the level and then the index, one byte each, advancing offset by 2.
		/// </summary>
		public BascBattLevelInd(byte[] data, ref int offset)
		{
			BattLevel = data[offset++];
			BasNb = data[offset++];
		}
	}

	// BascBattLevelNtfCfgReq

	public class BascBattLevelNtfCfgReq : IEncodable
	{
		private ushort ntfCfg;
		private byte basNb;

		/// <summary>
		/// PRF_CLI_START_NTF, PRF_CLI_START_IND
		/// </summary>
		public ushort NtfCfg { get { return ntfCfg; } private set { ntfCfg = value; } }

		public byte BasNb { get { return basNb; } private set { basNb = value; } }

		public BascBattLevelNtfCfgReq(ushort ntfCfg, byte basNb)
		{
			this.NtfCfg = ntfCfg;
			this.BasNb = basNb;
		}

		public DataBlock Encode()
		{
			DataBlock v1 = new DataBlock();
			// The ushort goes first at offset 0, so no padding is needed; the byte index follows
			// with no padding since byte alignment is 1.
			while (v1.Count % (2) != 0) { v1.Add((byte)0); }
			v1.Add(NtfCfg);
			while (v1.Count % (1) != 0) { v1.Add((byte)0); }
			v1.Add(BasNb);
			return v1;
		}
	}

	// BascBattLevelNtfCfgRsp

	public class BascBattLevelNtfCfgRsp
	{
		private byte status;
		private byte basNb;

		/// <summary>
		///      Response status code
		/// </summary>
		public byte Status { get { return status; } private set { status = value; } }

		/// <summary>
		///      Battery Service index
		/// </summary>
		public byte BasNb { get { return basNb; } private set { basNb = value; } }

		public BascBattLevelNtfCfgRsp(byte[] data, ref int offset)
		{
			Status = data[offset++];
			BasNb = data[offset++];
		}
	}

	// BascData

	public class BascData : IEncodable
	{
		/// <summary>
		/// Alignment is 2; BascReadInfoRsp rounds its offset up to it before decoding this union.
		/// </summary>
		public static int Alignment { get { return (2); } }

		private DataKind kind;
		private byte battLevel;
		private ushort ntfCfg;
		private PrfCharPresFmt charPresFormat;

		public byte BattLevel { get { return battLevel; } private set { battLevel = value; } }
		public ushort NtfCfg { get { return ntfCfg; } private set { ntfCfg = value; } }
		public PrfCharPresFmt CharPresFormat { get { return charPresFormat; } private set { charPresFormat = value; } }
		public BascData(byte battLevel)
		{
			kind = DataKind.BattLevel;
			this.BattLevel = battLevel;
			this.NtfCfg = 0;
			this.CharPresFormat = null;
		}

		public BascData(ushort ntfCfg)
		{
			kind = DataKind.NtfCfg;
			this.NtfCfg = ntfCfg;
			this.BattLevel = 0;
			this.CharPresFormat = null;
		}

		public BascData(PrfCharPresFmt charPresFormat)
		{
			kind = DataKind.CharPresFormat;
			this.CharPresFormat = charPresFormat;
			this.BattLevel = 0;
			this.NtfCfg = 0;
		}

		/// <summary>
		/// Tries every alternative from the same start without moving the caller's offset. The
		/// level is the byte at offset, the configuration is read at offset rounded up to even, and
		/// the format is decoded from a copy of offset. An alternative that throws keeps its
		/// default, 0 or null, and kind stays BattLevel, the first enum member.
		/// </summary>
		public BascData(byte[] data, ref int offset)
		{
			try
			{
				int d1 = offset;
				BattLevel = data[d1];
			}
			catch { }
			try
			{
				int d1 = (offset + 1) / 2 * 2;
				NtfCfg = BitConverter.ToUInt16(data, d1);
			}
			catch { }
			try
			{
				int d1 = offset;
				CharPresFormat = new PrfCharPresFmt(data, ref d1);
			}
			catch { }
		}

		public DataBlock Encode()
		{
			DataBlock v1 = new DataBlock();
			DataBlock v2 = new DataBlock();
			// Only the alternative chosen by kind is written, so CharPresFormat may be null for
			// the other two kinds.
			switch (kind)
			{
			case DataKind.BattLevel:
				v2.Add(BattLevel);
				break;
			case DataKind.NtfCfg:
				v2.Add(NtfCfg);
				break;
			case DataKind.CharPresFormat:
				v2 = CharPresFormat.Encode();
				break;
			}
			v1.Add(v2);
			for (int i = v2.Count; i < 0; i++) { v1.Add((byte)0); }
			return v1;
		}

		private enum DataKind
		{
			BattLevel,
			NtfCfg,
			CharPresFormat
		}
	}

	// BascEnableReq

	public class BascEnableReq : IEncodable
	{
		private byte conType;
		private byte basNb;
		private BasContentArray bas;

		/// <summary>
		///      PRF_CON_DISCOVERY or PRF_CON_NORMAL.
		/// </summary>
		public byte ConType { get { return conType; } private set { conType = value; } }

		/// <summary>
		///      Number of Battery Service to add.
		/// </summary>
		public byte BasNb { get { return basNb; } private set { basNb = value; } }

		/// <summary>
		///      If discovery many services, otherwise 1.
		/// </summary>
		public BasContentArray Bas { get { return bas; } private set { bas = value; } }

		public BascEnableReq(byte conType, byte basNb, BasContentArray bas)
		{
			this.ConType = conType;
			this.BasNb = basNb;
			this.Bas = bas;
		}

		public DataBlock Encode()
		{
			DataBlock v1 = new DataBlock();
			while (v1.Count % (1) != 0) { v1.Add((byte)0); }
			v1.Add(ConType);
			while (v1.Count % (1) != 0) { v1.Add((byte)0); }
			v1.Add(BasNb);
			// Pads after the two single bytes until the length is a multiple of the array
			// alignment, which equals BasContent's.
			while (v1.Count % (BasContentArray.Alignment) != 0) { v1.Add((byte)0); }
			v1.Add(Bas.Encode());
			return v1;
		}
	}

	// BascEnableRsp

	public class BascEnableRsp
	{
		private byte status;
		private byte basNb;
		private BasContentArray bas;

		/// <summary>
		///      Response status code
		/// </summary>
		public byte Status { get { return status; } private set { status = value; } }

		/// <summary>
		///      Number of services to add.
		/// </summary>
		public byte BasNb { get { return basNb; } private set { basNb = value; } }

		/// <summary>
		///      Services to add
		/// </summary>
		public BasContentArray Bas { get { return bas; } private set { bas = value; } }

		public BascEnableRsp(byte[] data, ref int offset)
		{
			Status = data[offset++];
			BasNb = data[offset++];
			// Rounds up to the array alignment A. With offset 2 after the two bytes, it stays 2
			// when A is 1 or 2 and becomes (2 + 3) / 4 * 4 = 4 when A is 4.
			offset = (offset + BasContentArray.Alignment - 1) / BasContentArray.Alignment * BasContentArray.Alignment;
			Bas = new BasContentArray(data, ref offset);
		}
	}

	// BasContent

	public class BasContent : IEncodable
	{
		/// <summary>
		/// The largest of 1 and the alignments of PrfSvc and Descs2Array, since the byte field
		/// needs only 1. It governs the trailing padding in Encode and the rounding before each
		/// array element.
		/// </summary>
		public static int Alignment { get { return (Math.Max(Math.Max(Math.Max(1, PrfSvc.Alignment), 1), Descs2Array.Alignment)); } }

		private PrfSvc svc;
		private byte chars;
		private Descs2Array descs;

		public PrfSvc Svc { get { return svc; } private set { svc = value; } }
		public byte Chars { get { return chars; } private set { chars = value; } }
		public Descs2Array Descs { get { return descs; } private set { descs = value; } }
		public BasContent(PrfSvc svc, byte chars, Descs2Array descs)
		{
			this.Svc = svc;
			this.Chars = chars;
			this.Descs = descs;
		}

		public BasContent(byte[] data, ref int offset)
		{
			// Realigns for each nested field in order: PrfSvc, then the chars byte with no
			// rounding, then Descs2Array, each decoder advancing the shared offset.
			offset = (offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment * PrfSvc.Alignment;
			Svc = new PrfSvc(data, ref offset);
			Chars = data[offset++];
			offset = (offset + Descs2Array.Alignment - 1) / Descs2Array.Alignment * Descs2Array.Alignment;
			Descs = new Descs2Array(data, ref offset);
		}

		public DataBlock Encode()
		{
			DataBlock v1 = new DataBlock();
			while (v1.Count % (PrfSvc.Alignment) != 0) { v1.Add((byte)0); }
			v1.Add(Svc.Encode());
			while (v1.Count % (1) != 0) { v1.Add((byte)0); }
			v1.Add(Chars);
			while (v1.Count % (Descs2Array.Alignment) != 0) { v1.Add((byte)0); }
			v1.Add(Descs.Encode());
			// Pads the end to the struct alignment so that the next BasContent in an array starts
			// on an aligned offset, matching the rounding done in BasContentArray's decoder.
			while (v1.Count % (Alignment) != 0) { v1.Add((byte)0); }
			return v1;
		}
	}

	public class BasContentArray : IEncodable
	{
		/// <summary>
		/// Fixed element count: decoding always reads exactly two elements and Encode always writes
		/// ArrayInst[0] and ArrayInst[1]. An array built from fewer than two elements throws
		/// IndexOutOfRangeException, and extra elements are not written.
		/// </summary>
		public static readonly int ArrayLength = 2;
		public static int Alignment { get { return (BasContent.Alignment); } }

		private BasContent[] arrayInst;

		public BasContent[] ArrayInst { get { return arrayInst; } private set { arrayInst = value; } }

		public BasContentArray(BasContent[] data)
		{
			this.ArrayInst = data;
		}

		public BasContentArray(byte[] data, ref int offset)
		{
			ArrayInst = new BasContent[ArrayLength];
			for (int i = 0; i < ArrayLength; i++)
			{
				// Each element is rounded up to BasContent's alignment before decoding; since
				// Encode pads each element's end to the same value, both sides agree on where
				// elements start.
				offset = (offset + BasContent.Alignment - 1) / BasContent.Alignment * BasContent.Alignment;
				ArrayInst[i] = new BasContent(data, ref offset);
			}
		}

		public DataBlock Encode()
		{
			DataBlock v1 = new DataBlock();
			for (int v2 = 0; v2 < ArrayLength; v2++)
			{
				v1.Add(ArrayInst[v2].Encode());
			}
			return v1;
		}
	}

	// BascReadInfoReq

	public class BascReadInfoReq : IEncodable
	{
		private byte info;
		private byte basNb;

		/// <summary>
		///      PRF_BAS_RD_CHAR (only value is allowed)
		/// </summary>
		public byte Info { get { return info; } private set { info = value; } }

		/// <summary>
		///      Battery Service index
		/// </summary>
		public byte BasNb { get { return basNb; } private set { basNb = value; } }

		public BascReadInfoReq(byte info, byte basNb)
		{
			this.Info = info;
			this.BasNb = basNb;
		}

		public DataBlock Encode()
		{
			DataBlock v1 = new DataBlock();
			while (v1.Count % (1) != 0) { v1.Add((byte)0); }
			v1.Add(Info);
			while (v1.Count % (1) != 0) { v1.Add((byte)0); }
			v1.Add(BasNb);
			return v1;
		}
	}

	// BascReadInfoRsp

	public class BascReadInfoRsp
	{
		private byte status;
		private byte info;
		private byte basNb;
		private BascData data;

		/// <summary>
		///      Response status code
		/// </summary>
		public byte Status { get { return status; } private set { status = value; } }

		/// <summary>
		///      PRF_BAS_RD_CHAR (only value  response)
		/// </summary>
		public byte Info { get { return info; } private set { info = value; } }

		/// <summary>
		///      Battery Service index
		/// </summary>
		public byte BasNb { get { return basNb; } private set { basNb = value; } }

		public BascData Data { get { return data; } private set { data = value; } }
		public BascReadInfoRsp(byte[] data, ref int offset)
		{
			Status = data[offset++];
			Info = data[offset++];
			BasNb = data[offset++];
			// After the three single bytes offset has moved by 3; from 0 it becomes (3 + 1) / 2 *
			// 2 = 4, so one padding byte is skipped before the union.
			offset = (offset + BascData.Alignment - 1) / BascData.Alignment * BascData.Alignment;
			// BascData does not move offset, so after this call offset still points at the start
			// of the union.
			Data = new BascData(data, ref offset);
		}
	}
}
