namespace Talralor.BleLibrary.BriraVo.Service
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Talralor.BleLibrary.Service;
	using Talralor.DotNETLibrary.Log;

	/// <summary>
	/// Shared base for remote services: the UUID, a log named after it and the characteristics
	/// discovery adds.
	/// </summary>
	internal abstract class ServiceBase : IService, IDisposable
	{
		readonly List<ICharacteristic> characteristics;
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

		public override string ToString()
		{
			return $"UUID:{Uuid}";
		}

		public Uuid Uuid { get; private set; }

		public IEnumerable<ICharacteristic> Characteristics => characteristics;

		public ILog Log => log;

		public ICharacteristic GetCharacteristic(string uuid)
		{
			return GetCharacteristic(new Uuid(uuid));
		}

		/// <summary>
		/// With duplicate UUIDs, the first one added wins. No match returns null.
		/// </summary>
		public ICharacteristic GetCharacteristic(Uuid uuid)
		{
			return characteristics.FirstOrDefault(characteristic => characteristic.Uuid == uuid);
		}

		public virtual void Dispose()
		{
			foreach (ICharacteristic c in characteristics)
			{
				c.Dispose();
			}
		}
	}
}
