// Stand-in for the Device.Net package (not served here): the device definitions, the device
// factory, the device contract and the device listener that 026 calls, over HidSharp.
namespace Device.Net
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// A device found on the system; the values are read once when it is listed.
    /// </summary>
    public class ConnectedDeviceDefinition
    {
        public string DeviceId { get; }

        public uint? VendorId { get; }

        public uint? ProductId { get; }

        public string SerialNumber { get; }

        public string Manufacturer { get; }

        public string ProductName { get; }

        /// <summary>
        /// Length of one output report, report ID byte included.
        /// </summary>
        public int? WriteBufferSize { get; }

        internal HidSharp.HidDevice HidDevice { get; }

        internal ConnectedDeviceDefinition(HidSharp.HidDevice hidDevice)
        {
            this.HidDevice = hidDevice;
            this.DeviceId = hidDevice.DevicePath;
            this.VendorId = (uint)hidDevice.VendorID;
            this.ProductId = (uint)hidDevice.ProductID;
            this.SerialNumber = Read(hidDevice.GetSerialNumber);
            this.Manufacturer = Read(hidDevice.GetManufacturer);
            this.ProductName = Read(hidDevice.GetProductName);
            try
            {
                this.WriteBufferSize = hidDevice.GetMaxOutputReportLength();
            }
            catch (Exception)
            {
                // A device whose report descriptor cannot be read has no known report size.
            }
        }

        private static string Read(Func<string> getter)
        {
            // A device that refuses a string descriptor is still listed, without that text.
            try
            {
                return getter();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Selects devices by vendor and product ID; a null ID matches any.
    /// </summary>
    public class FilterDeviceDefinition
    {
        public uint? VendorId { get; }

        public uint? ProductId { get; }

        public FilterDeviceDefinition(uint? vendorId = null, uint? productId = null)
        {
            this.VendorId = vendorId;
            this.ProductId = productId;
        }
    }

    /// <summary>
    /// Result of one read: the whole input report, report ID at index 0.
    /// </summary>
    public struct TransferResult
    {
        public byte[] Data { get; }

        public TransferResult(byte[] data)
        {
            this.Data = data;
        }
    }

    public interface IDevice : IDisposable
    {
        string DeviceId { get; }

        ConnectedDeviceDefinition ConnectedDeviceDefinition { get; }

        Task InitializeAsync();

        Task<TransferResult> ReadAsync(CancellationToken cancellationToken = default);

        void Close();
    }

    public interface IDeviceFactory
    {
        Task<IEnumerable<ConnectedDeviceDefinition>> GetConnectedDeviceDefinitionsAsync();

        Task<IDevice> GetDeviceAsync(ConnectedDeviceDefinition deviceDefinition);
    }

    public class DeviceEventArgs : EventArgs
    {
        public IDevice Device { get; }

        public DeviceEventArgs(IDevice device)
        {
            this.Device = device;
        }
    }

    public interface IDeviceListener : IDisposable
    {
        event EventHandler<DeviceEventArgs> DeviceDisconnected;

        Task<IDevice> GetDeviceAsync(ConnectedDeviceDefinition deviceDefinition);

        void Start();

        void Stop();
    }

    /// <summary>
    /// Polls the factory's device list and raises <see cref="DeviceDisconnected"/> once for each
    /// device got through it that is no longer listed.
    /// </summary>
    public class DeviceListener : IDeviceListener
    {
        private readonly IDeviceFactory deviceFactory;

        private readonly int pollMilliseconds;

        private readonly List<IDevice> devices = new List<IDevice>();

        private Timer timer;

        public event EventHandler<DeviceEventArgs> DeviceDisconnected;

        public DeviceListener(IDeviceFactory deviceFactory, int? pollMilliseconds)
        {
            this.deviceFactory = deviceFactory;
            this.pollMilliseconds = pollMilliseconds ?? 1000;
        }

        public async Task<IDevice> GetDeviceAsync(ConnectedDeviceDefinition deviceDefinition)
        {
            IDevice device = await this.deviceFactory.GetDeviceAsync(deviceDefinition).ConfigureAwait(false);
            lock (this.devices)
            {
                this.devices.Add(device);
            }

            return device;
        }

        public void Start()
        {
            lock (this.devices)
            {
                this.timer ??= new Timer(this.Poll, null, this.pollMilliseconds, this.pollMilliseconds);
            }
        }

        public void Stop()
        {
            // Does not wait for a running poll: its handler may be waiting for the caller's lock.
            lock (this.devices)
            {
                this.timer?.Dispose();
                this.timer = null;
            }
        }

        public void Dispose()
        {
            this.Stop();
            lock (this.devices)
            {
                this.devices.Clear();
            }
        }

        private void Poll(object state)
        {
            List<IDevice> gone;
            try
            {
                HashSet<string> present = new HashSet<string>(
                    this.deviceFactory.GetConnectedDeviceDefinitionsAsync().GetAwaiter().GetResult().Select(d => d.DeviceId));
                lock (this.devices)
                {
                    if (this.timer == null)
                    {
                        return;
                    }

                    gone = this.devices.Where(d => !present.Contains(d.DeviceId)).ToList();
                    gone.ForEach(d => this.devices.Remove(d));
                }
            }
            catch (Exception)
            {
                // Listing failed this time; the next poll tries again.
                return;
            }

            foreach (IDevice device in gone)
            {
                this.DeviceDisconnected?.Invoke(this, new DeviceEventArgs(device));
            }
        }
    }
}
