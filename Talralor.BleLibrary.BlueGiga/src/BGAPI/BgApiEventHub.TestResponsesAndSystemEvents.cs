/*
 * Supplies the add and remove accessors for eighteen internal events: hardware and test responses,
 * plus system, flash and attribute events. Each event keeps its subscribers in its own delegate
 * field. Every accessor follows one pattern. It reads the field into snapshot, builds a new
 * delegate with Delegate.Combine or Delegate.Remove, and publishes it with
 * Interlocked.CompareExchange. It repeats until no other thread changed the field in between.
 * Delegates are immutable, so a reader of any field sees the whole list from before or after a
 * change, never a partly built one.
 */
using System;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Hardware;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Test;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.System;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Flash;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Attributes;

namespace Talralor.BleLibrary.BlueGiga.BGAPI
{
    internal sealed partial class BgApiEventHub
    {
        /// <summary>
        /// Backed by lepr, which holds null while nobody is subscribed and otherwise a multicast
        /// delegate listing the subscribers in the order their additions were published.
        /// </summary>
        internal event HardwareResponseHandler13 HardwareResponseOne
        {
            // Adds value without taking a lock: the loop keeps retrying until the compare-and-swap
            // installs a list built from the field's current contents.
            add
            {
                HardwareResponseHandler13 snapshot;
                HardwareResponseHandler13 updated;
                // Race example: with lepr null, threads adding A and B both read null and build A
                // and B. If B's swap lands first, A's CompareExchange finds B instead of null, so
                // A rereads B, builds B then A, and succeeds on the next pass.
                do
                {
                    // Read the field once per pass; building and comparing both use this local, so
                    // a change made by another thread in between is caught by the comparison
                    // rather than overwritten.
                    snapshot = lepr;
                    // Combine returns a new delegate and leaves snapshot untouched. With snapshot
                    // null it yields value itself; with value null it yields snapshot, so the swap
                    // then changes nothing. The cast is needed because Combine returns the base
                    // Delegate type.
                    updated = (HardwareResponseHandler13)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<HardwareResponseHandler13>(ref lepr, updated, snapshot) != snapshot);
            }
            // Mirrors add with Delegate.Remove under the same retry rule, so an unsubscribe racing
            // a subscribe cannot drop either change.
            remove
            {
                HardwareResponseHandler13 snapshot;
                HardwareResponseHandler13 updated;
                do
                {
                    snapshot = lepr;
                    // Remove takes out the last occurrence of value's invocation list. If value is
                    // null or not subscribed, the result is snapshot itself; removing the only
                    // handler leaves null.
                    updated = (HardwareResponseHandler13)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<HardwareResponseHandler13>(ref lepr, updated, snapshot) != snapshot);
            }
        }

        /// <summary>
        /// Same pattern over leps, a field separate from lepr, so changes here never contend with
        /// the HardwareResponseOne loop.
        /// </summary>
        internal event HardwareResponseHandler14 HardwareResponseTwo
        {
            add
            {
                HardwareResponseHandler14 snapshot;
                HardwareResponseHandler14 updated;
                do
                {
                    snapshot = leps;
                    // Combine appends without checking for duplicates, so a handler added twice is
                    // stored twice and would be invoked twice.
                    updated = (HardwareResponseHandler14)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<HardwareResponseHandler14>(ref leps, updated, snapshot) != snapshot);
            }
            remove
            {
                HardwareResponseHandler14 snapshot;
                HardwareResponseHandler14 updated;
                do
                {
                    // A fresh read on each pass is required. Comparing against a stale snapshot
                    // after a failed swap would never match the newer field value, and the loop
                    // would not end.
                    snapshot = leps;
                    // Example: with leps holding X, Y, X, removing X leaves X, Y, because only the
                    // last matching entry goes.
                    updated = (HardwareResponseHandler14)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<HardwareResponseHandler14>(ref leps, updated, snapshot) != snapshot);
            }
        }

        /// <summary>
        /// Backed by lept. Each event in this class has its own field, so a subscriber added here
        /// is not stored in any other event's list.
        /// </summary>
        internal event TestResponseHandler1 TestResponseOne
        {
            add
            {
                TestResponseHandler1 snapshot;
                TestResponseHandler1 updated;
                do
                {
                    snapshot = lept;
                    updated = (TestResponseHandler1)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<TestResponseHandler1>(ref lept, updated, snapshot) != snapshot);
            }
            // Unsubscribing a handler that was never added writes back the same delegate, and the
            // loop exits on its first pass.
            remove
            {
                TestResponseHandler1 snapshot;
                TestResponseHandler1 updated;
                do
                {
                    snapshot = lept;
                    updated = (TestResponseHandler1)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<TestResponseHandler1>(ref lept, updated, snapshot) != snapshot);
            }
        }

        /// <summary>
        /// Backed by lepu; only the field and delegate type differ from the events above.
        /// </summary>
        internal event TestResponseHandler2 TestResponseTwo
        {
            add
            {
                TestResponseHandler2 snapshot;
                TestResponseHandler2 updated;
                do
                {
                    snapshot = lepu;
                    updated = (TestResponseHandler2)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<TestResponseHandler2>(ref lepu, updated, snapshot) != snapshot);
            }
            remove
            {
                TestResponseHandler2 snapshot;
                TestResponseHandler2 updated;
                do
                {
                    snapshot = lepu;
                    // If value is itself multicast, Remove drops it only when its whole invocation
                    // list appears as a contiguous run in lepu; otherwise lepu is left as it was.
                    updated = (TestResponseHandler2)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<TestResponseHandler2>(ref lepu, updated, snapshot) != snapshot);
            }
        }

        /// <summary>
        /// Backed by testResponseThreeSubscribers. The field is passed by ref to CompareExchange,
        /// so it must remain a plain field; a property cannot be passed that way.
        /// </summary>
        internal event TestResponseHandler3 TestResponseThree
        {
            add
            {
                TestResponseHandler3 snapshot;
                TestResponseHandler3 updated;
                do
                {
                    snapshot = testResponseThreeSubscribers;
                    updated = (TestResponseHandler3)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<TestResponseHandler3>(ref testResponseThreeSubscribers, updated, snapshot) != snapshot);
            }
            remove
            {
                TestResponseHandler3 snapshot;
                TestResponseHandler3 updated;
                do
                {
                    snapshot = testResponseThreeSubscribers;
                    updated = (TestResponseHandler3)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<TestResponseHandler3>(ref testResponseThreeSubscribers, updated, snapshot) != snapshot);
            }
        }

        /// <summary>
        /// Backed by lepw. A successful add stores a new delegate object while the previous one
        /// stays unchanged, so code already holding the old value keeps its old list.
        /// </summary>
        internal event TestResponseHandler4 TestResponseFour
        {
            add
            {
                TestResponseHandler4 snapshot;
                TestResponseHandler4 updated;
                do
                {
                    snapshot = lepw;
                    // The new list is snapshot's handlers followed by value, so subscribers added
                    // earlier come first in the invocation order.
                    updated = (TestResponseHandler4)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<TestResponseHandler4>(ref lepw, updated, snapshot) != snapshot);
            }
            remove
            {
                TestResponseHandler4 snapshot;
                TestResponseHandler4 updated;
                do
                {
                    snapshot = lepw;
                    updated = (TestResponseHandler4)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<TestResponseHandler4>(ref lepw, updated, snapshot) != snapshot);
            }
        }

        /// <summary>
        /// Backed by lepx. Adding null is accepted: Combine returns snapshot, the swap succeeds
        /// with no change, and nothing is registered.
        /// </summary>
        internal event TestResponseHandler5 TestResponseFive
        {
            add
            {
                TestResponseHandler5 snapshot;
                TestResponseHandler5 updated;
                do
                {
                    snapshot = lepx;
                    updated = (TestResponseHandler5)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<TestResponseHandler5>(ref lepx, updated, snapshot) != snapshot);
            }
            remove
            {
                TestResponseHandler5 snapshot;
                TestResponseHandler5 updated;
                do
                {
                    snapshot = lepx;
                    // Removing from a null lepx returns null, so unsubscribing with no subscribers
                    // leaves the field null.
                    updated = (TestResponseHandler5)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<TestResponseHandler5>(ref lepx, updated, snapshot) != snapshot);
            }
        }
        
        /// <summary>
        /// Backed by lepy, with the same lock-free add and remove as the other test response
        /// events.
        /// </summary>
        internal event TestResponseHandler6 TestResponseSix
        {
            add
            {
                TestResponseHandler6 snapshot;
                TestResponseHandler6 updated;
                do
                {
                    // Only CompareExchange writes lepy here; the plain read is checked by that
                    // swap, so a torn or outdated read cannot be published.
                    snapshot = lepy;
                    updated = (TestResponseHandler6)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<TestResponseHandler6>(ref lepy, updated, snapshot) != snapshot);
            }
            remove
            {
                TestResponseHandler6 snapshot;
                TestResponseHandler6 updated;
                do
                {
                    snapshot = lepy;
                    updated = (TestResponseHandler6)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<TestResponseHandler6>(ref lepy, updated, snapshot) != snapshot);
            }
        }
                
        /// <summary>
        /// Same pattern, backed by bootHandlers. Each system event has its own field,
        /// so subscribers of one never receive another.
        /// </summary>
        internal event BootEventHandler Boot
        {
            // Invocation order follows the order in which additions won their swap, not the order
            // in which add calls started.
            add
            {
                BootEventHandler snapshot;
                BootEventHandler updated;
                do
                {
                    snapshot = bootHandlers;
                    updated = (BootEventHandler)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<BootEventHandler>(ref bootHandlers, updated, snapshot) != snapshot);
            }
            // Unsubscribing from Boot leaves the other system event fields untouched, since it
            // only swaps bootHandlers.
            remove
            {
                BootEventHandler snapshot;
                BootEventHandler updated;
                do
                {
                    snapshot = bootHandlers;
                    updated = (BootEventHandler)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<BootEventHandler>(ref bootHandlers, updated, snapshot) != snapshot);
            }
        }
        
        /// <summary>
        /// Backed by systemEventTwoSubscribers; an add and a remove racing on it are applied one
        /// after the other, each by its own successful swap.
        /// </summary>
        internal event SystemEventHandler2 SystemEventTwo
        {
            add
            {
                SystemEventHandler2 snapshot;
                SystemEventHandler2 updated;
                do
                {
                    snapshot = systemEventTwoSubscribers;
                    updated = (SystemEventHandler2)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<SystemEventHandler2>(ref systemEventTwoSubscribers, updated, snapshot) != snapshot);
            }
            remove
            {
                SystemEventHandler2 snapshot;
                SystemEventHandler2 updated;
                do
                {
                    snapshot = systemEventTwoSubscribers;
                    updated = (SystemEventHandler2)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<SystemEventHandler2>(ref systemEventTwoSubscribers, updated, snapshot) != snapshot);
            }
        }
        
        /// <summary>
        /// Backed by systemEventThreeSubscribers, following the same snapshot, build and swap
        /// steps.
        /// </summary>
        internal event SystemEventHandler3 SystemEventThree
        {
            add
            {
                SystemEventHandler3 snapshot;
                SystemEventHandler3 updated;
                do
                {
                    snapshot = systemEventThreeSubscribers;
                    updated = (SystemEventHandler3)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<SystemEventHandler3>(ref systemEventThreeSubscribers, updated, snapshot) != snapshot);
            }
            remove
            {
                SystemEventHandler3 snapshot;
                SystemEventHandler3 updated;
                do
                {
                    snapshot = systemEventThreeSubscribers;
                    updated = (SystemEventHandler3)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<SystemEventHandler3>(ref systemEventThreeSubscribers, updated, snapshot) != snapshot);
            }
        }
        
        /// <summary>
        /// Backed by systemEventFourSubscribers; while no handler is attached the field stays null.
        /// </summary>
        internal event SystemEventHandler4 SystemEventFour
        {
            add
            {
                SystemEventHandler4 snapshot;
                SystemEventHandler4 updated;
                do
                {
                    snapshot = systemEventFourSubscribers;
                    updated = (SystemEventHandler4)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<SystemEventHandler4>(ref systemEventFourSubscribers, updated, snapshot) != snapshot);
            }
            remove
            {
                SystemEventHandler4 snapshot;
                SystemEventHandler4 updated;
                do
                {
                    snapshot = systemEventFourSubscribers;
                    updated = (SystemEventHandler4)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<SystemEventHandler4>(ref systemEventFourSubscribers, updated, snapshot) != snapshot);
            }
        }
        
        /// <summary>
        /// Same pattern, backed by scriptFailureHandlers.
        /// </summary>
        internal event ScriptFailureEventHandler ScriptFailure
        {
            // The loop body allocates a new delegate on every pass, so heavy contention costs
            // extra allocations but never blocks a thread.
            add
            {
                ScriptFailureEventHandler snapshot;
                ScriptFailureEventHandler updated;
                do
                {
                    snapshot = scriptFailureHandlers;
                    updated = (ScriptFailureEventHandler)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<ScriptFailureEventHandler>(ref scriptFailureHandlers, updated, snapshot) != snapshot);
            }
            // A failed swap discards the delegate built from the old snapshot and rebuilds it from
            // the new one.
            remove
            {
                ScriptFailureEventHandler snapshot;
                ScriptFailureEventHandler updated;
                do
                {
                    snapshot = scriptFailureHandlers;
                    updated = (ScriptFailureEventHandler)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<ScriptFailureEventHandler>(ref scriptFailureHandlers, updated, snapshot) != snapshot);
            }
        }
        
        /// <summary>
        /// Backed by leqe, with the same accessors as the other system events.
        /// </summary>
        internal event SystemEventHandler6 SystemEventSix
        {
            add
            {
                SystemEventHandler6 snapshot;
                SystemEventHandler6 updated;
                do
                {
                    snapshot = leqe;
                    updated = (SystemEventHandler6)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<SystemEventHandler6>(ref leqe, updated, snapshot) != snapshot);
            }
            remove
            {
                SystemEventHandler6 snapshot;
                SystemEventHandler6 updated;
                do
                {
                    snapshot = leqe;
                    updated = (SystemEventHandler6)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<SystemEventHandler6>(ref leqe, updated, snapshot) != snapshot);
            }
        }
        
        /// <summary>
        /// Same pattern, backed by protocolErrorHandlers.
        /// </summary>
        internal event ProtocolErrorEventHandler ProtocolError
        {
            // Subscribing the same ProtocolError handler twice needs two removals to detach it
            // fully, one occurrence per call.
            add
            {
                ProtocolErrorEventHandler snapshot;
                ProtocolErrorEventHandler updated;
                do
                {
                    snapshot = protocolErrorHandlers;
                    updated = (ProtocolErrorEventHandler)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<ProtocolErrorEventHandler>(ref protocolErrorHandlers, updated, snapshot) != snapshot);
            }
            remove
            {
                ProtocolErrorEventHandler snapshot;
                ProtocolErrorEventHandler updated;
                do
                {
                    snapshot = protocolErrorHandlers;
                    updated = (ProtocolErrorEventHandler)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<ProtocolErrorEventHandler>(ref protocolErrorHandlers, updated, snapshot) != snapshot);
            }
        }
        
        /// <summary>
        /// Backed by leqg, the only flash event here, with the shared accessor pattern.
        /// </summary>
        internal event FlashEventHandler1 FlashEvent
        {
            add
            {
                FlashEventHandler1 snapshot;
                FlashEventHandler1 updated;
                do
                {
                    snapshot = leqg;
                    updated = (FlashEventHandler1)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<FlashEventHandler1>(ref leqg, updated, snapshot) != snapshot);
            }
            remove
            {
                FlashEventHandler1 snapshot;
                FlashEventHandler1 updated;
                do
                {
                    snapshot = leqg;
                    updated = (FlashEventHandler1)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<FlashEventHandler1>(ref leqg, updated, snapshot) != snapshot);
            }
        }
        
        /// <summary>
        /// Backed by leqh. Combine produces a delegate of value's type, so the cast to
        /// AttributeEventHandler1 matches the field type.
        /// </summary>
        internal event AttributeEventHandler1 AttributeEventOne
        {
            add
            {
                AttributeEventHandler1 snapshot;
                AttributeEventHandler1 updated;
                do
                {
                    snapshot = leqh;
                    updated = (AttributeEventHandler1)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<AttributeEventHandler1>(ref leqh, updated, snapshot) != snapshot);
            }
            remove
            {
                AttributeEventHandler1 snapshot;
                AttributeEventHandler1 updated;
                do
                {
                    snapshot = leqh;
                    updated = (AttributeEventHandler1)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<AttributeEventHandler1>(ref leqh, updated, snapshot) != snapshot);
            }
        }
        
        /// <summary>
        /// Backed by attributeEventTwoSubscribers, the last event in this group, following the same
        /// pattern.
        /// </summary>
        internal event AttributeEventHandler2 AttributeEventTwo
        {
            add
            {
                AttributeEventHandler2 snapshot;
                AttributeEventHandler2 updated;
                do
                {
                    snapshot = attributeEventTwoSubscribers;
                    updated = (AttributeEventHandler2)Delegate.Combine(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<AttributeEventHandler2>(ref attributeEventTwoSubscribers, updated, snapshot) != snapshot);
            }
            remove
            {
                AttributeEventHandler2 snapshot;
                AttributeEventHandler2 updated;
                do
                {
                    snapshot = attributeEventTwoSubscribers;
                    // When value is the only handler, Remove returns null, so the field returns to
                    // its empty state.
                    updated = (AttributeEventHandler2)Delegate.Remove(snapshot, value);
                } while (System.Threading.Interlocked.CompareExchange<AttributeEventHandler2>(ref attributeEventTwoSubscribers, updated, snapshot) != snapshot);
            }
        }
    }
}
