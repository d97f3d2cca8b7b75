/*
 * Queues a change to the value at a handle on a connection as an indication task, passing false to
 * the base class; ToString formats it for logs.
 */
using Talralor.BleLibrary.BriraVo.Local;

namespace Talralor.BleLibrary.BriraVo.Remote
{
	internal sealed class ChangeIndicationTask : ValueChangeTask
	{
		internal ChangeIndicationTask(Central central, Peripheral queue, ushort handle, byte[] data)
			: base(central, queue, handle, data, false)
		{
		}

		public override string ToString()
		{
			return string.Format("Change Indication (Connection:0x{0:X2} Handle:0x{1:X4} Data:{2})", Connection.Connection, Handle, TextConverter.GetText(Data));
		}
	}
}
