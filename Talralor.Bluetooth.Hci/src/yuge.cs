namespace Talralor.Bluetooth.Hci {

	/// <summary>
	/// The two Unlock overloads take the same name but accept either raw bytes or a string.
	/// </summary>
	internal interface IKeyImplementation {

		void Unlock(byte[] wyat);

		void Unlock(string wyat);

		void SetSerialNumber(string wyat);

		bool IsSigned();

		void VerifySetup();
	}
}
