using System;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Event arguments for a parameter change requested by the slave event.
	/// </summary>
	public class ParameterChangeRequestEventArgs : EventArgs
	{
		private readonly ParameterChangeRequest _paramatarChangeRequest;

		/// <summary>
		/// The parameter change request.
		/// </summary>
		public ParameterChangeRequest ParameterChangeRequest
		{
			get { return _paramatarChangeRequest; }
		}

		/// <summary>
		/// Arguments for a parameter change requested by the slave event.
		/// </summary>
		/// <param name="parameterChangeRequest">The parameter change request.</param>
		public ParameterChangeRequestEventArgs(ParameterChangeRequest parameterChangeRequest)
		{
			// Stored as given; may be null.
			_paramatarChangeRequest = parameterChangeRequest;
		}
	}
}
