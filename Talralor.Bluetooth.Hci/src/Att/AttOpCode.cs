/*
 * Maps each ATT operation to its one-byte opcode value. From 0x02 through 0x19, each request is
 * followed by its response at the next value.
 */
namespace Talralor.Bluetooth.Hci.Att {
	public enum AttOpCode {
		ErrorResponse = 0x01,
		ExchangeMtuRequest = 0x02,
		ExchangeMtuResponse = 0x03,
		FindInformationRequest = 0x04,
		FindInformationResponse = 0x05,
		FindByTypeValueRequest = 0x06,
		FindByTypeValueResponse = 0x07,
		ReadByTypeRequest = 0x08,
		ReadByTypeResponse = 0x09,
		ReadRequest = 0x0a,
		ReadResponse = 0x0b,
		ReadBlobRequest = 0x0c,
		ReadBlobResponse = 0x0d,
		ReadMultipleRequest = 0x0e,
		ReadMultipleResponse = 0x0f,
		ReadByGroupTypeRequest = 0x10,
		ReadByGroupTypeResponse = 0x11,
		WriteRequest = 0x12,
		WriteResponse = 0x13,
		PrepareWriteRequest = 0x16,
		PrepareWriteResponse = 0x17,
		ExecuteWriteRequest = 0x18,
		ExecuteWriteResponse = 0x19,
		HandleValueNotification = 0x1b,
		HandleValueIndication = 0x1d,
		HandleValueConfirmation = 0x1e,

		/// <summary>
		/// 0x52 is 0x12 with 0x40 set, and 0xd2 sets 0x80 on top of that.
		/// </summary>
		WriteCommand = 0x52,
		SignedWriteCommand = 0xd2,
	}
}
