/*
 * Represents an operand that holds either a record count or a command status, with a private
 * Variant tag recording which one the value-taking constructors chose. Encode switches on that tag
 * and writes only the chosen part.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlpResponseOperand: IEncodable
	{
		/// <summary>
		/// Selects the encoded form; the first two constructors set it, leaving the unused part at
		/// 0 or null.
		/// </summary>
		private GlpResponseOperand.Variant variant;
		private ushort numOfRecord;
		private GlpCommandStatus rsp;
		public static int Alignment
		{
			get
			{
				return 2;
			}
		}
		public ushort NumOfRecord
		{
			get
			{
				return numOfRecord;
			}
			private set
			{
				numOfRecord = value;
			}
		}
		public GlpCommandStatus Rsp
		{
			get
			{
				return rsp;
			}
			private set
			{
				rsp = value;
			}
		}
		public GlpResponseOperand(ushort numOfRecord)
		{
			variant = GlpResponseOperand.Variant.RecordCount;
			NumOfRecord = numOfRecord;
			Rsp = null;
		}
		public GlpResponseOperand(GlpCommandStatus rsp)
		{
			variant = GlpResponseOperand.Variant.CommandStatus;
			Rsp = rsp;
			NumOfRecord = 0;
		}
		public GlpResponseOperand(byte[] data, ref int offset)
		{
			try
			{
				// Rounds to the next even position in a local copy, e.g. 5 becomes 6, before
				// reading the record count.
				int offset2 = (offset + 1) / 2 * 2;
				this.NumOfRecord = Utility.ReadUInt16LittleEndian(data, offset2);
			}
			catch
			{
			}
			try
			{
				int offset3 = offset;
				this.Rsp = new GlpCommandStatus(data, ref offset3);
			}
			catch
			{
			}
		}
		public DataBlock Encode()
		{
			DataBlock dataBlock = new DataBlock();
			DataBlock dataBlock2 = new DataBlock();
			switch (this.variant)
			{
			case GlpResponseOperand.Variant.RecordCount:
				dataBlock2.Add(this.NumOfRecord);
				break;
			case GlpResponseOperand.Variant.CommandStatus:
				// In the CommandStatus case Rsp must be non-null, and its encoding replaces the
				// empty block created above.
				dataBlock2 = this.Rsp.Encode();
				break;
			}
			dataBlock.Add(dataBlock2);
			for (int i = dataBlock2.Count; i < 0; i++)
			{
				dataBlock.Add((byte)0);
			}
			return dataBlock;
		}
		private enum Variant
		{
			RecordCount,
			CommandStatus
		}
	}
}
