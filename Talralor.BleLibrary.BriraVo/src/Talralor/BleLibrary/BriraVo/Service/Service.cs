using Talralor.BleLibrary.Service;

namespace Talralor.BleLibrary.BriraVo.Service
{
	/// <summary>
	/// Service covering the attribute handle range from StartHandle to EndHandle. This range bounds
	/// the characteristics and descriptors that belong to it.
	/// </summary>
	internal sealed class Service : ServiceBase
	{
		private ushort awbv;
		private ushort awbw;
		public ushort StartHandle
		{
			get
			{
				return awbv;
			}
			private set
			{
				awbv = value;
			}
		}
		public ushort EndHandle
		{
			get
			{
				return awbw;
			}
			private set
			{
				awbw = value;
			}
		}
		internal Service(Uuid Uuid, ushort StartHandle, ushort EndHandle) : base(Uuid, "Talralor.BleLibrary.BriraVo.Service.Service")
		{
			this.StartHandle = StartHandle;
			this.EndHandle = EndHandle;
		}
	}
}
