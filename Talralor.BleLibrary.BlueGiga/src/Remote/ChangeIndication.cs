/*
 * Writes a value to a characteristic handle in secondary remote mode through GattWriteTask, and
 * formats connection, handle and data as its log text.
 */
namespace Talralor.BleLibrary.BlueGiga.Remote
{
	internal sealed class ChangeIndication : GattWriteTask
	{
		internal ChangeIndication(BlueGiga.Local.Central central, Peripheral peripheral, ushort characteristicHandle, byte[] value) :
			base(central, peripheral, characteristicHandle, value, RemoteMode.Secondary)
		{ }

		public override string ToString()
		{
			return $"Change Indication (Connection:0x{this.Peripheral.ConnectionHandle:X2} Handle:0x{this.HandleValue:X4} Data:{TextConverter.GetText(this.WriteValue)})";
		}
	}
}
