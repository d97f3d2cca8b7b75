using System;
using Talralor.BleLibrary.Service;

namespace ComLib.Protocol
{
    /// <summary>
    /// The lowest <see cref="IDataExchange"/> of a product session: bytes go to the product by writes
    /// (without response) to its write characteristic and come back as notifications of its notify
    /// characteristic. Writes carry at most the peripheral's <see cref="Talralor.BleLibrary.Remote.IPeripheral.MaxWriteLength"/>.
    /// </summary>
    internal class GattDataExchange : IDataExchange
    {
        private readonly ICharacteristic writeCharacteristic;
        private readonly ICharacteristic notifyCharacteristic;

        public event EventHandler<DataReceivedEventArgs> DataReceived = (a, b) => { };

        public int MaxDataLength => writeCharacteristic.Peripheral.MaxWriteLength;

        public GattDataExchange(ICharacteristic writeCharacteristic, ICharacteristic notifyCharacteristic)
        {
            this.writeCharacteristic = writeCharacteristic;
            this.notifyCharacteristic = notifyCharacteristic;
        }

        public void InitializeDataExchange()
        {
            notifyCharacteristic.NotificationReceived -= OnNotificationReceived;
            notifyCharacteristic.NotificationReceived += OnNotificationReceived;
            notifyCharacteristic.ChangeNotification(true);
        }

        public void Transmit(byte[] data)
        {
            writeCharacteristic.WriteData(data, WriteType.WithoutResponse);
        }

        private void OnNotificationReceived(object sender, NotificationReceivedEventArgs args)
        {
            DataReceived(this, new DataReceivedEventArgs(args.Data));
        }

        public void Dispose()
        {
            notifyCharacteristic.NotificationReceived -= OnNotificationReceived;
        }
    }
}
