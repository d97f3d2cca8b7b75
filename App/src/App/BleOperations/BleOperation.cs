/*
 * Base for operations bound to one peripheral connection: it stores the connection and central
 * manager for subclasses and forwards timeout and cancellation to BleOperationBase.
 */
namespace App.BleOperations
{
  using System.Threading;

  internal abstract class BleOperation : BleOperationBase
  {
    #region Constructors.

    protected BleOperation(PeripheralConnection connection, CentralManager context, int timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
    {
      Connection = connection;
      Context = context;
    }

    #endregion Constructors.

    #region Properties.

    public PeripheralConnection Connection { get; private set; }

    public CentralManager Context { get; private set; }

    #endregion Properties.
  }
}
