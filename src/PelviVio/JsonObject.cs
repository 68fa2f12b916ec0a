/*
 * Holds a JSON object as a string-keyed dictionary of JsonElement values and exposes it through
 * IDictionary. Typed Add overloads wrap primitives, arrays and serializable objects, and typed Get
 * overloads read a key back with a fallback value. The scalar getters return the fallback when the
 * key is missing or holds the wrong primitive kind. The array getters go through JsonArray
 * converters and turn any thrown exception into a logged warning plus the fallback. ToString asks
 * each element to append its own text, so nested objects and arrays are written recursively into
 * one builder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace PelviVio
{
	/// <summary>
	/// Keys are unique. Every Add goes through Dictionary.Add, so adding an existing key throws
	/// ArgumentException, while the indexer setter overwrites the existing value.
	/// </summary>
	public sealed class JsonObject : JsonElement, IEnumerable, ICollection<KeyValuePair<string, JsonElement>>, IEnumerable<KeyValuePair<string, JsonElement>>, IDictionary<string, JsonElement>
	{
		/// <summary>
		/// The enumeration order of this map is also the order in which Append writes the keys.
		/// </summary>
		private readonly Dictionary<string, JsonElement> _elements;

		private bool _isEmpty;

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public int Count
		{
			get
			{
				return _elements.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public ICollection<string> Keys
		{
			get
			{
				return _elements.Keys;
			}
		}

		public ICollection<JsonElement> Values
		{
			get
			{
				return _elements.Values;
			}
		}

		/// <summary>
		/// Computed from the live count on every read.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return Count == 0;
			}
		}

		/// <summary>
		/// Get throws KeyNotFoundException for a missing key; use TryGetValue or a Get overload to
		/// avoid that. Set stores the value as given, including null, whereas Add(string,
		/// JsonElement) substitutes JsonNull.
		/// </summary>
		public JsonElement this[string key]
		{
			get
			{
				return _elements[key];
			}
			set
			{
				_elements[key] = value;
			}
		}

		public JsonObject()
		{
			_elements = new Dictionary<string, JsonElement>();
		}

		public JsonObject(int capacity)
		{
			_elements = new Dictionary<string, JsonElement>(capacity);
		}

		/// <summary>
		/// Every value is deep-copied, so the new object shares no mutable elements with the
		/// source; DeepCopy relies on this. A null value in the source collection makes the
		/// DeepCopy call throw.
		/// </summary>
		public JsonObject(ICollection<KeyValuePair<string, JsonElement>> keyCollection)
		{
			_elements = new Dictionary<string, JsonElement>(keyCollection.Count);
			foreach (KeyValuePair<string, JsonElement> pair in keyCollection)
			{
				_elements.Add(pair.Key, pair.Value.DeepCopy());
			}
		}

		/// <summary>
		/// Yields the live stored elements, not copies, unlike CopyTo.
		/// </summary>
		public IEnumerator<KeyValuePair<string, JsonElement>> GetEnumerator()
		{
			return _elements.GetEnumerator();
		}

		/// <summary>
		/// Stores item.Value as given, without the JsonNull substitution that the string-keyed Add
		/// performs.
		/// </summary>
		public void Add(KeyValuePair<string, JsonElement> item)
		{
			_elements.Add(item.Key, item.Value);
		}

		public void Clear()
		{
			_elements.Clear();
		}

		/// <summary>
		/// True only when the stored value is the very same instance; a separate but equal element
		/// gives false.
		/// </summary>
		public bool Contains(KeyValuePair<string, JsonElement> item)
		{
			JsonElement valueReference;
			return _elements.TryGetValue(item.Key, out valueReference) && object.ReferenceEquals(valueReference, item.Value);
		}

		/// <summary>
		/// Writes a deep copy of each entry, one slot at a time starting at arrayIndex. An array
		/// with too little room throws IndexOutOfRangeException after the earlier slots have
		/// already been filled.
		/// </summary>
		public void CopyTo(KeyValuePair<string, JsonElement>[] array, int arrayIndex)
		{
			int offset = 0;
			foreach (KeyValuePair<string, JsonElement> element in _elements)
			{
				array[arrayIndex + offset] = new KeyValuePair<string, JsonElement>(element.Key, element.Value.DeepCopy());
				offset++;
			}
		}

		/// <summary>
		/// Matches on the key alone; unlike Contains, the value in item is not compared.
		/// </summary>
		public bool Remove(KeyValuePair<string, JsonElement> item)
		{
			return _elements.Remove(item.Key);
		}

		public bool ContainsKey(string key)
		{
			return _elements.ContainsKey(key);
		}
		
		/// <summary>
		/// A null value becomes JsonNull.Instance, so Append always has an element to write for the
		/// key.
		/// </summary>
		public void Add(string key, JsonElement value)
		{
			_elements.Add(key, value ?? JsonNull.Instance);
		}

		/// <summary>
		/// The object is converted now, so later changes to value do not show up in this
		/// JsonObject.
		/// </summary>
		public void Add(string key, IJsonSerializable value)
		{
			_elements.Add(key, (value != null) ? value.ToJsonObject() : JsonNull.Instance);
		}

		public void Add(string key, IJsonSerializableNew value)
		{
			_elements.Add(key, (value != null) ? value.ToJsonElement() : JsonNull.Instance);
		}

		public void Add(string key, IEnumerable<IJsonSerializable> value)
		{
			_elements.Add(key, (value != null) ? new JsonArray(value) : JsonNull.Instance);
		}

		/// <summary>
		/// Value-type overloads need no null check; each is wrapped in a JsonPrimitive.
		/// </summary>
		public void Add(string key, bool value)
		{
			_elements.Add(key, new JsonPrimitive(value));
		}

		public void Add(string key, byte value)
		{
			_elements.Add(key, new JsonPrimitive(value));
		}

		public void Add(string key, char value)
		{
			// JsonPrimitive stores a char as a one-character string, so it reads back through the
			// string or char getter.
			_elements.Add(key, new JsonPrimitive(value));
		}

		public void Add(string key, float value)
		{
			_elements.Add(key, new JsonPrimitive(value));
		}

		public void Add(string key, double value)
		{
			_elements.Add(key, new JsonPrimitive(value));
		}

		public void Add(string key, short value)
		{
			_elements.Add(key, new JsonPrimitive(value));
		}

		public void Add(string key, int value)
		{
			_elements.Add(key, new JsonPrimitive(value));
		}

		public void Add(string key, long value)
		{
			_elements.Add(key, new JsonPrimitive(value));
		}

		/// <summary>
		/// A null string is stored as JsonNull rather than as a primitive.
		/// </summary>
		public void Add(string key, string value)
		{
			_elements.Add(key, (value != null) ? new JsonPrimitive(value) : JsonNull.Instance);
		}

		/// <summary>
		/// Each collection overload wraps a non-null sequence in a JsonArray and stores null as
		/// JsonNull.
		/// </summary>
		public void Add(string key, IEnumerable<bool> value)
		{
			_elements.Add(key, (value != null) ? new JsonArray(value) : JsonNull.Instance);
		}

		public void Add(string key, IEnumerable<byte> value)
		{
			_elements.Add(key, (value != null) ? new JsonArray(value) : JsonNull.Instance);
		}

		public void Add(string key, IEnumerable<char> value)
		{
			_elements.Add(key, (value != null) ? new JsonArray(value) : JsonNull.Instance);
		}

		public void Add(string key, IEnumerable<float> value)
		{
			_elements.Add(key, (value != null) ? new JsonArray(value) : JsonNull.Instance);
		}

		public void Add(string key, IEnumerable<double> value)
		{
			_elements.Add(key, (value != null) ? new JsonArray(value) : JsonNull.Instance);
		}

		public void Add(string key, IEnumerable<short> value)
		{
			_elements.Add(key, (value != null) ? new JsonArray(value) : JsonNull.Instance);
		}

		public void Add(string key, IEnumerable<int> value)
		{
			_elements.Add(key, (value != null) ? new JsonArray(value) : JsonNull.Instance);
		}

		public void Add(string key, IEnumerable<long> value)
		{
			_elements.Add(key, (value != null) ? new JsonArray(value) : JsonNull.Instance);
		}

		public void Add(string key, IEnumerable<string> value)
		{
			_elements.Add(key, (value != null) ? new JsonArray(value) : JsonNull.Instance);
		}

		public bool Remove(string key)
		{
			return _elements.Remove(key);
		}

		public bool TryGetValue(string key, out JsonElement value)
		{
			return _elements.TryGetValue(key, out value);
		}

		/// <summary>
		/// Only a stored boolean counts. A string primitive such as "true" is not parsed here, so
		/// it yields defaultValue.
		/// </summary>
		public bool Get(string key, bool defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value) && value.IsJsonPrimitive)
			{
				JsonPrimitive jsonPrimitive = value.AsJsonPrimitive();
				if (jsonPrimitive.IsBoolean)
				{
					return jsonPrimitive.AsBool();
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Any numeric kind is accepted. AsByte narrows integer kinds without a range check, so a
		/// stored int of 300 gives 44. A float or double is parsed from its text: 2.0 gives 2, but
		/// 1.5 throws FormatException, which this getter does not catch.
		/// </summary>
		public byte Get(string key, byte defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value) && value.IsJsonPrimitive)
			{
				JsonPrimitive jsonPrimitive = value.AsJsonPrimitive();
				if (jsonPrimitive.IsNumber)
				{
					return jsonPrimitive.AsByte();
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Only string primitives qualify, which includes values added as char. An empty string
		/// makes AsChar throw IndexOutOfRangeException.
		/// </summary>
		public char Get(string key, char defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value) && value.IsJsonPrimitive)
			{
				JsonPrimitive jsonPrimitive = value.AsJsonPrimitive();
				if (jsonPrimitive.IsString)
				{
					return jsonPrimitive.AsChar();
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// A stored integer reaches AsFloat's text parse, so an int of 5 comes back as 5f.
		/// </summary>
		public float Get(string key, float defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value) && value.IsJsonPrimitive)
			{
				JsonPrimitive jsonPrimitive = value.AsJsonPrimitive();
				if (jsonPrimitive.IsNumber)
				{
					return jsonPrimitive.AsFloat();
				}
			}
			return defaultValue;
		}

		public double Get(string key, double defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value) && value.IsJsonPrimitive)
			{
				JsonPrimitive jsonPrimitive = value.AsJsonPrimitive();
				if (jsonPrimitive.IsNumber)
				{
					return jsonPrimitive.AsDouble();
				}
			}
			return defaultValue;
		}

		public short Get(string key, short defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value) && value.IsJsonPrimitive)
			{
				JsonPrimitive jsonPrimitive = value.AsJsonPrimitive();
				if (jsonPrimitive.IsNumber)
				{
					return jsonPrimitive.AsShort();
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// A long outside the int range is truncated by the cast. A fractional double makes
		/// int.Parse throw.
		/// </summary>
		public int Get(string key, int defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value) && value.IsJsonPrimitive)
			{
				JsonPrimitive jsonPrimitive = value.AsJsonPrimitive();
				if (jsonPrimitive.IsNumber)
				{
					return jsonPrimitive.AsInt();
				}
			}
			return defaultValue;
		}

		public long Get(string key, long defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value) && value.IsJsonPrimitive)
			{
				JsonPrimitive jsonPrimitive = value.AsJsonPrimitive();
				if (jsonPrimitive.IsNumber)
				{
					return jsonPrimitive.AsLong();
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Only string primitives qualify. Numbers and booleans give defaultValue, not their text.
		/// </summary>
		public string Get(string key, string defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value) && value.IsJsonPrimitive)
			{
				JsonPrimitive jsonPrimitive = value.AsJsonPrimitive();
				if (jsonPrimitive.IsString)
				{
					return jsonPrimitive.AsString();
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Only an object element is read. default(T) is null for reference types, so a new
		/// instance is created; for a struct T, the default value is filled in place. A missing key
		/// or a non-object element returns defaultValue itself, not a copy.
		/// </summary>
		public T Get<T>(string key, T defaultValue) where T : IJsonSerializable, new()
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value) && value.IsJsonObject)
			{
				JsonObject jsonObject = value.AsJsonObject();
				T result = default(T) == null ? Activator.CreateInstance<T>() : default(T);
				result.FromJsonObject(jsonObject);
				return result;
			}
			return defaultValue;
		}

		/// <summary>
		/// There is no kind check. Whatever element is stored, including JsonNull, is handed to
		/// FromJsonElement to interpret.
		/// </summary>
		public T GetNew<T>(string key, T defaultValue) where T : IJsonSerializableNew, new()
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value))
			{
				T result = (default(T) == null) ? Activator.CreateInstance<T>() : default(T);
				result.FromJsonElement(value);
				return result;
			}
			return defaultValue;
		}

		/// <summary>
		/// A missing key returns the fallback without a warning. Any exception from the array
		/// conversion is logged and also ends in the fallback, so no exception escapes. The
		/// specific catch clauses differ only in their message, because the final clause catches
		/// everything.
		/// </summary>
		public bool[] Get(string key, bool[] defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value))
			{
				try
				{
					return value.AsJsonArray().AsBoolArray();
				}
				catch (InvalidCastException exception)
				{
					Debug.LogWarning($"Element at key value {key} is not a JsonArray.\nException: {exception}");
				}
				catch (InvalidOperationException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid bool values.\nException: {exception}");
				}
				catch (NotSupportedException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid bool values.\nException: {exception}");
				}
				catch (Exception exception)
				{
					Debug.LogWarning($"Failed to get expected array values from JsonObject at key {key}.\nException: {exception}");
				}
			}
			return defaultValue;
		}

		public byte[] Get(string key, byte[] defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value))
			{
				try
				{
					return value.AsJsonArray().AsByteArray();
				}
				catch (InvalidCastException exception)
				{
					Debug.LogWarning($"Element at key value {key} is not a JsonArray.\nException: {exception}");
				}
				catch (InvalidOperationException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid byte values.\nException: {exception}");
				}
				catch (NotSupportedException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid byte values.\nException: {exception}");
				}
				catch (Exception exception)
				{
					Debug.LogWarning($"Failed to get expected array values from JsonObject at key {key}.\nException: {exception}");
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Each element has to convert to a char.
		/// </summary>
		public char[] Get(string key, char[] defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value))
			{
				try
				{
					return value.AsJsonArray().AsCharArray();
				}
				catch (InvalidCastException exception)
				{
					Debug.LogWarning($"Element at key value {key} is not a JsonArray.\nException: {exception}");
				}
				catch (InvalidOperationException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid char values.\nException: {exception}");
				}
				catch (NotSupportedException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid char values.\nException: {exception}");
				}
				catch (Exception exception)
				{
					Debug.LogWarning($"Failed to get expected array values from JsonObject at key {key}.\nException: {exception}");
				}
			}
			return defaultValue;
		}

		public float[] Get(string key, float[] defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value))
			{
				try
				{
					return value.AsJsonArray().AsFloatArray();
				}
				catch (InvalidCastException exception)
				{
					Debug.LogWarning($"Element at key value {key} is not a JsonArray.\nException: {exception}");
				}
				catch (InvalidOperationException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid float values.\nException: {exception}");
				}
				catch (NotSupportedException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid float values.\nException: {exception}");
				}
				catch (Exception exception)
				{
					Debug.LogWarning($"Failed to get expected array values from JsonObject at key {key}.\nException: {exception}");
				}
			}
			return defaultValue;
		}

		public double[] Get(string key, double[] defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value))
			{
				try
				{
					return value.AsJsonArray().AsDoubleArray();
				}
				catch (InvalidCastException exception)
				{
					Debug.LogWarning($"Element at key value {key} is not a JsonArray.\nException: {exception}");
				}
				catch (InvalidOperationException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid double values.\nException: {exception}");
				}
				catch (NotSupportedException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid double values.\nException: {exception}");
				}
				catch (Exception exception)
				{
					Debug.LogWarning($"Failed to get expected array values from JsonObject at key {key}.\nException: {exception}");
				}
			}
			return defaultValue;
		}

		public short[] Get(string key, short[] defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value))
			{
				try
				{
					return value.AsJsonArray().AsShortArray();
				}
				catch (InvalidCastException exception)
				{
					Debug.LogWarning($"Element at key value {key} is not a JsonArray.\nException: {exception}");
				}
				catch (InvalidOperationException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid short values.\nException: {exception}");
				}
				catch (NotSupportedException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid short values.\nException: {exception}");
				}
				catch (Exception exception)
				{
					Debug.LogWarning($"Failed to get expected array values from JsonObject at key {key}.\nException: {exception}");
				}
			}
			return defaultValue;
		}

		public int[] Get(string key, int[] defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value))
			{
				try
				{
					return value.AsJsonArray().AsIntArray();
				}
				catch (InvalidCastException exception)
				{
					Debug.LogWarning($"Element at key value {key} is not a JsonArray.\nException: {exception}");
				}
				catch (InvalidOperationException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid int values.\nException: {exception}");
				}
				catch (NotSupportedException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid int values.\nException: {exception}");
				}
				catch (Exception exception)
				{
					Debug.LogWarning($"Failed to get expected array values from JsonObject at key {key}.\nException: {exception}");
				}
			}
			return defaultValue;
		}

		public long[] Get(string key, long[] defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value))
			{
				try
				{
					return value.AsJsonArray().AsLongArray();
				}
				catch (InvalidCastException exception)
				{
					Debug.LogWarning($"Element at key value {key} is not a JsonArray.\nException: {exception}");
				}
				catch (InvalidOperationException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid long values.\nException: {exception}");
				}
				catch (NotSupportedException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid long values.\nException: {exception}");
				}
				catch (Exception exception)
				{
					Debug.LogWarning($"Failed to get expected array values from JsonObject at key {key}.\nException: {exception}");
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Only string elements qualify; other kinds produce a logged warning and the fallback.
		/// </summary>
		public string[] Get(string key, string[] defaultValue)
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value))
			{
				try
				{
					return value.AsJsonArray().AsStringArray();
				}
				catch (InvalidCastException exception)
				{
					Debug.LogWarning($"Element at key value {key} is not a JsonArray.\nException: {exception}");
				}
				catch (InvalidOperationException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid string values.\nException: {exception}");
				}
				catch (NotSupportedException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid string values.\nException: {exception}");
				}
				catch (Exception exception)
				{
					Debug.LogWarning($"Failed to get expected array values from JsonObject at key {key}.\nException: {exception}");
				}
			}
			return defaultValue;
		}

		public T[] Get<T>(string key, T[] defaultValue) where T : IJsonSerializable, new()
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value))
			{
				try
				{
					return value.AsJsonArray().AsTypeArray<T>();
				}
				catch (InvalidCastException exception)
				{
					Debug.LogWarning($"Element at key value {key} is not a JsonArray.\nException: {exception}");
				}
				catch (InvalidOperationException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid {typeof(T)} values.\nException: {exception}");
				}
				catch (NotSupportedException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid {typeof(T)} values.\nException: {exception}");
				}
				catch (Exception exception)
				{
					Debug.LogWarning($"Failed to get expected array values from JsonObject at key {key}.\nException: {exception}");
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// This needs its own name because T here lacks the new() constraint of
		/// Get&lt;T&gt;(string, T[]), and C# overloads cannot differ by constraints alone.
		/// </summary>
		public T[] GetScriptableObjectArray<T>(string key, T[] defaultValue) where T : ScriptableObject, IJsonSerializable
		{
			JsonElement value;
			if (_elements.TryGetValue(key, out value))
			{
				try
				{
					return value.AsJsonArray().AsScriptableObjectArray<T>();
				}
				catch (InvalidCastException exception)
				{
					Debug.LogWarning($"Element at key value {key} is not a JsonArray.\nException: {exception}");
				}
				catch (InvalidOperationException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid {typeof(T)} values.\nException: {exception}");
				}
				catch (NotSupportedException exception)
				{
					Debug.LogWarning($"Not all JsonArray elements at key value {key} were valid {typeof(T)} values.\nException: {exception}");
				}
				catch (Exception exception)
				{
					Debug.LogWarning($"Failed to get expected array values from JsonObject at key {key}.\nException: {exception}");
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// The copy constructor copies recursively, because each value deep-copies itself through
		/// its own DeepCopy.
		/// </summary>
		public override JsonElement DeepCopy()
		{
			return new JsonObject(this);
		}

		public override bool Equals(object obj)
		{
			if (obj == this)
			{
				return true;
			}
			return obj is JsonObject && ((JsonObject)obj)._elements.Equals(_elements);
		}

		public override int GetHashCode()
		{
			return _elements.GetHashCode();
		}

		/// <summary>
		/// Nested elements append into the same builder instead of concatenating separate strings.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			Append(stringBuilder);
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Keys are written in quotes, followed by each value's own Append, with a comma only
		/// between entries. For example, entries a=1 and b=true give {"a":1,"b":true}, and an empty
		/// object gives {}.
		/// </summary>
		internal override void Append(StringBuilder builder)
		{
			builder.Append("{");
			int index = 0;
			foreach (KeyValuePair<string, JsonElement> element in _elements)
			{
				builder.Append("\"");
				builder.Append(element.Key);
				builder.Append("\":");
				element.Value.Append(builder);
				if (index != _elements.Count - 1)
				{
					builder.Append(",");
				}
				index++;
			}
			builder.Append("}");
		}
	}
}
