using System;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.BriraVo.Driver
{
	/// <summary>
	/// The dongle's serial port as a connection: opened at 1,000,000 baud with DTR, RTS and RTS
	/// handshake, the bytes read on the port's event thread handed on through DataReceived.
	/// </summary>
	internal sealed class SerialPortConnection : IConnection
	{
		private System.IO.Ports.SerialPort mSerialPort;

		public event EventHandler<DataReceivedEventArgs> DataReceived = delegate { };
		public event EventHandler<DataTransmittedEventArgs> DataTransmitted = delegate { };
		public event EventHandler<EventArgs> Closed = delegate { };

		public string InstanceName { get; private set; }
		public bool IsOpen { get { return this.mSerialPort != null && this.mSerialPort.IsOpen; } }
		public int TransmitTimeout { get; set; }
		public int PropagationDelay { get; set; }
		public ILog Log { get; private set; }

		public SerialPortConnection(String comPort)
		{
			this.InstanceName = comPort;
			this.Log = LogManager.GetLogger("BriraVo.RSL10.Driver.SerialPortConnection");
			this.mSerialPort = new System.IO.Ports.SerialPort(comPort);
			this.mSerialPort.Parity = System.IO.Ports.Parity.None;
			this.mSerialPort.BaudRate = 1000000;
			this.mSerialPort.DtrEnable = true;
			this.mSerialPort.RtsEnable = true;
			this.mSerialPort.Handshake = System.IO.Ports.Handshake.RequestToSend;
			this.mSerialPort.ReadTimeout = 1;
			this.mSerialPort.ReadBufferSize = 32 * 1024;
			this.mSerialPort.WriteBufferSize = 32 * 1024;
			this.Open();
		}

		public void Open()
		{
			this.mSerialPort.Open();
			// Stale input is dropped before the handler is attached, so parsing starts from fresh
			// data.
			this.mSerialPort.DiscardInBuffer();
			this.mSerialPort.DataReceived += _UartRxHandler;
		}

		public void TransmitData(byte[] buffer, int offset, int count)
		{
			this.mSerialPort.Write(buffer, offset, count);
		}

		private void _UartRxHandler(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
		{
			var serial = (System.IO.Ports.SerialPort)sender;
			var byteCount = serial.BytesToRead;
			var data = new byte[byteCount];
			serial.Read(data, 0, byteCount);
			this.DataReceived(this, new DataReceivedEventArgs(data));
		}

		public void Close()
		{
			if (this.mSerialPort != null)
			{
				this.mSerialPort.DataReceived -= _UartRxHandler;
				this.mSerialPort.Close();
				this.mSerialPort = null;
				this.Closed(this, EventArgs.Empty);
			}
		}

		public void Dispose()
		{
			this.Close();
		}
	}
}
