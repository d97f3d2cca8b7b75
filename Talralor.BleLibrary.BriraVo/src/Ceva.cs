/*
 * Reads and writes fixed-layout binary records using C-style alignment. Each field starts at an
 * offset rounded up to its own size, and encoded records are padded at the end to their largest
 * alignment. The record classes LanpLocSpeed, LanpNavigation and LanpPosq read their fields in
 * order from a byte array, advancing the caller's ref offset, and Encode writes them back into a
 * DataBlock with zero padding. The union classes hold the alternative chosen by their value
 * constructor, recorded in a private flag that Encode switches on. The request and response
 * wrappers put opcode bytes before a union value and align the offset before decoding it.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>
	/// Tagged value that holds one of five alternatives: a UInt32, a UInt16 or one of three
	/// records. Which one it holds is fixed by the constructor used.
	/// </summary>
	public class LancValueTag : IEncodable
	{
		/// <summary>
		/// Fixed at 4, the size of the widest scalar alternative, LnFeat.
		/// </summary>
		public static int Alignment { get { return 4; } }

		private enum LancValueTagFlag
		{
			LnFeat,
			LocSpeed,
			PosQ,
			Navigation,
			NtfCfg,
		}

		public UInt32 LnFeat { get; private set; }
		public LanpLocSpeed LocSpeed { get; private set; }
		public LanpPosq PosQ { get; private set; }
		public LanpNavigation Navigation { get; private set; }
		public UInt16 NtfCfg { get; private set; }

		/// <summary>
		/// Set by each value constructor to the alternative it was given; Encode switches on it to
		/// choose the single property it serializes.
		/// </summary>
		private LancValueTagFlag flag;

		public LancValueTag(UInt32 lnFeat)
		{
			flag = LancValueTagFlag.LnFeat;
			LnFeat = lnFeat;
			LocSpeed = null;
			PosQ = null;
			Navigation = null;
			NtfCfg = 0;
		}

		public LancValueTag(LanpLocSpeed locSpeed)
		{
			flag = LancValueTagFlag.LocSpeed;
			LocSpeed = locSpeed;
			LnFeat = 0;
			PosQ = null;
			Navigation = null;
			NtfCfg = 0;
		}

		public LancValueTag(LanpPosq posQ)
		{
			flag = LancValueTagFlag.PosQ;
			PosQ = posQ;
			LnFeat = 0;
			LocSpeed = null;
			Navigation = null;
			NtfCfg = 0;
		}

		public LancValueTag(LanpNavigation navigation)
		{
			flag = LancValueTagFlag.Navigation;
			Navigation = navigation;
			LnFeat = 0;
			LocSpeed = null;
			PosQ = null;
			NtfCfg = 0;
		}

		public LancValueTag(UInt16 ntfCfg)
		{
			flag = LancValueTagFlag.NtfCfg;
			NtfCfg = ntfCfg;
			LnFeat = 0;
			LocSpeed = null;
			PosQ = null;
			Navigation = null;
		}

		/// <summary>
		/// Tries every alternative from the same start offset, each on its own local copy tmpOff,
		/// so the caller's offset is left where it was. An alternative whose read throws, for
		/// example past the end of a short array, keeps its default of 0 or null. The other
		/// alternatives keep what they decoded, so more than one property can end up set.
		/// </summary>
		public LancValueTag(Byte[] data, ref Int32 offset)
		{
			try
			{
				// Rounds up to a multiple of 4 for the UInt32 read: offset 5 becomes 8, and 8
				// stays 8.
				var tmpOff = (offset + 3) / 4 * 4;
				LnFeat = (UInt32)Utility.ReadUInt32LittleEndian(data, tmpOff);
			}
			catch {}
			try
			{
				var tmpOff = offset;
				LocSpeed = new LanpLocSpeed(data, ref tmpOff);
			}
			catch {}
			try
			{
				var tmpOff = offset;
				PosQ = new LanpPosq(data, ref tmpOff);
			}
			catch {}
			try
			{
				var tmpOff = offset;
				Navigation = new LanpNavigation(data, ref tmpOff);
			}
			catch {}
			try
			{
				// Rounds up to an even offset for the UInt16 read: 3 becomes 4.
				var tmpOff = (offset + 1) / 2 * 2;
				NtfCfg = (UInt16)Utility.ReadUInt16LittleEndian(data, tmpOff);
			}
			catch {}
		}

		/// <summary>
		/// Writes only the alternative picked by flag. For a record alternative, the nested Encode
		/// result is used as it is, including its own tail padding.
		/// </summary>
		public DataBlock Encode()
		{
			DataBlock final = new DataBlock();
			DataBlock result = new DataBlock();
			switch (flag)
			{
				case LancValueTagFlag.LnFeat:
					result.Add(LnFeat);
					break;
				case LancValueTagFlag.LocSpeed:
					// The record given to the constructor must be non-null, or this call throws
					// NullReferenceException; the same holds for PosQ and Navigation below.
					result = LocSpeed.Encode();
					break;
				case LancValueTagFlag.PosQ:
					result = PosQ.Encode();
					break;
				case LancValueTagFlag.Navigation:
					result = Navigation.Encode();
					break;
				case LancValueTagFlag.NtfCfg:
					result.Add(NtfCfg);
					break;
			}
			final.Add(result);
			for (int i = result.Count; i < 0; i++)
				final.Add((Byte)0);
			return final;
		}
	}

	/// <summary>
	/// Request message: one opcode byte followed by a LanpLnCtnlPtReqVal that starts on that
	/// value's 4-byte boundary.
	/// </summary>
	public class LanLnCtnlPtReq : IEncodable
	{
		/// <summary>
		/// Evaluates to 4, the value's alignment, because the opcode byte needs only 1.
		/// </summary>
		public static int Alignment { get { return Math.Max(Math.Max(1, 1), LanpLnCtnlPtReqVal.Alignment); } }

		public Byte OpCode { get; private set; }
		public LanpLnCtnlPtReqVal Value { get; private set; }

		public LanLnCtnlPtReq(Byte opCode, LanpLnCtnlPtReqVal value)
		{
			OpCode = opCode; Value = value;
		}

		public LanLnCtnlPtReq(Byte[] data, ref Int32 offset)
		{
			OpCode = Utility.ReadUInt8(data, offset++);
			// Starting from offset 0, the opcode ends at 1, which rounds up to 4. The value is
			// read at offset 4, and bytes 1 to 3 are skipped as padding.
			offset = (offset + LanpLnCtnlPtReqVal.Alignment - 1) / LanpLnCtnlPtReqVal.Alignment * LanpLnCtnlPtReqVal.Alignment;
			Value = new LanpLnCtnlPtReqVal(data, ref offset);
		}

		public DataBlock Encode()
		{
			DataBlock final = new DataBlock();
			while (final.Count % 1 != 0) final.Add((Byte)0);
			final.Add(OpCode);
			while (final.Count % LanpLnCtnlPtReqVal.Alignment != 0) final.Add((Byte)0);
			final.Add(Value.Encode());
			while (final.Count % Alignment != 0) final.Add((Byte)0);
			return final;
		}
	}

	/// <summary>
	/// Response value union: either a route count or a LanpRouteName, chosen by the constructor.
	/// </summary>
	public class LanpCtnlPtRspVal : IEncodable
	{
		/// <summary>
		/// Fixed at 2, the size of the UInt16 alternative.
		/// </summary>
		public static int Alignment { get { return 2; } }
		private enum LanpCtnlPtRspValFlag
		{
			NumberOfRoutes,
			Route,
		}

		private LanpCtnlPtRspValFlag flag;
		public UInt16 NumberOfRoutes { get; private set; }
		public LanpRouteName Route { get; private set; }

		public LanpCtnlPtRspVal(UInt16 numberOfRoutes)
		{
			flag = LanpCtnlPtRspValFlag.NumberOfRoutes;
			NumberOfRoutes = numberOfRoutes;
			Route = null;
		}

		public LanpCtnlPtRspVal(LanpRouteName route)
		{
			flag = LanpCtnlPtRspValFlag.Route;
			Route = route;
			NumberOfRoutes = 0;
		}

		/// <summary>
		/// Decodes both alternatives from the same start, each on its own copy of the offset, so
		/// the caller's offset does not move. A failing read leaves its property at 0 or null.
		/// </summary>
		public LanpCtnlPtRspVal(byte[] data, ref int offset)
		{
			try
			{
				// Even-aligns the UInt16 read: offset 5 becomes 6.
				var tmpOff = (offset + 1) / 2 * 2;
				NumberOfRoutes = (ushort)Utility.ReadUInt16LittleEndian(data, tmpOff);
			}
			catch {}
			try
			{
				var tmpOff = offset;
				Route = new LanpRouteName(data, ref tmpOff);
			}
			catch {}
		}

		public DataBlock Encode()
		{
			DataBlock final = new DataBlock();
			DataBlock result = new DataBlock();
			switch (flag)
			{
				case LanpCtnlPtRspValFlag.NumberOfRoutes:
					result.Add(NumberOfRoutes);
					break;
				case LanpCtnlPtRspValFlag.Route:
					// Route must be non-null when this alternative is selected, or the call throws
					// NullReferenceException.
					result = Route.Encode();
					break;
			}
			final.Add(result);
			for (int i = result.Count; i < 0; i++)
				final.Add((Byte)0);
			return final;
		}
	}

	/// <summary>
	/// Request value union with four scalar alternatives of 4, 2, 1 and 4 bytes; the constructor
	/// overload picks which one is held.
	/// </summary>
	public class LanpLnCtnlPtReqVal : IEncodable
	{
		public static int Alignment { get { return 4; } }
		private enum LanpLnCtnlPtReqValFlag
		{
			CumulVal,
			MaskContentOrRouteNumber,
			ControlValueOrFixRate,
			Elevation,
		}

		private LanpLnCtnlPtReqValFlag flag;
		public UInt32 CumulVal { get; private set; }
		public UInt16 MaskContentOrRouteNumber { get; private set; }
		public Byte ControlValueOrFixRate { get; private set; }
		public Int32 Elevation { get; private set; }

		public LanpLnCtnlPtReqVal(UInt32 cumulVal)
		{
			flag = LanpLnCtnlPtReqValFlag.CumulVal;
			CumulVal = cumulVal;
			MaskContentOrRouteNumber = 0;
			ControlValueOrFixRate = 0;
			Elevation = 0;
		}

		public LanpLnCtnlPtReqVal(UInt16 maskContentOrRouteNumber)
		{
			flag = LanpLnCtnlPtReqValFlag.MaskContentOrRouteNumber;
			MaskContentOrRouteNumber = maskContentOrRouteNumber;
			CumulVal = 0;
			ControlValueOrFixRate = 0;
			Elevation = 0;
		}

		public LanpLnCtnlPtReqVal(Byte controlValueOrFixRate)
		{
			flag = LanpLnCtnlPtReqValFlag.ControlValueOrFixRate;
			ControlValueOrFixRate = controlValueOrFixRate;
			CumulVal = 0;
			MaskContentOrRouteNumber = 0;
			Elevation = 0;
		}

		public LanpLnCtnlPtReqVal(Int32 elevation)
		{
			flag = LanpLnCtnlPtReqValFlag.Elevation;
			Elevation = elevation;
			CumulVal = 0;
			MaskContentOrRouteNumber = 0;
			ControlValueOrFixRate = 0;
		}

		/// <summary>
		/// Same pattern as the other unions: every alternative is read from a separately aligned
		/// copy of the start offset. Any read that throws is swallowed, and the caller's offset is
		/// left unchanged.
		/// </summary>
		public LanpLnCtnlPtReqVal(byte[] data, ref int offset)
		{
			try
			{
				var tmpOff = (offset + 3) / 4 * 4;
				CumulVal = (UInt32)Utility.ReadUInt32LittleEndian(data, tmpOff);
			}
			catch {}
			try
			{
				var tmpOff = (offset + 1) / 2 * 2;
				MaskContentOrRouteNumber = (ushort)Utility.ReadUInt16LittleEndian(data, tmpOff);
			}
			catch {}
			try
			{
				// A single byte needs no alignment, so it is read at the unmodified offset.
				ControlValueOrFixRate = Utility.ReadUInt8(data, offset);
			}
			catch {}
			try
			{
				// Elevation is read from the same 4-aligned position as CumulVal, as a signed
				// value.
				var tmpOff = (offset + 3) / 4 * 4;
				Elevation = (Int32)Utility.ReadInt32LittleEndian(data, tmpOff);
			}
			catch {}
		}

		public DataBlock Encode()
		{
			DataBlock final = new DataBlock();
			DataBlock result = new DataBlock();
			switch (flag)
			{
				case LanpLnCtnlPtReqValFlag.CumulVal:
					result.Add(CumulVal);
					break;
				case LanpLnCtnlPtReqValFlag.MaskContentOrRouteNumber:
					result.Add(MaskContentOrRouteNumber);
					break;
				case LanpLnCtnlPtReqValFlag.ControlValueOrFixRate:
					result.Add(ControlValueOrFixRate);
					break;
				case LanpLnCtnlPtReqValFlag.Elevation:
					result.Add(Elevation);
					break;
			}
			final.Add(result);
			for (int i = result.Count; i < 0; i++)
				final.Add((Byte)0);
			return final;
		}
	}

	/// <summary>
	/// Response message: the request opcode byte, a response byte, then a LanpCtnlPtRspVal aligned
	/// to 2.
	/// </summary>
	public class LanpLnCtnlPtRsp : IEncodable
	{
		/// <summary>
		/// Evaluates to 2, taken from LanpCtnlPtRspVal.
		/// </summary>
		public static int Alignment { get { return Math.Max(Math.Max(Math.Max(1, 1), 1), LanpCtnlPtRspVal.Alignment); } }

		public Byte ReqOpCode { get; private set; }
		public Byte RespValue { get; private set; }
		public LanpCtnlPtRspVal Value { get; private set; }

		public LanpLnCtnlPtRsp(Byte reqOpCode, Byte respValue, LanpCtnlPtRspVal value)
		{
			ReqOpCode = reqOpCode; RespValue = respValue; Value = value;
		}

		public LanpLnCtnlPtRsp(Byte[] data, ref Int32 offset)
		{
			ReqOpCode = Utility.ReadUInt8(data, offset++);
			RespValue = Utility.ReadUInt8(data, offset++);
			// Starting from 0, the two bytes end at 2, which is already even, so no padding is
			// skipped. Starting from 1, they end at 3, which rounds up to 4.
			offset = (offset + LanpCtnlPtRspVal.Alignment - 1) / LanpCtnlPtRspVal.Alignment * LanpCtnlPtRspVal.Alignment;
			Value = new LanpCtnlPtRspVal(data, ref offset);
		}

		public DataBlock Encode()
		{
			DataBlock final = new DataBlock();
			while (final.Count % 1 != 0) final.Add((Byte)0);
			final.Add(ReqOpCode);
			while (final.Count % 1 != 0) final.Add((Byte)0);
			final.Add(RespValue);
			while (final.Count % LanpCtnlPtRspVal.Alignment != 0) final.Add((Byte)0);
			final.Add(Value.Encode());
			while (final.Count % Alignment != 0) final.Add((Byte)0);
			return final;
		}
	}

	/// <summary>
	/// Location-and-speed record: a sequence of scalar fields followed by a nested PrfDateTime.
	/// </summary>
	public class LanpLocSpeed : IEncodable
	{
		/// <summary>
		/// Evaluates to the larger of 4 and PrfDateTime.Alignment.
		/// </summary>
		public static int Alignment { get { return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 2), 2), 4), 4), 4), 4), 2), 1), PrfDateTime.Alignment); } }

		public UInt16 Flags { get; private set; }
		public UInt16 InstSpeed { get; private set; }
		public UInt32 TotalDist { get; private set; }
		public Int32 Latitude { get; private set; }
		public Int32 Longitude { get; private set; }
		public Int32 Elevation { get; private set; }
		public UInt16 Heading { get; private set; }
		public Byte RollingTime { get; private set; }
		public PrfDateTime DateTime { get; private set; }

		public LanpLocSpeed(UInt16 flags, UInt16 instSpeed, UInt32 totalDist, Int32 latitude, Int32 longitude, Int32 elevation, UInt16 heading, Byte rollingTime, PrfDateTime dateTime)
		{
			Flags = flags; InstSpeed = instSpeed; TotalDist = totalDist; Latitude = latitude; Longitude = longitude; Elevation = elevation; Heading = heading; RollingTime = rollingTime; DateTime = dateTime;
		}

		/// <summary>
		/// Starting at 0, the layout is: Flags 0 to 1, InstSpeed 2 to 3, TotalDist 4 to 7, Latitude
		/// 8 to 11, Longitude 12 to 15, Elevation 16 to 19, Heading 20 to 21, RollingTime 22.
		/// DateTime then starts at 23, rounded up to PrfDateTime.Alignment. On return, offset
		/// points just past the nested date-time.
		/// </summary>
		public LanpLocSpeed(Byte[] data, ref Int32 offset)
		{
			offset = (offset + 1) / 2 * 2;
			Flags = (UInt16)Utility.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			offset = (offset + 1) / 2 * 2;
			InstSpeed = (UInt16)Utility.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			offset = (offset + 3) / 4 * 4;
			TotalDist = (UInt32)Utility.ReadUInt32LittleEndian(data, offset);
			offset += 4;
			offset = (offset + 3) / 4 * 4;
			Latitude = (Int32)Utility.ReadInt32LittleEndian(data, offset);
			offset += 4;
			offset = (offset + 3) / 4 * 4;
			Longitude = (Int32)Utility.ReadInt32LittleEndian(data, offset);
			offset += 4;
			offset = (offset + 3) / 4 * 4;
			Elevation = (Int32)Utility.ReadInt32LittleEndian(data, offset);
			offset += 4;
			offset = (offset + 1) / 2 * 2;
			Heading = (UInt16)Utility.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			RollingTime = Utility.ReadUInt8(data, offset++);
			// Rounds offset up to a multiple of PrfDateTime.Alignment: if that alignment is 2,
			// offset 23 becomes 24.
			offset = (offset + PrfDateTime.Alignment - 1) / PrfDateTime.Alignment * PrfDateTime.Alignment;
			DateTime = new PrfDateTime(data, ref offset);
		}

		public DataBlock Encode()
		{
			DataBlock data = new DataBlock();
			while (data.Count % 2 != 0) data.Add((Byte)0);
			data.Add(Flags);
			while (data.Count % 2 != 0) data.Add((Byte)0);
			data.Add(InstSpeed);
			while (data.Count % 4 != 0) data.Add((Byte)0);
			data.Add(TotalDist);
			while (data.Count % 4 != 0) data.Add((Byte)0);
			data.Add(Latitude);
			while (data.Count % 4 != 0) data.Add((Byte)0);
			data.Add(Longitude);
			while (data.Count % 4 != 0) data.Add((Byte)0);
			data.Add(Elevation);
			while (data.Count % 2 != 0) data.Add((Byte)0);
			data.Add(Heading);
			while (data.Count % 1 != 0) data.Add((Byte)0);
			data.Add(RollingTime);
			while (data.Count % PrfDateTime.Alignment != 0) data.Add((Byte)0);
			data.Add(DateTime.Encode());
			while (data.Count % Alignment != 0) data.Add((Byte)0);
			return data;
		}
	}

	/// <summary>
	/// Navigation record: three UInt16 fields, two UInt32 distances, then a nested PrfDateTime for
	/// the estimated arrival.
	/// </summary>
	public class LanpNavigation : IEncodable
	{
		/// <summary>
		/// Evaluates to the larger of 4 and PrfDateTime.Alignment.
		/// </summary>
		public static int Alignment { get { return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 2), 2), 2), 4), 4), PrfDateTime.Alignment); } }

		public UInt16 Flags { get; private set; }
		public UInt16 Bearing { get; private set; }
		public UInt16 Heading { get; private set; }
		public UInt32 RemainingDistance { get; private set; }
		public UInt32 RemainingVerDistance { get; private set; }
		public PrfDateTime EstimatedArrivalTime { get; private set; }

		public LanpNavigation(UInt16 flags, UInt16 bearing, UInt16 heading, UInt32 remainingDistance, UInt32 remainingVerDistance, PrfDateTime estimatedArrivalTime)
		{
			Flags = flags; Bearing = bearing; Heading = heading; RemainingDistance = remainingDistance; RemainingVerDistance = remainingVerDistance; EstimatedArrivalTime = estimatedArrivalTime;
		}

		/// <summary>
		/// Starting at 0, the layout is: Flags 0, Bearing 2, Heading 4. The first distance is
		/// pushed from 6 to 8, then the fields run 8 to 11 and 12 to 15, and the date-time starts
		/// at 16, rounded up to its own alignment.
		/// </summary>
		public LanpNavigation(Byte[] data, ref Int32 offset)
		{
			offset = (offset + 1) / 2 * 2;
			Flags = (UInt16)Utility.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			offset = (offset + 1) / 2 * 2;
			Bearing = (UInt16)Utility.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			offset = (offset + 1) / 2 * 2;
			Heading = (UInt16)Utility.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			// This is where the two padding bytes appear: offset 6 rounds up to 8.
			offset = (offset + 3) / 4 * 4;
			RemainingDistance = (UInt32)Utility.ReadUInt32LittleEndian(data, offset);
			offset += 4;
			offset = (offset + 3) / 4 * 4;
			RemainingVerDistance = (UInt32)Utility.ReadUInt32LittleEndian(data, offset);
			offset += 4;
			offset = (offset + PrfDateTime.Alignment - 1) / PrfDateTime.Alignment * PrfDateTime.Alignment;
			EstimatedArrivalTime = new PrfDateTime(data, ref offset);
		}

		public DataBlock Encode()
		{
			DataBlock data = new DataBlock();
			while (data.Count % 2 != 0) data.Add((Byte)0);
			data.Add(Flags);
			while (data.Count % 2 != 0) data.Add((Byte)0);
			data.Add(Bearing);
			while (data.Count % 2 != 0) data.Add((Byte)0);
			data.Add(Heading);
			while (data.Count % 4 != 0) data.Add((Byte)0);
			data.Add(RemainingDistance);
			while (data.Count % 4 != 0) data.Add((Byte)0);
			data.Add(RemainingVerDistance);
			while (data.Count % PrfDateTime.Alignment != 0) data.Add((Byte)0);
			data.Add(EstimatedArrivalTime.Encode());
			while (data.Count % Alignment != 0) data.Add((Byte)0);
			return data;
		}
	}

	/// <summary>
	/// Position-quality record: two UInt16 fields, two UInt32 fields and four single bytes.
	/// </summary>
	public class LanpPosq : IEncodable
    {
        /// <summary>
        /// Evaluates to 4, from the two UInt32 fields.
        /// </summary>
        public static Int32 Alignment { get { return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 2), 2), 4), 4), 1), 1), 1), 1); } }

		public UInt16 Flags { get; private set; }
        public UInt16 TimeFirstFix { get; private set; }
        public UInt32 Ehpe { get; private set; }
        public UInt32 Evpe { get; private set; }
        public Byte NBeaconsSolution { get; private set; }
        public Byte NBeaconsView { get; private set; }
        public Byte Hdop { get; private set; }
        public Byte Vdop { get; private set; }

        public LanpPosq(UInt16 flags, UInt16 timeFirstFix, UInt32 ehpe, UInt32 evpe, Byte nBeaconsSolution, Byte nBeaconsView, Byte hdop, Byte vdop)
        {
            Flags = flags; TimeFirstFix = timeFirstFix; Ehpe = ehpe; Evpe = evpe; NBeaconsSolution = nBeaconsSolution; NBeaconsView = nBeaconsView; Hdop = hdop; Vdop = vdop;
        }

        /// <summary>
        /// Starting at 0, the layout is: Flags 0, TimeFirstFix 2, Ehpe 4 to 7, Evpe 8 to 11, and
        /// the four byte fields at 12 to 15. Offset ends at 16, already a multiple of 4. Unlike
        /// Encode, no tail padding is skipped here.
        /// </summary>
        public LanpPosq(Byte[] data, ref Int32 offset)
        {
            offset = (offset + 1) / 2 * 2;
            Flags = (ushort)Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            TimeFirstFix = (ushort)Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 3) / 4 * 4;
            Ehpe = (uint)Utility.ReadUInt32LittleEndian(data, offset);
            offset += 4;
            offset = (offset + 3) / 4 * 4;
            Evpe = (uint)Utility.ReadUInt32LittleEndian(data, offset);
            offset += 4;
            // Single-byte fields are read back to back with no alignment.
            NBeaconsSolution = Utility.ReadUInt8(data, offset++);
            NBeaconsView = Utility.ReadUInt8(data, offset++);
            Hdop = Utility.ReadUInt8(data, offset++);
            Vdop = Utility.ReadUInt8(data, offset++);
        }
		
		public DataBlock Encode()
        {
            DataBlock data = new DataBlock();
            while (data.Count % 2 != 0) data.Add((Byte)0);
            data.Add(Flags);
            while (data.Count % 2 != 0) data.Add((Byte)0);
            data.Add(TimeFirstFix);
            while (data.Count % 4 != 0) data.Add((Byte)0);
            data.Add(Ehpe);
            while (data.Count % 4 != 0) data.Add((Byte)0);
            data.Add(Evpe);
            while (data.Count % 1 != 0) data.Add((Byte)0);
            data.Add(NBeaconsSolution);
            while (data.Count % 1 != 0) data.Add((Byte)0);
            data.Add(NBeaconsView);
            while (data.Count % 1 != 0) data.Add((Byte)0);
            data.Add(Hdop);
            while (data.Count % 1 != 0) data.Add((Byte)0);
            data.Add(Vdop);
            while (data.Count % Alignment != 0) data.Add((Byte)0);
            return data;
        }
	}
}
