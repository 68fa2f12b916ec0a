using System;
using System.Collections;
using System.Globalization;

namespace PelviVio
{
	/// <summary>
	/// Builds elements from plain values and parses JSON text back into elements. The parser is the
	/// inverse of the writers: parsing the text of an element gives an element that writes the
	/// same text again.
	/// </summary>
	public static class Json
	{
		/// <summary>
		/// null becomes JsonNull, strings and the numeric and bool types become primitives, a
		/// dictionary becomes an object keyed by its keys' text, any other sequence an array, and a
		/// serializable value its own element.
		/// </summary>
		public static JsonElement ElementFromObject(object value)
		{
			if (value == null)
			{
				return JsonNull.Instance;
			}
			if (value is JsonElement)
			{
				return (JsonElement)value;
			}
			if (value is IJsonSerializable)
			{
				return ((IJsonSerializable)value).ToJsonObject();
			}
			if (value is IJsonSerializableNew)
			{
				return ((IJsonSerializableNew)value).ToJsonElement();
			}
			if (value is string || value is bool || value is char || value is byte || value is short || value is int || value is long || value is float || value is double)
			{
				return new JsonPrimitive(value);
			}
			if (value is IDictionary)
			{
				JsonObject jsonObject = new JsonObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					jsonObject.Add(entry.Key.ToString(), ElementFromObject(entry.Value));
				}
				return jsonObject;
			}
			if (value is IEnumerable)
			{
				JsonArray jsonArray = new JsonArray();
				foreach (object item in (IEnumerable)value)
				{
					jsonArray.Add(ElementFromObject(item));
				}
				return jsonArray;
			}
			throw new NotSupportedException(string.Format("Cannot convert {0} to a JSON element.", value.GetType()));
		}

		/// <summary>
		/// Parses one JSON value, with optional white space around it. Malformed text throws a
		/// FormatException that gives the offset of the fault.
		/// </summary>
		public static JsonElement DeserializeToElement(string json)
		{
			if (json == null)
			{
				throw new ArgumentNullException("json");
			}
			int index = 0;
			JsonElement element = ParseValue(json, ref index);
			SkipWhiteSpace(json, ref index);
			if (index < json.Length)
			{
				throw Fault(json, index, "text after the value");
			}
			return element;
		}

		private static JsonElement ParseValue(string json, ref int index)
		{
			SkipWhiteSpace(json, ref index);
			if (index >= json.Length)
			{
				throw Fault(json, index, "a value is missing");
			}
			switch (json[index])
			{
			case '{':
				return ParseObject(json, ref index);
			case '[':
				return ParseArray(json, ref index);
			case '"':
				return new JsonPrimitive(ParseString(json, ref index));
			default:
				return ParseScalar(json, ref index);
			}
		}

		private static JsonObject ParseObject(string json, ref int index)
		{
			JsonObject jsonObject = new JsonObject();
			index++;
			SkipWhiteSpace(json, ref index);
			if (index < json.Length && json[index] == '}')
			{
				index++;
				return jsonObject;
			}
			while (true)
			{
				SkipWhiteSpace(json, ref index);
				if (index >= json.Length || json[index] != '"')
				{
					throw Fault(json, index, "a key string is expected");
				}
				string key = ParseString(json, ref index);
				SkipWhiteSpace(json, ref index);
				Expect(json, ref index, ':');
				// A repeated key keeps its last value.
				jsonObject[key] = ParseValue(json, ref index);
				SkipWhiteSpace(json, ref index);
				if (index < json.Length && json[index] == ',')
				{
					index++;
					continue;
				}
				Expect(json, ref index, '}');
				return jsonObject;
			}
		}

		private static JsonArray ParseArray(string json, ref int index)
		{
			JsonArray jsonArray = new JsonArray();
			index++;
			SkipWhiteSpace(json, ref index);
			if (index < json.Length && json[index] == ']')
			{
				index++;
				return jsonArray;
			}
			while (true)
			{
				jsonArray.Add(ParseValue(json, ref index));
				SkipWhiteSpace(json, ref index);
				if (index < json.Length && json[index] == ',')
				{
					index++;
					continue;
				}
				Expect(json, ref index, ']');
				return jsonArray;
			}
		}

		/// <summary>
		/// The writers put strings and keys between quotes exactly as they are, without escapes, so
		/// the text between the quotes is taken as it stands (an escape sequence stays as written).
		/// The closing quote is the first one followed, after any white space, by , : ] } or the end.
		/// </summary>
		private static string ParseString(string json, ref int index)
		{
			int start = index + 1;
			for (int i = start; i < json.Length; i++)
			{
				if (json[i] != '"')
				{
					continue;
				}
				int next = i + 1;
				SkipWhiteSpace(json, ref next);
				if (next >= json.Length || json[next] == ',' || json[next] == ':' || json[next] == ']' || json[next] == '}')
				{
					index = i + 1;
					return json.Substring(start, i - start);
				}
			}
			throw Fault(json, index, "a string is not closed");
		}

		/// <summary>
		/// true, false, null or a number. Whole numbers become int, or long when too large for int.
		/// Other numbers become double, unless only float writes them back as the same text (floats
		/// and doubles differ in when they switch to exponent form), so either reads back exactly.
		/// </summary>
		private static JsonElement ParseScalar(string json, ref int index)
		{
			int start = index;
			while (index < json.Length && !char.IsWhiteSpace(json[index]) && json[index] != ',' && json[index] != ':' && json[index] != ']' && json[index] != '}')
			{
				index++;
			}
			string token = json.Substring(start, index - start);
			switch (token)
			{
			case "true":
				return new JsonPrimitive(true);
			case "false":
				return new JsonPrimitive(false);
			case "null":
				return JsonNull.Instance;
			}

			CultureInfo invariant = CultureInfo.InvariantCulture;
			int intValue;
			long longValue;
			if (int.TryParse(token, NumberStyles.AllowLeadingSign, invariant, out intValue))
			{
				return new JsonPrimitive(intValue);
			}
			if (long.TryParse(token, NumberStyles.AllowLeadingSign, invariant, out longValue))
			{
				return new JsonPrimitive(longValue);
			}
			double doubleValue;
			if (token.Length == 0 || !double.TryParse(token, NumberStyles.Float, invariant, out doubleValue))
			{
				throw Fault(json, start, "'" + token + "' is not a value");
			}
			float floatValue = float.Parse(token, NumberStyles.Float, invariant);
			if (doubleValue.ToString(invariant) != token && floatValue.ToString(invariant) == token)
			{
				return new JsonPrimitive(floatValue);
			}
			return new JsonPrimitive(doubleValue);
		}

		private static void SkipWhiteSpace(string json, ref int index)
		{
			while (index < json.Length && char.IsWhiteSpace(json[index]))
			{
				index++;
			}
		}

		private static void Expect(string json, ref int index, char expected)
		{
			if (index >= json.Length || json[index] != expected)
			{
				throw Fault(json, index, "'" + expected + "' is expected");
			}
			index++;
		}

		private static FormatException Fault(string json, int index, string what)
		{
			return new FormatException(string.Format("Invalid JSON at offset {0} of {1}: {2}.", index, json.Length, what));
		}
	}
}
