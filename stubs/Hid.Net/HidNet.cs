// Stand-in for the Hid.Net package (not served here): the HID device contract and the device
// factory that 026 creates, doing the work through HidSharp's HidDevice and HidStream.
namespace Hid.Net
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Device.Net;

    public interface IHidDevice : IDevice
    {
        /// <summary>
        /// Writes one output report: the report ID, then data, cut or zero-padded to the report length.
        /// </summary>
        Task WriteReportAsync(byte[] data, byte reportId);
    }

    internal sealed class HidDevice : IHidDevice
    {
        /// <summary>
        /// A read waits this long at a time, so a cancellation is seen within it (026 waits 100 ms
        /// for its receive thread to end).
        /// </summary>
        private const int ReadSliceMilliseconds = 50;

        private HidSharp.HidStream stream;

        public string DeviceId => this.ConnectedDeviceDefinition.DeviceId;

        public ConnectedDeviceDefinition ConnectedDeviceDefinition { get; }

        public HidDevice(ConnectedDeviceDefinition deviceDefinition)
        {
            this.ConnectedDeviceDefinition = deviceDefinition;
        }

        public Task InitializeAsync()
        {
            this.stream = this.ConnectedDeviceDefinition.HidDevice.Open();
            this.stream.ReadTimeout = ReadSliceMilliseconds;
            return Task.CompletedTask;
        }

        public async Task<TransferResult> ReadAsync(CancellationToken cancellationToken = default)
        {
            HidSharp.HidStream stream = this.stream;
            byte[] buffer = new byte[this.ConnectedDeviceDefinition.HidDevice.GetMaxInputReportLength()];
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    int count = stream.Read(buffer, 0, buffer.Length);
                    if (count < buffer.Length)
                    {
                        Array.Resize(ref buffer, count);
                    }

                    return new TransferResult(buffer);
                }
                catch (TimeoutException)
                {
                }
                catch (Exception) when (cancellationToken.IsCancellationRequested)
                {
                    // The device was closed under a read that was being cancelled.
                    throw new OperationCanceledException(cancellationToken);
                }
            }
        }

        public Task WriteReportAsync(byte[] data, byte reportId)
        {
            byte[] report = new byte[this.ConnectedDeviceDefinition.HidDevice.GetMaxOutputReportLength()];
            report[0] = reportId;
            Array.Copy(data, 0, report, 1, Math.Min(data.Length, report.Length - 1));
            this.stream.Write(report, 0, report.Length);
            return Task.CompletedTask;
        }

        public void Close()
        {
            this.stream?.Dispose();
            this.stream = null;
        }

        public void Dispose()
        {
            this.Close();
        }
    }
}

namespace Hid.Net.Windows
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Device.Net;

    public static class WindowsHidDeviceFactoryExtensions
    {
        /// <summary>
        /// A factory for the HID devices that match the filter (HidSharp serves every platform).
        /// </summary>
        public static IDeviceFactory CreateWindowsHidDeviceFactory(this FilterDeviceDefinition filterDeviceDefinition)
        {
            return new HidDeviceFactory(filterDeviceDefinition);
        }

        private sealed class HidDeviceFactory : IDeviceFactory
        {
            private readonly FilterDeviceDefinition filter;

            public HidDeviceFactory(FilterDeviceDefinition filter)
            {
                this.filter = filter;
            }

            public Task<IEnumerable<ConnectedDeviceDefinition>> GetConnectedDeviceDefinitionsAsync()
            {
                IEnumerable<ConnectedDeviceDefinition> definitions = HidSharp.DeviceList.Local
                    .GetHidDevices((int?)this.filter.VendorId, (int?)this.filter.ProductId)
                    .Select(d => new ConnectedDeviceDefinition(d))
                    .ToList();
                return Task.FromResult(definitions);
            }

            public Task<IDevice> GetDeviceAsync(ConnectedDeviceDefinition deviceDefinition)
            {
                return Task.FromResult<IDevice>(new Hid.Net.HidDevice(deviceDefinition));
            }
        }
    }
}
