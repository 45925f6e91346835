/*
 * Writes colors to JSON as strings; reading them back always throws NotSupportedException.
 */
using System;
using System.Drawing;
using Newtonsoft.Json;

namespace AlfaCore.Infrastructure
{
	internal class ColorJsonConverter : JsonConverter<Color>
	{
		public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
		{
			// Color equality also compares named-color state, so only Color.Transparent itself,
			// not every zero-alpha ARGB value, becomes "transparent".
			string jsonValue = value == Color.Transparent ? "transparent" : AlfaColorTranslator.ToHtmlHex(value);
			writer.WriteValue(jsonValue);
		}
	}
}
