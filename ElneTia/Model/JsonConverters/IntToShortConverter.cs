/*
 * Json.NET converter that limits integer values to the short range. Reading clamps the JSON number
 * and converts it to the runtime type of the existing value, and writing replaces out-of-range
 * values with the nearest short bound.
 */
using System;
using Newtonsoft.Json;

namespace ElneTia.Model.JsonConverters
{
	public class IntToShortConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			var realType = Nullable.GetUnderlyingType(objectType) ?? objectType;

			return realType == typeof(long) ||
			       realType == typeof(ulong) ||
			       realType == typeof(int) ||
			       realType == typeof(uint) ||
			       realType == typeof(short) ||
			       realType == typeof(ushort);
		}

		public override object ReadJson(
			JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Clamps to the short bounds: for example, 40000 becomes 32767 and -40000 becomes
			// -32768.
			var clamped = (long) reader.Value;
			if (clamped > short.MaxValue)
				clamped = short.MaxValue;
			else if (clamped < short.MinValue)
				clamped = short.MinValue;

			// The target type comes from existingValue, not from objectType, and a boxed short
			// falls through to Convert.ToInt16.
			var t = existingValue.GetType();

			if (t == typeof(long))
			{
				return Convert.ToInt64(clamped);
			}
			if (t == typeof(ulong))
			{
				return Convert.ToUInt64(clamped);
			}
			if (t == typeof(int))
			{
				return Convert.ToInt32(clamped);
			}
			if (t == typeof(uint))
			{
				return Convert.ToUInt32(clamped);
			}
			if (t == typeof(ushort))
			{
				return Convert.ToUInt16(clamped);
			}

			return Convert.ToInt16(clamped);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Out-of-range values are written as a short bound, while in-range values are written
			// unchanged in their own type.
			if (Convert.ToInt64(value) > short.MaxValue)
				writer.WriteValue((short)short.MaxValue);
			else if (Convert.ToInt64(value) < short.MinValue)
				writer.WriteValue((short)short.MinValue);
			else
				writer.WriteValue(value);
		}
	}
}
