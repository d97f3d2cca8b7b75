/*
 * One descriptor of an ICharacteristic, identified by DescriptorType, with a Value byte array and
 * read and write in blocking and Task forms.
 */
using Talralor.DotNETLibrary.Log;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talralor.BleLibrary.Service
{
    public interface IDescriptor : IDisposable
    {
        DescriptorType Type { get; }

        byte[] Value { get; }

        ICharacteristic Characteristic { get; }

        ILog Log { get; }

        byte[] ReadData(int timeout = Constants.ReadDataTimeout, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Unlike ICharacteristic.WriteData there is no WriteType parameter; the defaults reuse
        /// ReadDataTimeout and WriteDataTimeout, 4000 each.
        /// </summary>
        void WriteData(byte[] data, int timeout = Constants.WriteDataTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task<byte[]> ReadDataAsync(int timeout = Constants.ReadDataTimeout, CancellationToken cancellationToken = default(CancellationToken));

        Task WriteDataAsync(byte[] data, int timeout = Constants.WriteDataTimeout, CancellationToken cancellationToken = default(CancellationToken));
    }
}
