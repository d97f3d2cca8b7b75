/*
 * Writes any value as a JSON string holding its ToString result; reading is turned off, so
 * Json.NET does not call ReadJson.
 */
using System;
using Newtonsoft.Json;

namespace Talralor.BleLibrary
{
	internal sealed class ToStringJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			// Every type is accepted.
			return true;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(value.ToString());
		}

		public override bool CanRead
		{
			get
			{
				return false;
			}
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			throw new System.NotSupportedException();
		}
	}
}
