/*
 * Declares seventeen internal events, five typed by GAP response handler delegates and twelve by
 * hardware response handler delegates, each stored in its own delegate field rather than one
 * generated by the compiler. Every add and remove accessor uses the same lock-free pattern. It
 * reads the field, builds a new delegate from that snapshot, and publishes it with
 * Interlocked.CompareExchange, retrying when another thread changed the field in between. No lock
 * is taken, and delegates are immutable, so code reading one of these fields gets either the old
 * or the new invocation list, never a partly built one. Each event touches only its own field, so
 * the events never contend with one another.
 */
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.GAP;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Hardware;
using System;
namespace Talralor.BleLibrary.BlueGiga.BGAPI
{
	internal sealed partial class BgApiEventHub
	{
		/// <summary>
		/// Subscribers to GapEvent1 live in lepa. The accessors here show the pattern every later
		/// event repeats with its own handler type and field.
		/// </summary>
		internal event GapResponseHandler8 GapEvent1
		{
			add
			{
				// The field is read once before the loop. Later passes take their snapshot from
				// the value CompareExchange returns instead of reading the field again.
				GapResponseHandler8 current = this.lepa,
					previous;
				do
				{
					previous = current;
					// Delegate.Combine builds a new delegate and leaves previous untouched, so a
					// failed exchange loses nothing. If lepa is null the result is just value. If
					// value is null the result is previous, so the exchange writes back what is
					// already there.
					GapResponseHandler8 updated = (GapResponseHandler8)System.Delegate.Combine(previous, value);
					// Stores updated only if lepa still holds previous, and returns what lepa held
					// either way. Example: lepa holds A and two threads add B and C at once. One
					// exchange stores A+B. The other gets A+B back, loops, and stores A+B+C on its
					// second pass.
					current = System.Threading.Interlocked.CompareExchange<GapResponseHandler8>(ref this.lepa, updated, previous);
				} while (current != previous);
			}
			// Removal runs the same loop, so an unsubscribe racing with a subscribe on another
			// thread still leaves both changes applied.
			remove
			{
				GapResponseHandler8 current = this.lepa,
					previous;
				do
				{
					previous = current;
					// Delegate.Remove drops the last occurrence of value's invocation list. With
					// A+B+A, removing A leaves A+B. A handler that is not subscribed leaves the
					// list unchanged, and removing the only handler yields null.
					GapResponseHandler8 updated = (GapResponseHandler8)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<GapResponseHandler8>(ref this.lepa, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// GapEvent2 uses the same compare-and-swap subscription, backed by lepb and typed
		/// GapResponseHandler9. The cast after Combine holds because both operands share that type.
		/// </summary>
		internal event GapResponseHandler9 GapEvent2
		{
			add
			{
				GapResponseHandler9 current = this.lepb,
					previous;
				do
				{
					previous = current;
					GapResponseHandler9 updated = (GapResponseHandler9)System.Delegate.Combine(previous, value);
					// Contention is the only reason to retry. A failed exchange returns the newer
					// list, which becomes previous for the next Combine, so concurrent additions
					// are merged rather than overwritten.
					current = System.Threading.Interlocked.CompareExchange<GapResponseHandler9>(ref this.lepb, updated, previous);
				} while (current != previous);
			}
			remove
			{
				GapResponseHandler9 current = this.lepb,
					previous;
				do
				{
					previous = current;
					GapResponseHandler9 updated = (GapResponseHandler9)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<GapResponseHandler9>(ref this.lepb, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// GapEvent3 is backed by lepc. A handler added twice is stored twice and runs twice, and
		/// each removal takes out one copy.
		/// </summary>
		internal event GapResponseHandler10 GapEvent3
		{
			add
			{
				GapResponseHandler10 current = this.lepc,
					previous;
				do
				{
					previous = current;
					GapResponseHandler10 updated = (GapResponseHandler10)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<GapResponseHandler10>(ref this.lepc, updated, previous);
				} while (current != previous);
			}
			remove
			{
				GapResponseHandler10 current = this.lepc,
					previous;
				do
				{
					previous = current;
					// If another thread removed the same handler first, this pass works on the
					// newer list. Remove then finds nothing left to drop, or drops an earlier
					// duplicate.
					GapResponseHandler10 updated = (GapResponseHandler10)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<GapResponseHandler10>(ref this.lepc, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// GapEvent4 keeps its GapResponseHandler11 subscribers in lepd. Adding or removing a
		/// handler here leaves the other events' fields untouched.
		/// </summary>
		internal event GapResponseHandler11 GapEvent4
		{
			add
			{
				GapResponseHandler11 current = this.lepd,
					previous;
				do
				{
					previous = current;
					GapResponseHandler11 updated = (GapResponseHandler11)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<GapResponseHandler11>(ref this.lepd, updated, previous);
				} while (current != previous);
			}
			remove
			{
				GapResponseHandler11 current = this.lepd,
					previous;
				do
				{
					previous = current;
					GapResponseHandler11 updated = (GapResponseHandler11)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<GapResponseHandler11>(ref this.lepd, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// GapEvent5 is the last GAP event and is backed by lepe with GapResponseHandler12. Its
		/// accessors do nothing beyond the shared pattern.
		/// </summary>
		internal event GapResponseHandler12 GapEvent5
		{
			add
			{
				GapResponseHandler12 current = this.lepe,
					previous;
				do
				{
					previous = current;
					GapResponseHandler12 updated = (GapResponseHandler12)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<GapResponseHandler12>(ref this.lepe, updated, previous);
				} while (current != previous);
			}
			remove
			{
				GapResponseHandler12 current = this.lepe,
					previous;
				do
				{
					previous = current;
					GapResponseHandler12 updated = (GapResponseHandler12)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<GapResponseHandler12>(ref this.lepe, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// HardwareEvent1 begins the twelve hardware events. Its subscribers are held in
		/// hardwareEvent1Handlers, and it is updated with the same lock-free loop.
		/// </summary>
		internal event HardwareResponseHandler1 HardwareEvent1
		{
			add
			{
				HardwareResponseHandler1 current = this.hardwareEvent1Handlers,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler1 updated = (HardwareResponseHandler1)System.Delegate.Combine(previous, value);
					// As with the GAP events, a reader of hardwareEvent1Handlers sees either the
					// list before this exchange or the list after it.
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler1>(ref this.hardwareEvent1Handlers, updated, previous);
				} while (current != previous);
			}
			remove
			{
				HardwareResponseHandler1 current = this.hardwareEvent1Handlers,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler1 updated = (HardwareResponseHandler1)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler1>(ref this.hardwareEvent1Handlers, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// HardwareEvent2 is backed by lepg.
		/// </summary>
		internal event HardwareResponseHandler2 HardwareEvent2
		{
			add
			{
				HardwareResponseHandler2 current = this.lepg,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler2 updated = (HardwareResponseHandler2)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler2>(ref this.lepg, updated, previous);
				} while (current != previous);
			}
			remove
			{
				HardwareResponseHandler2 current = this.lepg,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler2 updated = (HardwareResponseHandler2)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler2>(ref this.lepg, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// HardwareEvent3 is backed by leph, typed HardwareResponseHandler3.
		/// </summary>
		internal event HardwareResponseHandler3 HardwareEvent3
		{
			add
			{
				HardwareResponseHandler3 current = this.leph,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler3 updated = (HardwareResponseHandler3)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler3>(ref this.leph, updated, previous);
				} while (current != previous);
			}
			remove
			{
				HardwareResponseHandler3 current = this.leph,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler3 updated = (HardwareResponseHandler3)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler3>(ref this.leph, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// HardwareEvent4 is backed by lepi. An empty field is null, so adding the first handler
		/// stores that handler itself.
		/// </summary>
		internal event HardwareResponseHandler4 HardwareEvent4
		{
			add
			{
				HardwareResponseHandler4 current = this.lepi,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler4 updated = (HardwareResponseHandler4)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler4>(ref this.lepi, updated, previous);
				} while (current != previous);
			}
			remove
			{
				HardwareResponseHandler4 current = this.lepi,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler4 updated = (HardwareResponseHandler4)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler4>(ref this.lepi, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// HardwareEvent5 keeps its subscribers in hardwareEvent5Handlers.
		/// </summary>
		internal event HardwareResponseHandler5 HardwareEvent5
		{
			add
			{
				HardwareResponseHandler5 current = this.hardwareEvent5Handlers,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler5 updated = (HardwareResponseHandler5)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler5>(ref this.hardwareEvent5Handlers, updated, previous);
				} while (current != previous);
			}
			remove
			{
				HardwareResponseHandler5 current = this.hardwareEvent5Handlers,
					previous;
				do
				{
					previous = current;
					// Remove matches by target and method, so an unsubscribe needs a delegate
					// equal to the one added, not the same instance.
					HardwareResponseHandler5 updated = (HardwareResponseHandler5)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler5>(ref this.hardwareEvent5Handlers, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// HardwareEvent6 is backed by lepk.
		/// </summary>
		internal event HardwareResponseHandler6 HardwareEvent6
		{
			add
			{
				HardwareResponseHandler6 current = this.lepk,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler6 updated = (HardwareResponseHandler6)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler6>(ref this.lepk, updated, previous);
				} while (current != previous);
			}
			remove
			{
				HardwareResponseHandler6 current = this.lepk,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler6 updated = (HardwareResponseHandler6)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler6>(ref this.lepk, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// HardwareEvent7 is backed by lepl.
		/// </summary>
		internal event HardwareResponseHandler7 HardwareEvent7
		{
			add
			{
				HardwareResponseHandler7 current = this.lepl,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler7 updated = (HardwareResponseHandler7)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler7>(ref this.lepl, updated, previous);
				} while (current != previous);
			}
			remove
			{
				HardwareResponseHandler7 current = this.lepl,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler7 updated = (HardwareResponseHandler7)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler7>(ref this.lepl, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// HardwareEvent8 is backed by lepm.
		/// </summary>
		internal event HardwareResponseHandler8 HardwareEvent8
		{
			add
			{
				HardwareResponseHandler8 current = this.lepm,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler8 updated = (HardwareResponseHandler8)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler8>(ref this.lepm, updated, previous);
				} while (current != previous);
			}
			remove
			{
				HardwareResponseHandler8 current = this.lepm,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler8 updated = (HardwareResponseHandler8)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler8>(ref this.lepm, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// HardwareEvent9 is backed by lepn.
		/// </summary>
		internal event HardwareResponseHandler9 HardwareEvent9
		{
			add
			{
				HardwareResponseHandler9 current = this.lepn,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler9 updated = (HardwareResponseHandler9)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler9>(ref this.lepn, updated, previous);
				} while (current != previous);
			}
			remove
			{
				HardwareResponseHandler9 current = this.lepn,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler9 updated = (HardwareResponseHandler9)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler9>(ref this.lepn, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// HardwareEvent10 is backed by lepo.
		/// </summary>
		internal event HardwareResponseHandler10 HardwareEvent10
		{
			add
			{
				HardwareResponseHandler10 current = this.lepo,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler10 updated = (HardwareResponseHandler10)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler10>(ref this.lepo, updated, previous);
				} while (current != previous);
			}
			remove
			{
				HardwareResponseHandler10 current = this.lepo,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler10 updated = (HardwareResponseHandler10)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler10>(ref this.lepo, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// HardwareEvent11 is backed by lepp.
		/// </summary>
		internal event HardwareResponseHandler11 HardwareEvent11
		{
			add
			{
				HardwareResponseHandler11 current = this.lepp,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler11 updated = (HardwareResponseHandler11)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler11>(ref this.lepp, updated, previous);
				} while (current != previous);
			}
			remove
			{
				HardwareResponseHandler11 current = this.lepp,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler11 updated = (HardwareResponseHandler11)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler11>(ref this.lepp, updated, previous);
				} while (current != previous);
			}
		}
		/// <summary>
		/// HardwareEvent12 is the last event, backed by hardwareEvent12Handlers. Like the others,
		/// it can be subscribed and unsubscribed from any thread without outside locking.
		/// </summary>
		internal event HardwareResponseHandler12 HardwareEvent12
		{
			add
			{
				HardwareResponseHandler12 current = this.hardwareEvent12Handlers,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler12 updated = (HardwareResponseHandler12)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler12>(ref this.hardwareEvent12Handlers, updated, previous);
				} while (current != previous);
			}
			remove
			{
				HardwareResponseHandler12 current = this.hardwareEvent12Handlers,
					previous;
				do
				{
					previous = current;
					HardwareResponseHandler12 updated = (HardwareResponseHandler12)System.Delegate.Remove(previous, value);
					// Once every handler is removed, the field is set back to null, the same state
					// it holds before any subscription.
					current = System.Threading.Interlocked.CompareExchange<HardwareResponseHandler12>(ref this.hardwareEvent12Handlers, updated, previous);
				} while (current != previous);
			}
		}
	}
}
