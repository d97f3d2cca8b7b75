using System;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Log;

namespace Talralor.Bluetooth.Connectivity.Transport
{
    /// <summary>
    /// A link to the connectivity dongle that carries softdevice and tester frames and reports the
    /// firmware parsed from the dongle's startup report (implemented by Hdlc.TransportHdlc).
    /// </summary>
    public interface ITransport
    {
        IConnection Connection { get; }

        ApplicationInfo ApplicationInfo { get; }

        BootloaderInfo BootloaderInfo { get; }

        SoftdeviceInfo SoftdeviceInfo { get; }

        HardwareInfo HardwareInfo { get; }

        ILog Log { get; }

        event EventHandler<FrameReceivedEventArgs> FrameReceived;

        void TransmitFrame(Frame frame);

        void Reset();
    }
}
