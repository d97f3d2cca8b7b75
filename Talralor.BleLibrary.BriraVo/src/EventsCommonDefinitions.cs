/*
 * Each class here is the fixed binary layout of one profile structure, request, response or event
 * exchanged with the BLE driver. Each field sits at a multiple of its own size, so 16-bit fields
 * are preceded by zero padding to an even position. Outgoing types implement IEncodable and build
 * a DataBlock field by field in Encode. Incoming types have a constructor taking a byte array and
 * a ref offset. That constructor rounds the offset up before each aligned field, reads the field
 * and moves the offset forward, so a parent structure can pass the same offset on to its nested
 * members in order.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	#region libprf
	#region prf
	#region PrfCharInf

	/// <summary>
	/// Characteristic record of two 16-bit handles followed by two bytes, encoded with no padding
	/// between fields, so it always occupies 6 bytes.
	/// </summary>
	public class PrfCharInf : IEncodable
	{
		private ushort _charHdl;
		private ushort _valHdl;
		private byte _prop;
		private byte _charEhdlOff;

		/// <summary>
		/// Alignment is the size of the widest field, here 2. Encode pads the total length to it,
		/// and parents round their offset to it before this record.
		/// </summary>
		public static int Alignment { get { return Math.Max(Math.Max(Math.Max(Math.Max(1, 2), 2), 1), 1); } }

		public ushort CharHdl { get { return _charHdl; } private set { _charHdl = value; } }
		public ushort ValHdl { get { return _valHdl; } private set { _valHdl = value; } }
		public byte Prop { get { return _prop; } private set { _prop = value; } }
		public byte CharEhdlOff { get { return _charEhdlOff; } private set { _charEhdlOff = value; } }

		public PrfCharInf(ushort charHdl, ushort valHdl, byte prop, byte charEhdlOff)
		{
			CharHdl = charHdl;
			ValHdl = valHdl;
			Prop = prop;
			CharEhdlOff = charEhdlOff;
		}

		/// <summary>
		/// Reads the fields in declaration order starting at offset and leaves offset just past the
		/// last byte read. The caller's next read continues from there.
		/// </summary>
		public PrfCharInf(Byte[] data, ref int offset)
		{
			// Rounds the offset up to an even value before each 16-bit field: an offset of 5
			// becomes 6, and 6 stays 6.
			offset = ((offset + 1) / 2) * 2;
			CharHdl = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;

			offset = ((offset + 1) / 2) * 2;
			ValHdl = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;

			// Byte fields need no alignment, so they are read back to back right after the
			// handles.
			Prop = Utility.ReadUInt8(data, offset++);
			CharEhdlOff = Utility.ReadUInt8(data, offset++);
		}

		/// <summary>
		/// Builds the layout from an empty block, adding zero bytes wherever the running length is
		/// not a multiple of the next field's size. The result matches what the byte-array
		/// constructor expects to read.
		/// </summary>
		public DataBlock Encode()
		{
			DataBlock db = new DataBlock();

			while (db.Count % 2 != 0)
			{ // Align to 2.
				db.Add((byte)0);
			}
			db.Add(CharHdl);

			while (db.Count % 2 != 0)
			{ // Align to 2.
				db.Add((byte)0);
			}
			db.Add(ValHdl);

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(Prop);

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(CharEhdlOff);

			// Pads the total length to Alignment. The fields add up to 2+2+1+1 = 6 bytes, already
			// even, so nothing is added here.
			while (db.Count % PrfCharInf.Alignment != 0)
			{
				db.Add((byte)0);
			}
			return db;
		}
	}
	#endregion

	#region PrfCharPresFmt

	/// <summary>
	/// Presentation-format record of two 16-bit values and three single bytes, laid out in that
	/// order.
	/// </summary>
	public class PrfCharPresFmt : IEncodable
	{
		private ushort _unit;
		private ushort _description;
		private byte _format;
		private byte _exponent;
		private byte _namespace;

		public static int Alignment { get { return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 2), 2), 1), 1), 1); } }

		public ushort Unit { get { return _unit; } private set { _unit = value; } }
		public ushort Description { get { return _description; } private set { _description = value; } }
		public byte Format { get { return _format; } private set { _format = value; } }
		public byte Exponent { get { return _exponent; } private set { _exponent = value; } }
		public byte NamespaceField { get { return _namespace; } private set { _namespace = value; } }

		public PrfCharPresFmt(ushort unit, ushort description, byte format, byte exponent, byte namespaceField)
		{
			Unit = unit;
			Description = description;
			Format = format;
			Exponent = exponent;
			NamespaceField = namespaceField;
		}

		/// <summary>
		/// Same reading scheme as the other decoders: round to even before each 16-bit field, then
		/// read the three bytes consecutively. The offset ends after the 7th byte without skipping
		/// any trailing padding.
		/// </summary>
		public PrfCharPresFmt(Byte[] data, ref int offset)
		{
			offset = ((offset + 1) / 2) * 2;
			Unit = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;

			offset = ((offset + 1) / 2) * 2;
			Description = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;

			// The three byte fields start at an even position, because the two 16-bit fields
			// before them take 4 bytes.
			Format = Utility.ReadUInt8(data, offset++);
			Exponent = Utility.ReadUInt8(data, offset++);
			NamespaceField = Utility.ReadUInt8(data, offset++);
		}

		public DataBlock Encode()
		{
			DataBlock db = new DataBlock();

			while (db.Count % 2 != 0)
			{ // Align to 2.
				db.Add((byte)0);
			}
			db.Add(Unit);

			while (db.Count % 2 != 0)
			{ // Align to 2.
				db.Add((byte)0);
			}
			db.Add(Description);

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(Format);

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(Exponent);

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(NamespaceField);

			// The fields sum to 7 bytes, so with Alignment 2 one zero byte is appended, giving an
			// 8-byte block.
			while (db.Count % PrfCharPresFmt.Alignment != 0)
			{
				db.Add((byte)0);
			}
			return db;
		}
	}
	#endregion

	#region PrfDateTime

	/// <summary>
	/// Date and time record: a 16-bit year, then month, day, hour, minute and second as single
	/// bytes.
	/// </summary>
	public class PrfDateTime : IEncodable
	{
		private ushort _year;
		private byte _month;
		private byte _day;
		private byte _hour;
		private byte _min;
		private byte _sec;

		/// <summary>
		/// Year is the only 2-byte field, so the alignment is 2.
		/// </summary>
		public static int Alignment { get { return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 2), 1), 1), 1), 1), 1); } }

		public ushort Year { get { return _year; } private set { _year = value; } }
		public byte Month { get { return _month; } private set { _month = value; } }
		public byte Day { get { return _day; } private set { _day = value; } }
		public byte Hour { get { return _hour; } private set { _hour = value; } }
		public byte Min { get { return _min; } private set { _min = value; }}
		public byte Sec { get { return _sec; } private set { _sec = value; } }

		public PrfDateTime(ushort year, byte month, byte day, byte hour, byte min, byte sec)
		{
			Year = year;
			Month = month;
			Day = day;
			Hour = hour;
			Min = min;
			Sec = sec;
		}

		public PrfDateTime(Byte[] data, ref int offset)
		{
			// Only the year needs an even offset. The five single-byte fields follow it without
			// gaps.
			offset = ((offset + 1) / 2) * 2;
			Year = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;

			Month = Utility.ReadUInt8(data, offset++);
			Day = Utility.ReadUInt8(data, offset++);
			Hour = Utility.ReadUInt8(data, offset++);
			Min = Utility.ReadUInt8(data, offset++);
			Sec = Utility.ReadUInt8(data, offset++);
		}

		public DataBlock Encode()
		{
			DataBlock db = new DataBlock();

			while (db.Count % 2 != 0)
			{ // Align to 2.
				db.Add((byte)0);
			}
			db.Add(Year);

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(Month);

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(Day);

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(Hour);

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(Min);

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(Sec);

			// 2 bytes of year plus 5 single bytes make 7, so one zero byte is appended to reach 8.
			while (db.Count % PrfDateTime.Alignment != 0)
			{
				db.Add((byte)0);
			}

			return db;
		}
	}
	#endregion

	#region PrfSvc

	/// <summary>
	/// Service handle range given by a start handle and an end handle, both 16-bit, for 4 bytes in
	/// total.
	/// </summary>
	public class PrfSvc : IEncodable
	{
		private ushort _shdl;
		private ushort _ehdl;

		public static int Alignment { get { return Math.Max(Math.Max(1, 2), 2); } }

		public ushort Shdl { get { return _shdl; } private set { _shdl = value; } }
		public ushort Ehdl { get { return _ehdl; } private set { _ehdl = value; } }

		public PrfSvc(ushort shdl, ushort ehdl)
		{
			Shdl = shdl;
			Ehdl = ehdl;
		}

		/// <summary>
		/// Each handle is read at an even offset, so a record starting at an odd offset skips one
		/// byte first.
		/// </summary>
		public PrfSvc(Byte[] data, ref int offset)
		{
			offset = ((offset + 1) / 2) * 2;
			Shdl = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;

			offset = ((offset + 1) / 2) * 2;
			Ehdl = Utility.ReadUInt16LittleEndian(data, offset); offset += 2;
		}

		public DataBlock Encode()
		{
			DataBlock db = new DataBlock();

			while (db.Count % 2 != 0)
			{ // Align to 2.
				db.Add((byte)0);
			}
			db.Add(Shdl);

			while (db.Count % 2 != 0)
			{ // Align to 2.
				db.Add((byte)0);
			}
			db.Add(Ehdl);

			while (db.Count % PrfSvc.Alignment != 0)
			{
				db.Add((byte)0);
			}
			return db;
		}
	}
	#endregion
	#endregion
	#endregion

	#region proxm
	#region ProxmEnableReq

	/// <summary>
	/// Enable request: a connection-type byte followed by three service contents, each encoded by
	/// SvcContent and placed at a multiple of SvcContent.Alignment.
	/// </summary>
	public class ProxmEnableReq : IEncodable
	{
		private byte _conType;
		private SvcContent _lls;
		private SvcContent _ias;
		private SvcContent _txps;

		public byte ConType { get { return _conType; } private set { _conType = value; } }
		public SvcContent Lls { get { return _lls; } private set { _lls = value; } }
		public SvcContent Ias { get { return _ias; } private set { _ias = value; } }
		public SvcContent Txps { get { return _txps; } private set { _txps = value; } }

		public ProxmEnableReq(byte conType, SvcContent lls, SvcContent ias, SvcContent txps)
		{
			ConType = conType;
			Lls = lls;
			Ias = ias;
			Txps = txps;
		}

		/// <summary>
		/// All three service contents must be non-null, because Encode is called on each one. No
		/// trailing padding is added after the last of them.
		/// </summary>
		public DataBlock Encode()
		{
			DataBlock result = new DataBlock();

			while (result.Count % 1 != 0)
			{ // Align to 1.
				result.Add((byte)0);
			}
			result.Add(ConType);

			// Zero bytes are inserted after the one-byte connection type until the length reaches
			// the alignment SvcContent requires.
			while (result.Count % SvcContent.Alignment != 0)
			{ // Align to SvcContent.Alignment.
				result.Add((byte)0);
			}
			result.Add(Lls.Encode());

			while (result.Count % SvcContent.Alignment != 0)
			{ // Align to SvcContent.Alignment.
				result.Add((byte)0);
			}
			result.Add(Ias.Encode());

			while (result.Count % SvcContent.Alignment != 0)
			{ // Align to SvcContent.Alignment.
				result.Add((byte)0);
			}
			result.Add(Txps.Encode());

			return result;
		}
	}
	#endregion

	#region ProxmEnableRsp

	/// <summary>
	/// Decoded enable response: a status byte followed by three service contents, read in the same
	/// order the request writes them.
	/// </summary>
	public class ProxmEnableRsp
	{
		private byte _status;
		private SvcContent _lls;
		private SvcContent _ias;
		private SvcContent _txps;

		public byte Status { get { return _status; } private set { _status = value; } }
		public SvcContent Lls { get { return _lls; } private set { _lls = value; } }
		public SvcContent Ias { get { return _ias; } private set { _ias = value; } }
		public SvcContent Txps { get { return _txps; } private set { _txps = value; } }

		public ProxmEnableRsp(Byte[] data, ref int offset)
		{
			Status = Utility.ReadUInt8(data, offset++);

			// Generic round-up to a multiple of SvcContent.Alignment, for example with an
			// alignment of 4 an offset of 1 becomes (1+3)/4*4 = 4. Each SvcContent constructor
			// then advances the offset for the next one.
			offset = ((offset + SvcContent.Alignment - 1) / SvcContent.Alignment) * SvcContent.Alignment;
			Lls = new SvcContent(data, ref offset);

			offset = ((offset + SvcContent.Alignment - 1) / SvcContent.Alignment) * SvcContent.Alignment;
			Ias = new SvcContent(data, ref offset);

			offset = ((offset + SvcContent.Alignment - 1) / SvcContent.Alignment) * SvcContent.Alignment;
			Txps = new SvcContent(data, ref offset);
		}
	}
	#endregion
	#endregion

	#region paspc
	#region PaspcValueTag

	/// <summary>
	/// Value holding either a single byte or a 16-bit value. Which one Encode writes depends on the
	/// constructor used.
	/// </summary>
	public class PaspcValueTag : IEncodable
	{
		private enum TagType
		{
			AlertStatus,
			RingerSetting
		}
		private TagType _type;
		private byte _alertStatusOrRingerSetting;
		private ushort _alertStatusNtfCfgOrRingerSettingNtfCfg;

		/// <summary>
		/// Fixed at 2 so parents place the tag at an even offset, where either the byte or the
		/// 16-bit form can start.
		/// </summary>
		public static int Alignment { get { return 2; } }

		public byte AlertStatusOrRingerSetting { get { return _alertStatusOrRingerSetting; } private set { _alertStatusOrRingerSetting = value; } }
		public ushort AlertStatusNtfCfgOrRingerSettingNtfCfg { get { return _alertStatusNtfCfgOrRingerSettingNtfCfg; } private set { _alertStatusNtfCfgOrRingerSettingNtfCfg = value; } }

		/// <summary>
		/// Picked for byte arguments. A constant such as 5 also binds here rather than to the
		/// ushort overload, because byte is the better conversion.
		/// </summary>
		public PaspcValueTag(byte alertStatusOrRingerSetting)
		{
			_type = TagType.AlertStatus;
			AlertStatusOrRingerSetting = alertStatusOrRingerSetting;
			AlertStatusNtfCfgOrRingerSettingNtfCfg = 0;
		}

		/// <summary>
		/// Picked for ushort arguments. Encode then writes the 16-bit value and the byte property
		/// stays 0.
		/// </summary>
		public PaspcValueTag(ushort alertStatusNtfCfgOrRingerSettingNtfCfg)
		{
			_type = TagType.RingerSetting;
			AlertStatusNtfCfgOrRingerSettingNtfCfg = alertStatusNtfCfgOrRingerSettingNtfCfg;
			AlertStatusOrRingerSetting = 0;
		}

		/// <summary>
		/// Fills both properties from the same position instead of choosing one. An exception from
		/// either read is swallowed, so a short buffer leaves that property at 0.
		/// </summary>
		public PaspcValueTag(Byte[] data, ref int offset)
		{
			try
			{
				AlertStatusOrRingerSetting = Utility.ReadUInt8(data, offset);
			}
			catch (Exception)
			{

			}
			try
			{
				// When the offset is already even, as PaspcValueInd arranges, the 16-bit read
				// starts at the same byte as the single-byte read.
				int alignedOffset = (offset + 1) / 2 * 2;
				AlertStatusNtfCfgOrRingerSettingNtfCfg = Utility.ReadUInt16LittleEndian(data, alignedOffset);
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Writes only the field selected by the constructor, producing 1 byte for the byte form
		/// and 2 for the 16-bit form.
		/// </summary>
		public DataBlock Encode()
		{
			var result = new DataBlock();

			var value = new DataBlock();

			switch (_type)
			{
				case TagType.AlertStatus:
					value.Add(AlertStatusOrRingerSetting);
					break;
				case TagType.RingerSetting:
					value.Add(AlertStatusNtfCfgOrRingerSettingNtfCfg);
					break;
			}

			result.Add(value);
			for (int i = value.Count; i < 0; i++)
				result.Add((byte)0);

			return result;
		}
	}
	#endregion

	#region PaspcWriteValueTag

	/// <summary>
	/// Write-side counterpart of the value tag: either a one-byte ringer control point or a 16-bit
	/// configuration value, chosen by the constructor overload.
	/// </summary>
	public class PaspcWriteValueTag : IEncodable
	{
		private enum TagType
		{
			RingerControlPoint,
			AlertStatusNtfCfgOrRingerSettingNtfCfg
		}
		private TagType _type;
		private byte _ringerCtnlPt;
		private ushort _alertStatusNtfCfgOrRingerSettingNtfCfg;

		public static int Alignment { get { return 2; } }

		public byte RingerCtnlPt { get { return _ringerCtnlPt; } private set { _ringerCtnlPt = value; } }
		public ushort AlertStatusNtfCfgOrRingerSettingNtfCfg { get { return _alertStatusNtfCfgOrRingerSettingNtfCfg; } private set { _alertStatusNtfCfgOrRingerSettingNtfCfg = value; } }

		public PaspcWriteValueTag(byte ringerCtnlPt)
		{
			_type = TagType.RingerControlPoint;
			RingerCtnlPt = ringerCtnlPt;
			AlertStatusNtfCfgOrRingerSettingNtfCfg = 0;
		}

		public PaspcWriteValueTag(ushort alertStatusNtfCfgOrRingerSettingNtfCfg)
		{
			_type = TagType.AlertStatusNtfCfgOrRingerSettingNtfCfg;
			AlertStatusNtfCfgOrRingerSettingNtfCfg = alertStatusNtfCfgOrRingerSettingNtfCfg;
			RingerCtnlPt = 0;
		}

		/// <summary>
		/// Reads the byte at offset and the 16-bit value at offset rounded up to even, ignoring
		/// failures of either read.
		/// </summary>
		public PaspcWriteValueTag(Byte[] data, ref int offset)
		{
			try
			{
				RingerCtnlPt = Utility.ReadUInt8(data, offset);
			}
			catch (Exception)
			{
				
			}
			try
			{
				int alignedOffset = (offset + 1) / 2 * 2;
				AlertStatusNtfCfgOrRingerSettingNtfCfg = Utility.ReadUInt16LittleEndian(data, alignedOffset);
			}
			catch (Exception)
			{
				
			}
		}

		public DataBlock Encode()
		{
			var result = new DataBlock();

			var value = new DataBlock();

			switch (_type)
			{
				case TagType.RingerControlPoint:
					value.Add(RingerCtnlPt);
					break;
				case TagType.AlertStatusNtfCfgOrRingerSettingNtfCfg:
					value.Add(AlertStatusNtfCfgOrRingerSettingNtfCfg);
					break;
			}

			result.Add(value);
			for (int i = value.Count; i < 0; i++)
				result.Add((byte)0);

			return result;

		}
	}
	#endregion

	#region PaspcWriteCmd

	/// <summary>
	/// Write command made of a code byte and a tag that starts at an even position.
	/// </summary>
	public class PaspcWriteCmd : IEncodable
	{
		private byte _writeCode;
		private PaspcWriteValueTag _value;

		public byte WriteCode { get { return _writeCode; } private set { _writeCode = value; } }
		public PaspcWriteValueTag Value { get { return _value; } private set { _value = value; } }

		public PaspcWriteCmd(byte writeCode, PaspcWriteValueTag value)
		{
			WriteCode = writeCode;
			Value = value;
		}

		public DataBlock Encode()
		{
			var result = new DataBlock();

			while (result.Count % 1 != 0)
			{ // Align to 1.
				result.Add((byte)0);
			}
			result.Add(WriteCode);

			// After the one-byte code the length is 1, so exactly one zero byte is added before
			// the tag.
			while (result.Count % PaspcWriteValueTag.Alignment != 0)
			{ // Align to PaspcWriteValueTag.Alignment.
				result.Add((byte)0);
			}
			// Uses the field directly, so a command built with a null tag fails here. The whole
			// command comes out as 3 bytes for a byte tag or 4 bytes for a 16-bit tag.
			result.Add(_value.Encode());

			return result;
		}
	}
	#endregion

	#region PaspcValueInd

	/// <summary>
	/// Decoded value indication: an attribute code byte, then a value tag at the next even offset.
	/// </summary>
	public class PaspcValueInd
	{
		private byte _attCode;
		private PaspcValueTag _value;

		public byte AttCode { get { return _attCode; } private set { _attCode = value; } }
		public PaspcValueTag Value { get { return _value; } private set { _value = value; } }

		public PaspcValueInd(Byte[] data, ref int offset)
		{
			AttCode = Utility.ReadUInt8(data, offset++);

			// After the code is read at offset 0 the offset is 1, and this rounds it to 2, where
			// the tag is read.
			offset = ((offset + PaspcValueTag.Alignment - 1) / PaspcValueTag.Alignment) * PaspcValueTag.Alignment;
			Value = new PaspcValueTag(data, ref offset);
		}
	}
	#endregion
	#endregion

	#region pasps
	#region PaspsUpdateCharValCmd

	/// <summary>
	/// Two consecutive bytes, operation then value, with no padding.
	/// </summary>
	public class PaspsUpdateCharValCmd : IEncodable
	{
		private byte _operation;
		private byte _value;

		public byte Operation { get { return _operation; } private set { _operation = value; } }
		public byte Value { get { return _value; } private set { _value = value; } }

		public PaspsUpdateCharValCmd(byte operation, byte value)
		{
			Operation = operation;
			Value = value;
		}

		public DataBlock Encode()
		{
			DataBlock db = new DataBlock();

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(Operation);

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(Value);

			return db;
		}
	}
	#endregion

	#region PaspsDbCfg

	/// <summary>
	/// Two consecutive bytes, alert status then ringer setting.
	/// </summary>
	public class PaspsDbCfg : IEncodable
	{
		private byte _alertStatus;
		private byte _ringerSetting;

		public byte AlertStatus { get { return _alertStatus; } private set { _alertStatus = value; } }
		public byte RingerSetting { get { return _ringerSetting; } private set { _ringerSetting = value; } }

		public PaspsDbCfg(byte alertStatus, byte ringerSetting)
		{
			AlertStatus = alertStatus;
			RingerSetting = ringerSetting;
		}

		public DataBlock Encode()
		{
			DataBlock db = new DataBlock();

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(AlertStatus);

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(RingerSetting);

			return db;
		}
	}
	#endregion

	#region PaspsEnableReq

	/// <summary>
	/// Two 16-bit configuration values. The first starts at 0 and the second at 2, so the block is
	/// 4 bytes.
	/// </summary>
	public class PaspsEnableReq : IEncodable
	{
		private ushort _alertStatusNtfCfg;
		private ushort _ringerSettingNtfCfg;

		public ushort AlertStatusNtfCfg { get { return _alertStatusNtfCfg; } private set { _alertStatusNtfCfg = value; } }
		public ushort RingerSettingNtfCfg { get { return _ringerSettingNtfCfg; } private set { _ringerSettingNtfCfg = value; } }

		public PaspsEnableReq(ushort alertStatusNtfCfg, ushort ringerSettingNtfCfg)
		{
			AlertStatusNtfCfg = alertStatusNtfCfg;
			RingerSettingNtfCfg = ringerSettingNtfCfg;
		}

		public DataBlock Encode()
		{
			DataBlock db = new DataBlock();

			while (db.Count % 2 != 0)
			{ // Align to 2.
				db.Add((byte)0);
			}
			db.Add(AlertStatusNtfCfg);

			while (db.Count % 2 != 0)
			{ // Align to 2.
				db.Add((byte)0);
			}
			db.Add(RingerSettingNtfCfg);

			return db;
		}
	}
	#endregion

	#region PaspsEnableRsp

	/// <summary>
	/// Decoded response carrying only a status byte. The offset advances by one.
	/// </summary>
	public class PaspsEnableRsp
	{
		private byte _status;

		public byte Status { get { return _status; } private set { _status = value; } }

		public PaspsEnableRsp(Byte[] data, ref int offset)
		{
			Status = Utility.ReadUInt8(data, offset++);
		}
	}
	#endregion

	#region PaspsWrittenValueTag

	/// <summary>
	/// Written-value tag with the same two forms as the write tag: a byte control point or a 16-bit
	/// configuration value.
	/// </summary>
	public class PaspsWrittenValueTag : IEncodable
	{
		private enum TagType
		{
			RingerCtnlPt,
			AlertStatusNtfCfgOrRingerSettingNtfCfg
		}
		private TagType _type;
		private byte _ringerCtnlPt;
		private ushort _alertStatusNtfCfgOrRingerSettingNtfCfg;

		public static int Alignment { get { return 2; } }

		public byte RingerCtnlPt { get { return _ringerCtnlPt; } private set { _ringerCtnlPt = value; } }
		public ushort AlertStatusNtfCfgOrRingerSettingNtfCfg { get { return _alertStatusNtfCfgOrRingerSettingNtfCfg; } private set { _alertStatusNtfCfgOrRingerSettingNtfCfg = value; } }

		public PaspsWrittenValueTag(byte ringerCtnlPt)
		{
			_type = TagType.RingerCtnlPt;
			RingerCtnlPt = ringerCtnlPt;
			AlertStatusNtfCfgOrRingerSettingNtfCfg = 0;
		}

		public PaspsWrittenValueTag(ushort alertStatusNtfCfgOrRingerSettingNtfCfg)
		{
			_type = TagType.AlertStatusNtfCfgOrRingerSettingNtfCfg;
			AlertStatusNtfCfgOrRingerSettingNtfCfg = alertStatusNtfCfgOrRingerSettingNtfCfg;
			RingerCtnlPt = 0;
		}

		/// <summary>
		/// Reads both interpretations from the same position. A failed read is ignored and leaves
		/// its property at 0.
		/// </summary>
		public PaspsWrittenValueTag(Byte[] data, ref int offset)
		{
			try
			{
				RingerCtnlPt = Utility.ReadUInt8(data, offset);
			}
			catch (Exception)
			{

			}
			
			try
			{

				int alignedOffset = (offset + 1) / 2 * 2;
				AlertStatusNtfCfgOrRingerSettingNtfCfg = Utility.ReadUInt16LittleEndian(data, alignedOffset);
			}
			catch (Exception)
			{

			}
			
		}

		public DataBlock Encode()
		{
			var result = new DataBlock();

			var value = new DataBlock();

			switch (_type)
			{
				case TagType.RingerCtnlPt:
					value.Add(RingerCtnlPt);
					break;
				case TagType.AlertStatusNtfCfgOrRingerSettingNtfCfg:
					value.Add(AlertStatusNtfCfgOrRingerSettingNtfCfg);
					break;
			}

			result.Add(value);
			for (int i = value.Count; i < 0; i++)
				result.Add((byte)0);

			return result;
		}
	}
	#endregion

	#region PaspsWrittenCharValInd

	/// <summary>
	/// Decoded indication of a written value: an attribute code byte followed by the tag at an even
	/// offset.
	/// </summary>
	public class PaspsWrittenCharValInd
	{
		private byte _attCode;
		private PaspsWrittenValueTag _value;

		public byte AttCode { get { return _attCode; } private set { _attCode = value; } }
		public PaspsWrittenValueTag Value { get { return _value; } private set { _value = value; } }

		public PaspsWrittenCharValInd(Byte[] data, ref int offset)
		{
			AttCode = Utility.ReadUInt8(data, offset++);

			// Same round-up as in PaspcValueInd, so a code byte read at offset 0 places the tag at
			// 2.
			offset = ((offset + PaspsWrittenValueTag.Alignment - 1) / PaspsWrittenValueTag.Alignment) * PaspsWrittenValueTag.Alignment;
			Value = new PaspsWrittenValueTag(data, ref offset);
		}
	}
	#endregion

	#region PaspsCmpEvt

	/// <summary>
	/// Completion event with operation and status bytes written back to back, 2 bytes in total.
	/// </summary>
	public class PaspsCmpEvt : IEncodable
	{
		private byte _operation;
		private byte _status;

		public byte Operation { get { return _operation; } private set { _operation = value; } }
		public byte Status { get { return _status; } private set { _status = value; } }

		public PaspsCmpEvt(byte operation, byte status)
		{
			Operation = operation;
			Status = status;
		}

		public DataBlock Encode()
		{
			DataBlock db = new DataBlock();

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(Operation);

			while (db.Count % 1 != 0)
			{ // Align to 1.
				db.Add((byte)0);
			}
			db.Add(Status);

			return db;
		}
	}
	#endregion
	#endregion
}
