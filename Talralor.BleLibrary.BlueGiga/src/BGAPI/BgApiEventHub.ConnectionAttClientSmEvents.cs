/*
 * Exposes the hub's connection, attribute-client, attribute and security-manager events through
 * custom add and remove accessors, each keeping its subscribers in its own backing delegate field
 * of this partial class. Subscribing goes through AddHandler, which merges the new delegate into
 * the field without taking a lock, so threads subscribing at the same moment do not overwrite each
 * other's handlers. Unsubscribing goes through RemoveHandler on the same field.
 */
using System;
using System.Threading;

using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Attributes;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Connection;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.ATTClient;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.SM;

namespace Talralor.BleLibrary.BlueGiga.BGAPI
{
    internal sealed partial class BgApiEventHub
    {
        /// <summary>
        /// Appends value to the invocation list stored in handler using a compare-and-swap retry
        /// loop. T is constrained only to class, so the delegates are cast through object, and a
        /// non-null T that is not a delegate fails at that cast.
        /// </summary>
        private static void AddHandler<T>(ref T handler, T value) where T : class
        {
            // This snapshot of the field is what the exchange compares against, so a write by
            // another thread is detected rather than silently lost.
            T current = handler;
            T previous;
            do
            {
                previous = current;
                // Delegate.Combine returns a new delegate and leaves previous unchanged. When
                // previous is null the result is value itself, so the first subscriber needs no
                // special case.
                T combined = (T)(object)Delegate.Combine((Delegate)(object)previous, (Delegate)(object)value);
                // The field is set to combined only if it still holds previous, and the call
                // returns whatever the field held. For example, thread A reads H1, then thread B
                // swaps in H1+H2. A's exchange then sees H1+H2 instead of H1, so A's result is
                // discarded and the loop retries, combining onto H1+H2.
                current = Interlocked.CompareExchange(ref handler, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Each event below follows one pattern: add calls AddHandler and remove calls
        /// RemoveHandler on a single backing field.
        /// </summary>
        internal event AttributeEventHandler3 AttributeReceived
        {
            add { AddHandler(ref attributeReceivedHandler, value); }
            remove { RemoveHandler(ref attributeReceivedHandler, value); }
        }

        internal event ConnectionStatusEventHandler ConnectionStatusChanged
        {
            add { AddHandler(ref connectionStatusHandler, value); }
            remove { RemoveHandler(ref connectionStatusHandler, value); }
        }

        internal event ConnectionEventHandler2 ConnectionDisconnected
        {
            add { AddHandler(ref connectionDisconnectedHandler, value); }
            remove { RemoveHandler(ref connectionDisconnectedHandler, value); }
        }

        internal event ConnectionEventHandler3 ConnectionParametersChanged
        {
            add { AddHandler(ref connectionParametersHandler, value); }
            remove { RemoveHandler(ref connectionParametersHandler, value); }
        }

        internal event ConnectionEventHandler4 ConnectionUpdated
        {
            add { AddHandler(ref connectionUpdatedHandler, value); }
            remove { RemoveHandler(ref connectionUpdatedHandler, value); }
        }

        /// <summary>
        /// Disconnected uses a different field from ConnectionDisconnected, so subscribing to one
        /// does not subscribe to the other.
        /// </summary>
        internal event DisconnectedEventHandler Disconnected
        {
            add { AddHandler(ref disconnectedHandlers, value); }
            remove { RemoveHandler(ref disconnectedHandlers, value); }
        }

        internal event AttClientEventHandler1 AttClientFindInfoFound
        {
            add { AddHandler(ref attClientFindInfoHandler, value); }
            remove { RemoveHandler(ref attClientFindInfoHandler, value); }
        }

        internal event ProcedureCompletedEventHandler ProcedureCompleted
        {
            add { AddHandler(ref procedureCompletedHandlers, value); }
            remove { RemoveHandler(ref procedureCompletedHandlers, value); }
        }

        internal event GroupFoundEventHandler GroupFound
        {
            add { AddHandler(ref groupFoundHandlers, value); }
            remove { RemoveHandler(ref groupFoundHandlers, value); }
        }

        internal event AttClientEventHandler4 AttClientAttributeRead
        {
            add { AddHandler(ref attClientReadHandler, value); }
            remove { RemoveHandler(ref attClientReadHandler, value); }
        }

        internal event FindInformationFoundEventHandler FindInformationFound
        {
            add { AddHandler(ref findInformationFoundHandlers, value); }
            remove { RemoveHandler(ref findInformationFoundHandlers, value); }
        }

        internal event AttributeValueEventHandler AttributeValue
        {
            add { AddHandler(ref attributeValueHandlers, value); }
            remove { RemoveHandler(ref attributeValueHandlers, value); }
        }

        internal event AttClientEventHandler7 AttClientIndicationReceived
        {
            add { AddHandler(ref attClientIndicationHandler, value); }
            remove { RemoveHandler(ref attClientIndicationHandler, value); }
        }

        internal event SmEventHandler1 SmBondingStatusChanged
        {
            add { AddHandler(ref smBondingStatusHandler, value); }
            remove { RemoveHandler(ref smBondingStatusHandler, value); }
        }

        internal event BondingFailEventHandler BondingFail
        {
            add { AddHandler(ref bondingFailHandlers, value); }
            remove { RemoveHandler(ref bondingFailHandlers, value); }
        }

        internal event PasskeyDisplayEventHandler PasskeyDisplay
        {
            add { AddHandler(ref passkeyDisplayHandlers, value); }
            remove { RemoveHandler(ref passkeyDisplayHandlers, value); }
        }

        /// <summary>
        /// Adding the same delegate twice puts it in the list twice, because Delegate.Combine does
        /// not remove duplicates.
        /// </summary>
        internal event PasskeyRequestEventHandler PasskeyRequest
        {
            add { AddHandler(ref passkeyRequestHandlers, value); }
            remove { RemoveHandler(ref passkeyRequestHandlers, value); }
        }
    }
}
