/*
 * Discovers a connected peripheral's services, then the characteristics of each service one at a
 * time, and wraps them as NativeService objects. OnStart checks the connection, subscribes to the
 * native discovery events and the manager's disconnect event, and requests services. The service
 * callback starts characteristic discovery at index 0. Each characteristic callback then either
 * requests the next service or, after the last one, builds Services and finishes. Any error ends
 * with a GATT failure, a disconnect of this peripheral ends with not-connected, and OnFinishing
 * removes the subscriptions.
 */
namespace App.BleOperations
{
  using System.Collections.Generic;
  using System.Reflection;
  using System.Threading;
  using Talralor.BleLibrary;
  using CoreBluetooth;
  using Foundation;
  using Log = Talralor.DotNETLibrary.Log;

  internal class ServiceDiscoveryOperation : BleOperation
  {
    #region Constructors.

    public ServiceDiscoveryOperation(PeripheralConnection connection, CentralManager context, int timeout, CancellationToken cancellationToken) : base(connection, context, timeout, cancellationToken)
    {
    }

    #endregion Constructors.

    #region Methods.

    protected override void OnStart()
    {
      if (!Connection.IsConnected)
      {
        Finish(BleResult.Failure_NotConnected);
        return;
      }

      m_cbPeripheral = Connection.NativePeripheral;

      m_cbPeripheral.DiscoveredService += M_cbPeripheral_DiscoveredService;
      m_cbPeripheral.DiscoveredCharacteristic += M_cbPeripheral_DiscoveredCharacteristic;

      Context.PeripheralDisconnected += M_cbPeripheral_DisconnectedPeripheral;
      m_cbPeripheral.DiscoverServices(new CBUUID[0]);
    }

    void M_cbPeripheral_DiscoveredService(object sender, NSErrorEventArgs e)
    {
      if (e.Error != null)
      {
        log.ErrorFormat("Error discovering service. ({0})", e.Error.DebugDescription);
        Finish(BleResult.Failure_Gatt);
        return;
      }

      // Resets the cursor so characteristic discovery walks Services from the first entry. With no
      // services it finishes at once with an empty list, because no characteristic request is sent
      // and so no characteristic callback follows.
      m_serviceIndex = 0;
      if (m_cbPeripheral.Services == null || m_cbPeripheral.Services.Length == 0)
      {
        Services = new List<NativeService>();
        Finish(BleResult.Success);
        return;
      }
      m_cbPeripheral.DiscoverCharacteristics(m_cbPeripheral.Services[m_serviceIndex]);
    }

    private void M_cbPeripheral_DiscoveredCharacteristic(object sender, CBServiceEventArgs e)
    {
      if (e.Error != null)
      {
        log.ErrorFormat("Descriptor callback. Description: {0}", e.Error.DebugDescription);
        Finish(BleResult.Failure_Gatt);
        return;
      }

      // True means the next service's characteristics were requested, so this callback waits for
      // that reply. For example, with 3 services the replies for indexes 0 and 1 move the index to
      // 1 and 2, and the reply for index 2 falls through to build the list.
      if (DiscoverCharacteristic())
        return;

      // The list is built only after the last service's reply, so characteristics have been
      // requested and returned for every service it wraps.
      Services = new List<NativeService>();
      var cbServices = m_cbPeripheral.Services;
      for (int i = 0; i < cbServices.Length; i++)
      {
        var cbService = cbServices[i];
        Services.Add(new NativeService(Connection, cbService));
      }

      Finish(BleResult.Success);
    }

    private void M_cbPeripheral_DisconnectedPeripheral(object sender, CBPeripheralErrorEventArgs e)
    {
      if (e.Peripheral != m_cbPeripheral)
        return;

      Finish(BleResult.Failure_NotConnected);
    }

    protected override void OnFinishing()
    {
      if (m_cbPeripheral != null)
      {
        m_cbPeripheral.DiscoveredService -= M_cbPeripheral_DiscoveredService;
        m_cbPeripheral.DiscoveredCharacteristic -= M_cbPeripheral_DiscoveredCharacteristic;
      }

      Context.PeripheralDisconnected -= M_cbPeripheral_DisconnectedPeripheral;

      base.OnFinishing();
    }

    private bool DiscoverCharacteristic()
    {
      // The index advances only while a later service exists. With Length 3 it stops once the
      // index is 2.
      if (m_serviceIndex + 1 < m_cbPeripheral.Services.Length)
      {
        m_serviceIndex++;
        m_cbPeripheral.DiscoverCharacteristics(m_cbPeripheral.Services[m_serviceIndex]);
        return true;
      }
      else
      {
        return false;
      }
    }

    public override string ToString()
    {
      return string.Format("Discover services, [{0}]", Connection.Uuid);
    }

    #endregion Methods.

    #region Properties.

    /// <summary>
    /// Null until discovery succeeds. It is an empty list when the peripheral reports no services.
    /// </summary>
    public List<NativeService> Services { get; private set; }

    #endregion Properties.

    #region Fields.

    private static readonly Log.ILog log = Log.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private CBPeripheral m_cbPeripheral;

    /// <summary>
    /// The position in m_cbPeripheral.Services whose characteristics were last requested.
    /// </summary>
    private int m_serviceIndex;

    #endregion Fields.
  }
}
