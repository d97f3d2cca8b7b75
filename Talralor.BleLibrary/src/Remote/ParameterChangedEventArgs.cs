using System;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Event arguments for a parameter changed event.
	/// </summary>
	public class ParameterChangedEventArgs : EventArgs
	{
		private readonly ParameterSet _parameter;

		/// <summary>
		/// The new parameter.
		/// </summary>
		public ParameterSet Parameter
		{
			get { return _parameter; }
		}

		/// <summary>
		/// Create parameter changed event arguments instance.
		/// </summary>
		/// <param name="newParameter">The new paramter.</param>
		public ParameterChangedEventArgs(ParameterSet newParameter)
		{
			// Stored as given; may be null.
			_parameter = newParameter;
		}
	}
}
