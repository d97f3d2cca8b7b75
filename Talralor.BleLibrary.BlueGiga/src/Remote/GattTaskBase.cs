/*
 * Base for GATT tasks that holds the central and the peripheral they act on, and routes logging to
 * the peripheral's own log.
 */
using Talralor.BleLibrary.BlueGiga.Local;
using Talralor.BleLibrary.Utility;

namespace Talralor.BleLibrary.BlueGiga.Remote
{
	internal abstract class GattTaskBase : TaskBase
	{
		internal GattTaskBase(Central central, Peripheral peripheral)
		{
			this.CentralManager = central;
			this.Peripheral = peripheral;
		}

		public Peripheral Peripheral { get; private set; }

		public Central CentralManager { get; private set; }

		protected Talralor.DotNETLibrary.Log.ILog Log
		{
			get
			{
				return this.Peripheral.Log;
			}
		}
	}
}
