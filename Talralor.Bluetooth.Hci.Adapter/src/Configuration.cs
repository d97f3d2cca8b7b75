namespace Talralor.Bluetooth.Hci.Adapter
{
	/// <summary>
	/// Only static members, so the abstract class is never instantiated and every value is shared
	/// process-wide.
	/// </summary>
	public abstract class Configuration
	{
        static public bool LescDebugMode { get { return _LescDebugMode; } set { _LescDebugMode = value; } }
		static private bool _LescDebugMode = false;

        static public ushort MaxAttMtu { get { return _MaxAttMtu; } set { _MaxAttMtu = value; } }
        static private ushort _MaxAttMtu = 247;

        // Default min key size. refer to 'Minimum encryption key size' in core spec vol 3 part C § 10.3.3
        static public int MinKeySize { get { return _MinKeySize; } set { _MinKeySize = value; } }
        static private int _MinKeySize = 7;

        // Default max key size. refer to 'Maximum encryption key size' in core spec vol 3 part C § 10.3.3
        static public int MaxKeySize {get { return _MaxKeySize; } set { _MaxKeySize = value; } }
        /// <summary>
        /// Setters check nothing, so callers must keep MinKeySize no greater than MaxKeySize.
        /// </summary>
        static private int _MaxKeySize = 16;
	}
}
