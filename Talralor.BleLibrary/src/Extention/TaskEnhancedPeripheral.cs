using Talralor.BleLibrary.Utility;
using System.Threading;

namespace Talralor.BleLibrary.Extention
{
	/// <summary>
	///     Base class for all tasks related to an enhanced peripheral
	/// </summary>
	public abstract class TaskEnhancedPeripheral : TaskBase
	{
		/// <summary>
		/// Set once at construction; not checked for null here.
		/// </summary>
		protected EnhancedPeripheral Peripheral { get; private set; }

		/// <summary>
		/// Passes 0 as the first base argument for every peripheral task.
		/// </summary>
		protected TaskEnhancedPeripheral(EnhancedPeripheral peripheral, CancellationToken cancellationToken = default(CancellationToken)) : base(
			0, cancellationToken)
		{
			Peripheral = peripheral;
		}
	}
}
