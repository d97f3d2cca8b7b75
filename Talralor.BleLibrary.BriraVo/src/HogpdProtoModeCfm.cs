namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>
	/// Decoded form of a protocol mode confirmation: four single-byte fields packed back to back,
	/// so no alignment padding is ever skipped.
	/// </summary>
	public class HogpdProtoModeCfm
	{
		/// <summary>
		/// Connection index
		/// </summary>
		public byte Conidx { get; private set; }
		
		/// <summary>
		/// Status
		/// </summary>
		public byte Status { get; private set; }
		
		/// <summary>
		/// HID instance index
		/// </summary>
		public byte HidIdx { get; private set; }
		
		/// <summary>
		/// Protocol mode value
		/// </summary>
		public byte ProtoMode { get; private set; }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="HogpdProtoModeCfm"/> class.
		/// </summary>
		/// <param name='data'>
		/// Data buffer containing the encoded block.
		/// </param>
		/// <param name='offset'>
		/// Offset of the encoded block in the buffer. This parameter is set to the start index of the next encoded block.
		/// </param>
		public HogpdProtoModeCfm(byte[] data, ref int offset)
		{
			// Each read advances offset by one, leaving it just past the block for the next
			// decoder.
			Conidx = Utility.ReadUInt8(data, offset++);
			Status = Utility.ReadUInt8(data, offset++);
			HidIdx = Utility.ReadUInt8(data, offset++);
			ProtoMode = Utility.ReadUInt8(data, offset++);
		}
	}
}
