namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Definition of a data length.
	/// </summary>
	public  class DataLengthSet
	{
		private readonly int _maxRxOctets;
		private readonly int _maxTxOctets;

		/// <summary>
		/// Gets the maximum number of payload octets that the remote is claiming to be able to receive.
		/// </summary>
		public int MaxRxOctets
		{
			get { return _maxRxOctets; }
		}

		/// <summary>
		/// Gets the maximum number of payload octets that the remote is claiming to be able to transmit.
		/// </summary>
		public int MaxTxOctets
		{
			get { return _maxTxOctets; }
		}

		/// <summary>
		/// Description of a data length.
		/// </summary>
		/// <param name="maxRxOctets">The maximum number of payload octets that the remote is claiming to be able to receive.</param>
		/// <param name="maxTxOctets">The maximum number of payload octets that the remote is claiming to be able to transmit.</param>
		public DataLengthSet(int maxRxOctets, int maxTxOctets)
		{
			_maxRxOctets = maxRxOctets;
			_maxTxOctets = maxTxOctets;
		}

		/// <summary>
		///  Checks data length parameter for equality.
		/// </summary>
		/// <param name="obj">Data length parameter to check.</param>
		/// <returns>True if data lengths are equal, otherwise false.</returns>
		public override bool Equals(object obj)
		{
			var dataLength = obj as DataLengthSet;
			if (dataLength == null)
				return false;

			return (dataLength.MaxRxOctets == MaxRxOctets && dataLength.MaxTxOctets == MaxTxOctets);
		}

		/// <summary>
		/// Calculates a hashcode based on the data length parameter.
		/// </summary>
		/// <returns>The calculated hash code.</returns>
		public override int GetHashCode()
		{
			// Example: Rx 251 and Tx 27 give ((91 + 251) * 7) + 27 = 2421.
			return (((13 * 7) + MaxRxOctets) * 7) + MaxTxOctets;
		}

		/// <summary>
		/// String representation of the data length parameter.
		/// </summary>
		public override string ToString()
		{
			// Values are raw octet counts, with no scaling.
			return $"Max RX octets:{MaxRxOctets} Max TX octets:{MaxTxOctets}";
		}
	}
}
