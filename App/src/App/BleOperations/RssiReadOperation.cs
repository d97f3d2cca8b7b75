/*
 * Reads the signal strength of a connected peripheral once. OnStart fails at once if the
 * peripheral is not connected. Otherwise it subscribes to the native peripheral's two RSSI events
 * and the manager's disconnect event, then requests a read. Each callback ends the operation
 * through Finish with success, a GATT failure or not-connected. OnFinishing removes those same
 * subscriptions.
 */
namespace App.BleOperations
{
  using System.Reflection;
  using System.Threading;
  using Talralor.BleLibrary;
  using CoreBluetooth;
  using Foundation;
  using Log = Talralor.DotNETLibrary.Log;

  internal class RssiReadOperation : BleOperation
  {
    #region Constructors.

    public RssiReadOperation(PeripheralConnection connection, CentralManager context, int timeout, CancellationToken cancellationToken) : base(connection, context, timeout, cancellationToken)
    {
      Rssi = 0;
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

      // Kept in a field so OnFinishing and the disconnect filter refer to the same peripheral. It
      // stays null when the early not-connected exit is taken.
      m_cbPeripheral = Connection.NativePeripheral;

      // Both RSSI events are handled. Either one may carry the result, and each one calls Finish.
      m_cbPeripheral.RssiUpdated += M_peripheral_RssiUpdated;
      m_cbPeripheral.RssiRead += M_cbPeripheral_RssiRead;

      Context.PeripheralDisconnected += M_cbPeripheral_DisconnectedPeripheral;
      m_cbPeripheral.ReadRSSI();
    }

    private void M_cbPeripheral_RssiRead(object sender, CBRssiEventArgs e)
    {
      if (e.Error != null)
      {
        log.ErrorFormat("Read RSSI error. ({0})", e.Error.ToString());
        Finish(BleResult.Failure_Gatt);
        return;
      }

      // A read with no error but no value is still treated as a GATT failure, leaving Rssi at 0.
      if (e.Rssi == null)
      {
        Finish(BleResult.Failure_Gatt);
        return;
      }

      Rssi = (int)e.Rssi;
      Finish(BleResult.Success);
    }

    private void M_peripheral_RssiUpdated(object sender, NSErrorEventArgs e)
    {
      if (e.Error != null)
      {
        log.ErrorFormat("Read RSSI error. ({0})", e.Error.ToString());
        Finish(BleResult.Failure_Gatt);
        return;
      }

      // This event carries no value, so the reading is taken from the sender's RSSI property.
      Rssi = (int)((CBPeripheral)sender).RSSI;
      Finish(BleResult.Success);
    }

    private void M_cbPeripheral_DisconnectedPeripheral(object sender, CBPeripheralErrorEventArgs e)
    {
      // The manager raises this event for any peripheral, so disconnects of other peripherals are
      // ignored.
      if (e.Peripheral != m_cbPeripheral)
        return;

      Finish(BleResult.Failure_NotConnected);
    }

    protected override void OnFinishing()
    {
      // This is null when OnStart returned before subscribing. Removing the manager handler when
      // it was never added is a no-op in C#.
      if (m_cbPeripheral != null)
      {
        m_cbPeripheral.RssiRead -= M_cbPeripheral_RssiRead;
        m_cbPeripheral.RssiUpdated -= M_peripheral_RssiUpdated;
      }
      Context.PeripheralDisconnected -= M_cbPeripheral_DisconnectedPeripheral;

      base.OnFinishing();
    }

    public override string ToString()
    {
      return string.Format("Read RSSI, [{0}]", Connection.Uuid);
    }

    #endregion Methods.

    #region Properties.

    /// <summary>
    /// Stays 0 unless a read succeeds.
    /// </summary>
    public int Rssi { get; private set; }

    #endregion Properties.

    #region Fields.

    private static readonly Log.ILog log = Log.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private CBPeripheral m_cbPeripheral;

    #endregion Fields.
  }
}
