/*
 * Newtonsoft.Json converter that writes any value as the JSON string from its ToString and
 * supports writing only; reading throws NotSupportedException.
 */
using System;
using Newtonsoft.Json;

namespace Talralor.BleLibrary
{
	internal class ToStringJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return true;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(value.ToString());
		}

		public override bool CanRead
		{
			get { return false; }
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
