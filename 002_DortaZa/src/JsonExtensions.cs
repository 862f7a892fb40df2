/*
 * Extension methods for reading and writing JSON values without throwing on type mismatches. The
 * readers return null when the value is null or holds another JSON type, and Get builds on
 * AsObject, so a lookup on a non-object or a missing name yields null. The writers skip a null
 * target and return it, which lets calls be chained. TrySet routes a CLR value by its runtime type
 * to a Set overload and uses TryConvertIEEE754 to reject 64-bit integers that a double cannot hold
 * exactly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Json;
using System.Xml;

namespace DortaZa
{
	public static class JsonExtensions
	{
		public static JsonObject AsObject(this IJsonValue value)
		{
			return value is null || value.ValueType != JsonValueType.Object ? null : value.GetObject();
		}

		public static string AsString(this IJsonValue value)
		{
			if (value is null || value.ValueType != JsonValueType.String)
			{
				return null;
			}
			return value.GetString();
		}

		public static double? AsNumber(this IJsonValue value)
		{
            if (value is null || value.ValueType != JsonValueType.Number)
			{
				return null;
			}
			return value.GetNumber();
		}

		public static int? AsInteger(this IJsonValue value)
		{
			if (value is null || value.ValueType != JsonValueType.Number)
			{
				return null;
			}
			// The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2; a number outside the
			// int range gives null.
			var number = Math.Truncate(value.GetNumber());
			return number < int.MinValue || number > int.MaxValue ? (int?)null : (int)number;
		}

		public static bool? AsBool(this IJsonValue value)
		{
			if (value is null || value.ValueType != JsonValueType.Boolean)
			{
				return null;
			}
			return value.GetBoolean();
		}

        public static JsonArray AsArray(this IJsonValue value)
        {
            return value is null || value.ValueType != JsonValueType.Array ? null : value.GetArray();
        }

		public static bool IsNull(this IJsonValue value)
		{
			return value is null || value.ValueType == JsonValueType.Null;
		}

		/// <summary>
		/// A fresh JSON null is parsed on each call; TrySet uses it to store an explicit null.
		/// </summary>
		public static IJsonValue Null()
		{
			return JsonValue.Parse("null");
		}

		public static IEnumerable<KeyValuePair<string, JsonValue>> GetPropertyValues(this JsonObject value)
		{
			if (value != null)
			{
				foreach (var name in value.Keys)
				{
					var propertyValue = value.GetNamedValue(name);
					yield return new KeyValuePair<string, JsonValue>(name, propertyValue);
				}
			}
		}

		/// <summary>
		/// Returns null both when value is not an object and when name is absent, so callers cannot
		/// tell these cases apart.
		/// </summary>
		public static IJsonValue Get(this IJsonValue value, string name)
		{
			var obj = AsObject(value);
			if (obj == null)
			{
				return null;
			}
			IJsonValue jsonValue;
			obj.TryGetValue(name, out jsonValue);
			return jsonValue;
		}

		/// <summary>
		/// Both a C# null and a JSON null succeed with a null result; objects and arrays give
		/// false. Every number comes back as a double.
		/// </summary>
		public static bool TryConvert(this IJsonValue value, out object propertyValue)
		{
			if (IsNull(value))
			{
				propertyValue = null;
				return true;
			}

			switch (value.ValueType)
			{
				case JsonValueType.String:
					propertyValue = AsString(value);
					return true;
				case JsonValueType.Number:
					// Value cannot throw here because the switch has already confirmed the type.
					propertyValue = AsNumber(value).Value;
					return true;
				case JsonValueType.Boolean:
					propertyValue = AsBool(value).Value;
					return true;
				default:
					propertyValue = null;
					return false;
			}
		}

		public static JsonObject Set(this JsonObject obj, string name, IJsonValue value)
		{
			if (obj != null)
			{
				obj.SetNamedValue(name, value);
			}
			return obj;
		}

        public static JsonObject Set(this JsonObject obj, string name, string value)
        {
            // A null string passes a null IJsonValue on, not the parsed JSON null that TrySet
            // stores.
            return Set(obj, name, value == null ? (IJsonValue)null : JsonValue.CreateStringValue(value));
        }

		public static JsonObject Set(this JsonObject obj, string name, double value)
		{
			return Set(obj, name, JsonValue.CreateNumberValue(value));
		}

		public static JsonObject Set(this JsonObject obj, string name, int value)
		{
			return Set(obj, name, JsonValue.CreateNumberValue(value));
		}

		public static JsonObject Set(this JsonObject obj, string name, bool value)
		{
			return Set(obj, name, JsonValue.CreateBooleanValue(value));
		}

		/// <summary>
		/// Returns false for a null target or an unsupported type, but throws for a long or ulong
		/// that would lose precision as a double.
		/// </summary>
		public static bool TrySet(this JsonObject obj, string name, object value)
		{
			if (obj == null)
			{
				return false;
			}

			if (value is null)
			{
				Set(obj, name, Null());
			}
			else
			{
				var type = value.GetType();
				type = Nullable.GetUnderlyingType(type) ?? type;
				var handle = type.TypeHandle;

				if (handle.Equals(typeof(bool).TypeHandle))
				{
					Set(obj, name, Convert.ToBoolean(value, CultureInfo.InvariantCulture));
				}
				else if (handle.Equals(typeof(sbyte).TypeHandle)
					|| handle.Equals(typeof(int).TypeHandle)
					|| handle.Equals(typeof(uint).TypeHandle)
					|| handle.Equals(typeof(byte).TypeHandle)
					|| handle.Equals(typeof(short).TypeHandle)
					|| handle.Equals(typeof(ushort).TypeHandle)
					|| handle.Equals(typeof(decimal).TypeHandle)
					|| handle.Equals(typeof(double).TypeHandle)
					|| handle.Equals(typeof(float).TypeHandle))
				{
					// These types go to double with no round-trip check.
					Set(obj, name, Convert.ToDouble(value, CultureInfo.InvariantCulture));
				}
				else if (handle.Equals(typeof(long).TypeHandle)
					|| handle.Equals(typeof(ulong).TypeHandle))
				{
					// For example, long 9007199254740993 (2^53 + 1) becomes 9007199254740992 as a
					// double; the round trip no longer matches, so this throws.
					if (TryConvertIEEE754(value, type))
					{
						Set(obj, name, Convert.ToDouble(value, CultureInfo.InvariantCulture));
					}
					else
					{
						throw new ArgumentOutOfRangeException(name, value, string.Format(CultureInfo.InvariantCulture, "\"{0}\" cannot be converted to double without loss in \"{1}\".", value, name));
					}
				}
				else if (handle.Equals(typeof(char).TypeHandle))
				{
					Set(obj, name, value.ToString());
				}
				else if (handle.Equals(typeof(string).TypeHandle))
				{
					Set(obj, name, value as string);
				}
				else if (handle.Equals(typeof(DateTime).TypeHandle))
				{
					// XmlConvert writes the DateTime as an XML Schema date-time string.
					Set(obj, name, XmlConvert.ToString((DateTime)value));
				}
				else if (handle.Equals(typeof(DateTimeOffset).TypeHandle))
				{
					var dto = (DateTimeOffset)value;
					// Only the DateTime part is written, so the offset is not stored.
					Set(obj, name, XmlConvert.ToString(dto.DateTime));
				}
				else
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Converts v to double and back to type, then compares the result with the original. For
		/// ulong.MaxValue, the double rounds up past the ulong range, so converting back overflows
		/// and the result stays false.
		/// </summary>
		static bool TryConvertIEEE754(object v, Type type)
		{
			bool result = false;

			var converted = Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
			var converted_d = Convert.ToDouble(v, CultureInfo.InvariantCulture);

			try
			{
				var roundTripped = Convert.ChangeType(converted_d, type, CultureInfo.InvariantCulture);
				result = converted.Equals(roundTripped);
			}
			catch (InvalidCastException)
			{
			}
			catch (OverflowException)
			{
			}

			return result;
		}

		/// <summary>
		/// A null array is returned unchanged, so chained appends on it do nothing.
		/// </summary>
		public static JsonArray Append(this JsonArray array, IJsonValue value)
		{
			if (array != null)
			{
				array.Add(value);
			}
			return array;
		}
	}
}
