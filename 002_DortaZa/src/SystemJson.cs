using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using DortaZa;

namespace System.Json
{
    /// <summary>
    /// A JSON value: null, boolean, number, string, array or object; read it through the Get
    /// method of the kind that ValueType names.
    /// </summary>
    public interface IJsonValue
    {
        JsonValueType ValueType { get; }
        JsonObject GetObject();
        string GetString();
        double GetNumber();
        bool GetBoolean();
        JsonArray GetArray();
        string Stringify();
    }

    /// <summary>
    /// Holds any kind of value; Parse hands the text on to System.Text.Json and numbers are kept
    /// as double.
    /// </summary>
    public class JsonValue : IJsonValue
    {
        private readonly object value;

        private JsonValue(JsonValueType valueType, object value)
        {
            ValueType = valueType;
            this.value = value;
        }

        public JsonValueType ValueType { get; }
        /// <summary>
        /// Each Get casts the held object, so asking for another kind throws InvalidCastException.
        /// On a Null value, GetNumber and GetBoolean throw NullReferenceException and the others
        /// give null.
        /// </summary>
        public JsonObject GetObject() => (JsonObject)value;
        public string GetString() => (string)value;
        public double GetNumber() => (double)value;
        public bool GetBoolean() => (bool)value;
        public JsonArray GetArray() => (JsonArray)value;
        /// <summary>
        /// Objects and arrays delegate to their container; the rest go through JsonSerializer, so
        /// 2.5 gives "2.5" and a Null value gives "null".
        /// </summary>
        public string Stringify() => value is IJsonValue inner ? inner.Stringify() : JsonSerializer.Serialize(value);

        public static JsonValue CreateStringValue(string input) => new JsonValue(JsonValueType.String, input);
        public static JsonValue CreateNumberValue(double input) => new JsonValue(JsonValueType.Number, input);
        public static JsonValue CreateBooleanValue(bool input) => new JsonValue(JsonValueType.Boolean, input);
        /// <summary>
        /// An existing JsonValue is returned as it is, so wrapping never nests. A null input
        /// becomes a Null value.
        /// </summary>
        internal static JsonValue From(IJsonValue input) => input as JsonValue ?? new JsonValue(input?.ValueType ?? JsonValueType.Null, input);

        public static JsonValue Parse(string input)
        {
            // Everything is copied out before the document is disposed. Malformed text throws
            // JsonException.
            using (var document = JsonDocument.Parse(input))
            {
                return From(document.RootElement);
            }
        }

        private static JsonValue From(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JsonObject();
                    foreach (var property in element.EnumerateObject())
                        obj[property.Name] = From(property.Value);
                    return From(obj);
                case JsonValueKind.Array:
                    var array = new JsonArray();
                    foreach (var item in element.EnumerateArray())
                        array.Add(From(item));
                    return From(array);
                case JsonValueKind.String:
                    return CreateStringValue(element.GetString());
                case JsonValueKind.Number:
                    // Every number becomes a double, so integers past 2^53 lose precision:
                    // 9007199254740993 reads back as 9007199254740992.
                    return CreateNumberValue(element.GetDouble());
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return CreateBooleanValue(element.GetBoolean());
                default:
                    return From((IJsonValue)null);
            }
        }
    }

    public class JsonObject : Dictionary<string, IJsonValue>, IJsonValue
    {
        public JsonValueType ValueType => JsonValueType.Object;
        public JsonObject GetObject() => this;
        public string GetString() => throw new InvalidOperationException();
        public double GetNumber() => throw new InvalidOperationException();
        public bool GetBoolean() => throw new InvalidOperationException();
        public JsonArray GetArray() => throw new InvalidOperationException();
        /// <summary>
        /// JsonSerializer escapes the keys, and null entries are written as null. Members follow
        /// the dictionary's enumeration order.
        /// </summary>
        public string Stringify() => "{" + string.Join(",", this.Select(p => JsonSerializer.Serialize(p.Key) + ":" + (p.Value?.Stringify() ?? "null"))) + "}";

        /// <summary>
        /// A missing name throws KeyNotFoundException.
        /// </summary>
        public JsonValue GetNamedValue(string name) => JsonValue.From(this[name]);
        public void SetNamedValue(string name, IJsonValue value) => this[name] = value;
    }

    public class JsonArray : List<IJsonValue>, IJsonValue
    {
        public JsonValueType ValueType => JsonValueType.Array;
        public JsonObject GetObject() => throw new InvalidOperationException();
        public string GetString() => throw new InvalidOperationException();
        public double GetNumber() => throw new InvalidOperationException();
        public bool GetBoolean() => throw new InvalidOperationException();
        public JsonArray GetArray() => this;
        public string Stringify() => "[" + string.Join(",", this.Select(v => v?.Stringify() ?? "null")) + "]";
    }
}
