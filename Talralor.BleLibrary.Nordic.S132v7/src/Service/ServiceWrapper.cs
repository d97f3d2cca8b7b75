namespace Talralor.BleLibrary.Nordic.S132v7.Service
{
	using Talralor.Bluetooth.Connectivity.Adapter.S132v7;

	/// <summary>
	/// A remote service found by discovery: the adapter's GATT client service under the BLE
	/// library's IService; DiscoverServicesOperation adds its characteristics.
	/// </summary>
	internal sealed class ServiceWrapper : ServiceBase
	{
		internal ServiceWrapper(GattcService service)
			: base(service.Uuid, "Talralor.BleLibrary.Nordic.S132v7.Service.Service")
		{
			GattcService = service;
		}

		internal GattcService GattcService { get; private set; }
	}
}
