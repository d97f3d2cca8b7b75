/*
 * Queues a change to the value at a handle on a connection as a notification task, passing false
 * to the base class; ToString formats it for logs.
 */
using Talralor.BleLibrary.BriraVo.Local;

namespace Talralor.BleLibrary.BriraVo.Remote
{
	internal sealed class ChangeNotificationTask : ValueChangeTask
	{
		internal ChangeNotificationTask(Central central, Peripheral queue, ushort handle, byte[] data)
			: base(central, queue, handle, data, false)
		{
		}

		public override string ToString()
		{
			return string.Format("Change Notification (Connection:0x{0:X4} Handle:0x{1:X4} Data:{2})", Connection.Connection, Handle, TextConverter.GetText(Data));
		}
	}
}
