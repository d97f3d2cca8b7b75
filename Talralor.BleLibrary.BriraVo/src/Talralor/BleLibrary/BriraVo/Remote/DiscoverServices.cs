/*
 * Discovers a connected peer's GATT database in three phases, each driven by completion events
 * from the dongle: all primary services over handles 1 to 0xFFFF, then the characteristics of each
 * service in turn, then descriptors only for services that hold a notifying or indicating
 * characteristic. Start sends the first discovery command and subscribes OnFrameReceived. Each
 * GATTC_CMP_EVT advances mState and mServiceIndex and sends the next command through GattcDiscChar
 * or GattcDiscDesc. Indications are accepted only while mState matches their phase, and the
 * results build up in Services. The task ends through Completed on success, on a failing status,
 * on an unknown operation or on disconnection, and Cleanup removes the handler.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.BriraVo.Local;
using Talralor.BleLibrary.BriraVo.Service;
using Talralor.BleLibrary.Service;
using Talralor.BleLibrary.Utility;
using System;
using System.Collections.Generic;

namespace Talralor.BleLibrary.BriraVo.Remote
{
	/// <summary>
	/// Discover services including the characteristics and descriptors.
	/// </summary>
	internal sealed class DiscoverServices : ConnectionTaskBase
	{
		#region Fields

		/// <summary>
		/// Current discovery phase; OnFrameReceived drops service, characteristic and descriptor
		/// indications that arrive outside their own phase.
		/// </summary>
		private enum State : int
		{
			Service,
			Characteristic,
			Descriptor
		}

		/// <summary>
		/// Records which of the declaration UUIDs 0x2800 to 0x2803 was seen last during descriptor
		/// discovery; only ExtDeclaration (0x2803) lets the attributes that follow be matched to a
		/// characteristic and attached as descriptors.
		/// </summary>
		private enum LastDescriptor : int
		{
			None,
			Declaration,
			AttributeFormat,
			AttributePresentationFormat,
			ExtDeclaration
		}

		private State mState;
		/// <summary>
		/// Index into Services of the service being searched; the characteristic and descriptor
		/// phases share it, and each phase resets it to 0 when it starts.
		/// </summary>
		private int mServiceIndex;
		private ushort mConnection;
		private LastDescriptor mLastDescriptor;
		/// <summary>
		/// Characteristic that the following descriptor indications attach to; every recognised
		/// declaration clears it, and it is set when an attribute UUID matches a characteristic of
		/// the current service.
		/// </summary>
		private Characteristic mLcChar;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the services of the remote device.
		/// </summary>
		public List<Service.Service> Services { get; private set; }

		#region ConnectionHandle

		private ushort ConnectionHandle
		{
			get { return this.mConnection; }
			set { this.mConnection = value; }
		}

		#endregion

		#endregion Properties

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DiscoverServices"/> class.
		/// </summary>
		/// <param name="central">The local central.</param>
		/// <param name="remote">The remote devices from which the services should be discovered.</param>
		internal DiscoverServices(Central central, Peripheral remote)
			: base(central, remote)
		{
			this.Services = new List<Service.Service>();
			// With None, no descriptor is attached until a 0x2803 declaration has been seen.
			this.mLastDescriptor = LastDescriptor.None;
			this.mLcChar = null;
		}

		#endregion

		#region Methods

		#region Task

		///<inheritdoc/>
		protected override void Start(System.Threading.CancellationToken cancellationToken = default)
		{
			// Without a connection there is no handle to address the GATTC task with, so the task
			// completes at once and no handler is subscribed.
			if (this.Connection.IsConnected == false)
			{
				this.Completed(BleResult.NotConnected);
				return;
			}
			// Frames of this connection are the ones the handler below keeps.
			this.ConnectionHandle = this.Connection.Connection;
			this.mState = State.Service;
			// Subscribing before transmitting lets replies that arrive right after the transmit
			// reach the handler.
			this.Central.Dongle.FrameReceived += OnFrameReceived;
			// Requests all primary services across the full handle range 1 to 0xFFFF. The
			// destination GATTC task instance is the connection handle cast to a byte. The 2 and 0
			// arguments and the zeroed two-byte UUID are passed the same way in every discovery
			// command here.
			this.Central.Dongle.TransmitFrame(new Frame(MessageId.GATTC_DISC_CMD, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GATTC, (byte)this.Connection.Connection), new GattcDiscCmd(GattcOperation.GATTC_DISC_ALL_SVC, //op
																													 2,
																													 0,
																													 1, //start handle
																													 0xFFFF, //end handle
																													 new ByteArray(new byte[2]))));//sevice uuid
		}

		///<inheritdoc/>
		public override bool IsParallelExecutionProhibited(ITask other)
		{
			// Compares exact types, so subclasses of these types are not blocked; any other task
			// may run alongside this one.
			if (other.GetType() == typeof(DiscoverServices) ||
				other.GetType() == typeof(ChangeNotificationTask) ||
				other.GetType() == typeof(ChangeIndicationTask) ||
				other.GetType() == typeof(GattWriteTask))
			{
				return true;
			}
			return false;
		}

		///<inheritdoc/>
		protected override void Cleanup()
		{
			// Unsubscribing keeps frames that arrive after completion from reaching this finished
			// task.
			this.Central.Dongle.FrameReceived -= OnFrameReceived;
			base.Cleanup();
		}

		#endregion

		#region Events

		private void OnFrameReceived(object _, Driver.FrameReceivedEventArgs a)
		{
			// Only GAPC and GATTC frames are checked for a matching connection instance; frames
			// from any other source fall through to the switch unfiltered.
			if (a.Frame.SourceTask.Type == TaskType.TASK_ID_GAPC ||
				a.Frame.SourceTask.Type == TaskType.TASK_ID_GATTC)
			{
				if (a.Frame.SourceTask.Instance != this.ConnectionHandle)
				{
					//message is not for us.
					return;
				}
			}

			switch (a.Frame.Id)
			{
				case MessageId.GATTC_DISC_SVC_IND:
					GattcDiscSvcInd serviceDiscovered = a.Frame.ParameterObject as GattcDiscSvcInd;
					if (serviceDiscovered == null)
					{
						throw new Exception(string.Format("Unexpected object type for message {0}", a.Frame.Id));
					}

					// Service indications that arrive outside the service phase are dropped.
					if (this.mState == State.Service)
					{
						byte[] uuid = ReadUuid(serviceDiscovered.UuidLen, serviceDiscovered.Uuid.ArrayInst);
						if (uuid == null)
						{
							this.Log.Warn($"Service discovered with invalid UUID length (Connection:0x{this.ConnectionHandle:X2} Length:{serviceDiscovered.UuidLen})");
							// break skips only this service; discovery continues with the others.
							break;
						}
						Uuid serviceUuid = new Uuid(uuid);
						this.Log.Debug($"Service discovered (Connection:0x{this.ConnectionHandle:X2} UUID:{serviceUuid} Start:0x{serviceDiscovered.StartHdl:X4} End:0x{serviceDiscovered.EndHdl:X4})");
						// Services are appended in arrival order, and their start and end handles
						// later bound the characteristic and descriptor searches.
						this.Services.Add(new Service.Service(serviceUuid, serviceDiscovered.StartHdl, serviceDiscovered.EndHdl));
					}
					break;

				case MessageId.GATTC_DISC_CHAR_IND:
					GattcDiscCharInd characteristicDiscovered = a.Frame.ParameterObject as GattcDiscCharInd;
					if (characteristicDiscovered == null)
					{
						throw new Exception(string.Format("Unexpected object type for message {0}", a.Frame.Id));
					}

					if (this.mState == State.Characteristic)
					{
						CharacteristicProperties property = (CharacteristicProperties)characteristicDiscovered.Prop;
						byte[] uuid = ReadUuid(characteristicDiscovered.UuidLen, characteristicDiscovered.Uuid.ArrayInst);
						if (uuid == null)
						{
							this.Log.Warn($"Characteristic discovered with invalid UUID length (Connection:0x{this.ConnectionHandle:X2} Length:{characteristicDiscovered.UuidLen})");
							break;
						}
						Uuid characteristicUuid = new Uuid(uuid);
						this.Log.Debug($"Characteristic discovered (Connection:0x{this.ConnectionHandle:X2} Service:{this.Services[this.mServiceIndex].Uuid} Characteristic:{characteristicUuid} ValueHandle:0x{characteristicDiscovered.PointerHdl:X4})");
						// Added to the service at mServiceIndex, whose handle range the last
						// GattcDiscChar command covered; PointerHdl becomes the characteristic's
						// handle.
						this.Services[this.mServiceIndex].AddCharacteristic(new Characteristic(this.Connection, property, characteristicDiscovered.PointerHdl, characteristicUuid));
					}
					break;

				case MessageId.GATTC_DISC_CHAR_DESC_IND:
					GattcDiscCharDescInd descriptorDiscovered = a.Frame.ParameterObject as GattcDiscCharDescInd;
					if (descriptorDiscovered == null)
					{
						throw new Exception(string.Format("Unexpected object type for message {0}", a.Frame.Id));
					}

					if (this.mState == State.Descriptor)
					{
						byte[] uuid = ReadUuid(descriptorDiscovered.UuidLen, descriptorDiscovered.Uuid.ArrayInst);
						if (uuid == null)
						{
							this.Log.Warn($"Descriptor discovered with invalid UUID length (Connection:0x{this.ConnectionHandle:X2} Length:{descriptorDiscovered.UuidLen})");
							break;
						}
						Uuid descriptorUuid = new Uuid(uuid);
						this.Log.Debug($"Descriptor discovered (Connection:0x{this.ConnectionHandle:X2} Handle:0x{descriptorDiscovered.AttrHdl:X4} UUID:{descriptorUuid})");

						// Declaration UUIDs reset the attachment state; a declaration UUID other
						// than the four listed leaves both fields unchanged.
						if (descriptorUuid.IsSigShortDeclaration())
						{
							if (descriptorUuid.Equals(new Uuid("2800")))
							{
								this.mLastDescriptor = LastDescriptor.Declaration;
								this.mLcChar = null;
							}
							else if (descriptorUuid.Equals(new Uuid("2801")))
							{
								this.mLastDescriptor = LastDescriptor.AttributeFormat;
								this.mLcChar = null;
							}
							else if (descriptorUuid.Equals(new Uuid("2802")))
							{
								this.mLastDescriptor = LastDescriptor.AttributePresentationFormat;
								this.mLcChar = null;
							}
							else if (descriptorUuid.Equals(new Uuid("2803")))
							{
								this.mLastDescriptor = LastDescriptor.ExtDeclaration;
								this.mLcChar = null;
							}
						}
						else
						{
							// Non-declaration attributes are used only after a 0x2803 declaration;
							// after 0x2800 to 0x2802 they are ignored.
							if (this.mLastDescriptor == LastDescriptor.ExtDeclaration)
							{
								// A short SIG descriptor is attached only once mLcChar is set. For
								// example, 0x2803, then the characteristic's own UUID (which sets
								// mLcChar), then a Client Characteristic Configuration descriptor,
								// whose handle is also stored in mLcChar.Descriptor.
								if (descriptorUuid.IsSigShortDescriptor() && this.mLcChar != null)
								{
									DescriptorType descriptorType = (DescriptorType)(ushort)descriptorUuid;
									if (descriptorType == DescriptorType.ClientCharacteristicConfiguration)
									{
										this.mLcChar.Descriptor = descriptorDiscovered.AttrHdl;
									}
									this.mLcChar.Descriptors.Add(descriptorType, new Descriptor(this.mLcChar, descriptorType, descriptorDiscovered.AttrHdl));
								}
								else
								{
									// Any other attribute is taken as a characteristic value and
									// matched by UUID against the current service's
									// characteristics; with no match, mLcChar stays as it was,
									// which is null right after a declaration.
									foreach (ICharacteristic ch in this.Services[this.mServiceIndex].Characteristics)
									{
										if (ch.Uuid == descriptorUuid)
										{
											this.mLcChar = (Characteristic)ch;
											break;
										}
									}
								}

							}
						}
					}
					break;

				case MessageId.GATTC_CMP_EVT:
					GattcCmpEvt completeEvent = a.Frame.ParameterObject as GattcCmpEvt;
					if (completeEvent == null)
					{
						throw new Exception(string.Format("Unexpected object type for message {0}", a.Frame.Id));
					}
					// In every phase, AttributeNotFound is handled the same as Success, as the
					// normal end of a search.
					BleResult result = Central.ConvertHostStackErrorCode(completeEvent.Status);
					if (completeEvent.Operation == GattcOperation.GATTC_DISC_ALL_SVC)
					{
						if (result == BleResult.Success ||
						   result == BleResult.AttributeNotFound)
						{
							this.Log.Debug($"Service discovery successful (Connection:0x{this.ConnectionHandle:X2} Services discovered:{this.Services.Count})");
							//don't have any services discovered, so complete this task
							if (this.Services.Count == 0)
							{
								this.Completed(BleResult.Success);
								return;
							}
							this.Log.Debug("Characteristic discovery...");
							//find characteristics for all primary services
							this.mState = State.Characteristic;
							// The characteristic phase starts at the first service, and each
							// completion moves it on by one.
							this.mServiceIndex = 0;
							GattcDiscChar();
						}
						else
						{
							this.Log.Warn($"Service discovery failed (Connection:0x{this.ConnectionHandle:X2} Result:{completeEvent.Status})");
							this.Completed(result);
						}
					}
					else if (completeEvent.Operation == GattcOperation.GATTC_DISC_ALL_CHAR)
					{
						if (result == BleResult.Success ||
						   result == BleResult.AttributeNotFound)
						{
							// For example, with 3 services, the completions at index 0 and 1
							// advance to 1 and 2; the completion at index 2 meets 2+1>=3 and
							// starts the descriptor phase.
							if (this.mServiceIndex + 1 >= Services.Count)
							{
								this.Log.Debug($"Characteristic discovery successful (Connection:0x{this.ConnectionHandle:X2})");
								this.Log.Debug("Descriptor discovery...");
								this.mState = State.Descriptor;
								GattcDiscDesc(true);
								return;
							}

							this.mServiceIndex += 1;
							GattcDiscChar();
						}
						else
						{
							this.Log.Warn($"Characteristic discovery failed (Connection:0x{this.ConnectionHandle:X2} Result:{completeEvent.Status})");
							this.Completed(result);
						}
					}
					else if (completeEvent.Operation == GattcOperation.GATTC_DISC_DESC_CHAR)
					{
						if (result == BleResult.Success ||
						   result == BleResult.AttributeNotFound)
						{
							// false moves mServiceIndex past the service just searched before the
							// next one is looked for.
							GattcDiscDesc(false);
						}
						else
						{
							this.Log.Warn($"Descriptor discovery failed (Connection:0x{this.ConnectionHandle:X2} Result:{completeEvent.Status})");
							this.Completed(result);
						}
					}
					else
					{
						// A completion for any other operation ends the task with a protocol
						// error.
						this.Log.Error("Unexpected message in service discovery");
						this.Completed(BleResult.ProtocolError);
					}
					break;

				// Included-service indications are ignored.
				case MessageId.GATTC_DISC_SVC_INCL_IND:
					break;

				case MessageId.GAPC_DISCONNECT_IND:
					GapcDisconnectInd discInd = a.Frame.ParameterObject as GapcDisconnectInd;

					if (discInd == null)
					{
						throw new Exception(string.Format("Unexpected object type for message {0}", a.Frame.Id));
					}

					// The handle in the parameters is checked as well, so only a disconnection of
					// this connection ends the task.
					if (discInd.Conhdl == this.ConnectionHandle)
					{
						this.Completed(BleResult.LinkLost);
					}
					break;
			}
		}

		/// <summary>
		/// Returns the first length bytes of source in reversed order, or null when source is null
		/// or length is negative or larger than the source. A length of 0 gives an empty array, not
		/// null. For example, length 2 and source {0x0D, 0x18, ...} give {0x18, 0x0D}.
		/// </summary>
		private static byte[] ReadUuid(long length, System.Array source)
		{
			if (source == null || length < 0 || length > source.Length)
			{
				return null;
			}
			byte[] uuid = new byte[length];
			System.Array.Copy(source, 0, uuid, 0, uuid.Length);
			System.Array.Reverse(uuid);
			return uuid;
		}

		/// <summary>
		/// Requests every characteristic within the handle range of the service at mServiceIndex;
		/// the caller must have set that index to a valid position in Services.
		/// </summary>
		private void GattcDiscChar()
		{
			this.Log.Debug($"Characteristic discovery (Connection:0x{this.ConnectionHandle:X2} StartHandle:0x{Services[this.mServiceIndex].StartHandle:X4} EndHandle:0x{Services[this.mServiceIndex].EndHandle:X4})");
			this.Central.Dongle.TransmitFrame(new Frame(MessageId.GATTC_DISC_CMD, //msg
															new TaskId(TaskType.TASK_ID_APP), //src
															new TaskId(TaskType.TASK_ID_GATTC, (byte)this.Connection.Connection), //dst
															new GattcDiscCmd(GattcOperation.GATTC_DISC_ALL_CHAR, //op
																			2,
																			0,
																			Services[this.mServiceIndex].StartHandle, //start handle
																			Services[this.mServiceIndex].EndHandle,// end handle
																			new ByteArray(new byte[2]))));//uuid
		}

		/// <summary>
		/// next true restarts at the first service and false moves past the current one. It sends
		/// descriptor discovery for the first remaining service with at least one Notify or
		/// Indicate characteristic and returns, and services without one are skipped. For example,
		/// if of 3 services only index 2 notifies, 0 and 1 are skipped and 2 is searched; its
		/// completion moves the index to 3 and completes the task.
		/// </summary>
		private void GattcDiscDesc(bool next = false)
		{
			if (next == true)
			{
				this.mServiceIndex = 0;
			}
			else
			{
				this.mServiceIndex += 1;
			}

			while (this.mServiceIndex < Services.Count)
			{
				bool charWithDesc = false;
				foreach (ICharacteristic ch in this.Services[this.mServiceIndex].Characteristics)
				{
					if ((ch.Property & (CharacteristicProperties.Notify | CharacteristicProperties.Indicate)) != 0)
					{
						charWithDesc = true;
						break;
					}
				}
				if (charWithDesc == true)
				{
					this.Log.Debug($"Descriptor discovery for service {this.Services[this.mServiceIndex].Uuid} (Connection:0x{this.ConnectionHandle:X2} StartHandle:0x{Services[this.mServiceIndex].StartHandle:X4} EndHandle:0x{Services[this.mServiceIndex].EndHandle:X4})");
					this.Central.Dongle.TransmitFrame(new Frame(MessageId.GATTC_DISC_CMD, //msg
																new TaskId(TaskType.TASK_ID_APP), //src
																new TaskId(TaskType.TASK_ID_GATTC, (byte)this.Connection.Connection), //dst
																new GattcDiscCmd(GattcOperation.GATTC_DISC_DESC_CHAR, //op
																				2,
																				0,
																				Services[this.mServiceIndex].StartHandle, //start handle
																				Services[this.mServiceIndex].EndHandle,// end handle
																				new ByteArray(new byte[2]))));//uuid

					// Returning keeps a single command outstanding; the next GATTC_CMP_EVT resumes
					// the loop from this index.
					return;
				}
				else
				{
					this.Log.Debug($"Descriptor discovery for service {this.Services[this.mServiceIndex].Uuid} skipped (StartHandle:0x{Services[this.mServiceIndex].StartHandle:X4} EndHandle:0x{Services[this.mServiceIndex].EndHandle:X4})");
					this.mServiceIndex += 1;
				}
			}
			//discovery complete here
			this.Log.Debug($"Descriptor discovery successful (Connection:0x{this.ConnectionHandle})");
			// Also reached at once when no service has a notifying or indicating characteristic.
			this.Completed(BleResult.Success);
		}

		#endregion Events

		#region Diagnostics
		
		/// <inheritdoc/>
		public override string ToString()
		{
			// Shows the connection handle in hexadecimal.
			return $"Discover Services (Connection:0x{this.Connection.Connection:X2})";
		}

		#endregion

		#endregion Methods
	}
}
