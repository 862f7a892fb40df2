// Stand-in for the JSON types that Cordova hands to plug-ins (Org.Json.JSONArray): an ordered list of values read
// from JSON text (System.Text.Json) and written back as JSON text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Org.Json
{
	public partial class JSONArray : Java.Lang.Object
	{
		readonly JsonArray items;

		public JSONArray() { items = new JsonArray(); }
		public JSONArray(string json) { items = JsonNode.Parse(json) as JsonArray ?? throw new JSONException("Not a JSON array: " + json); }

		public int Length() => items.Count;
		public bool IsNull(int index) => index < 0 || index >= items.Count || items[index] == null;
		public object Get(int index)
		{
			if (index < 0 || index >= items.Count)
				throw new JSONException("Index " + index + " out of range [0.." + items.Count + ")");
			var node = items[index];
			if (node == null)
				return null;
			var element = JsonSerializer.Deserialize<JsonElement>(node.ToJsonString());
			switch (element.ValueKind)
			{
				case JsonValueKind.String: return element.GetString();
				case JsonValueKind.Number: return element.TryGetInt64(out long l) ? (l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l) : element.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				// An object or array comes back as its JSON text in this stub, unlike org.json,
				// which returns a JSONObject or JSONArray.
				default: return node.ToJsonString();
			}
		}
		public string GetString(int index)
		{
			var value = Get(index);
			if (value == null)
				throw new JSONException("Value at " + index + " is null.");
			return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
		}
		public int GetInt(int index) => (int)GetDouble(index);
		public long GetLong(int index) => (long)GetDouble(index);
		public double GetDouble(int index)
		{
			var value = Get(index);
			try { return Convert.ToDouble(value, CultureInfo.InvariantCulture); }
			catch (Exception) { throw new JSONException("Value at " + index + " is not a number."); }
		}
		public bool GetBoolean(int index)
		{
			var value = Get(index);
			if (value is bool b) return b;
			if (value is string s && bool.TryParse(s, out b)) return b;
			throw new JSONException("Value at " + index + " is not a boolean.");
		}
		public JSONArray Put(object value) { items.Add(value == null ? null : (value is JSONArray a ? JsonNode.Parse(a.ToString()) : JsonSerializer.SerializeToNode(value))); return this; }
		public override string ToString() => items.ToJsonString();
	}

	public partial class JSONException : Exception
	{
		public JSONException(string message) : base(message) { }
	}
}
