/*
 * Provides subscription accessors for attribute-client, security-manager and GAP response events,
 * each keeping its handlers in its own delegate field. Every add and remove goes through
 * CombineHandler or RemoveHandler, which replace that field with Interlocked.CompareExchange. This
 * lets threads subscribing at the same time keep each other's changes without taking a lock.
 * Delegates are immutable, so each update builds a new invocation list and publishes it only if
 * the field still holds the list it was built from. A reader that copies a field once always gets
 * a complete list.
 */
using System;
using System.Threading;

using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.ATTClient;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.SM;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.GAP;

namespace Talralor.BleLibrary.BlueGiga.BGAPI
{
	internal sealed partial class BgApiEventHub
	{
		internal event PrepareWriteResponseHandler PrepareWriteResponse
		{
			// Subscribing or unsubscribing null leaves the list as it is, because Delegate.Combine
			// and Delegate.Remove return the other argument when one is null.
			add { CombineHandler(ref prepareWriteResponseHandlers, value); }
			remove { RemoveHandler(ref prepareWriteResponseHandlers, value); }
		}

		internal event ExecuteWriteResponseHandler ExecuteWriteResponse
		{
			add { CombineHandler(ref executeWriteResponseHandlers, value); }
			remove { RemoveHandler(ref executeWriteResponseHandlers, value); }
		}

		internal event AttClientResponseHandler12 AttClientResponse3Received
		{
			add { CombineHandler(ref leol, value); }
			remove { RemoveHandler(ref leol, value); }
		}

		internal event EncryptStartResponseHandler EncryptStartResponse
		{
			add { CombineHandler(ref encryptStartResponseHandlers, value); }
			remove { RemoveHandler(ref encryptStartResponseHandlers, value); }
		}

		internal event SetBondableModeResponseHandler SetBondableModeResponse
		{
			add { CombineHandler(ref setBondableModeResponseHandlers, value); }
			remove { RemoveHandler(ref setBondableModeResponseHandlers, value); }
		}

		internal event DeleteBondingResponseHandler DeleteBondingResponse
		{
			add { CombineHandler(ref deleteBondingResponseHandlers, value); }
			remove { RemoveHandler(ref deleteBondingResponseHandlers, value); }
		}

		internal event SetParametersResponseHandler SetParametersResponse
		{
			add { CombineHandler(ref setParametersResponseHandlers, value); }
			remove { RemoveHandler(ref setParametersResponseHandlers, value); }
		}

		internal event SmResponseHandler5 SmResponse5Received
		{
			add { CombineHandler(ref smResponse5Handlers, value); }
			remove { RemoveHandler(ref smResponse5Handlers, value); }
		}

		internal event SmResponseHandler6 SmResponse6Received
		{
			add { CombineHandler(ref leor, value); }
			remove { RemoveHandler(ref leor, value); }
		}

		internal event SmResponseHandler7 SmResponse7Received
		{
			add { CombineHandler(ref leos, value); }
			remove { RemoveHandler(ref leos, value); }
		}

		internal event GapResponseHandler1 GapResponse1Received
		{
			add { CombineHandler(ref leot, value); }
			remove { RemoveHandler(ref leot, value); }
		}

		internal event GapResponseHandler2 GapResponse2Received
		{
			add { CombineHandler(ref leou, value); }
			remove { RemoveHandler(ref leou, value); }
		}

		internal event GapResponseHandler3 GapResponse3Received
		{
			add { CombineHandler(ref leov, value); }
			remove { RemoveHandler(ref leov, value); }
		}

		internal event ConnectDirectResponseHandler ConnectDirectResponse
		{
			add { CombineHandler(ref connectDirectResponseHandlers, value); }
			remove { RemoveHandler(ref connectDirectResponseHandlers, value); }
		}

		internal event GapResponseHandler5 GapResponse5Received
		{
			add { CombineHandler(ref leox, value); }
			remove { RemoveHandler(ref leox, value); }
		}

		internal event GapResponseHandler6 GapResponse6Received
		{
			add { CombineHandler(ref leoy, value); }
			remove { RemoveHandler(ref leoy, value); }
		}

		internal event GapResponseHandler7 GapResponse7Received
		{
			add { CombineHandler(ref gapResponse7Handlers, value); }
			remove { RemoveHandler(ref gapResponse7Handlers, value); }
		}

		// Lock-free subscription: retry until no other thread changed the list meanwhile
		private static void CombineHandler<T>(ref T handlers, T value) where T : class
		{
			// The field is read once here, and each retry reuses the value CompareExchange
			// returned instead of reading the field again.
			T seen = handlers;
			T expected;
			do
			{
				expected = seen;
				// Combine returns value alone when expected is null, and adding the same handler
				// twice makes it run twice. The casts go through object because T is constrained
				// only to class.
				T combined = (T)(object)Delegate.Combine((Delegate)(object)expected, (Delegate)(object)value);
				// CompareExchange returns whatever the field held. If another thread replaced the
				// list since it was read, that newer list becomes expected on the next pass, and
				// the combine is redone on top of it.
				seen = Interlocked.CompareExchange(ref handlers, combined, expected);
			}
			while (!ReferenceEquals(seen, expected));
		}

		private static void RemoveHandler<T>(ref T handlers, T value) where T : class
		{
			T seen = handlers;
			T expected;
			do
			{
				expected = seen;
				// Remove drops the last occurrence of value, so removing the only handler yields
				// null. Removing a handler that isn't subscribed returns expected unchanged, so
				// the exchange succeeds and the field stays the same.
				T remaining = (T)(object)Delegate.Remove((Delegate)(object)expected, (Delegate)(object)value);
				seen = Interlocked.CompareExchange(ref handlers, remaining, expected);
			}
			while (!ReferenceEquals(seen, expected));
		}
	}
}
