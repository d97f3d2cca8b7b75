/*
 * Holds the characteristics of one GATT service in insertion order and finds them by UUID.
 * RemoveAllCharacteristics and Dispose both dispose every characteristic, but only
 * RemoveAllCharacteristics also empties the list.
 */
namespace Talralor.BleLibrary.Nordic.S132v7.Service
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Talralor.BleLibrary.Service;
	using Talralor.DotNETLibrary.Log;
	internal abstract class ServiceBase : IService, IDisposable
	{
		readonly List<ICharacteristic> characteristics;
		Uuid serviceUuid;
		readonly ILog log;
		protected ServiceBase(Uuid uuid, string loggerName)
		{
			log = LogManager.GetLogger($"{loggerName} [{uuid}]");
			characteristics = new List<ICharacteristic>();
			Uuid = uuid;
		}
		internal void AddCharacteristic(ICharacteristic characteristic)
		{
			characteristics.Add(characteristic);
		}
		internal void RemoveAllCharacteristics()
		{
			foreach (ICharacteristic c in Characteristics)
			{
				c.Dispose();
			};
			characteristics.Clear();
		}
		public override string ToString()
		{
			return $"UUID:{Uuid}";
		}
		public Uuid Uuid
		{
			get
			{
				return serviceUuid;
			}
			private set
			{
				serviceUuid = value;
			}
		}
		public IEnumerable<ICharacteristic> Characteristics => characteristics;
		public ILog Log => log;
		/// <summary>
		/// Any exception from the string overload, including one from parsing the UUID, is
		/// swallowed, so bad input yields null.
		/// </summary>
		public ICharacteristic GetCharacteristic(string uuid)
		{
			try
			{
				return GetCharacteristic(new Uuid(uuid));
			}
			catch (Exception)
			{
			}
			return null;
		}
		public ICharacteristic GetCharacteristic(Uuid uuid)
		{
			IEnumerable<ICharacteristic> c = characteristics.Where(characteristic => characteristic.Uuid == uuid).Select(characteristic => characteristic);
			// When several characteristics share a UUID, the one added first is returned; no match
			// gives null.
			return c.Count() == 0 ? null : c.First();
		}
		/// <summary>
		/// The list is not cleared here, so Characteristics still returns the disposed instances.
		/// </summary>
		public virtual void Dispose()
		{
			foreach (ICharacteristic c in characteristics)
			{
				c.Dispose();
			};
		}
	}
}
