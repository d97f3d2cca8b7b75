/*
 * Abstract base for services that holds the characteristics added through AddCharacteristic and
 * finds them by UUID. DisposeCharacteristics disposes the list and empties it, while Dispose only
 * disposes it.
 */
using Talralor.BleLibrary.Service;
using Talralor.DotNETLibrary.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talralor.BleLibrary.Android.Service
{ 
	internal abstract class ServiceBase : IService, IDisposable
	{
		#region Properties
		public Uuid Uuid { get; private set; }

		public IEnumerable<ICharacteristic> Characteristics { get { return characteristics; } }

		public ILog Log { get { return log; } }
		#endregion
		
		#region Fields
		private readonly List<ICharacteristic> characteristics;
		private readonly ILog log;
		#endregion
		
		#region Constructor
		protected ServiceBase(Uuid uuid, String logPrefix)
		{
			log = LogManager.GetLogger(String.Format("{0} [{1}]",logPrefix, uuid));

			characteristics = new List<ICharacteristic>();

			Uuid = uuid;
		}
				
		internal void AddCharacteristic(ICharacteristic characteristic)
		{
			characteristics.Add(characteristic);
		}

		/// <summary>
		/// Every characteristic must implement IDisposable for the cast; clearing afterwards keeps
		/// a later call from disposing the same objects again.
		/// </summary>
		internal void DisposeCharacteristics()
		{
			foreach (var characteristic in Characteristics)
			{
				((IDisposable)characteristic).Dispose();
			}
			
			characteristics.Clear();
		}

		public override String ToString()
		{
			return String.Format("UUID:{0}", Uuid);
		}
		#endregion
		
		#region User defined methods
		/// <summary>
		/// Returns null instead of throwing when the string cannot be turned into a Uuid, as any
		/// exception is swallowed.
		/// </summary>
		public ICharacteristic GetCharacteristic(String uuid)
		{
			try
			{
				return GetCharacteristic(new Uuid(uuid));			
			}
			catch(Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the first match in insertion order, so a later characteristic with the same UUID
		/// is never returned; null when nothing matches.
		/// </summary>
		public ICharacteristic GetCharacteristic(Uuid uuid)
		{
			var matches = Characteristics.Where(c => c.Uuid == uuid).Select(c => c);

			if (matches.Count() != 0)
			{
				return matches.First();
			}

			return null;
		}

		public virtual void Dispose()
		{
			foreach (var characteristic in characteristics)
			{
				((IDisposable)characteristic).Dispose();
			}
		}
		#endregion
		
	}
}
