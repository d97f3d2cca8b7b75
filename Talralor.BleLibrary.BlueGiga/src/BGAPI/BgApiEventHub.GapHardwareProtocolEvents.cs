/*
 * Declares internal events whose add and remove accessors update their backing delegate fields
 * without a lock, using a compare-and-swap retry loop. Each accessor reads the field, builds a new
 * delegate from that snapshot with Delegate.Combine or Delegate.Remove, and publishes it only if
 * the field still holds the snapshot. Otherwise it retries on the value that another thread
 * stored. All seven events follow the same pattern and differ only in delegate type and backing
 * field. SetEnabled stores a flag in packetMode.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.SM;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.GAP;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Hardware;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Protocol;

namespace Talralor.BleLibrary.BlueGiga.BGAPI
{
    sealed partial class BgApiEventHub
    {
        /// <summary>
        /// Subscriptions go to the bondStatusHandlers field. Both accessors may run on any thread
        /// at the same time, and no subscription is lost because each store only succeeds against
        /// the exact instance it was built from.
        /// </summary>
        internal event BondStatusEventHandler BondStatus
        {
            add
            {
                // Take a snapshot. Delegates are immutable, so building the new list from this
                // value never changes what other threads see in the field.
                BondStatusEventHandler current = bondStatusHandlers;
                BondStatusEventHandler previous;
                // The loop repeats until the compare-and-swap finds the field unchanged since the
                // last snapshot.
                do
                {
                    previous = current;
                    // CompareExchange writes the combined delegate only if the field still equals
                    // previous, and it returns the field's prior value. Combine(null, h) yields h,
                    // so the first subscriber needs no special case, and adding a handler twice
                    // lists it twice. Example: thread A snapshots H1 while thread B stores H1+H2
                    // first. A's exchange then returns H1+H2, which differs from H1, so A loops
                    // and combines onto H1+H2.
                    current = Interlocked.CompareExchange(ref bondStatusHandlers, (BondStatusEventHandler)Delegate.Combine(previous, value), previous);
                } while ((object)current != (object)previous);
            }
            // Mirrors add, but shrinks the invocation list instead of growing it.
            remove
            {
                BondStatusEventHandler current = bondStatusHandlers;
                BondStatusEventHandler previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last occurrence of value. If value is not
                    // subscribed, it returns previous unchanged, so the exchange succeeds without
                    // altering the field. Removing the only handler leaves the field null.
                    current = Interlocked.CompareExchange(ref bondStatusHandlers, (BondStatusEventHandler)Delegate.Remove(previous, value), previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same lock-free subscription pattern as BondStatus, backed by scanResponseHandlers.
        /// </summary>
        internal event ScanResponseEventHandler ScanResponse
        {
            add
            {
                ScanResponseEventHandler current = scanResponseHandlers;
                ScanResponseEventHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref scanResponseHandlers, (ScanResponseEventHandler)Delegate.Combine(previous, value), previous);
                } while ((object)current != (object)previous);
            }
            remove
            {
                ScanResponseEventHandler current = scanResponseHandlers;
                ScanResponseEventHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref scanResponseHandlers, (ScanResponseEventHandler)Delegate.Remove(previous, value), previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same pattern, backed by lerc. The object casts in the loop condition force a reference
        /// comparison. The delegate equality operator compares invocation lists, which could
        /// falsely report a failed exchange as successful.
        /// </summary>
        internal event GapEventHandler2 GapEventD
        {
            add
            {
                GapEventHandler2 current = lerc;
                GapEventHandler2 previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref lerc, (GapEventHandler2)Delegate.Combine(previous, value), previous);
                } while ((object)current != (object)previous);
            }
            remove
            {
                GapEventHandler2 current = lerc;
                GapEventHandler2 previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref lerc, (GapEventHandler2)Delegate.Remove(previous, value), previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same pattern, backed by lerd.
        /// </summary>
        internal event HardwareEventHandler1 HardwareEventV
        {
            add
            {
                HardwareEventHandler1 current = lerd;
                HardwareEventHandler1 previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref lerd, (HardwareEventHandler1)Delegate.Combine(previous, value), previous);
                } while ((object)current != (object)previous);
            }
            remove
            {
                HardwareEventHandler1 current = lerd;
                HardwareEventHandler1 previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref lerd, (HardwareEventHandler1)Delegate.Remove(previous, value), previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same pattern, backed by lere.
        /// </summary>
        internal event HardwareEventHandler2 HardwareEventX
        {
            add
            {
                HardwareEventHandler2 current = lere;
                HardwareEventHandler2 previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref lere, (HardwareEventHandler2)Delegate.Combine(previous, value), previous);
                } while ((object)current != (object)previous);
            }
            remove
            {
                HardwareEventHandler2 current = lere;
                HardwareEventHandler2 previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref lere, (HardwareEventHandler2)Delegate.Remove(previous, value), previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same pattern, backed by lerf.
        /// </summary>
        internal event HardwareEventHandler3 HardwareEventZ
        {
            add
            {
                HardwareEventHandler3 current = lerf;
                HardwareEventHandler3 previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref lerf, (HardwareEventHandler3)Delegate.Combine(previous, value), previous);
                } while ((object)current != (object)previous);
            }
            remove
            {
                HardwareEventHandler3 current = lerf;
                HardwareEventHandler3 previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref lerf, (HardwareEventHandler3)Delegate.Remove(previous, value), previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same pattern, backed by packetReceivedHandlers.
        /// </summary>
        internal event PacketReceivedHandler PacketReceived
        {
            add
            {
                PacketReceivedHandler current = packetReceivedHandlers;
                PacketReceivedHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref packetReceivedHandlers, (PacketReceivedHandler)Delegate.Combine(previous, value), previous);
                } while ((object)current != (object)previous);
            }
            remove
            {
                PacketReceivedHandler current = packetReceivedHandlers;
                PacketReceivedHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref packetReceivedHandlers, (PacketReceivedHandler)Delegate.Remove(previous, value), previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same pattern, backed by packetSentHandlers.
        /// </summary>
        internal event PacketSentHandler PacketSent
        {
            add
            {
                PacketSentHandler current = packetSentHandlers;
                PacketSentHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref packetSentHandlers, (PacketSentHandler)Delegate.Combine(previous, value), previous);
                } while ((object)current != (object)previous);
            }
            remove
            {
                PacketSentHandler current = packetSentHandlers;
                PacketSentHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref packetSentHandlers, (PacketSentHandler)Delegate.Remove(previous, value), previous);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// This is a plain field write with no interlocked operation, unlike the event accessors
        /// above.
        /// </summary>
        internal void SetEnabled(bool enabled) { packetMode = enabled; }
    }
}
