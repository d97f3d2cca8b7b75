/*
 * Runs the shared read and write flow for a descriptor tied to a typed characteristic and its
 * peripheral. Subclasses supply the raw device calls (ReadFromDevice, WriteToDevice) and report
 * completion through OnDataRead and OnDataWritten. The synchronous methods check the session and
 * connection, then return the subclass result as is. The async methods attach a temporary handler,
 * start the device call, and wait for that handler's signal. A failed result or a timeout becomes
 * an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;

namespace App.BleOperations
{
  internal abstract class DescriptorBase<TCharacteristic, TPeripheral> : IDescriptor, IDisposable where TCharacteristic : ICharacteristic where TPeripheral : IPeripheral
  {
    protected static readonly ILog Logger = LogManager.GetLogger(typeof (DescriptorBase<TCharacteristic, TPeripheral>));
    private readonly DescriptorType type;
    private readonly ICharacteristic characteristic;
    /// <summary>
    /// Peripheral and TypedCharacteristic are set only in the constructor, through their private
    /// setters.
    /// </summary>
    private TPeripheral peripheral;
    private TCharacteristic typedCharacteristic;

    public abstract byte[] Value { get; }

    public DescriptorType Type
    {
      get
      {
        return this.type;
      }
    }

    public ICharacteristic Characteristic
    {
      get
      {
        return this.characteristic;
      }
    }

    protected TPeripheral Peripheral
    {
      get
      {
        return this.peripheral;
      }
      private set
      {
        this.peripheral = value;
      }
    }

    protected TCharacteristic TypedCharacteristic
    {
      get
      {
        return this.typedCharacteristic;
      }
      private set
      {
        this.typedCharacteristic = value;
      }
    }

    /// <summary>
    /// Both events start with a no-op handler, so the delegate is not null when nothing has
    /// subscribed.
    /// </summary>
    public event EventHandler<DataReadEventArgs> DataRead = (sender, args) => { };

    public event EventHandler<DataWrittenEventArgs> DataWritten = (sender, args) => { };

    protected DescriptorBase(TCharacteristic characteristic, DescriptorType type)
    {
      this.characteristic = characteristic;
      this.TypedCharacteristic = characteristic;
      // The cast requires the characteristic's peripheral to be a TPeripheral; any other type
      // throws InvalidCastException during construction.
      this.Peripheral = (TPeripheral) this.TypedCharacteristic.Peripheral;
      this.type = type;
    }

    protected void OnDataRead(object sender, DataReadEventArgs args)
    {
      SafeEventInvoker.InvokeEvent(this.DataRead, sender, args);
    }

    protected void OnDataWritten(object sender, DataWrittenEventArgs args)
    {
      SafeEventInvoker.InvokeEvent(this.DataWritten, sender, args);
    }

    public override string ToString()
    {
      return string.Format(StringTable.GetString(5300), this.Type);
    }

    public BleResult ReadData(int timeout)
    {
      SessionBase session = SessionProvider.GetSession();
      // The session is validated before the connection is checked or the device is touched.
      session.EnsureValid();
      if (!this.Characteristic.Peripheral.IsConnected)
      {
        Logger.Warn(StringTable.GetString(5311));
        // When disconnected, this method returns a result code instead of throwing, unlike
        // ReadDataAsync.
        return (BleResult) ArrayLoader.GetInt(5);
      }
      else
        return this.ReadFromDevice(timeout, CancellationToken.None);
    }

    public BleResult WriteData(byte[] data, int timeout)
    {
      SessionBase session = SessionProvider.GetSession();
      session.EnsureValid();
      if (!this.Characteristic.Peripheral.IsConnected)
      {
        Logger.Warn(StringTable.GetString(5312));
        return (BleResult) ArrayLoader.GetInt(5);
      }
      else if ((this.Characteristic.Property & CharacteristicProperty.Write) != 0)
        return this.WriteToDevice(data, timeout, CancellationToken.None);
      else
        Logger.Warn(StringTable.GetString(5354));
      // Reached only when the characteristic lacks the Write property bit.
      return (BleResult) ArrayLoader.GetInt(12);
    }

    protected abstract BleResult ReadFromDevice(int timeout, CancellationToken cancellationToken);

    protected abstract BleResult WriteToDevice(byte[] data, int timeout, CancellationToken cancellationToken);

    public async Task<byte[]> ReadDataAsync(int timeout, CancellationToken cancellationToken)
    {
      SessionProvider.GetSession().EnsureValid();
      if (!this.Characteristic.Peripheral.IsConnected)
      {
        Logger.Warn(StringTable.GetString(5311));
        throw ExceptionHelper.ResultToException((BleResult) ArrayLoader.GetInt(5), StringTable.GetString(5311));
      }
      // Unlike ReadData, the async read also rejects characteristics without the Read property bit
      // before any device call.
      if ((this.Characteristic.Property & CharacteristicProperty.Read) == 0)
      {
        Logger.Warn(StringTable.GetString(5166));
        throw ExceptionHelper.ResultToException((BleResult) ArrayLoader.GetInt(12), StringTable.GetString(5166));
      }
      // The auto-reset event lets the background wait wake once, when the DataRead handler runs.
      AutoResetEvent readSignal = new AutoResetEvent(false);
      DataReadEventArgs readArgs = null;
      EventHandler<DataReadEventArgs> dataReadHandler = (sender, args) =>
      {
        readArgs = args;
        readSignal.Set();
      };
      try
      {
        // The handler is attached before ReadFromDevice starts, so a completion raised during that
        // call is still captured.
        this.DataRead += dataReadHandler;
        BleResult result = this.ReadFromDevice(timeout, cancellationToken);
        // Two start results let the flow continue: the default result and the one loaded from
        // index 13. Any other result throws before waiting.
        if (result != default(BleResult) && result != (BleResult) ArrayLoader.GetInt(13))
        {
          Logger.WarnFormat(string.Format(StringTable.GetString(5229), result));
          throw ExceptionHelper.ResultToException(result, StringTable.GetString(5047));
        }
        // The blocking WaitOne runs on a long-running thread so the caller is not blocked. It is
        // bounded only by timeout, and the cancellation token is not passed here. A false return
        // means no completion arrived in time.
        if (!(await Task.Factory.StartNew<bool>(() => readSignal.WaitOne(timeout), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default)))
        {
          Logger.WarnFormat(StringTable.GetString(5075));
          throw ExceptionHelper.ResultToException((BleResult) ArrayLoader.GetInt(3), StringTable.GetString(5047));
        }
        // A completion that does arrive can still carry a failure, so its own result is checked
        // before the data is used.
        if (readArgs.Result != default(BleResult))
        {
          Logger.WarnFormat(StringTable.GetString(5229), readArgs.Result);
          throw ExceptionHelper.ResultToException(readArgs.Result, StringTable.GetString(5047));
        }
      }
      finally
      {
        // The handler is detached in finally, so it does not remain attached after success,
        // failure or timeout.
        this.DataRead -= dataReadHandler;
      }
      // Returns the payload captured by the handler from the completion event.
      return readArgs.Data;
    }

    public async Task WriteDataAsync(byte[] data, int timeout, CancellationToken cancellationToken)
    {
      SessionBase session = SessionProvider.GetSession();
      session.EnsureValid();
      if (!this.Characteristic.Peripheral.IsConnected)
      {
        Logger.Warn(StringTable.GetString(5312));
        throw ExceptionHelper.ResultToException((BleResult) ArrayLoader.GetInt(5), StringTable.GetString(5312));
      }
      // The Write property bit is checked before the device is contacted; a missing bit throws
      // here.
      if ((this.Characteristic.Property & CharacteristicProperty.Write) == 0)
      {
        Logger.Warn(StringTable.GetString(5354));
        throw ExceptionHelper.ResultToException((BleResult) ArrayLoader.GetInt(12), StringTable.GetString(5354));
      }
      AutoResetEvent writeSignal = new AutoResetEvent(false);
      DataWrittenEventArgs writeArgs = null;
      EventHandler<DataWrittenEventArgs> dataWrittenHandler = (sender, args) =>
      {
        writeArgs = args;
        writeSignal.Set();
      };
      try
      {
        // As with reading, the handler is attached before WriteToDevice, so a completion raised
        // during that call is not missed.
        this.DataWritten += dataWrittenHandler;
        BleResult result = this.WriteToDevice(data, timeout, cancellationToken);
        if (result != default(BleResult) && result != (BleResult) ArrayLoader.GetInt(13))
        {
          Logger.WarnFormat(string.Format(StringTable.GetString(5089), result));
          throw ExceptionHelper.ResultToException(result, StringTable.GetString(4872));
        }
        // This waits for the DataWritten signal on a long-running thread, bounded by timeout. A
        // false return means the write never reported completion.
        if (!(await Task.Factory.StartNew<bool>(() => writeSignal.WaitOne(timeout), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default)))
        {
          Logger.WarnFormat(StringTable.GetString(4949));
          throw ExceptionHelper.ResultToException((BleResult) ArrayLoader.GetInt(3), StringTable.GetString(4872));
        }
        // The completion's own result must be the default; otherwise the write counts as failed
        // even though it completed.
        if (writeArgs.Result != default(BleResult))
        {
          Logger.WarnFormat(StringTable.GetString(5089), writeArgs.Result);
          throw ExceptionHelper.ResultToException(writeArgs.Result, StringTable.GetString(4872));
        }
      }
      finally
      {
        this.DataWritten -= dataWrittenHandler;
      }
    }

    /// <summary>
    /// Does nothing here; subclasses override it to release their own resources.
    /// </summary>
    public virtual void Dispose()
    {
    }
  }
}
