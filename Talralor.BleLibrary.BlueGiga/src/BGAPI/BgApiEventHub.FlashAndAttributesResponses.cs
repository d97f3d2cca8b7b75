/*
 * Declares seventeen internal events for BgApiEventHub, grouped as system, flash, attribute and
 * connection responses. Each event keeps its handlers in its own delegate field: lenb through
 * lenq, and disconnectResponseHandlers. Every add and remove accessor uses the same lock-free
 * update. It reads the field, builds a new delegate from that snapshot, and publishes it with
 * Interlocked.CompareExchange, retrying whenever another thread changed the field in between. No
 * lock is taken, so concurrent subscribers neither block each other nor overwrite each other's
 * changes, and accessors may be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.System;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Flash;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Attributes;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Connection;
namespace Talralor.BleLibrary.BlueGiga.BGAPI
{
    #region Events
    internal sealed partial class BgApiEventHub
    {
        #region Main
        #region Class system
        /// <summary>
        /// Handlers for this event live in lenb. Custom accessors replace the compiler-generated
        /// ones, but the lock-free update is written out by hand so each event maps to the field
        /// named here.
        /// </summary>
        internal event SystemResponseHandler11 SystemResponse1Received
        {
            // Runs for every += on the event. It never blocks; under contention it only repeats
            // the loop until its own update wins.
            add
            {
                // m is the candidate new list and origLog the snapshot it was built from. Both are
                // rebuilt on every pass of the loop.
                SystemResponseHandler11 m;
                SystemResponseHandler11 origLog;
                // A do-while is used because at least one attempt is always needed. The loop ends
                // only when CompareExchange reports that the field still held origLog, which means
                // m was actually stored.
                do
                {
                    // The field is read once into a local so the combine and the later comparison
                    // both use the same snapshot. Delegates are immutable, so this snapshot cannot
                    // change underneath the code even if lenb is reassigned.
                    origLog = lenb;
                    // Delegate.Combine returns a new delegate and leaves origLog untouched. If
                    // origLog is null the result is value alone, and if value is null origLog
                    // comes back as is. The cast is needed because Combine is typed as Delegate.
                    m = (SystemResponseHandler11) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenb, m, origLog) != origLog);
            }
            // Runs for every -= on the event and uses the same snapshot-and-retry loop as add, so
            // an add and a remove racing on lenb cannot drop each other's change.
            remove
            {
                SystemResponseHandler11 m;
                SystemResponseHandler11 origLog;
                do
                {
                    origLog = lenb;
                    // Delegate.Remove takes out the last occurrence of value's invocation list.
                    // For example, with handlers H1, H2, H1, removing H1 leaves H1, H2. Removing a
                    // handler that is not subscribed returns origLog unchanged, and removing the
                    // only handler gives null.
                    m = (SystemResponseHandler11) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenb, m, origLog) != origLog);
            }
        }

        /// <summary>
        /// Same accessor pattern over lenc.
        /// </summary>
        internal event SystemResponseHandler122 SystemResponse2Received
        {
            add
            {
                SystemResponseHandler122 m;
                SystemResponseHandler122 origLog;
                do
                {
                    origLog = lenc;
                    // Contention example: thread A reads H1 and builds H1+H2. Meanwhile thread B
                    // stores H1+H3. A's CompareExchange then finds H1+H3, not H1, so it leaves the
                    // field alone and returns H1+H3. The loop runs again with origLog = H1+H3 and
                    // stores H1+H3+H2, so neither handler is lost.
                    m = (SystemResponseHandler122) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenc, m, origLog) != origLog);
            }
            remove
            {
                SystemResponseHandler122 m;
                SystemResponseHandler122 origLog;
                do
                {
                    origLog = lenc;
                    m = (SystemResponseHandler122) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenc, m, origLog) != origLog);
            }
        }

        /// <summary>
        /// Same accessor pattern over lend, the last of the three system response events.
        /// </summary>
        internal event SystemResponseHandler13 SystemResponse3Received
        {
            add
            {
                SystemResponseHandler13 m;
                SystemResponseHandler13 origLog;
                do
                {
                    // Reading lend afresh on each pass is what lets a retry see another thread's
                    // newer list instead of reusing a stale one.
                    origLog = lend;
                    m = (SystemResponseHandler13) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lend, m, origLog) != origLog);
            }
            remove
            {
                SystemResponseHandler13 m;
                SystemResponseHandler13 origLog;
                do
                {
                    origLog = lend;
                    m = (SystemResponseHandler13) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lend, m, origLog) != origLog);
            }
        }

        #endregion

        #region Class flash
        /// <summary>
        /// Flash response events: eight events, backed in order by lene through lenl, each with its
        /// own independent field.
        /// </summary>
        internal event FlashResponseHandler1 FlashResponse1Received
        {
            add
            {
                FlashResponseHandler1 m;
                FlashResponseHandler1 origLog;
                do
                {
                    origLog = lene;
                    // Adding the same handler twice stores it twice, so it would be invoked twice.
                    // Each -= later removes one copy.
                    m = (FlashResponseHandler1) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lene, m, origLog) != origLog);
            }
            remove
            {
                FlashResponseHandler1 m;
                FlashResponseHandler1 origLog;
                do
                {
                    origLog = lene;
                    m = (FlashResponseHandler1) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lene, m, origLog) != origLog);
            }
        }

        /// <summary>
        /// Same accessor pattern over lenf. A change here never touches lene or any other event's
        /// field.
        /// </summary>
        internal event FlashResponseHandler2 FlashResponse2Received
        {
            add
            {
                FlashResponseHandler2 m;
                FlashResponseHandler2 origLog;
                do
                {
                    origLog = lenf;
                    m = (FlashResponseHandler2) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenf, m, origLog) != origLog);
            }
            remove
            {
                FlashResponseHandler2 m;
                FlashResponseHandler2 origLog;
                do
                {
                    origLog = lenf;
                    m = (FlashResponseHandler2) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenf, m, origLog) != origLog);
            }
        }

        /// <summary>
        /// Same accessor pattern over leng.
        /// </summary>
        internal event FlashResponseHandler3 FlashResponse3Received
        {
            add
            {
                FlashResponseHandler3 m;
                FlashResponseHandler3 origLog;
                do
                {
                    origLog = leng;
                    m = (FlashResponseHandler3) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref leng, m, origLog) != origLog);
            }
            remove
            {
                FlashResponseHandler3 m;
                FlashResponseHandler3 origLog;
                do
                {
                    origLog = leng;
                    m = (FlashResponseHandler3) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref leng, m, origLog) != origLog);
            }
        }

        /// <summary>
        /// Same accessor pattern over lenh.
        /// </summary>
        internal event FlashResponseHandler4 FlashResponse4Received
        {
            add
            {
                FlashResponseHandler4 m;
                FlashResponseHandler4 origLog;
                do
                {
                    origLog = lenh;
                    m = (FlashResponseHandler4) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenh, m, origLog) != origLog);
            }
            remove
            {
                FlashResponseHandler4 m;
                FlashResponseHandler4 origLog;
                do
                {
                    origLog = lenh;
                    m = (FlashResponseHandler4) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenh, m, origLog) != origLog);
            }
        }

        /// <summary>
        /// Same accessor pattern over leni.
        /// </summary>
        internal event FlashResponseHandler5 FlashResponse5Received
        {
            add
            {
                FlashResponseHandler5 m;
                FlashResponseHandler5 origLog;
                do
                {
                    origLog = leni;
                    m = (FlashResponseHandler5) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref leni, m, origLog) != origLog);
            }
            remove
            {
                FlashResponseHandler5 m;
                FlashResponseHandler5 origLog;
                do
                {
                    origLog = leni;
                    m = (FlashResponseHandler5) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref leni, m, origLog) != origLog);
            }
        }

        /// <summary>
        /// Same accessor pattern over lenj.
        /// </summary>
        internal event FlashResponseHandler6 FlashResponse6Received
        {
            add
            {
                FlashResponseHandler6 m;
                FlashResponseHandler6 origLog;
                do
                {
                    origLog = lenj;
                    m = (FlashResponseHandler6) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenj, m, origLog) != origLog);
            }
            remove
            {
                FlashResponseHandler6 m;
                FlashResponseHandler6 origLog;
                do
                {
                    origLog = lenj;
                    m = (FlashResponseHandler6) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenj, m, origLog) != origLog);
            }
        }

        /// <summary>
        /// Same accessor pattern over lenk.
        /// </summary>
        internal event FlashResponseHandler7 FlashResponse7Received
        {
            add
            {
                FlashResponseHandler7 m;
                FlashResponseHandler7 origLog;
                do
                {
                    origLog = lenk;
                    m = (FlashResponseHandler7) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenk, m, origLog) != origLog);
            }
            remove
            {
                FlashResponseHandler7 m;
                FlashResponseHandler7 origLog;
                do
                {
                    origLog = lenk;
                    m = (FlashResponseHandler7) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenk, m, origLog) != origLog);
            }
        }

        /// <summary>
        /// Same accessor pattern over lenl, the last flash event.
        /// </summary>
        internal event FlashResponseHandler8 FlashResponse8Received
        {
            add
            {
                FlashResponseHandler8 m;
                FlashResponseHandler8 origLog;
                do
                {
                    origLog = lenl;
                    m = (FlashResponseHandler8) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenl, m, origLog) != origLog);
            }
            remove
            {
                FlashResponseHandler8 m;
                FlashResponseHandler8 origLog;
                do
                {
                    origLog = lenl;
                    // When the removal leaves no handlers, lenl becomes null. Any code invoking
                    // the field must allow for that.
                    m = (FlashResponseHandler8) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenl, m, origLog) != origLog);
            }
        }

        #endregion

        #region Class attributes
        /// <summary>
        /// Attribute response events: five events, backed in order by lenm through lenq.
        /// </summary>
        internal event AttributesResponseHandler1 AttributeResponse1Received
        {
            add
            {
                AttributesResponseHandler1 m;
                AttributesResponseHandler1 origLog;
                do
                {
                    origLog = lenm;
                    // Combine appends value after the handlers already in lenm, so handlers run in
                    // subscription order when the combined delegate is invoked.
                    m = (AttributesResponseHandler1) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenm, m, origLog) != origLog);
            }
            remove
            {
                AttributesResponseHandler1 m;
                AttributesResponseHandler1 origLog;
                do
                {
                    origLog = lenm;
                    m = (AttributesResponseHandler1) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenm, m, origLog) != origLog);
            }
        }

        /// <summary>
        /// Same accessor pattern over lenn.
        /// </summary>
        internal event AttributesResponseHandler2 AttributeResponse2Received
        {
            add
            {
                AttributesResponseHandler2 m;
                AttributesResponseHandler2 origLog;
                do
                {
                    origLog = lenn;
                    m = (AttributesResponseHandler2) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenn, m, origLog) != origLog);
            }
            remove
            {
                AttributesResponseHandler2 m;
                AttributesResponseHandler2 origLog;
                do
                {
                    origLog = lenn;
                    m = (AttributesResponseHandler2) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenn, m, origLog) != origLog);
            }
        }

        /// <summary>
        /// Same accessor pattern over leno.
        /// </summary>
        internal event AttributesResponseHandler3 AttributeResponse3Received
        {
            add
            {
                AttributesResponseHandler3 m;
                AttributesResponseHandler3 origLog;
                do
                {
                    origLog = leno;
                    m = (AttributesResponseHandler3) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref leno, m, origLog) != origLog);
            }
            remove
            {
                AttributesResponseHandler3 m;
                AttributesResponseHandler3 origLog;
                do
                {
                    origLog = leno;
                    m = (AttributesResponseHandler3) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref leno, m, origLog) != origLog);
            }
        }

        /// <summary>
        /// Same accessor pattern over lenp.
        /// </summary>
        internal event AttributesResponseHandler4 AttributeResponse4Received
        {
            add
            {
                AttributesResponseHandler4 m;
                AttributesResponseHandler4 origLog;
                do
                {
                    origLog = lenp;
                    m = (AttributesResponseHandler4) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenp, m, origLog) != origLog);
            }
            remove
            {
                AttributesResponseHandler4 m;
                AttributesResponseHandler4 origLog;
                do
                {
                    origLog = lenp;
                    m = (AttributesResponseHandler4) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenp, m, origLog) != origLog);
            }
        }

        /// <summary>
        /// Same accessor pattern over lenq, the last attribute event.
        /// </summary>
        internal event AttributesResponseHandler5 AttributeResponse5Received
        {
            add
            {
                AttributesResponseHandler5 m;
                AttributesResponseHandler5 origLog;
                do
                {
                    origLog = lenq;
                    m = (AttributesResponseHandler5) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenq, m, origLog) != origLog);
            }
            remove
            {
                AttributesResponseHandler5 m;
                AttributesResponseHandler5 origLog;
                do
                {
                    origLog = lenq;
                    // If value is not in lenq, Remove returns origLog itself. CompareExchange then
                    // writes back the same delegate and the loop exits after one pass, so the call
                    // does nothing.
                    m = (AttributesResponseHandler5) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref lenq, m, origLog) != origLog);
            }
        }

        #endregion

        #region Class connection
        /// <summary>
        /// The connection event follows the same pattern over disconnectResponseHandlers. Handlers may be attached and
        /// detached from any thread at any time, including while a reply is being raised. A list
        /// that is already being invoked is not affected by such changes.
        /// </summary>
        internal event DisconnectResponseHandler DisconnectResponse
        {
            // Adds to disconnectResponseHandlers with the same compare-and-swap loop. A null value
            // leaves the list as it was.
            add
            {
                DisconnectResponseHandler m;
                DisconnectResponseHandler origLog;
                do
                {
                    // The snapshot is taken before combining, so a retry after contention rebuilds
                    // from whatever list another thread just stored.
                    origLog = disconnectResponseHandlers;
                    m = (DisconnectResponseHandler) Delegate.Combine(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref disconnectResponseHandlers, m, origLog) != origLog);
            }
            // Removal mirrors the add loop. Detaching a handler that was never attached leaves
            // disconnectResponseHandlers unchanged.
            remove
            {
                DisconnectResponseHandler m;
                DisconnectResponseHandler origLog;
                do
                {
                    origLog = disconnectResponseHandlers;
                    // The cast back to DisconnectResponseHandler is needed because Remove returns
                    // Delegate. A null result, meaning no handlers are left, casts to null without
                    // error.
                    m = (DisconnectResponseHandler) Delegate.Remove(origLog, value);
                } while (System.Threading.Interlocked.CompareExchange(ref disconnectResponseHandlers, m, origLog) != origLog);
            }
        }

        #endregion

        #endregion
    }
    #endregion
}
