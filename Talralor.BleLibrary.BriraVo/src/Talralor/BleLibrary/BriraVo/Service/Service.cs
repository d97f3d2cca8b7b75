/*
 * Records a GATT service's UUID, passed to ServiceBase, together with the start and end handles
 * given at creation.
 */
using Talralor.BleLibrary.Service;

namespace Talralor.BleLibrary.BriraVo.Service
{
	internal sealed class Service : ServiceBase
	{
		private ushort startHandle;
		private ushort endHandle;
		public ushort StartHandle
		{
			get
			{
				return startHandle;
			}
			private set
			{
				startHandle = value;
			}
		}
		public ushort EndHandle
		{
			get
			{
				return endHandle;
			}
			private set
			{
				endHandle = value;
			}
		}
		/// <summary>
		/// Both handles are stored as given and have private setters, so the range cannot change
		/// after construction.
		/// </summary>
		internal Service(Uuid Uuid, ushort StartHandle, ushort EndHandle) : base(Uuid, "Talralor.BleLibrary.BriraVo.Service.Service")
		{
			this.StartHandle = StartHandle;
			this.EndHandle = EndHandle;
		}
	}
}
