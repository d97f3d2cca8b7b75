/*
 * Keeps subscriber lists for a set of handler delegates and turns typed arguments into framed
 * command byte arrays. Each event's add and remove accessors update one delegate field with a
 * compare-and-swap retry loop. As a result, concurrent subscribers never drop each other's
 * handlers, and any read of a field sees a whole invocation list. Every builder returns a new
 * array laid out as 0x00, the payload length, a class byte, a command byte and then the payload,
 * with 16- and 32-bit values written low byte first. The builders read no instance state and can
 * be called in any order. The variable-length builders also write the data length inside the
 * payload before appending the data.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.System;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;

namespace Talralor.BleLibrary.BlueGiga.BGAPI
{
    internal sealed partial class BgApiEventHub
    {
        #region Responses Events

        /// <summary>
        /// Subscribers are kept in lemp. The accessors below show the lock-free pattern that every
        /// event in this region repeats with its own field and delegate type.
        /// </summary>
        internal event BLE.Responses.System.SystemResponseHandler1 Booted
        {
            add
            {
                BLE.Responses.System.SystemResponseHandler1 _newSystem_Response;
                // The field is read once before the loop. Later passes reuse the value
                // CompareExchange returned instead of reading the field again.
                BLE.Responses.System.SystemResponseHandler1 _oldSystem_Response = lemp;
                do
                {
                    // The loop exit casts both sides to object, so it tests reference identity,
                    // which is what CompareExchange reports. The overloaded delegate equality
                    // would treat two separate lists with the same targets as equal.
                    _newSystem_Response = _oldSystem_Response;
                    // Delegates are immutable, so Combine builds a new list and leaves the
                    // snapshot untouched. Combining with a null value returns the snapshot itself,
                    // and the exchange then stores the same list again.
                    BLE.Responses.System.SystemResponseHandler1 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler1)Delegate.Combine(_newSystem_Response, value);
                    // CompareExchange stores the new list only if lemp still holds the snapshot,
                    // and it returns whatever lemp held. If another thread changed the field in
                    // between, the returned list differs, so the loop retries on top of it and
                    // neither change is lost.
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler1>(ref lemp, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
            remove
            {
                BLE.Responses.System.SystemResponseHandler1 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler1 _oldSystem_Response = lemp;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    // Remove takes out the last occurrence of value. If value was never added, the
                    // same list comes back and the exchange leaves the field as it was. Removing
                    // the only handler leaves lemp null.
                    BLE.Responses.System.SystemResponseHandler1 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler1)Delegate.Remove(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler1>(ref lemp, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
        }

        /// <summary>
        /// DebugReceived keeps its handlers in lemq. A subscription never blocks; it only repeats
        /// the combine when another thread wins the exchange.
        /// </summary>
        internal event BLE.Responses.System.SystemResponseHandler2 DebugReceived
        {
            add
            {
                BLE.Responses.System.SystemResponseHandler2 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler2 _oldSystem_Response = lemq;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler2 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler2)Delegate.Combine(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler2>(ref lemq, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
            remove
            {
                BLE.Responses.System.SystemResponseHandler2 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler2 _oldSystem_Response = lemq;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler2 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler2)Delegate.Remove(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler2>(ref lemq, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
        }

        /// <summary>
        /// Handlers for AddressGetResponse live in addressGetResponseHandlers.
        /// </summary>
        internal event BLE.Responses.System.AddressGetResponseHandler AddressGetResponse
        {
            add
            {
                BLE.Responses.System.AddressGetResponseHandler _newSystem_Response;
                BLE.Responses.System.AddressGetResponseHandler _oldSystem_Response = addressGetResponseHandlers;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.AddressGetResponseHandler _tmpSystem_Response = (BLE.Responses.System.AddressGetResponseHandler)Delegate.Combine(_newSystem_Response, value);
                    // Example: threads A and B both snapshot a null list. A installs [a]. B's
                    // exchange then returns [a] instead of null, so B retries and installs [a, b].
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.AddressGetResponseHandler>(ref addressGetResponseHandlers, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
            remove
            {
                BLE.Responses.System.AddressGetResponseHandler _newSystem_Response;
                BLE.Responses.System.AddressGetResponseHandler _oldSystem_Response = addressGetResponseHandlers;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    // On each retry, Remove is applied to the list just returned. A handler added
                    // concurrently by another thread is kept while this one is taken out.
                    BLE.Responses.System.AddressGetResponseHandler _tmpSystem_Response = (BLE.Responses.System.AddressGetResponseHandler)Delegate.Remove(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.AddressGetResponseHandler>(ref addressGetResponseHandlers, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
        }

        /// <summary>
        /// HardwareIoChanged stores its list in lems. An add and a remove on lems can interleave;
        /// whichever exchange fails re-applies its own change to the list the other one stored.
        /// </summary>
        internal event BLE.Responses.System.SystemResponseHandler22 HardwareIoChanged
        {
            add
            {
                BLE.Responses.System.SystemResponseHandler22 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler22 _oldSystem_Response = lems;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler22 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler22)Delegate.Combine(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler22>(ref lems, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
            remove
            {
                BLE.Responses.System.SystemResponseHandler22 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler22 _oldSystem_Response = lems;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler22 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler22)Delegate.Remove(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler22>(ref lems, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
        }

        /// <summary>
        /// SoftTimerFired uses lemt. Subscribing the same handler twice stores it twice, and each
        /// remove takes out one copy.
        /// </summary>
        internal event BLE.Responses.System.SystemResponseHandler3 SoftTimerFired
        {
            add
            {
                BLE.Responses.System.SystemResponseHandler3 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler3 _oldSystem_Response = lemt;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler3 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler3)Delegate.Combine(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler3>(ref lemt, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
            remove
            {
                BLE.Responses.System.SystemResponseHandler3 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler3 _oldSystem_Response = lemt;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler3 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler3)Delegate.Remove(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler3>(ref lemt, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
        }

        /// <summary>
        /// AdcResultReceived uses lemu. The first read is a plain field read. A stale value only
        /// costs one extra pass, because CompareExchange then fails and hands back the current
        /// list.
        /// </summary>
        internal event BLE.Responses.System.SystemResponseHandler4 AdcResultReceived
        {
            add
            {
                BLE.Responses.System.SystemResponseHandler4 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler4 _oldSystem_Response = lemu;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler4 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler4)Delegate.Combine(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler4>(ref lemu, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
            remove
            {
                BLE.Responses.System.SystemResponseHandler4 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler4 _oldSystem_Response = lemu;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler4 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler4)Delegate.Remove(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler4>(ref lemu, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
        }

        /// <summary>
        /// AnalogComparatorChanged keeps its list in analogComparatorHandler.
        /// </summary>
        internal event BLE.Responses.System.SystemResponseHandler5 AnalogComparatorChanged
        {
            add
            {
                BLE.Responses.System.SystemResponseHandler5 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler5 _oldSystem_Response = analogComparatorHandler;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler5 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler5)Delegate.Combine(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler5>(ref analogComparatorHandler, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
            remove
            {
                BLE.Responses.System.SystemResponseHandler5 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler5 _oldSystem_Response = analogComparatorHandler;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    // Removing from a null list yields null, so unsubscribing before any
                    // subscription leaves analogComparatorHandler null.
                    BLE.Responses.System.SystemResponseHandler5 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler5)Delegate.Remove(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler5>(ref analogComparatorHandler, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
        }

        /// <summary>
        /// TestPhyEnded keeps its handlers in testPhyEndHandler.
        /// </summary>
        internal event BLE.Responses.System.SystemResponseHandler6 TestPhyEnded
        {
            add
            {
                BLE.Responses.System.SystemResponseHandler6 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler6 _oldSystem_Response = testPhyEndHandler;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler6 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler6)Delegate.Combine(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler6>(ref testPhyEndHandler, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
            remove
            {
                BLE.Responses.System.SystemResponseHandler6 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler6 _oldSystem_Response = testPhyEndHandler;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler6 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler6)Delegate.Remove(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler6>(ref testPhyEndHandler, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
        }

        /// <summary>
        /// GetInfoResponse keeps its handlers in getInfoResponseHandlers.
        /// </summary>
        internal event BLE.Responses.System.GetInfoResponseHandler GetInfoResponse
        {
            add
            {
                BLE.Responses.System.GetInfoResponseHandler _newSystem_Response;
                BLE.Responses.System.GetInfoResponseHandler _oldSystem_Response = getInfoResponseHandlers;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.GetInfoResponseHandler _tmpSystem_Response = (BLE.Responses.System.GetInfoResponseHandler)Delegate.Combine(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.GetInfoResponseHandler>(ref getInfoResponseHandlers, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
            remove
            {
                BLE.Responses.System.GetInfoResponseHandler _newSystem_Response;
                BLE.Responses.System.GetInfoResponseHandler _oldSystem_Response = getInfoResponseHandlers;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.GetInfoResponseHandler _tmpSystem_Response = (BLE.Responses.System.GetInfoResponseHandler)Delegate.Remove(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.GetInfoResponseHandler>(ref getInfoResponseHandlers, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
        }

        /// <summary>
        /// ScanResultReceived uses lemy.
        /// </summary>
        internal event BLE.Responses.System.SystemResponseHandler8 ScanResultReceived
        {
            add
            {
                BLE.Responses.System.SystemResponseHandler8 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler8 _oldSystem_Response = lemy;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler8 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler8)Delegate.Combine(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler8>(ref lemy, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
            remove
            {
                BLE.Responses.System.SystemResponseHandler8 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler8 _oldSystem_Response = lemy;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler8 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler8)Delegate.Remove(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler8>(ref lemy, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
        }

        /// <summary>
        /// ConnectionEventReceived uses connectionEventHandler.
        /// </summary>
        internal event BLE.Responses.System.SystemResponseHandler9 ConnectionEventReceived
        {
            add
            {
                BLE.Responses.System.SystemResponseHandler9 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler9 _oldSystem_Response = connectionEventHandler;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler9 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler9)Delegate.Combine(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler9>(ref connectionEventHandler, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
            remove
            {
                BLE.Responses.System.SystemResponseHandler9 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler9 _oldSystem_Response = connectionEventHandler;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler9 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler9)Delegate.Remove(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler9>(ref connectionEventHandler, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
        }

        /// <summary>
        /// ErrorReceived uses lena, with the same add and remove loops as the other events.
        /// </summary>
        internal event BLE.Responses.System.SystemResponseHandler10 ErrorReceived
        {
            add
            {
                BLE.Responses.System.SystemResponseHandler10 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler10 _oldSystem_Response = lena;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler10 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler10)Delegate.Combine(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler10>(ref lena, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
            remove
            {
                BLE.Responses.System.SystemResponseHandler10 _newSystem_Response;
                BLE.Responses.System.SystemResponseHandler10 _oldSystem_Response = lena;
                do
                {
                    _newSystem_Response = _oldSystem_Response;
                    BLE.Responses.System.SystemResponseHandler10 _tmpSystem_Response = (BLE.Responses.System.SystemResponseHandler10)Delegate.Remove(_newSystem_Response, value);
                    _oldSystem_Response = System.Threading.Interlocked.CompareExchange<BLE.Responses.System.SystemResponseHandler10>(ref lena, _tmpSystem_Response, _newSystem_Response);
                } while ((object)_oldSystem_Response != (object)_newSystem_Response);
            }
        }

        #endregion
        #region Commands

        /// <summary>
        /// The payload is the connection byte plus the two handle bytes, so the length byte is 3.
        /// Class byte is 0x04, command 0x04.
        /// </summary>
        internal byte[] BuildReadByHandleCommand(byte connection, ushort handle)
        {
            // The handle is split low byte first. Example: connection 1 and handle 0x1234 give
            // {00, 03, 04, 04, 01, 34, 12}.
            return new byte[] { 0x00, 0x03, 0x04, 0x04, connection, (byte)handle, (byte)(handle >> 8) };
        }

        /// <summary>
        /// The frame is eight fixed bytes followed by data. The payload counts the connection, two
        /// handle bytes and the data-length byte (4), plus the data itself.
        /// </summary>
        internal byte[] BuildAttributeWriteCommand(byte connection, ushort handle, byte[] data)
        {
            // A null data throws on data.Length before anything is built.
            byte[] _message = new byte[8 + data.Length];
            // Both length casts keep only the low 8 bits, so the header matches the array only
            // while 4 + data.Length stays at most 255. Example: connection 2, handle 0x0010 and
            // data {AA, BB} give {00, 06, 04, 05, 02, 10, 00, 02, AA, BB}.
            Array.Copy(new byte[] { 0x00, (byte)(4 + data.Length), 0x04, 0x05, connection, (byte)handle, (byte)(handle >> 8), (byte)data.Length }, 0, _message, 0, 8);
            // The data goes right after the eight-byte prefix, starting at index 8.
            Array.Copy(data, 0, _message, 8, data.Length);
            return _message;
        }

        internal byte[] BuildWriteCommandCommand(byte connection, ushort handle, byte[] data)
        {
            byte[] _message = new byte[8 + data.Length];
            // The layout matches BuildAttributeWriteCommand and differs only in command byte 0x06.
            Array.Copy(new byte[] { 0x00, (byte)(4 + data.Length), 0x04, 0x06, connection, (byte)handle, (byte)(handle >> 8), (byte)data.Length }, 0, _message, 0, 8);
            // The data again starts at index 8, under the same length limits as the attribute
            // write.
            Array.Copy(data, 0, _message, 8, data.Length);
            return _message;
        }

        /// <summary>
        /// The only payload byte is the connection, so the length is 1. This is command 0x07 under
        /// class 0x04.
        /// </summary>
        internal byte[] BuildSingleByteCommand(byte connection)
        {
            return new byte[] { 0x00, 0x01, 0x04, 0x07, connection };
        }

        /// <summary>
        /// Same three-byte payload as BuildReadByHandleCommand, but with command 0x08.
        /// </summary>
        internal byte[] BuildReadLongCommand(byte connection, ushort handle)
        {
            return new byte[] { 0x00, 0x03, 0x04, 0x08, connection, (byte)handle, (byte)(handle >> 8) };
        }

        /// <summary>
        /// The payload adds a two-byte offset between the handle and the data length, so the fixed
        /// part is 6 bytes and the data starts at index 10.
        /// </summary>
        internal byte[] BuildPrepareWriteCommand(byte connection, ushort handle, ushort offset, byte[] data)
        {
            byte[] _message = new byte[10 + data.Length];
            // Example: connection 0, handle 0x0003, offset 0x0100 and data {7F} give {00, 07, 04,
            // 09, 00, 03, 00, 00, 01, 01, 7F}.
            Array.Copy(new byte[] { 0x00, (byte)(6 + data.Length), 0x04, 0x09, connection, (byte)handle, (byte)(handle >> 8), (byte)offset, (byte)(offset >> 8), (byte)data.Length }, 0, _message, 0, 10);
            Array.Copy(data, 0, _message, 10, data.Length);
            return _message;
        }

        /// <summary>
        /// Two-byte payload: connection and commit, passed through unchanged.
        /// </summary>
        internal byte[] BuildExecuteWriteCommand(byte connection, byte commit)
        {
            return new byte[] { 0x00, 0x02, 0x04, 0x0A, connection, commit };
        }

        /// <summary>
        /// The handles array is copied as opaque bytes after its own length byte. The payload is 2
        /// + handles.Length, so the header byte stays correct only for up to 253 handle bytes.
        /// </summary>
        internal byte[] BuildByteArrayWithLengthCommand(byte connection, byte[] handles)
        {
            byte[] _message = new byte[6 + handles.Length];
            Array.Copy(new byte[] { 0x00, (byte)(2 + handles.Length), 0x04, 0x0B, connection, (byte)handles.Length }, 0, _message, 0, 6);
            Array.Copy(handles, 0, _message, 6, handles.Length);
            return _message;
        }

        /// <summary>
        /// Class byte 0x05 begins here. The payload is the two given bytes in argument order.
        /// </summary>
        internal byte[] BuildEncryptStartCommand(byte handle, byte bonding)
        {
            return new byte[] { 0x00, 0x02, 0x05, 0x00, handle, bonding };
        }

        internal byte[] BuildSetBondableModeCommand(byte bondable)
        {
            return new byte[] { 0x00, 0x01, 0x05, 0x01, bondable };
        }

        /// <summary>
        /// Like the bondable-mode command, this has one payload byte; only the command byte 0x02
        /// differs.
        /// </summary>
        internal byte[] BuildDeleteBondingCommand(byte handle)
        {
            return new byte[] { 0x00, 0x01, 0x05, 0x02, handle };
        }

        /// <summary>
        /// The three bytes go into the payload in argument order.
        /// </summary>
        internal byte[] BuildSetParametersCommand(byte mitm, byte minKeySize, byte ioCapabilities)
        {
            return new byte[] { 0x00, 0x03, 0x05, 0x03, mitm, minKeySize, ioCapabilities };
        }

        internal byte[] BuildPasskeyEntryCommand(byte handle, uint passkey)
        {
            // The passkey is written as four bytes, low byte first, after the handle, for a
            // payload of 5. Example: 123456 (0x0001E240) becomes 40, E2, 01, 00.
            return new byte[] { 0x00, 0x05, 0x05, 0x04, handle, (byte)passkey, (byte)(passkey >> 8), (byte)(passkey >> 16), (byte)(passkey >> 24) };
        }

        internal byte[] BuildGetBondsCommand()
        {
            // There is no payload, so the length byte is 0 and the frame is just these four bytes.
            return new byte[] { 0x00, 0x00, 0x05, 0x05 };
        }

        /// <summary>
        /// The payload is a length byte plus the data, so the header is 1 + data.Length and the
        /// data starts at index 5. That header stays correct only for up to 254 data bytes.
        /// </summary>
        internal byte[] BuildDataBlockCommand(byte[] data)
        {
            byte[] _message = new byte[5 + data.Length];
            Array.Copy(new byte[] { 0x00, (byte)(1 + data.Length), 0x05, 0x06, (byte)data.Length }, 0, _message, 0, 5);
            Array.Copy(data, 0, _message, 5, data.Length);
            return _message;
        }

        /// <summary>
        /// Class byte 0x06 begins here. The two bytes follow in argument order.
        /// </summary>
        internal byte[] BuildAddressPairCommand(byte first, byte second)
        {
            return new byte[] { 0x00, 0x02, 0x06, 0x00, first, second };
        }

        internal byte[] BuildAddressPairAltCommand(byte discoverMode, byte connectMode)
        {
            return new byte[] { 0x00, 0x02, 0x06, 0x01, discoverMode, connectMode };
        }

        /// <summary>
        /// Single payload byte under class 0x06, command 0x02.
        /// </summary>
        internal byte[] BuildDiscoverCommand(byte mode)
        {
            return new byte[] { 0x00, 0x01, 0x06, 0x02, mode };
        }

        /// <summary>
        /// The payload is 15 bytes: six address bytes, the address type and four 16-bit values,
        /// each low byte first. The full frame is 19 bytes.
        /// </summary>
        internal byte[] BuildConnectDirectCommand(byte[] address, byte addressType, ushort intervalMin, ushort intervalMax, ushort timeout, ushort latency)
        {
            // Indexes 4 to 9 start as zeros and are placeholders for the address copied in next.
            byte[] _message = new byte[] { 0x00, 0x0F, 0x06, 0x03, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, addressType, (byte)intervalMin, (byte)(intervalMin >> 8), (byte)intervalMax, (byte)(intervalMax >> 8), (byte)timeout, (byte)(timeout >> 8), (byte)latency, (byte)(latency >> 8) };
            // Exactly six bytes are copied, in the order given. A null address or one shorter than
            // six bytes throws, and any extra bytes are ignored.
            Array.Copy(address, 0, _message, 4, 6);
            return _message;
        }

        internal byte[] BuildEndProcedureCommand()
        {
            // Zero-length payload under class 0x06, command 0x04.
            return new byte[] { 0x00, 0x00, 0x06, 0x04 };
        }

        internal byte[] BuildFourUshortCommand(ushort intervalMin, ushort intervalMax, ushort timeout, ushort latency)
        {
            // The payload is eight bytes: four 16-bit values in argument order. For example,
            // intervalMin 0x0020 is written as 20, 00.
            return new byte[] { 0x00, 0x08, 0x06, 0x05, (byte)intervalMin, (byte)(intervalMin >> 8), (byte)intervalMax, (byte)(intervalMax >> 8), (byte)timeout, (byte)(timeout >> 8), (byte)latency, (byte)(latency >> 8) };
        }

        internal byte[] BuildTripleByteCommand(byte scanPolicy, byte advertisingPolicy, byte duplicateFiltering)
        {
            // Three bytes in argument order, giving a payload of 3.
            return new byte[] { 0x00, 0x03, 0x06, 0x06, scanPolicy, advertisingPolicy, duplicateFiltering };
        }

        internal byte[] BuildSetScanParametersCommand(ushort scanInterval, ushort scanWindow, byte active)
        {
            // Two 16-bit values followed by one byte make a payload of 5.
            return new byte[] { 0x00, 0x05, 0x06, 0x07, (byte)scanInterval, (byte)(scanInterval >> 8), (byte)scanWindow, (byte)(scanWindow >> 8), active };
        }

        internal byte[] BuildUshortByteAltCommand(ushort intervalMin, ushort intervalMax, byte channels)
        {
            // Same shape as the scan-parameters payload, but with command 0x08.
            return new byte[] { 0x00, 0x05, 0x06, 0x08, (byte)intervalMin, (byte)(intervalMin >> 8), (byte)intervalMax, (byte)(intervalMax >> 8), channels };
        }

        internal byte[] BuildByteDataBlockCommand(byte scanResponse, byte[] data)
        {
            // scanResponse comes before the data-length byte. The data starts at index 6, and the
            // header is 2 + data.Length.
            byte[] _message = new byte[6 + data.Length];
            Array.Copy(new byte[] { 0x00, (byte)(2 + data.Length), 0x06, 0x09, scanResponse, (byte)data.Length }, 0, _message, 0, 6);
            Array.Copy(data, 0, _message, 6, data.Length);
            return _message;
        }

        internal byte[] BuildAddressDataCommand(byte[] address, byte addressType)
        {
            // Same address placement as BuildConnectDirectCommand, at indexes 4 to 9, followed by
            // addressType at index 10. The payload length is 7.
            byte[] _message = new byte[] { 0x00, 0x07, 0x06, 0x0A, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, addressType };
            Array.Copy(address, 0, _message, 4, 6);
            return _message;
        }

        internal byte[] BuildSetInitiatingConParametersCommand(ushort scanInterval, ushort scanWindow)
        {
            // Two 16-bit values, low byte first, give a payload of 4.
            return new byte[] { 0x00, 0x04, 0x06, 0x0B, (byte)scanInterval, (byte)(scanInterval >> 8), (byte)scanWindow, (byte)(scanWindow >> 8) };
        }

        internal byte[] BuildTripleByteTwoCommand(byte port, byte enableBits, byte fallingEdge)
        {
            // Class byte 0x07 begins here. Three bytes give a payload of 3.
            return new byte[] { 0x00, 0x03, 0x07, 0x00, port, enableBits, fallingEdge };
        }

        internal byte[] BuildUintPairCommand(uint time, byte handle, byte singleShot)
        {
            // time is written as four bytes, low byte first, followed by handle and singleShot.
            // Example: time 1000 (0x3E8) gives E8, 03, 00, 00.
            return new byte[] { 0x00, 0x06, 0x07, 0x01, (byte)time, (byte)(time >> 8), (byte)(time >> 16), (byte)(time >> 24), handle, singleShot };
        }

        internal byte[] BuildTripleByteThreeCommand(byte input, byte decimation, byte reference)
        {
            return new byte[] { 0x00, 0x03, 0x07, 0x02, input, decimation, reference };
        }

        internal byte[] BuildBytePairThreeCommand(byte port, byte direction)
        {
            // Two bytes in argument order under command 0x03.
            return new byte[] { 0x00, 0x02, 0x07, 0x03, port, direction };
        }

        internal byte[] BuildBytePairFourCommand(byte port, byte function)
        {
            return new byte[] { 0x00, 0x02, 0x07, 0x04, port, function };
        }

        internal byte[] BuildTripleByteFiveCommand(byte port, byte tristateMask, byte pullUp)
        {
            return new byte[] { 0x00, 0x03, 0x07, 0x05, port, tristateMask, pullUp };
        }

        /// <summary>
        /// mask and value are passed through as given; no bits are combined here.
        /// </summary>
        internal byte[] BuildTripleByteSixCommand(byte port, byte mask, byte value)
        {
            return new byte[] { 0x00, 0x03, 0x07, 0x06, port, mask, value };
        }

        internal byte[] BuildBytePairSevenCommand(byte port, byte mask)
        {
            return new byte[] { 0x00, 0x02, 0x07, 0x07, port, mask };
        }

        /// <summary>
        /// Six bytes are copied in argument order, giving a payload of 6.
        /// </summary>
        internal byte[] BuildSixByteCommand(byte channel, byte polarity, byte phase, byte bitOrder, byte baudExponent, byte baudMantissa)
        {
            return new byte[] { 0x00, 0x06, 0x07, 0x08, channel, polarity, phase, bitOrder, baudExponent, baudMantissa };
        }

        internal byte[] BuildByteDataBlockNineCommand(byte channel, byte[] data)
        {
            byte[] _message = new byte[6 + data.Length];
            // channel comes before the data-length byte. The data starts at index 6, and the
            // header is 2 + data.Length.
            Array.Copy(new byte[] { 0x00, (byte)(2 + data.Length), 0x07, 0x09, channel, (byte)data.Length }, 0, _message, 0, 6);
            Array.Copy(data, 0, _message, 6, data.Length);
            return _message;
        }

        internal byte[] BuildTripleByteTenCommand(byte address, byte stop, byte length)
        {
            // length here is a plain argument byte; it is not computed from any array.
            return new byte[] { 0x00, 0x03, 0x07, 0x0A, address, stop, length };
        }

        /// <summary>
        /// The payload holds address, stop and the data-length byte before the data. The header is
        /// therefore 3 + data.Length, and the data starts at index 7.
        /// </summary>
        internal byte[] BuildDataBlockElevenCommand(byte address, byte stop, byte[] data)
        {
            byte[] _message = new byte[7 + data.Length];
            Array.Copy(new byte[] { 0x00, (byte)(3 + data.Length), 0x07, 0x0B, address, stop, (byte)data.Length }, 0, _message, 0, 7);
            Array.Copy(data, 0, _message, 7, data.Length);
            return _message;
        }

        internal byte[] BuildOneByteTwelveCommand(byte power)
        {
            // One payload byte under command 0x0C.
            return new byte[] { 0x00, 0x01, 0x07, 0x0C, power };
        }

        internal byte[] BuildFourByteThirteenCommand(byte timer, byte channel, byte mode, ushort comparatorValue)
        {
            // Three single bytes, then comparatorValue low byte first, give a payload of 5.
            return new byte[] { 0x00, 0x05, 0x07, 0x0D, timer, channel, mode, (byte)comparatorValue, (byte)(comparatorValue >> 8) };
        }

        /// <summary>
        /// Class byte 0x08 begins here. The type and length bytes are arguments copied as they are,
        /// not derived values.
        /// </summary>
        internal byte[] BuildTripleByteZeroCommand(byte channel, byte length, byte type)
        {
            return new byte[] { 0x00, 0x03, 0x08, 0x00, channel, length, type };
        }

        internal byte[] BuildOneByteOneCommand(byte channel)
        {
            // One payload byte under class 0x08, command 0x01.
            return new byte[] { 0x00, 0x01, 0x08, 0x01, channel };
        }

        /// <summary>
        /// Empty payload. This command and the two after it differ only in command byte 0x02, 0x03
        /// or 0x04.
        /// </summary>
        internal byte[] BuildEmptyTwoCommand()
        {
            return new byte[] { 0x00, 0x00, 0x08, 0x02 };
        }

        internal byte[] BuildEmptyThreeCommand()
        {
            return new byte[] { 0x00, 0x00, 0x08, 0x03 };
        }

        internal byte[] BuildEmptyFourCommand()
        {
            return new byte[] { 0x00, 0x00, 0x08, 0x04 };
        }

        /// <summary>
        /// Same layout as BuildDataBlockCommand, but under class 0x08, command 0x05. The data
        /// starts at index 5, and the header is 1 + data.Length.
        /// </summary>
        internal byte[] BuildDataBlockFiveCommand(byte[] data)
        {
            byte[] _message = new byte[5 + data.Length];
            Array.Copy(new byte[] { 0x00, (byte)(1 + data.Length), 0x08, 0x05, (byte)data.Length }, 0, _message, 0, 5);
            Array.Copy(data, 0, _message, 5, data.Length);
            return _message;
        }
        #endregion
    }
}
