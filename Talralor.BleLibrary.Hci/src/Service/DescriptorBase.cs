/*
 * Base class for remote GATT descriptors that binds a descriptor to its parent characteristic and
 * that characteristic's peripheral, and wraps the subclass hooks ReadValue and WriteValue in
 * public entry points. ReadData and WriteData first call StateGuard's EnsureNonUIThread, then
 * check the connection, then call the hook and log the outcome with the parent UUID and descriptor
 * type. The async variants only push those synchronous calls onto the thread pool. A subclass
 * supplies the attribute I/O and Value, and may extend Dispose.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.Hci.Service
{
    internal abstract class DescriptorBase<TChr, TPer> : IDescriptor, IDisposable where TChr : ICharacteristic where TPer : IPeripheral
    {
        private readonly DescriptorType m_Type;
        private readonly ICharacteristic m_Characteristic;
        private readonly ILog m_Log;

        private TPer m_Peripheral;
        /// <summary>
        /// Holds the parent characteristic, exposed as ParentCharacteristic, not a descriptor.
        /// </summary>
        private TChr m_Descriptor;

        public abstract byte[] Value { get; }

        public DescriptorType Type
        {
            get { return m_Type; }
        }

        public ICharacteristic Characteristic
        {
            get { return m_Characteristic; }
        }

        public ILog Log
        {
            get { return m_Log; }
        }

        protected TPer Peripheral
        {
            get { return m_Peripheral; }
            private set { m_Peripheral = value; }
        }

        protected TChr ParentCharacteristic
        {
            get { return m_Descriptor; }
            private set { m_Descriptor = value; }
        }

        /// <summary>
        /// ParentCharacteristic must be assigned before Peripheral, because Peripheral is read
        /// through it; the cast to TPer throws InvalidCastException if the characteristic's
        /// peripheral is of another type. For prefix "P", UUID U and type T the logger name becomes
        /// "P [U, T]".
        /// </summary>
        protected DescriptorBase(TChr descriptor, DescriptorType type, string logPrefix)
        {
            m_Log = LogManager.GetLogger(string.Format("{0} [{1}, {2}]", logPrefix, descriptor.Uuid, type));
            m_Characteristic = (ICharacteristic)descriptor;
            ParentCharacteristic = descriptor;
            Peripheral = (TPer)ParentCharacteristic.Peripheral;
            m_Type = type;
        }

        public override string ToString()
        {
            return string.Format("Type:{0}", Type);
        }

        /// <summary>
        /// The token is passed to Task.Run as well as to ReadData, so a token already cancelled at
        /// the call yields a cancelled task without running the read.
        /// </summary>
        public Task<byte[]> ReadDataAsync(int timeOut, CancellationToken cancellationToken)
        {
            return Task.Run(() => ReadData(timeOut, cancellationToken), cancellationToken);
        }

        protected abstract byte[] ReadValue(int timeOut, CancellationToken cancellationToken);

        public Task WriteDataAsync(byte[] value, int timeOut, CancellationToken cancellationToken)
        {
            return Task.Run(() => WriteData(value, timeOut, cancellationToken), cancellationToken);
        }

        protected abstract void WriteValue(byte[] value, int timeOut, CancellationToken cancellationToken);

        /// <summary>
        /// Blocks until the subclass read finishes. The not-connected failure is thrown before the
        /// try block, so it is logged once by its own warning and not again by the catch.
        /// </summary>
        public byte[] ReadData(int timeOut, CancellationToken cancellationToken)
        {
            StateGuard.GetInstance().EnsureNonUIThread();
            if (!Characteristic.Peripheral.IsConnected)
            {
                Log.Warn("Read from peripheral failed, not connected");
                throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Read from peripheral failed, not connected");
            }

            try
            {
                byte[] result = ReadValue(timeOut, cancellationToken);
                Log.Info("Descriptor read (Uuid:" + ParentCharacteristic.Uuid.ToStringUpper() + " Type:" + Type + " Data:" + TextConverter.GetText(result) + ")");
                return result;
            }
            catch (Exception e)
            {
                Log.Warn("Descriptor read failed (Uuid:" + ParentCharacteristic.Uuid.ToStringUpper() + " Type:" + Type + ")", e);
                // A bare throw rethrows the original exception with its stack trace after logging
                // it.
                throw;
            }
        }

        /// <summary>
        /// Same order of steps as ReadData; on failure the warning also records the bytes that were
        /// meant to be written.
        /// </summary>
        public void WriteData(byte[] value, int timeOut, CancellationToken cancellationToken)
        {
            StateGuard.GetInstance().EnsureNonUIThread();
            if (!Characteristic.Peripheral.IsConnected)
            {
                Log.Warn("Write to peripheral failed, not connected");
                throw ExceptionHelper.ResultToException(BleResult.NotConnected, "Write to peripheral failed, not connected");
            }

            try
            {
                WriteValue(value, timeOut, cancellationToken);
                Log.Info("Descriptor write (Uuid:" + ParentCharacteristic.Uuid.ToStringUpper() + " Type:" + Type + " Data:" + TextConverter.GetText(value) + ")");
            }
            catch (Exception e)
            {
                Log.Warn("Descriptor write failed (Uuid:" + ParentCharacteristic.Uuid.ToStringUpper() + " Type:" + Type + " Data:" + TextConverter.GetText(value) + ")", e);
                throw;
            }
        }

        /// <summary>
        /// Empty here so that subclasses can always call base.Dispose at the end of their own
        /// cleanup.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
