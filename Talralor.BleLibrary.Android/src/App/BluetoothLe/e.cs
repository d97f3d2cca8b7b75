/*
 * Defines three operations that set notification, read or write on one characteristic of a
 * connection, all built from the same constructor arguments passed to ae. Each Execute first
 * checks bi.a on the connection; if that fails, it passes result @as.c(5) to a and stops.
 * Otherwise it subscribes handlers to connection events, then issues an Android Gatt call, passing
 * result @as.c(21) to a if the call returns false. Handlers ignore events for other objects, log a
 * non-success GattStatus, and pass bw.a of the status to a. Release removes the same handlers
 * before calling the base Release.
 */
using Android.Bluetooth;
using Talralor.BleLibrary;
using Talralor.DotNETLibrary.Log;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace App.BluetoothLe
{
	internal class SetNotificationOperation : ae
	{
		private static readonly ILog Log;

		/// <summary>
		/// Kept so OnDescriptorWrite can recognise its own descriptor by reference.
		/// </summary>
		private BluetoothGattDescriptor notificationDescriptor;

		public bool UseIndication { get; private set; }

		internal SetNotificationOperation(ac connection, r characteristic, bool useIndication, int timeout, CancellationToken cancellationToken) : base(connection, characteristic, timeout, cancellationToken)
		{
			this.UseIndication = useIndication;
		}

		/// <summary>
		/// Handlers are attached before the Gatt call so that a callback arriving right away is
		/// still seen.
		/// </summary>
		protected override void Execute()
		{
			if (!bi.a(((al)this).a))
			{
				this.a((BleResult)@as.c(5));
				return;
			}
			((al)this).a.d += new EventHandler<z>(this.OnDescriptorWrite);
			((al)this).a.e += new EventHandler<y>(this.OnConnectionStateChanged);
			if (!bk.a(((al)this).a).SetCharacteristicNotification(bt.a(base.a), this.UseIndication))
			{
				return;
			}
			// Blocks the calling thread for @as.c(27) milliseconds before the descriptor is looked
			// up and written.
			Thread.Sleep(@as.c(27));
			notificationDescriptor = bt.a(base.a).GetDescriptor(Java.Util.UUID.FromString(ar.a(28818)));
			// UseIndication true writes EnableIndicationValue; false writes
			// DisableNotificationValue.
			notificationDescriptor.SetValue(this.UseIndication ? BluetoothGattDescriptor.EnableIndicationValue.ToArray() : BluetoothGattDescriptor.DisableNotificationValue.ToArray());
			if (!bk.a(((al)this).a).WriteDescriptor(notificationDescriptor))
			{
				this.a((BleResult)@as.c(21));
			}
		}

		private void OnDescriptorWrite(object sender, z e)
		{
			// Reference comparison, so only the exact descriptor object fetched in Execute
			// matches.
			if ((object)bu.a(e) != (object)notificationDescriptor)
			{
				return;
			}
			if (bv.a(e) != GattStatus.Success)
			{
				Log.ErrorFormat(ar.a(28855), bv.a(e));
			}
			// A failed status is still passed on after logging, so every matching write ends the
			// operation.
			this.a(bw.a(bv.a(e)));
		}

		private void OnConnectionStateChanged(object sender, y e)
		{
			// Any state value other than @as.c(5) ends the operation with result @as.c(28).
			if ((int)bx.a(e) != @as.c(5))
			{
				this.a((BleResult)@as.c(28));
			}
		}

		protected override void Release()
		{
			((al)this).a.d -= new EventHandler<z>(this.OnDescriptorWrite);
			((al)this).a.e -= new EventHandler<y>(this.OnConnectionStateChanged);
			base.Release();
		}

		public override string ToString()
		{
			return string.Format(ar.a(28874), by.a(((al)this).a));
		}

		static SetNotificationOperation()
		{
			// Each class gets a logger keyed by its own declaring type.
			Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		}
	}

	internal class ReadCharacteristicOperation : ae
	{
		private static readonly ILog Log;

		public byte[] ReadValue { get; private set; }

		internal ReadCharacteristicOperation(ac connection, r characteristic, int timeout, CancellationToken cancellationToken) : base(connection, characteristic, timeout, cancellationToken)
		{
			// This placeholder of length @as.c(4) remains the value whenever the read does not
			// succeed.
			this.ReadValue = new byte[@as.c(4)];
		}

		protected override void Execute()
		{
			if (!bi.a(((al)this).a))
			{
				this.a((BleResult)@as.c(5));
				return;
			}
			((al)this).a.b += new EventHandler<w>(this.OnCharacteristicRead);
			((al)this).a.e += new EventHandler<y>(this.OnConnectionStateChanged);
			if (!bk.a(((al)this).a).ReadCharacteristic(bt.a(base.a)))
			{
				this.a((BleResult)@as.c(21));
			}
		}

		private void OnCharacteristicRead(object sender, w e)
		{
			if ((object)ch.a(e) != (object)bt.a(base.a))
			{
				return;
			}
			if (ci.a(e) != GattStatus.Success)
			{
				Log.ErrorFormat(ar.a(28329), ci.a(e));
			}
			else
			{
				// Replaced only on GattStatus.Success.
				this.ReadValue = cj.a(e);
			}
			this.a(bw.a(ci.a(e)));
		}

		private void OnConnectionStateChanged(object sender, y e)
		{
			if ((int)bx.a(e) != @as.c(5))
			{
				this.a((BleResult)@as.c(28));
			}
		}

		protected override void Release()
		{
			((al)this).a.b -= new EventHandler<w>(this.OnCharacteristicRead);
			((al)this).a.e -= new EventHandler<y>(this.OnConnectionStateChanged);
			base.Release();
		}

		public override string ToString()
		{
			return string.Format(ar.a(28366), by.a(((al)this).a));
		}

		static ReadCharacteristicOperation()
		{
			Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		}
	}

	internal class WriteCharacteristicOperation : ae
	{
		private static readonly ILog Log;

		public byte[] ValueToWrite { get; private set; }

		internal WriteCharacteristicOperation(ac connection, r characteristic, byte[] value, int timeout, CancellationToken cancellationToken) : base(connection, characteristic, timeout, cancellationToken)
		{
			this.ValueToWrite = value;
		}

		protected override void Execute()
		{
			if (!bi.a(((al)this).a))
			{
				this.a((BleResult)@as.c(5));
				return;
			}
			((al)this).a.c += new EventHandler<x>(this.OnCharacteristicWrite);
			((al)this).a.e += new EventHandler<y>(this.OnConnectionStateChanged);
			// Android's WriteCharacteristic sends the value stored on the characteristic, so it
			// must be set first.
			bt.a(base.a).SetValue(this.ValueToWrite);
			if (!bk.a(((al)this).a).WriteCharacteristic(bt.a(base.a)))
			{
				this.a((BleResult)@as.c(21));
			}
		}

		private void OnCharacteristicWrite(object sender, x e)
		{
			if ((object)ck.a(e) != (object)bt.a(base.a))
			{
				return;
			}
			if (cl.a(e) != GattStatus.Success)
			{
				Log.ErrorFormat(ar.a(28396), cl.a(e));
			}
			this.a(bw.a(cl.a(e)));
		}

		private void OnConnectionStateChanged(object sender, y e)
		{
			if ((int)bx.a(e) != @as.c(5))
			{
				this.a((BleResult)@as.c(28));
			}
		}

		protected override void Release()
		{
			((al)this).a.c -= new EventHandler<x>(this.OnCharacteristicWrite);
			((al)this).a.e -= new EventHandler<y>(this.OnConnectionStateChanged);
			base.Release();
		}

		public override string ToString()
		{
			return string.Format(ar.a(28210), by.a(((al)this).a));
		}

		static WriteCharacteristicOperation()
		{
			Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		}

		/// <summary>
		/// Maps keys 218, 220, 221 and 227 to fixed values; any other key, such as 219, gives -1.
		/// </summary>
		internal static int ResolveConstant(int key)
		{
			switch (key)
			{
			case 218:
				return 54;
			case 220:
				return -57;
			case 221:
				return 55;
			case 227:
				return -50;
			default:
				return -1;
			}
		}
	}
}
