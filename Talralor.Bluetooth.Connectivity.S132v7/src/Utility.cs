/*
 * Helpers for this layer: an exception that carries a failing softdevice Result, a
 * millisecond-to-timeunit converter that rounds up, inclusive range checks that sort event IDs
 * into GATT server or client events, and a log of referenced assembly names.
 */
using System;
using System.Reflection;
using Talralor.Bluetooth.Connectivity.Transport;
using Talralor.DotNETLibrary.Log;

namespace Talralor.Bluetooth.Connectivity.S132v7
{
	public class SoftdeviceException : Exception
	{
		#region | Property |

		public Result Result { get; private set; }

		#endregion

		#region | Constructors |

		public SoftdeviceException(string function, Result result) : base(string.Format("Softdevice function '{0}' returned with unexpected result '{1}'", function, result))
		{
			this.Result = result;
		}

		#endregion
	}

	public static class Utility
	{
		private static bool checkReferences = false;
		private readonly static ILog log = LogManager.GetLogger("Talralor.Bluetooth.Connectivity.S132v7.Utility");

		#region | Public Methods |

		/// <summary>
		/// Computing in decimal keeps milliseconds * 1000 from overflowing int. The result is
		/// rounded up: 7 ms with a unit value of 1250 gives 7000 / 1250 = 5.6, which becomes 6.
		/// </summary>
		public static int MsToTimeunit(int milliseconds, Timeunit timeunit)
		{
			return (int)Math.Ceiling(((decimal)milliseconds * 1000) / ((int)timeunit));
		}

		/// <summary>
		/// Both bounds are inclusive, so this only works while server event IDs stay contiguous
		/// between GattsEvtBase and GattsEvtLast.
		/// </summary>
		public static bool IsGattsEvent(BleEventId eventId)
		{
			return (eventId >= BleEventId.GattsEvtBase) && (eventId <= BleEventId.GattsEvtLast);
		}

		public static bool IsGattcEvent(BleEventId eventId)
		{
			return (eventId >= BleEventId.GattcEvtBase) && (eventId <= BleEventId.GattcEvtLast);
		}

		/// <summary>
		/// For debugging only: Prints all external references that are used
		/// </summary>
		public static void CheckReferences(bool force)
		{
            // Logs only on the first call, unless force is true.
            if (force || !checkReferences)
            {
                string name = typeof(ITransport).Assembly.FullName;
                log.Info(name + " used");

                name = typeof(ILog).Assembly.FullName;
                log.Info(name + " used");

                checkReferences = true;
            }
		}

		#endregion
	}
}
