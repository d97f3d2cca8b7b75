using System;

namespace Talralor.BleLibrary.Utility
{
	/// <summary>
	/// Represents an advertise information in UTF-8 format.
	/// </summary>
	/// <seealso cref="Talralor.BleLibrary.Utility.AdvertiseInfo" />
	public class AdvertiseInfoUtf8 : AdvertiseInfo
	{
		/// <summary>
		/// Gets the UTF-8 decoded text.
		/// </summary>
		/// <value>
		/// The decoded text.
		/// </value>
		public string Text
		{
			// Decodes on every access rather than caching, so the text always reflects the current
			// Data.
			get { return Converter.ByteArrayToUtf8(this.Data); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AdvertiseInfoUtf8"/> class.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="data">The raw data.</param>
		public AdvertiseInfoUtf8(AdvertiseInfoType type, byte[] data)
			: base(type, data)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AdvertiseInfoUtf8"/> class.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="text">The text.</param>
		public AdvertiseInfoUtf8(AdvertiseInfoType type, string text)
			: base(type, Converter.Utf8ToByteArray(text))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AdvertiseInfoUtf8"/> class.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="data">The raw data.</param>
		public AdvertiseInfoUtf8(byte type, byte[] data)
			: this((AdvertiseInfoType)type, data)
		{
		}

		/// <inheritdoc/>
		public override string DataText
		{
			// DataText shows the decoded text rather than a hex dump of the raw bytes.
			get { return this.Text; }
		}
	}
}
