/*
 * Abstract base for remote characteristics that puts checks, debug logging and async wrappers
 * around four abstract core operations that subclasses implement: read, write, and switching
 * notifications or indications. Each public synchronous method first runs the license validator,
 * then checks that the peripheral is connected and that the characteristic's property flags allow
 * the operation. It then calls the matching Core method, logs the outcome at debug level and
 * rethrows any failure unchanged. The Async methods only run the synchronous ones on the thread
 * pool. Subclasses report incoming data through OnNotificationReceived and OnIndicationReceived,
 * which hand the subscriber lists to the adapter's TriggerEvent, and Dispose disposes every
 * descriptor in the dictionary.
 */
using Android.Bluetooth;
using Talralor.BleLibrary.Android.Remote;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using NotificationReceivedEventArgs = Talralor.BleLibrary.Service.NotificationReceivedEventArgs;

namespace Talralor.BleLibrary.Android.Service
{
	internal abstract class CharacteristicBase<TPeripheral> : ICharacteristic, IDisposable where TPeripheral : IPeripheral
	{
		#region Delegates
		/// <summary>
		/// Both handler fields start as an empty delegate, so they are not null before anyone
		/// subscribes.
		/// </summary>
		private EventHandler<NotificationReceivedEventArgs> notificationReceived = delegate { };
		private EventHandler<IndicationReceivedEventArgs> indicationReceived = delegate { };
		#endregion
		
		#region Events
		public event EventHandler<NotificationReceivedEventArgs> NotificationReceived
		{
			// Lock-free subscribe: combine the handler with a snapshot of the field and publish
			// the result with CompareExchange only if the field still holds that snapshot;
			// otherwise retry from the value another thread stored, so two concurrent adds never
			// lose a handler.
			add 
			{ 
				EventHandler<NotificationReceivedEventArgs> tempEventHandler, originalEventHandler, newEventHandler; 

				tempEventHandler = notificationReceived; 

				do 
				{ 
					originalEventHandler = tempEventHandler; 
					newEventHandler = (EventHandler<NotificationReceivedEventArgs>)Delegate.Combine(originalEventHandler, value); 
					// CompareExchange returns the value it found; the loop ends when that is the
					// snapshot itself, compared by reference through the object casts, which means
					// the swap took place.
					tempEventHandler = System.Threading.Interlocked.CompareExchange(ref notificationReceived, newEventHandler, originalEventHandler); 
				} 
				while ((object)tempEventHandler != (object)originalEventHandler); 
			}	
			// Unsubscribe uses the same retry loop; removing a handler that was never added leaves
			// the list unchanged, so the exchange succeeds at once.
			remove 
			{ 
				EventHandler<NotificationReceivedEventArgs> tempEventHandler, originalEventHandler, newEventHandler; 

				tempEventHandler = notificationReceived; 

				do 
				{ 
					originalEventHandler = tempEventHandler; 
					newEventHandler = (EventHandler<NotificationReceivedEventArgs>)Delegate.Remove(originalEventHandler, value); 
					tempEventHandler = System.Threading.Interlocked.CompareExchange(ref notificationReceived, newEventHandler, originalEventHandler); 
				} 
				while ((object)tempEventHandler != (object)originalEventHandler); 
			}
		}

		/// <summary>
		/// Same lock-free add and remove pattern as NotificationReceived, applied to the indication
		/// handler field.
		/// </summary>
		public event EventHandler<IndicationReceivedEventArgs> IndicationReceived
		{
			add 
			{
				EventHandler<IndicationReceivedEventArgs> tempEventHandler, originalEventHandler, newEventHandler; 

				tempEventHandler = indicationReceived; 

				do 
				{ 
					originalEventHandler = tempEventHandler; 
					newEventHandler = (EventHandler<IndicationReceivedEventArgs>)Delegate.Combine(originalEventHandler, value); 
					tempEventHandler = System.Threading.Interlocked.CompareExchange(ref indicationReceived, newEventHandler, originalEventHandler); 
				} 
				while ((object)tempEventHandler != (object)originalEventHandler); 
			}	
			remove 
			{ 
				EventHandler<IndicationReceivedEventArgs> tempEventHandler, originalEventHandler, newEventHandler; 

				tempEventHandler = indicationReceived; 

				do 
				{ 
					originalEventHandler = tempEventHandler; 
					newEventHandler = (EventHandler<IndicationReceivedEventArgs>)Delegate.Remove(originalEventHandler, value); 
					tempEventHandler = System.Threading.Interlocked.CompareExchange(ref indicationReceived, newEventHandler, originalEventHandler); 
				} 
				while ((object)tempEventHandler != (object)originalEventHandler); 
			}
		}
		#endregion
		
		#region Properties
		public Uuid Uuid { get; private set; }

		public CharacteristicPermissions Permission { get { return permissions; } }

		public CharacteristicProperties Property { get { return properties; } }

		/// <summary>
		/// Returns the dictionary itself rather than a copy, so entries added through it are the
		/// ones Dispose later disposes; keying by DescriptorType allows one descriptor per type.
		/// </summary>
		public Dictionary<DescriptorType, IDescriptor> Descriptors { get { return descriptors; } }

		public IPeripheral Peripheral { get; private set; }

		public ILog Log { get { return log; } }

		public abstract Byte[] Value { get; }

		/// <summary>
		/// Same object as Peripheral, but typed as TPeripheral so subclasses can reach platform
		/// members without casting.
		/// </summary>
		protected TPeripheral TypedPeripheral { get; private set; }
		#endregion
		
		#region Fields		
		private readonly CharacteristicPermissions permissions;
		private readonly CharacteristicProperties properties;
		private readonly Dictionary<DescriptorType, IDescriptor> descriptors;
		private readonly ILog log;
		#endregion
		
		#region Constructor
		protected CharacteristicBase(TPeripheral peripheral, Uuid uuid, CharacteristicProperties properties, CharacteristicPermissions permissions, String logPrefix)
		{
			// The logger name carries the prefix and the UUID, so log lines from different
			// characteristics can be told apart.
			log = LogManager.GetLogger(String.Format("{0} [{1}]", logPrefix, uuid));

			Peripheral = peripheral;
			TypedPeripheral = peripheral;
			Uuid = uuid;
			this.properties = properties;
			this.permissions = permissions;
			descriptors = new Dictionary<DescriptorType, IDescriptor>();
		}
		#endregion
		
		#region System methods
		public override String ToString()
		{
			return String.Format("UUID:{0}", Uuid);
		}
		#endregion
		
		#region User defined methods
		
		/// <summary>
		/// Called by subclasses when data arrives; the level check keeps the payload from being
		/// converted to text when debug logging is off.
		/// </summary>
		protected void OnNotificationReceived(Object sender, NotificationReceivedEventArgs e)
		{
			if (Log.Level >= LogLevel.Debug)
			{
				Log.Debug("Notification (Data:" + TextConverter.GetText(e.Data) + ")");
			}
			
			Peripheral.Central.Adapter.TriggerEvent(notificationReceived, sender, e);
		}

		protected void OnIndicationReceived(Object sender, IndicationReceivedEventArgs e)
		{
			if (Log.Level >= LogLevel.Debug)
			{
				Log.Debug("Indication (Data:" + TextConverter.GetText(e.Data) + ")");
			}
			
			Peripheral.Central.Adapter.TriggerEvent(indicationReceived, sender, e);
		}
		
		/// <summary>
		/// Core methods run only after the public wrappers' checks pass; subclasses perform the
		/// platform operation and are handed the timeout and token.
		/// </summary>
		protected abstract Byte[] ReadValueCore(Int32 timeout, System.Threading.CancellationToken cancellationToken);

		protected abstract void WriteValueCore(Byte[] data, WriteType writeType, Int32 timeout, System.Threading.CancellationToken cancellationToken);

		protected abstract void ChangeNotificationCore(Boolean enable, Int32 timeout, System.Threading.CancellationToken cancellationToken);

		protected abstract void ChangeIndicationCore(Boolean enable, Int32 timeout, System.Threading.CancellationToken cancellationToken);

		/// <summary>
		/// If the token is already cancelled before the task starts, the task ends cancelled and
		/// ReadData never runs; otherwise the same token is passed on so the core method can
		/// observe it.
		/// </summary>
		public Task<Byte[]> ReadDataAsync(Int32 timeout, CancellationToken cancellationToken)
		{
			return Task.Run<Byte[]>(() => ReadData(timeout, cancellationToken), cancellationToken);
		}

		public Task WriteDataAsync(Byte[] data, WriteType writeType, Int32 timeout, CancellationToken cancellationToken)
		{
			return Task.Run(() => WriteData(data, writeType, timeout, cancellationToken), cancellationToken);
		}

		public Task ChangeNotificationAsync(Boolean enable, Int32 timeout, CancellationToken cancellationToken)
		{
			return Task.Run(() => ChangeNotification(enable, timeout, cancellationToken), cancellationToken);
		}

		public Task ChangeIndicationAsync(Boolean enable, Int32 timeout, CancellationToken cancellationToken)
		{
			return Task.Run(() => ChangeIndication(enable, timeout, cancellationToken), cancellationToken);
		}

		/// <summary>
		/// License validation sits outside the try, so its failure is not logged here. Connection
		/// is checked before the Read flag, so a disconnected peripheral yields
		/// PeripheralDisconnected even for an unreadable characteristic.
		/// </summary>
		public Byte[] ReadData(Int32 timeout, CancellationToken cancellationToken)
		{
			LicenseProvider.GetValidator().Validate();
			
			try
			{
				if (!Peripheral.IsConnected)
				{
					throw ExceptionHelper.ResultToException(BleResult.PeripheralDisconnected, "Read characteristic failed");
				}
				else if ((Property & CharacteristicProperties.Read) == 0)
				{
					throw ExceptionHelper.ResultToException(BleResult.InvalidOperation, "Read characteristic failed");
				}

				var data = ReadValueCore(timeout, cancellationToken);

				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug("Read characteristic succeeded (Data:" + TextConverter.GetText(data) + ")");
				}

				return data;
			}
			catch (BleException be)
			{
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug(String.Format("Read characteristic failed (Error:{0})", be.Result));
				}

				throw;
			}
			catch (Exception e)
			{
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug("Read characteristic failed (Error:" + e.Message + ")", e);
				}

				throw;
			}
		}
		
		public void WriteData(Byte[] data, WriteType writeType, Int32 timeout, CancellationToken cancellationToken)
		{
			LicenseProvider.GetValidator().Validate();
			
			try
			{
				if (!Peripheral.IsConnected)
				{
					throw ExceptionHelper.ResultToException(BleResult.PeripheralDisconnected, "Write characteristic failed");
				}

				// An undefined write type is resolved from the properties: with the Write flag it
				// becomes WithResponse, otherwise WithoutResponse. A characteristic with neither
				// write flag thus falls to WithoutResponse and is refused by the next check.
				if (writeType == WriteType.Undefined)
				{
					writeType = (Property & CharacteristicProperties.Write) != 0 ? WriteType.WithResponse : WriteType.WithoutResponse;
				}

				if (writeType == WriteType.WithResponse)
				{
					if ((Property & CharacteristicProperties.Write) == 0)
						throw ExceptionHelper.ResultToException(BleResult.InvalidOperation, "Write characteristic failed");
				}
				else if (writeType == WriteType.WithoutResponse)
				{
					if ((Property & CharacteristicProperties.WriteWithoutResponse) == 0)
						throw ExceptionHelper.ResultToException(BleResult.InvalidOperation, "Write characteristic failed");

					// Only writes without response are limited by MaxWriteLength here: with a
					// limit of 20, a 21-byte array is refused with InvalidOperation before
					// WriteValueCore runs.
					if (data.Length > Peripheral.MaxWriteLength)
					{
						throw ExceptionHelper.ResultToException(BleResult.InvalidOperation, "Write characteristic failed");
					}
				}
				else
				{
					// Any other WriteType value is refused.
					throw ExceptionHelper.ResultToException(BleResult.InvalidOperation, "Write characteristic failed");
				}

				WriteValueCore(data, writeType, timeout, cancellationToken);

				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug("Write characteristic succeeded (Data:" + TextConverter.GetText(data) + ")");
				}
			}
			catch (BleException be)
			{
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug(String.Format("Write characteristic failed (Data:{0}, Error:{1})", TextConverter.GetText(data), be.Result));
				}

				throw;
			}
			catch (Exception e)
			{
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug("Write characteristic failed (Data:" + TextConverter.GetText(data) + ", Error:" + e.Message + ")", e);
				}

				throw;
			}
		}
		
		/// <summary>
		/// Enabling and disabling pass the same checks; the word Enable or Disable is put into
		/// every log and error message.
		/// </summary>
		public void ChangeNotification(Boolean enable, Int32 timeout, CancellationToken cancellationToken)
		{
			LicenseProvider.GetValidator().Validate();
			
			try
			{
				if (!Peripheral.IsConnected)
				{
					throw ExceptionHelper.ResultToException(BleResult.PeripheralDisconnected, String.Format("{0} Notification failed", enable ? "Enable" : "Disable"));
				}
				else if ((Property & (CharacteristicProperties.Notify | CharacteristicProperties.NotifyEncryptionRequired)) == 0)
				{
					// Either the Notify or the NotifyEncryptionRequired flag is enough; the
					// operation is refused only when neither is set.
					throw ExceptionHelper.ResultToException(BleResult.InvalidOperation, String.Format("{0} Notification failed", enable ? "Enable" : "Disable"));
				}

				ChangeNotificationCore(enable, timeout, cancellationToken);

				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug(String.Format("{0} Notification succeeded", enable ? "Enable" : "Disable"));
				}
			}
			catch (BleException be)
			{
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug(String.Format("{0} Notification failed (Error:{1})", enable ? "Enable" : "Disable", be.Result));
				}

				throw;
			}
			catch (Exception e)
			{
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug(String.Format("{0} Notification failed (Error:{1})", enable ? "Enable" : "Disable", e.Message), e);
				}

				throw;
			}
		}

		public void ChangeIndication(Boolean enable, Int32 timeout, CancellationToken cancellationToken)
		{
			LicenseProvider.GetValidator().Validate();
			
			try
			{
				if (!Peripheral.IsConnected)
				{
					throw ExceptionHelper.ResultToException(BleResult.PeripheralDisconnected, String.Format("{0} Indication failed", enable ? "Enable" : "Disable"));
				}
				else if ((Property & (CharacteristicProperties.Indicate | CharacteristicProperties.IndicateEncryptionRequired)) == 0)
				{
					// Either the Indicate or the IndicateEncryptionRequired flag is enough; the
					// operation is refused only when neither is set.
					throw ExceptionHelper.ResultToException(BleResult.InvalidOperation, String.Format("{0} Indication failed", enable ? "Enable" : "Disable"));
				}

				ChangeIndicationCore(enable, timeout, cancellationToken);

				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug(String.Format("{0} Indication succeeded", enable ? "Enable" : "Disable"));
				}
			}
			catch (BleException be)
			{
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug(String.Format("{0} Indication failed (Error:{1})", enable ? "Enable" : "Disable", be.Result));
				}

				throw;
			}
			catch (Exception e)
			{
				if (Log.Level >= LogLevel.Debug)
				{
					Log.Debug(String.Format("{0} Indication failed (Error:{1})", enable ? "Enable" : "Disable", e.Message), e);
				}

				throw;
			}
		}

		/// <summary>
		/// Every stored descriptor must implement IDisposable, since each is cast before disposal;
		/// the dictionary itself is not cleared.
		/// </summary>
		public virtual void Dispose()
		{
			foreach (var descriptor in Descriptors)
			{
				((IDisposable)descriptor.Value).Dispose();
			}
		}
		#endregion
		
	}
}
