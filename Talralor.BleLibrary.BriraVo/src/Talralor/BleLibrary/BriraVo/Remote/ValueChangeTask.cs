using Talralor.BleLibrary.BriraVo.Local;

namespace Talralor.BleLibrary.BriraVo.Remote
{
	/// <summary>
	/// Switches notifications or indications by writing the configuration value to the
	/// characteristic's configuration descriptor; the write itself is GattWriteTask's.
	/// </summary>
	internal abstract class ValueChangeTask : GattWriteTask
	{
		internal ValueChangeTask(Central central, Peripheral peripheral, ushort handle, byte[] data, bool command)
			: base(central, peripheral, handle, data, command)
		{
		}

		protected byte[] Data
		{
			get { return Value; }
		}
	}
}
