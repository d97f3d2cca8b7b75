/*
 * Serves a local GATT attribute table to connected peers over ATT. Added services are flattened
 * into one list of GattCharacteristic entries, which is rebuilt from scratch whenever a service is
 * added or raises Changed. Host controller events from known connections are answered from that
 * list: discovery, read and write requests get a response or an ATT error through HostController,
 * and write commands are applied without any reply. The constructor subscribes to the host
 * controller and Dispose must be called to detach from it and from every service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gatt;
using Talralor.Bluetooth.Hci.Att;
using Talralor.Bluetooth.Hci.Common;
using Talralor.DotNETLibrary.Log;

namespace Talralor.Bluetooth.Hci.Adapter
{
    /// <summary>
    /// This Gatts class implements the IGatts interface
    /// </summary>
    public sealed class Gatts : IGatts, IDisposable
    {
        /// <summary>
        /// Represents a Gatts object with a reference to Adapter.
        /// </summary>
        private readonly IAdapter adapter;

        /// <summary>
        /// Represents a list of services.
        /// </summary>
        private readonly IList<IGattsService> services;

        /// <summary>
        /// Represents a log to print out to the log file.
        /// </summary>
        private readonly ILog log;

        /// <summary>
        /// Represents a list of ATT values.
        /// </summary>
        private List<GattCharacteristic> values;

        /// <summary>
        /// A reference to IAdapter
        /// </summary>
        public IAdapter Adapter
        {
            get
            {
                return adapter;
            }
        }

        /// <summary>
        /// A reference to IGattsService
        /// </summary>
        public IList<IGattsService> Services
        {
            get
            {
                return services;
            }
        }

        /// <summary>
        /// A reference to ILog
        /// </summary>
        public ILog Log
        {
            get
            {
                return log;
            }
        }

        /// <summary>
        /// Represents a list of Att Values.
        /// </summary>
        private List<GattCharacteristic> Values
        {
            get
            {
                return values;
            }
            set
            {
                values = value;
            }
        }

        /// <summary>
        /// Represents a host controller of Adapter.
        /// </summary>
        private HostController HostController
        {
            get
            {
                // The cast needs the concrete Adapter class. Any other IAdapter implementation
                // throws InvalidCastException here, and the constructor reaches this property, so
                // construction needs that class too.
                return ((Adapter)Adapter).HostController;
            }
        }

        /// <summary>
        /// This constructor will create a Gatts object with Adapter.
        /// </summary>
        /// <param name="adapter">The adapter</param>
        internal Gatts(IAdapter adapter)
        {
            this.adapter = adapter;
            services = new List<IGattsService>();
            Values = new List<GattCharacteristic>();
            // Every host controller event now reaches the two-argument handler until Dispose
            // removes it. The method group binds to the overload whose signature matches the
            // event's delegate.
            HostController.EventReceived += AttValues_EventReceived;
        }

        /// <summary>
        /// This method will handle the Gatt service UUID
        /// </summary>
        /// <param name="uuid">Represents the Gatt service UUID</param>
        /// <returns>A GattService object</returns>
        public IGattsService Add(Uuid uuid)
        {
            // The service is built against the same adapter, so its attributes live in the same
            // handle space as the other services.
            GattsService service = new GattsService(Adapter, uuid);
            // Subscribing to Changed keeps handles and values in step with later edits to the
            // service, since each change rebuilds the whole table.
            service.Changed += AttValues_EventReceived;
            Services.Add(service);
            // The table is rebuilt at once so the new service's attributes can be found by handle
            // before any Changed event fires.
            AttValues_EventReceived();
            return service;
        }

        /// <summary>
        /// This method will find Uuid from the GattService
        /// </summary>
        /// <param name="uuid">Represents the Uuid</param>
        /// <returns>If Uuid from GattService is equal with uuid from parameters return GattServices otherwise NULL.</returns>
        public IGattsService Find(Uuid uuid)
        {
            // Only the first service with an equal UUID is returned, so duplicates after it cannot
            // be reached here; null comes back when none match.
            return Services.FirstOrDefault(service => service.Uuid.Equals(uuid));
        }

        /// <summary>
        /// This method will find att value handle.
        /// </summary>
        /// <param name="handle">The handle to find att value from list</param>
        /// <returns>A list of att value or NULL.</returns>
        private GattCharacteristic FindValue(ushort handle)
        {
            // Linear scan in table order that returns the first entry with that handle, or null.
            // Read, blob read, write and write command handling all rely on it.
            foreach (GattCharacteristic value in Values)
            {
                if (value.Handle == handle) return value;
            }
            return null;
        }

        /// <summary>
        /// This method will re-calculate att value.
        /// </summary>
        private void AttValues_EventReceived()
        {
            // Numbering restarts from zero on every rebuild. Handles are passed by ref so each
            // service continues from where the previous one stopped, which makes handles depend on
            // the order of the Services list.
            ushort handle = 0;
            List<GattCharacteristic> value = new List<GattCharacteristic>();
            // Services that are not GattsService instances add no attributes and take no handles.
            foreach (IGattsService service in Services)
            {
                (service as GattsService)?.AppendAttributes(value, ref handle);
            }
            // The whole list is replaced instead of edited in place. Request handlers look entries
            // up through this property, so they see the rebuilt table from then on.
            Values = value;
        }

        /// <summary>
        /// This method will check the Mode.
        /// </summary>
        /// <param name="a">Represent security mode</param>
        /// <param name="b">Represent security mode</param>
        /// <returns>If mode are the same return true otherwise false.</returns>
        private bool HasSecurityLevel(ConnectionSecurity a, ConnectionSecurity b)
        {
            // Here a is the security an attribute requires and b is the security of the
            // connection. A null requirement lets any connection through.
            if (a == null) return true; // no security required

            // Unless the requirement is null, a connection whose Mode is not 1 always fails, even
            // if the requirement itself is Mode 2.
            if (b.Mode != 1) return false; // no security available

            // For a Mode 1 requirement the connection must reach the same level or higher.
            // Example: required Level 3 and connection Level 2 gives false, while connection Level
            // 4 gives true.
            if (a.Mode == 1)
            {
                return (b.Level >= a.Level); // At least same level
            }
            else
            {
                if (a.Mode == 2)
                {
                    // A Mode 2 requirement is mapped onto Mode 1 levels: Level 1 needs connection
                    // Level 2 or more, Level 2 needs Level 3 or more, and any other level is
                    // refused.
                    switch (a.Level)
                    {
                        case 1: // Unauthenticated pairing with data signing
                            return (b.Level >= 2); // At least unauthenticated pairing with encryption
                        case 2: // Authenticated pairing with data signing
                            return (b.Level >= 3); // Authenticated pairing with encryption
                        default:
                            return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This method will get attribute max read
        /// </summary>
        /// <param name="mode">Read mode</param>
        /// <param name="mtu">mtu</param>
        /// <returns>Attr max read</returns>
        private int GetAttrMaxRead(int mode, int mtu)
        {
            // Callers pass the attribute value length as mode, so the result is that length capped
            // at 253.
            int attrMaxRead = Math.Min(253, mode);
            // The four bytes subtracted are the response opcode, the length byte and the 2-byte
            // handle. Example: ATT_MTU 23 and a 30-byte value give Min(19, 30) = 19.
            attrMaxRead = Math.Min(mtu - 4, attrMaxRead);
            return attrMaxRead;
        }

        /// <summary>
        /// This method will get the max length of an attribute group value.
        /// </summary>
        /// <param name="left">The value length</param>
        /// <param name="mtu">The ATT_MTU of GATT Bearer</param>
        /// <returns>The determined attribute group value length.</returns>
        private int GetScAttrGroup(int left, int mtu)
        {
            // Callers pass the group value length as left, and it is capped at 251.
            int attrLength = Math.Min(251, left);
            // The six bytes subtracted are the opcode, the length byte and the two 2-byte handles.
            // Example: ATT_MTU 23 and a 16-byte value give Min(17, 16) = 16.
            attrLength = Math.Min(mtu - 6, attrLength);
            return attrLength;
        }

        /// <summary>
		/// This method will handle the event received.
		/// </summary>
		/// <param name="sender">The sender of event</param>
		/// <param name="e">The EventArgs</param>
        private void AttValues_EventReceived(object sender, EventArgs e)
        {
            // Adapter for the service Changed event: its arguments are ignored and the table is
            // rebuilt.
            AttValues_EventReceived();
        }

        /// <summary>
        /// This method will handle the event received.
        /// </summary>
        /// <param name="sender">The sender of event</param>
        /// <param name="e">The EventArgs</param>
        private void AttValues_EventReceived(object sender, BleEventReceivedEventArgs e)
        {
            // Only connection events are handled. Any other event type, and any event from a
            // connection the adapter does not know, is dropped without sending a response.
            ConnectionEvent connectionEvent = e.Event as ConnectionEvent;
            if (connectionEvent == null)
            {
                return;
            }
            IConnection connection = Adapter.Connections.Find(connectionEvent.ConnectionHandle);
            if (connection == null)
            {
                return;
            }
            // Every request type that is handled sends exactly one response or one error back on
            // the same connection, except AttWriteCommand, which never answers.
            switch (e.Event.EventId)
            {
                case BleEventId.AttFindInformationRequest:
                    if (e.Event is AttFindInformationRequestEvent findInformationRequest)
                    {
                        // A start handle of 0, or an end handle below the start, is answered with
                        // InvalidHandle and nothing is looked up.
                        if (findInformationRequest.StartingHandle != 0 &&
                            findInformationRequest.EndingHandle >= findInformationRequest.StartingHandle)
                        {
                            // Guess max number of discovery items
                            int maxItems = 1;
                            List<AttFindInformationData> informationData = new List<AttFindInformationData>();
                            for (int i = 0; i < Values.Count; i++)
                            {
                                GattCharacteristic value = Values[i];
                                if (value.Handle >= findInformationRequest.StartingHandle &&
                                    value.Handle <= findInformationRequest.EndingHandle)
                                {
                                    if (informationData.Count == 0)
                                    {
                                        // The first match sets the page size: two bytes for opcode
                                        // and format, then 2 bytes of handle plus the UUID per
                                        // entry. Example: ATT_MTU 23 with UUID Length 2 gives 21 /
                                        // 4 = 5 items, and with Length 16 gives 21 / 18 = 1 item.
                                        maxItems = (connection.AttMtu - 1 - 1) / (2 + value.Uuid.Length);
                                    }
                                    else if (informationData.Count >= maxItems /* Max items found */ ||
                                             informationData.First().Uuid.Length != value.Uuid.Length /* Uuid length changed, likely switch 128-bit/16-bit in result */)
                                    {
                                        // The scan stops at the first entry that would overflow
                                        // the page or change the UUID length, because one response
                                        // carries a single format. Later handles are left for a
                                        // following request.
                                        break;
                                    }
                                    informationData.Add(new AttFindInformationData(value.Handle, value.Uuid));
                                }
                            }
                            // An empty result after a valid range is answered with
                            // AttributeNotFound, reported at the starting handle.
                            if (informationData.Count > 0)
                            {
                                HostController.AttFindInformationResponse(findInformationRequest.ConnectionHandle, informationData);
                            }
                            else
                            {
                                HostController.AttErrorResponse(findInformationRequest.ConnectionHandle, AttOpCode.FindInformationRequest, findInformationRequest.StartingHandle, AttErrorCode.AttributeNotFound);
                            }
                        }
                        else
                        {
                            HostController.AttErrorResponse(findInformationRequest.ConnectionHandle, AttOpCode.FindInformationRequest, findInformationRequest.StartingHandle, AttErrorCode.InvalidHandle);
                        }
                    }
                    break;
                case BleEventId.AttReadByTypeRequest:
                    if (e.Event is AttReadByTypeRequestEvent readByTypeRequest)
                    {
                        // Same range rule as discovery: a start handle of 0, or an end handle
                        // below the start, gives InvalidHandle.
                        if (readByTypeRequest.StartingHandle != 0 &&
                            readByTypeRequest.EndingHandle >= readByTypeRequest.StartingHandle)
                        {
                            // Guess max number of items
                            int maxItems = 1;
                            int attrMaxRead = 0;
                            List<AttTypeAttributeData> typeAttributeData = new List<AttTypeAttributeData>();
                            for (int i = 0; i < Values.Count; i++)
                            {
                                GattCharacteristic value = Values[i];
                                // An entry counts only if it lies in the range, has exactly the
                                // requested type, has the Read property and passes the
                                // connection's read security. Entries failing any test are skipped
                                // without an error.
                                if (value.Handle >= readByTypeRequest.StartingHandle &&
                                    value.Handle <= readByTypeRequest.EndingHandle &&
                                    readByTypeRequest.AttributeType.Equals(value.Uuid) &&
                                    value.Properties.HasFlag(CharacteristicProperties.Read) &&
                                    HasSecurityLevel(value.ReadSecurity, connection.Security))
                                {
                                    if (typeAttributeData.Count == 0)
                                    {
                                        // The first match fixes the per-item value length for the
                                        // whole response. Example: ATT_MTU 23 and a 2-byte value
                                        // give attrMaxRead 2, so maxItems is 21 / (2 + 2) = 5.
                                        attrMaxRead = GetAttrMaxRead(value.Value.Length, connection.AttMtu);
                                        maxItems = (connection.AttMtu - 1 - 1) / (2 + attrMaxRead);
                                    }
                                    else if (typeAttributeData.Count >= maxItems /* Max items found */ ||
                                             attrMaxRead != GetAttrMaxRead(value.Value.Length, connection.AttMtu) /* Max read changed */)
                                    {
                                        // The scan stops once the page is full or an entry's
                                        // capped length differs from the first one, because every
                                        // item in one response shares the same length.
                                        break;
                                    }
                                    // Longer values are cut to attrMaxRead; attributes without the
                                    // Read property or with unmet ReadSecurity are skipped above.
                                    var valueLength = value.Value.Length > attrMaxRead ? attrMaxRead : value.Value.Length;
                                    // ToArray copies the prefix, so the response never shares the
                                    // characteristic's own buffer.
                                    typeAttributeData.Add(new AttTypeAttributeData(value.Handle, new ArraySegment<byte>(value.Value, 0, valueLength).ToArray()));
                                }
                            }
                            if (typeAttributeData.Count > 0)
                            {
                                HostController.AttReadByTypeResponse(readByTypeRequest.ConnectionHandle, typeAttributeData);
                            }
                            else
                            {
                                HostController.AttErrorResponse(readByTypeRequest.ConnectionHandle, AttOpCode.ReadByTypeRequest, readByTypeRequest.StartingHandle, AttErrorCode.AttributeNotFound);
                            }
                        }
                        else
                        {
                            HostController.AttErrorResponse(readByTypeRequest.ConnectionHandle, AttOpCode.ReadByTypeRequest, readByTypeRequest.StartingHandle, AttErrorCode.InvalidHandle);
                        }
                    }
                    break;
                case BleEventId.AttReadByGroupTypeRequest:
                    if (e.Event is AttReadByGroupTypeRequestEvent readByGroupTypeRequest)
                    {
                        // A start handle of 0, or an end handle below the start, is answered with
                        // InvalidHandle.
                        if (readByGroupTypeRequest.StartingHandle != 0 &&
                            readByGroupTypeRequest.EndingHandle >= readByGroupTypeRequest.StartingHandle)
                        {
                            // Guess max number of items
                            int maxItems = 1;
                            int groupDataLength = 0;
                            List<AttGroupTypeAttributeData> groupTypeAttributeData = new List<AttGroupTypeAttributeData>();
                            for (int i = 0; i < Values.Count; i++)
                            {
                                GattCharacteristic value = Values[i];
                                if (value.Handle >= readByGroupTypeRequest.StartingHandle &&
                                    value.Handle <= readByGroupTypeRequest.EndingHandle)
                                {
                                    // Only GattDeclarationAttribute entries carry an end-of-group
                                    // handle. Any other entry in the range is passed over even if
                                    // its UUID matches.
                                    GattDeclarationAttribute groupValue = value as GattDeclarationAttribute;
                                    if (groupValue != null && readByGroupTypeRequest.AttributeGroupType.Equals(value.Uuid))
                                    {
                                        if (groupTypeAttributeData.Count == 0)
                                        {
                                            groupDataLength = GetScAttrGroup(groupValue.Value.Length, connection.AttMtu);
                                            // Each item takes four bytes for its start and end
                                            // handles plus the value. Example: ATT_MTU 23 and a
                                            // 16-byte UUID value give 21 / 20 = 1 item per
                                            // response.
                                            maxItems = (connection.AttMtu - 1 - 1) / (4 + groupDataLength);
                                        }
                                        else if (groupTypeAttributeData.Count >= maxItems /* Max items found */ ||
                                                 groupTypeAttributeData.First().Value.Length !=
                                                 GetScAttrGroup(groupValue.Value.Length, connection.AttMtu) /* Value length changed */)
                                        {
                                            // The scan stops once the page is full or a value
                                            // would be cut to a different length than the first
                                            // item, so all items share one length.
                                            break;
                                        }
                                        // Longer values are cut to the first item's length.
                                        // Shorter or equal values are passed as the declaration's
                                        // own array, with no copy made.
                                        if (groupValue.Value.Length > groupDataLength)
                                        {
                                            byte[] groupData = new byte[groupDataLength];
                                            Array.Copy(groupValue.Value, groupData, groupDataLength);
                                            groupTypeAttributeData.Add(new AttGroupTypeAttributeData(groupValue.Handle, groupValue.EndGroupHandle, groupData));
                                        }
                                        else
                                        {
                                            groupTypeAttributeData.Add(new AttGroupTypeAttributeData(groupValue.Handle, groupValue.EndGroupHandle, groupValue.Value));
                                        }
                                    }
                                }
                            }
                            if (groupTypeAttributeData.Count > 0)
                            {
                                HostController.AttReadByGroupTypeResponse(readByGroupTypeRequest.ConnectionHandle, groupTypeAttributeData);
                            }
                            else
                            {
                                HostController.AttErrorResponse(readByGroupTypeRequest.ConnectionHandle, AttOpCode.ReadByGroupTypeRequest, readByGroupTypeRequest.StartingHandle, AttErrorCode.AttributeNotFound);
                            }
                        }
                        else
                        {
                            HostController.AttErrorResponse(readByGroupTypeRequest.ConnectionHandle, AttOpCode.ReadByGroupTypeRequest, readByGroupTypeRequest.StartingHandle, AttErrorCode.InvalidHandle);
                        }
                    }
                    break;
                case BleEventId.AttReadRequest:
                    if (e.Event is AttReadRequestEvent readRequest)
                    {
                        // Handles with no entry in the current table get InvalidHandle. The later
                        // checks run in order: Read property first, then security, so
                        // ReadNotPermitted takes precedence over InsufficientAuthentication.
                        GattCharacteristic attValue = FindValue(readRequest.Handle);
                        if (attValue != null)
                        {
                            if (attValue.Properties.HasFlag(CharacteristicProperties.Read))
                            {
                                if (HasSecurityLevel(attValue.ReadSecurity, connection.Security))
                                {
                                    byte[] attrRead = attValue.Value;
                                    // The response holds one opcode byte, so at most ATT_MTU - 1
                                    // bytes of the value are sent. Example: a 30-byte value on
                                    // ATT_MTU 23 returns its first 22 bytes.
                                    byte[] value = new byte[Math.Min(attrRead.Length, connection.AttMtu - 1)];
                                    Array.Copy(attrRead, 0, value, 0, value.Length);
                                    HostController.AttReadResponse(readRequest.ConnectionHandle, value);
                                }
                                else
                                {
                                    HostController.AttErrorResponse(readRequest.ConnectionHandle, AttOpCode.ReadRequest, readRequest.Handle, AttErrorCode.InsufficientAuthentication);
                                }
                            }
                            else
                            {
                                HostController.AttErrorResponse(readRequest.ConnectionHandle, AttOpCode.ReadRequest, readRequest.Handle, AttErrorCode.ReadNotPermitted);
                            }
                        }
                        else
                        {
                            HostController.AttErrorResponse(readRequest.ConnectionHandle, AttOpCode.ReadRequest, readRequest.Handle, AttErrorCode.InvalidHandle);
                        }
                    }
                    break;
                case BleEventId.AttReadBlobRequest:
                    if (e.Event is AttReadBlobRequestEvent readBlobRequest)
                    {
                        GattCharacteristic attValue = FindValue(readBlobRequest.Handle);
                        if (attValue != null)
                        {
                            if (attValue.Properties.HasFlag(CharacteristicProperties.Read))
                            {
                                if (HasSecurityLevel(attValue.ReadSecurity, connection.Security))
                                {
                                    byte[] value = attValue.Value;
                                    // An offset inside the value returns the next slice of at most
                                    // ATT_MTU - 1 bytes. Example: length 30, offset 22 and ATT_MTU
                                    // 23 return the last 8 bytes.
                                    if (readBlobRequest.Offset < value.Length)
                                    {
                                        byte[] responseValue = new byte[Math.Min(value.Length - readBlobRequest.Offset,
                                            connection.AttMtu - 1)];
                                        Array.Copy(value, readBlobRequest.Offset, responseValue, 0,
                                            responseValue.Length);
                                        HostController.AttReadBlobResponse(readBlobRequest.ConnectionHandle, responseValue);
                                    }
                                    else if (readBlobRequest.Offset == value.Length)
                                    {
                                        // An offset exactly at the end returns an empty value
                                        // rather than an error.
                                        HostController.AttReadBlobResponse(readBlobRequest.ConnectionHandle, new byte[0]);
                                    }
                                    else
                                    {
                                        // Any offset beyond the end of the value is answered with
                                        // InvalidOffset.
                                        HostController.AttErrorResponse(readBlobRequest.ConnectionHandle, AttOpCode.ReadBlobRequest, readBlobRequest.Handle, AttErrorCode.InvalidOffset);
                                    }
                                }
                                else
                                {
                                    HostController.AttErrorResponse(readBlobRequest.ConnectionHandle, AttOpCode.ReadBlobRequest, readBlobRequest.Handle, AttErrorCode.InsufficientAuthentication);
                                }
                            }
                            else
                            {
                                HostController.AttErrorResponse(readBlobRequest.ConnectionHandle, AttOpCode.ReadBlobRequest, readBlobRequest.Handle, AttErrorCode.ReadNotPermitted);
                            }
                        }
                        else
                        {
                            HostController.AttErrorResponse(readBlobRequest.ConnectionHandle, AttOpCode.ReadBlobRequest, readBlobRequest.Handle, AttErrorCode.InvalidHandle);
                        }
                    }
                    break;
                case BleEventId.AttWriteRequest:
                    if (e.Event is AttWriteRequestEvent attWriteRequest)
                    {
                        GattCharacteristic attValue = FindValue(attWriteRequest.Handle);
                        if (attValue != null)
                        {
                            if (attValue.Properties.HasFlag(CharacteristicProperties.Write))
                            {
                                if (HasSecurityLevel(attValue.WriteSecurity, connection.Security))
                                {
                                    // Write stores the data as the new value and raises Written
                                    // before the write response is sent, so subscribers run first.
                                    attValue.Write(WriteType.WriteRequest, attWriteRequest.Data);
                                    HostController.AttWriteResponse(attWriteRequest.ConnectionHandle);
                                }
                                else
                                {
                                    HostController.AttErrorResponse(attWriteRequest.ConnectionHandle, AttOpCode.WriteRequest, attWriteRequest.Handle, AttErrorCode.InsufficientAuthentication);
                                }
                            }
                            else
                            {
                                HostController.AttErrorResponse(attWriteRequest.ConnectionHandle, AttOpCode.WriteRequest, attWriteRequest.Handle, AttErrorCode.WriteNotPermitted);
                            }
                        }
                        else
                        {
                            HostController.AttErrorResponse(attWriteRequest.ConnectionHandle, AttOpCode.WriteRequest, attWriteRequest.Handle, AttErrorCode.InvalidHandle);
                        }
                    }
                    break;
                case BleEventId.AttPrepareWriteRequest:
                case BleEventId.AttExecuteWriteRequest:
                    // Prepared and executed writes are refused with RequestNotSupported, echoing
                    // the request's own opcode and reporting handle 0.
                    if (e.Event is AttEvent exec)
                    {
                        HostController.AttErrorResponse(exec.ConnectionHandle, exec.OpCode, 0, AttErrorCode.RequestNotSupported);
                    }
                    break;
                case BleEventId.AttWriteCommand:
                    if (e.Event is AttWriteCommandEvent attWriteCommand)
                    {
                        GattCharacteristic attValue = FindValue(attWriteCommand.Handle);
                        // A write command gets no reply, so an unknown handle, a missing
                        // WriteWithoutResponse property or unmet write security are all ignored
                        // silently.
                        if (attValue != null && attValue.Properties.HasFlag(CharacteristicProperties.WriteWithoutResponse) &&
                            HasSecurityLevel(attValue.WriteSecurity, connection.Security))
                        {
                            attValue.Write(WriteType.WriteCommand, attWriteCommand.Data);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// This method will dispose values and services.
        /// </summary>
        public void Dispose()
        {
            // Detaching from the host controller first stops new requests from reaching the table
            // while the services are torn down.
            HostController.EventReceived -= AttValues_EventReceived;
            // Each service is unhooked from Changed before it is disposed, so disposing it cannot
            // trigger another rebuild through this object.
            foreach (IGattsService service in Services)
            {
                GattsService gattsService = service as GattsService;
                if (gattsService != null)
                {
                    gattsService.Changed -= AttValues_EventReceived;
                }
                ((IDisposable)service).Dispose();
            }
        }
    }
}
