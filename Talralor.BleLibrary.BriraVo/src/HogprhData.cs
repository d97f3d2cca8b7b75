/*
 * Holds the peer HOGP database values read for one HID instance and converts them to and from a
 * padded byte layout. The byte constructor reads the fields in the same order and alignment that
 * Encode writes them, rounding the offset up before each nested structure and before the 2-byte
 * ReportCfg. Constructor offsets are absolute positions in the buffer, while Encode pads relative
 * to the block start. The two layouts match only when the block begins on an Alignment boundary,
 * which HogprhReadInfoRsp ensures by rounding before it decodes.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class HogprhData : IEncodable
	{
		public static int Alignment
		{
			get
			{
				// Takes the largest alignment among the nested structures and 2 for the ushort
				// ReportCfg, so it is at least 2.
				return Math.Max(1, Math.Max(1, Math.Max(HidsHidInfo.Alignment, Math.Max(1, Math.Max(HogprhReport.Alignment, Math.Max(2, Math.Max(HogprhReportRef.Alignment, Math.Max(HogprhReportMap.Alignment, HogprhReportMapRef.Alignment))))))));
			}
		}
		
		/// <summary>
		/// Report mode
		/// </summary>
		public byte ProtoMode { get; private set; }
		
		/// <summary>
		/// HID information
		/// </summary>
		public HidsHidInfo HidInfo { get; private set; }
		
		/// <summary>
		/// HID Control point
		/// </summary>
		public byte HidCtnlPt { get; private set; }
		
		/// <summary>
		/// Report value
		/// </summary>
		public HogprhReport Report { get; private set; }
		
		/// <summary>
		/// Report client configuration
		/// </summary>
		public ushort ReportCfg { get; private set; }
		
		/// <summary>
		/// Report ref
		/// </summary>
		public HogprhReportRef ReportRef { get; private set; }
		
		/// <summary>
		/// Report map value
		/// </summary>
		public HogprhReportMap ReportMap { get; private set; }
		
		/// <summary>
		/// Report map Ext ref UUID
		/// </summary>
		public HogprhReportMapRef ReportMapRef { get; private set; }
		
		public HogprhData(byte protoMode, HidsHidInfo hidInfo, byte hidCtnlPt, HogprhReport report, ushort reportCfg, HogprhReportRef reportRef, HogprhReportMap reportMap, HogprhReportMapRef reportMapRef)
		{
			ProtoMode = protoMode;
			HidInfo = hidInfo;
			HidCtnlPt = hidCtnlPt;
			Report = report;
			ReportCfg = reportCfg;
			ReportRef = reportRef;
			ReportMap = reportMap;
			ReportMapRef = reportMapRef;
		}
		
		public HogprhData(byte[] data, ref int offset)
		{
			ProtoMode = Utility.ReadUInt8(data, offset++);
			offset = ((offset + HidsHidInfo.Alignment - 1) / HidsHidInfo.Alignment) * HidsHidInfo.Alignment;
			HidInfo = new HidsHidInfo(data, ref offset);
			// HidCtnlPt is a single byte, read right after HidInfo with no alignment.
			HidCtnlPt = Utility.ReadUInt8(data, offset++);
			offset = ((offset + HogprhReport.Alignment - 1) / HogprhReport.Alignment) * HogprhReport.Alignment;
			Report = new HogprhReport(data, ref offset);
			// Rounds up to an even offset before ReportCfg: if Report ends at offset 9, ((9 + 1) /
			// 2) * 2 = 10, so one padding byte is skipped and ReportCfg occupies bytes 10 and 11,
			// read little-endian.
			offset = ((offset + 1) / 2) * 2;
			ReportCfg = Utility.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			offset = ((offset + HogprhReportRef.Alignment - 1) / HogprhReportRef.Alignment) * HogprhReportRef.Alignment;
			ReportRef = new HogprhReportRef(data, ref offset);
			offset = ((offset + HogprhReportMap.Alignment - 1) / HogprhReportMap.Alignment) * HogprhReportMap.Alignment;
			ReportMap = new HogprhReportMap(data, ref offset);
			offset = ((offset + HogprhReportMapRef.Alignment - 1) / HogprhReportMapRef.Alignment) * HogprhReportMapRef.Alignment;
			ReportMapRef = new HogprhReportMapRef(data, ref offset);
		}
		
		public DataBlock Encode()
		{
			DataBlock encodedData = new DataBlock();
			
			while ((encodedData.Count % 1) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(ProtoMode);
			while ((encodedData.Count % HidsHidInfo.Alignment) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(HidInfo.Encode());
			while ((encodedData.Count % 1) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(HidCtnlPt);
			while ((encodedData.Count % HogprhReport.Alignment) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(Report.Encode());
			while ((encodedData.Count % 2) != 0)
				encodedData.Add((byte)0);
			// The Count % 2 padding above puts ReportCfg on an even byte, matching the rounding in
			// the byte constructor.
			encodedData.Add(ReportCfg);
			while ((encodedData.Count % HogprhReportRef.Alignment) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(ReportRef.Encode());
			while ((encodedData.Count % HogprhReportMap.Alignment) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(ReportMap.Encode());
			while ((encodedData.Count % HogprhReportMapRef.Alignment) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(ReportMapRef.Encode());
			// Pads the block to a multiple of Alignment; the byte constructor does not skip these
			// trailing bytes.
			while ((encodedData.Count % Alignment) != 0)
				encodedData.Add((byte)0);
			
			return encodedData;
		}
	}
}
