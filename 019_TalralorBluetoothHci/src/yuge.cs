namespace Talralor.Bluetooth.Hci {

	/// <summary>
	/// The two sxuf overloads take the same name but accept either raw bytes or a string.
	/// </summary>
	internal interface yuge {

		void sxuf(byte[] wyat);

		void sxuf(string wyat);

		void sxug(string wyat);

		bool sxuh();

		void sxui();
	}
}
