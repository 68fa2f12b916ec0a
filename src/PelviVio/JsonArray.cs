/*
 * An ordered, growable list of JSON elements that never holds a C# null, because Add, the indexer
 * setter and the string constructor each put JsonNull in its place. That lets readers call methods
 * on any entry. The typed constructors wrap each value as a JsonPrimitive. The As*Array readers
 * pass each entry through JsonElement's As* methods, so one entry of the wrong kind throws and no
 * partial array is returned. DeepCopy and Append both walk the entries in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace PelviVio
{
	/// <summary>
	/// An ordered list of JSON elements. The typed constructors wrap each value and turn null
	/// entries into JsonNull; the As*Array readers convert every element and throw if any one
	/// cannot be read as the asked type.
	/// </summary>
	public sealed class JsonArray : JsonElement, IEnumerable<JsonElement>
	{
		/// <summary>
		/// Entries are never null, since every path that adds or sets one substitutes JsonNull.
		/// </summary>
		private readonly List<JsonElement> _elements;

		public JsonArray()
		{
			_elements = new List<JsonElement>();
		}

		/// <summary>
		/// Capacity only presizes the backing list; Count still starts at 0.
		/// </summary>
		public JsonArray(int capacity)
		{
			_elements = new List<JsonElement>(capacity);
		}

		/// <summary>
		/// Each value goes through Add(IJsonSerializable), so a null becomes JsonNull and the
		/// others are turned into JsonObjects here, at construction.
		/// </summary>
		public JsonArray(IEnumerable<IJsonSerializable> values) : this()
		{
			foreach (IJsonSerializable value in values)
			{
				Add(value);
			}
		}

		public JsonArray(IEnumerable<bool> values) : this()
		{
			foreach (bool value in values)
			{
				_elements.Add(new JsonPrimitive(value));
			}
		}

		public JsonArray(IEnumerable<byte> values) : this()
		{
			foreach (byte value in values)
			{
				_elements.Add(new JsonPrimitive(value));
			}
		}

		public JsonArray(IEnumerable<char> values) : this()
		{
			foreach (char value in values)
			{
				_elements.Add(new JsonPrimitive(value));
			}
		}

		public JsonArray(IEnumerable<float> values) : this()
		{
			foreach (float value in values)
			{
				_elements.Add(new JsonPrimitive(value));
			}
		}

		public JsonArray(IEnumerable<double> values) : this()
		{
			foreach (double value in values)
			{
				_elements.Add(new JsonPrimitive(value));
			}
		}

		public JsonArray(IEnumerable<short> values) : this()
		{
			foreach (short value in values)
			{
				_elements.Add(new JsonPrimitive(value));
			}
		}

		public JsonArray(IEnumerable<int> values) : this()
		{
			foreach (int value in values)
			{
				_elements.Add(new JsonPrimitive(value));
			}
		}

		public JsonArray(IEnumerable<long> values) : this()
		{
			foreach (long value in values)
			{
				_elements.Add(new JsonPrimitive(value));
			}
		}

		public JsonArray(IEnumerable<string> values) : this()
		{
			foreach (string value in values)
			{
				// Only this overload needs the null check, since the value-type sequences cannot
				// yield null.
				_elements.Add((value != null) ? new JsonPrimitive(value) : JsonNull.Instance);
			}
		}

		public int Count
		{
			get
			{
				return _elements.Count;
			}
		}

		public JsonElement this[int index]
		{
			get
			{
				return _elements[index];
			}
			set
			{
				// The index must lie in 0 to Count-1; setting never grows the list, and an index
				// out of range makes the List throw.
				_elements[index] = value ?? JsonNull.Instance;
			}
		}

		public void Add(JsonElement value)
		{
			_elements.Add(value ?? JsonNull.Instance);
		}

		/// <summary>
		/// The value is converted to a JsonObject now; later changes to it are not seen here.
		/// </summary>
		public void Add(IJsonSerializable value)
		{
			_elements.Add((value != null) ? value.ToJsonObject() : JsonNull.Instance);
		}

		public IEnumerator<JsonElement> GetEnumerator()
		{
			return _elements.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public bool[] AsBoolArray()
		{
			// ConvertAll runs in order and stops at the first exception. For example, [true,null]
			// throws on its JsonNull entry, because JsonNull does not override AsBool.
			return _elements.ConvertAll(e => e.AsBool()).ToArray();
		}

		public byte[] AsByteArray()
		{
			return _elements.ConvertAll(e => e.AsByte()).ToArray();
		}

		public char[] AsCharArray()
		{
			return _elements.ConvertAll(e => e.AsChar()).ToArray();
		}

		public float[] AsFloatArray()
		{
			return _elements.ConvertAll(e => e.AsFloat()).ToArray();
		}

		public double[] AsDoubleArray()
		{
			return _elements.ConvertAll(e => e.AsDouble()).ToArray();
		}

		public short[] AsShortArray()
		{
			return _elements.ConvertAll(e => e.AsShort()).ToArray();
		}

		public int[] AsIntArray()
		{
			return _elements.ConvertAll(e => e.AsInt()).ToArray();
		}

		public long[] AsLongArray()
		{
			return _elements.ConvertAll(e => e.AsLong()).ToArray();
		}

		/// <summary>
		/// A JsonNull entry reads as a null string.
		/// </summary>
		public string[] AsStringArray()
		{
			return _elements.ConvertAll(e => e.AsString()).ToArray();
		}

		/// <summary>
		/// Every element must be a JsonObject; each fills a new T.
		/// </summary>
		public T[] AsTypeArray<T>() where T : IJsonSerializable, new()
		{
			return _elements.ConvertAll(e =>
			{
				T value = new T();
				// ObjectAt throws before FromJsonObject is called when the entry is not an object,
				// including a JsonNull entry.
				value.FromJsonObject(ObjectAt(e));
				return value;
			}).ToArray();
		}

		public T[] AsScriptableObjectArray<T>() where T : ScriptableObject, IJsonSerializable
		{
			return _elements.ConvertAll(e =>
			{
				// Each entry gets its own new ScriptableObject instance, which the caller then
				// holds.
				T value = ScriptableObject.CreateInstance<T>();
				value.FromJsonObject(ObjectAt(e));
				return value;
			}).ToArray();
		}

		private static JsonObject ObjectAt(JsonElement element)
		{
			if (!element.IsJsonObject)
			{
				throw new InvalidOperationException("JsonArray element is not a JsonObject.");
			}
			return element.AsJsonObject();
		}

		/// <summary>
		/// Nested objects and arrays are copied; primitives and JsonNull are shared, as they never
		/// change.
		/// </summary>
		public override JsonElement DeepCopy()
		{
			// Presized to the same count, since exactly one copy is added per entry. The list is
			// filled directly because copies are never null.
			JsonArray copy = new JsonArray(_elements.Count);
			foreach (JsonElement element in _elements)
			{
				copy._elements.Add(element.DeepCopy());
			}
			return copy;
		}

		internal override void Append(StringBuilder builder)
		{
			// An empty array writes [], and two JsonNull entries write [null,null], with no
			// spaces.
			builder.Append("[");
			for (int i = 0; i < _elements.Count; i++)
			{
				if (i > 0)
				{
					builder.Append(",");
				}
				_elements[i].Append(builder);
			}
			builder.Append("]");
		}
	}
}
