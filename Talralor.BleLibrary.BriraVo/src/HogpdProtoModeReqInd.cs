namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>
	/// Decoded form of a protocol mode request indication. Its layout matches HogpdProtoModeCfm,
	/// with Operation in the slot where that class has Status.
	/// </summary>
	public class HogpdProtoModeReqInd
	{
		/// <summary>
		/// Connection index
		/// </summary>
		public byte Conidx { get; private set; }
		
		/// <summary>
		/// Get/Set attribute value operation
		/// </summary>
		public byte Operation { get; private set; }
		
		/// <summary>
		/// HID instance index
		/// </summary>
		public byte HidIdx { get; private set; }
		
		/// <summary>
		/// Protocol mode value
		/// </summary>
		public byte ProtoMode { get; private set; }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Talralor.BleLibrary.BriraVo.Driver.Ceva.HogpdProtoModeReqInd"/> class.
		/// </summary>
		/// <param name='data'>
		/// Data buffer containing the encoded block.
		/// </param>
		/// <param name='offset'>
		/// Offset of the encoded block in the buffer. This parameter is set to the start index of the next encoded block.
		/// </param>
		public HogpdProtoModeReqInd(byte[] data, ref int offset)
		{
			// Field order must match the firmware layout; the four bytes are read with no gaps
			// between them.
			Conidx = Utility.ReadUInt8(data, offset++);
			Operation = Utility.ReadUInt8(data, offset++);
			HidIdx = Utility.ReadUInt8(data, offset++);
			ProtoMode = Utility.ReadUInt8(data, offset++);
		}
	}
}
