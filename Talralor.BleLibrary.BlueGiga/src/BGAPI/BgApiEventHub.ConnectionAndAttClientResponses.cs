/*
 * Provides the subscribe and unsubscribe side of the event hub for responses from the connection
 * and attribute-client command groups. Each event keeps its handlers in one delegate field of the
 * class. Every add and remove accessor here rebuilds that delegate and publishes it with a
 * compare-and-swap retry loop instead of a lock. Delegates are immutable, so code that copies a
 * field before invoking it works on a fixed snapshot even while other threads subscribe. The
 * events are independent of one another, so no order of subscriptions between them is needed.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.ATTClient;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Connection;

namespace Talralor.BleLibrary.BlueGiga.BGAPI {

    internal sealed partial class BgApiEventHub {
        

        /// <summary>
        /// Handlers for the RSSI response live in getRssiResponseHandlers, and a null field means
        /// nobody is subscribed. Both accessors follow one recipe that the other events here
        /// repeat: read the field, build a new delegate from that reading, and install it only if
        /// the field has not changed in the meantime.
        /// </summary>
        internal event GetRssiResponseHandler GetRssiResponse {
            // Runs whenever a caller writes GetRssiResponse += handler. Subscribing the same
            // handler twice stores it twice, so it then runs twice per response and needs two
            // removals.
            add {
                // This is the only direct read of the field. Later passes of the loop reuse
                // whatever CompareExchange reported as the field's actual value.
                GetRssiResponseHandler expected, current = this.getRssiResponseHandlers;
                do {
                    // Fixes the snapshot this pass is based on. Both the new delegate and the swap
                    // condition refer to it.
                    expected = current;
                    // Combine leaves the field's delegate untouched and returns a new one. With
                    // the field null and value h1, the result is h1 itself. With h1 present and
                    // value h2, it is a list [h1, h2] invoked in that order. A null value returns
                    // expected unchanged.
                    GetRssiResponseHandler updated = (GetRssiResponseHandler) Delegate.Combine(expected, value);
                    // CompareExchange stores updated only if the field still holds the very object
                    // in expected, and it returns what the field held before. If another thread
                    // swapped in its own list meanwhile, current differs from expected and the
                    // loop repeats with the newer list, so neither subscription is lost. The casts
                    // to object in the loop test force a reference check, matching
                    // CompareExchange, rather than the delegate equality operator, which compares
                    // invocation lists.
                    current = Interlocked.CompareExchange(ref this.getRssiResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
            // Runs for GetRssiResponse -= handler. It uses the same snapshot, rebuild and swap
            // loop as add, with Delegate.Remove in place of Combine.
            remove {
                GetRssiResponseHandler expected, current = this.getRssiResponseHandlers;
                do {
                    expected = current;
                    // Remove drops the last occurrence of value's invocation list. From [h1, h2,
                    // h1], removing h1 gives [h1, h2], and removing the only handler gives null.
                    // If value is absent or null, expected comes back unchanged and the swap
                    // writes the same object back.
                    GetRssiResponseHandler updated = (GetRssiResponseHandler) Delegate.Remove(expected, value);
                    // A failed swap here means another thread changed the list. Retrying on that
                    // newer list keeps both its change and this removal.
                    current = Interlocked.CompareExchange(ref this.getRssiResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// Same lock-free add/remove pattern as GetRssiResponse, applied to its own backing field.
        /// Each event's list changes on its own, so subscribing to one never delays another.
        /// </summary>
        internal event ConnectionUpdateResponseHandler ConnectionUpdateResponse {
            // Subscribing ConnectionUpdateResponse adds to connectionUpdateResponseHandlers, where
            // a null value means no subscriber.
            add {
                ConnectionUpdateResponseHandler expected, current = this.connectionUpdateResponseHandlers;
                do {
                    expected = current;
                    // Handlers run in the order they were added, since Combine appends value after
                    // the existing list.
                    ConnectionUpdateResponseHandler updated = (ConnectionUpdateResponseHandler) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.connectionUpdateResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                ConnectionUpdateResponseHandler expected, current = this.connectionUpdateResponseHandlers;
                do {
                    expected = current;
                    // As with the RSSI event, removing a handler that was never added leaves the
                    // list as it was rather than throwing.
                    ConnectionUpdateResponseHandler updated = (ConnectionUpdateResponseHandler) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref this.connectionUpdateResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// ConnectionEvent3 uses the handler type ConnectionResponseHandler4 and keeps its
        /// subscribers in lenu. Here and in the five connection events below, the number in the
        /// event name and the number in the handler type differ by one, so match each event to its
        /// own handler type and field when editing.
        /// </summary>
        internal event ConnectionResponseHandler4 ConnectionEvent3 {
            add {
                ConnectionResponseHandler4 expected, current = this.lenu;
                do {
                    expected = current;
                    // The combined delegate replaces lenu only through the compare-and-swap on the
                    // next line, never by plain assignment.
                    ConnectionResponseHandler4 updated = (ConnectionResponseHandler4) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.lenu, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                ConnectionResponseHandler4 expected, current = this.lenu;
                do {
                    expected = current;
                    ConnectionResponseHandler4 updated = (ConnectionResponseHandler4) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref this.lenu, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// ConnectionEvent4 takes ConnectionResponseHandler5 delegates, stored in lenv. Add and
        /// remove touch only that field, so contention on another event never forces a retry here.
        /// </summary>
        internal event ConnectionResponseHandler5 ConnectionEvent4 {
            add {
                ConnectionResponseHandler5 expected, current = this.lenv;
                do {
                    expected = current;
                    ConnectionResponseHandler5 updated = (ConnectionResponseHandler5) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.lenv, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                ConnectionResponseHandler5 expected, current = this.lenv;
                do {
                    expected = current;
                    ConnectionResponseHandler5 updated = (ConnectionResponseHandler5) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref this.lenv, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// ConnectionEvent5 pairs with ConnectionResponseHandler6 and the field lenw. Its accessors
        /// have the same shape as those of GetRssiResponse.
        /// </summary>
        internal event ConnectionResponseHandler6 ConnectionEvent5 {
            add {
                ConnectionResponseHandler6 expected, current = this.lenw;
                do {
                    expected = current;
                    ConnectionResponseHandler6 updated = (ConnectionResponseHandler6) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.lenw, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                ConnectionResponseHandler6 expected, current = this.lenw;
                do {
                    expected = current;
                    // Unsubscribing the last handler leaves lenw null again, the same state as
                    // before any subscription.
                    ConnectionResponseHandler6 updated = (ConnectionResponseHandler6) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref this.lenw, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// ConnectionEvent6 stores ConnectionResponseHandler7 delegates in lenx.
        /// </summary>
        internal event ConnectionResponseHandler7 ConnectionEvent6 {
            add {
                ConnectionResponseHandler7 expected, current = this.lenx;
                do {
                    expected = current;
                    ConnectionResponseHandler7 updated = (ConnectionResponseHandler7) Delegate.Combine(expected, value);
                    // If two threads add at once, one swap succeeds. The other sees current differ
                    // from expected, loops, and combines its handler onto the list that already
                    // holds the winner's.
                    current = Interlocked.CompareExchange(ref this.lenx, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                ConnectionResponseHandler7 expected, current = this.lenx;
                do {
                    expected = current;
                    ConnectionResponseHandler7 updated = (ConnectionResponseHandler7) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref this.lenx, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// ConnectionEvent7 stores ConnectionResponseHandler8 delegates in leny.
        /// </summary>
        internal event ConnectionResponseHandler8 ConnectionEvent7 {
            add {
                ConnectionResponseHandler8 expected, current = this.leny;
                do {
                    expected = current;
                    ConnectionResponseHandler8 updated = (ConnectionResponseHandler8) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.leny, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                ConnectionResponseHandler8 expected, current = this.leny;
                do {
                    expected = current;
                    ConnectionResponseHandler8 updated = (ConnectionResponseHandler8) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref this.leny, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// ConnectionEvent8 stores ConnectionResponseHandler9 delegates in lenz. It is the last of
        /// the connection-group events here.
        /// </summary>
        internal event ConnectionResponseHandler9 ConnectionEvent8 {
            add {
                ConnectionResponseHandler9 expected, current = this.lenz;
                do {
                    expected = current;
                    ConnectionResponseHandler9 updated = (ConnectionResponseHandler9) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.lenz, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                ConnectionResponseHandler9 expected, current = this.lenz;
                do {
                    expected = current;
                    ConnectionResponseHandler9 updated = (ConnectionResponseHandler9) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref this.lenz, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// AttClientEvent1 is the first of the attribute-client events. It takes
        /// AttClientResponseHandler1 delegates and keeps them in leoa.
        /// </summary>
        internal event AttClientResponseHandler1 AttClientEvent1 {
            add {
                AttClientResponseHandler1 expected, current = this.leoa;
                do {
                    expected = current;
                    AttClientResponseHandler1 updated = (AttClientResponseHandler1) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.leoa, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                AttClientResponseHandler1 expected, current = this.leoa;
                do {
                    expected = current;
                    AttClientResponseHandler1 updated = (AttClientResponseHandler1) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref this.leoa, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// ReadByGroupTypeResponse keeps its handlers in readByGroupTypeResponseHandlers, and its
        /// accessors repeat the snapshot, rebuild and swap loop.
        /// </summary>
        internal event ReadByGroupTypeResponseHandler ReadByGroupTypeResponse {
            add {
                ReadByGroupTypeResponseHandler expected, current = this.readByGroupTypeResponseHandlers;
                do {
                    expected = current;
                    // A handler object whose own invocation list holds several methods is appended
                    // as a whole. A later Remove with that same object takes them out together.
                    ReadByGroupTypeResponseHandler updated = (ReadByGroupTypeResponseHandler) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.readByGroupTypeResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                ReadByGroupTypeResponseHandler expected, current = this.readByGroupTypeResponseHandlers;
                do {
                    expected = current;
                    ReadByGroupTypeResponseHandler updated = (ReadByGroupTypeResponseHandler) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref this.readByGroupTypeResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// ReadByTypeResponse stores its handlers in readByTypeResponseHandlers.
        /// </summary>
        internal event ReadByTypeResponseHandler ReadByTypeResponse {
            add {
                ReadByTypeResponseHandler expected, current = this.readByTypeResponseHandlers;
                do {
                    expected = current;
                    ReadByTypeResponseHandler updated = (ReadByTypeResponseHandler) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.readByTypeResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                ReadByTypeResponseHandler expected, current = this.readByTypeResponseHandlers;
                do {
                    expected = current;
                    ReadByTypeResponseHandler updated = (ReadByTypeResponseHandler) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref this.readByTypeResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// FindInformationResponse stores its handlers in findInformationResponseHandlers.
        /// </summary>
        internal event FindInformationResponseHandler FindInformationResponse {
            add {
                FindInformationResponseHandler expected, current = this.findInformationResponseHandlers;
                do {
                    expected = current;
                    FindInformationResponseHandler updated = (FindInformationResponseHandler) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.findInformationResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                FindInformationResponseHandler expected, current = this.findInformationResponseHandlers;
                do {
                    expected = current;
                    FindInformationResponseHandler updated = (FindInformationResponseHandler) Delegate.Remove(expected, value);
                    // A thread looping here never blocks. It only repeats the Remove on the newer
                    // list until its swap lands.
                    current = Interlocked.CompareExchange(ref this.findInformationResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// ReadByHandleResponse stores its handlers in readByHandleResponseHandlers.
        /// </summary>
        internal event ReadByHandleResponseHandler ReadByHandleResponse {
            add {
                ReadByHandleResponseHandler expected, current = this.readByHandleResponseHandlers;
                do {
                    expected = current;
                    ReadByHandleResponseHandler updated = (ReadByHandleResponseHandler) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.readByHandleResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                ReadByHandleResponseHandler expected, current = this.readByHandleResponseHandlers;
                do {
                    expected = current;
                    ReadByHandleResponseHandler updated = (ReadByHandleResponseHandler) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref this.readByHandleResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// AttributeWriteResponse stores its handlers in attributeWriteResponseHandlers.
        /// </summary>
        internal event AttributeWriteResponseHandler AttributeWriteResponse {
            add {
                AttributeWriteResponseHandler expected, current = this.attributeWriteResponseHandlers;
                do {
                    expected = current;
                    AttributeWriteResponseHandler updated = (AttributeWriteResponseHandler) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.attributeWriteResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                AttributeWriteResponseHandler expected, current = this.attributeWriteResponseHandlers;
                do {
                    expected = current;
                    AttributeWriteResponseHandler updated = (AttributeWriteResponseHandler) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref this.attributeWriteResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// WriteCommandResponse stores its handlers in writeCommandResponseHandlers.
        /// </summary>
        internal event WriteCommandResponseHandler WriteCommandResponse {
            add {
                WriteCommandResponseHandler expected, current = this.writeCommandResponseHandlers;
                do {
                    expected = current;
                    WriteCommandResponseHandler updated = (WriteCommandResponseHandler) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.writeCommandResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                WriteCommandResponseHandler expected, current = this.writeCommandResponseHandlers;
                do {
                    expected = current;
                    WriteCommandResponseHandler updated = (WriteCommandResponseHandler) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref this.writeCommandResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// Same compare-and-swap subscription pattern as above. The backing field here is named
        /// after the event. Any code that raises this event must use that field.
        /// </summary>
        internal event AttClientResponseHandler8 AttClientEvent8 {
            // Subscribing AttClientEvent8 adds to the attClientEvent8 field through the same retry
            // loop.
            add {
                AttClientResponseHandler8 expected, current = this.attClientEvent8;
                do {
                    expected = current;
                    AttClientResponseHandler8 updated = (AttClientResponseHandler8) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.attClientEvent8, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                AttClientResponseHandler8 expected, current = this.attClientEvent8;
                do {
                    expected = current;
                    AttClientResponseHandler8 updated = (AttClientResponseHandler8) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref this.attClientEvent8, updated, expected);
                } while ((object) current != (object) expected);
            }
        }

        /// <summary>
        /// ReadLongResponse stores its handlers in readLongResponseHandlers and is the last event
        /// in this part of the class.
        /// </summary>
        internal event ReadLongResponseHandler ReadLongResponse {
            add {
                ReadLongResponseHandler expected, current = this.readLongResponseHandlers;
                do {
                    expected = current;
                    ReadLongResponseHandler updated = (ReadLongResponseHandler) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref this.readLongResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
            remove {
                ReadLongResponseHandler expected, current = this.readLongResponseHandlers;
                do {
                    expected = current;
                    ReadLongResponseHandler updated = (ReadLongResponseHandler) Delegate.Remove(expected, value);
                    // Once this swap lands, any copy taken from the field before it still contains
                    // the removed handler, because the old delegate object itself is never
                    // changed.
                    current = Interlocked.CompareExchange(ref this.readLongResponseHandlers, updated, expected);
                } while ((object) current != (object) expected);
            }
        }
    }
}
