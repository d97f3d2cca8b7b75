namespace Talralor.BleLibrary
{
	/// <summary>
	/// A base class that converts different data types into human readable strings.
	/// </summary>
	/// <remarks>
	/// There are platform specific implementations of this class.
	/// </remarks>
	public abstract class TextConverter
	{
		/// <summary>
		/// Gets the translated string for the given radio physical layer.
		/// </summary>
		/// <param name="phy">The radio physical layer.</param>
		/// <returns>A text.</returns>
		public static string GetText(Remote.Phy phy)
		{
			// Phy values without a fixed label fall back to the enum name, so an added or unnamed
			// value still yields text instead of throwing.
			switch (phy)
			{
				case Remote.Phy.OneMbps: return "1Mbps";
				case Remote.Phy.TwoMbps: return "2Mbps";
				case Remote.Phy.CodedS2: return "CodedS2";
				case Remote.Phy.CodedS8: return "CodedS8";
				default: return phy.ToString();
			}
		}

		/// <summary>
		/// Gets the translated string for the given data.
		/// </summary>
		/// <param name="data">A data block.</param>
		/// <returns>A text.</returns>
		public static string GetText(byte[] data)
		{
			// Null and zero-length data both map to the same placeholder, so callers never see a
			// bare "0x" prefix.
			if (data == null || data.Length == 0)
			{
				return "(no value)";
			}
			return "0x" + DotNETLibrary.Utility.BinaryString.ToString(data);
		}
	}
}
