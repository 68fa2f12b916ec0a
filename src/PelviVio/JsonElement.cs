using System;
using System.Text;

namespace PelviVio
{
	/// <summary>
	/// Base of every JSON value: object, array, primitive or null. The As* readers throw
	/// InvalidCastException when the element is not of the asked kind, and
	/// InvalidOperationException when a value is asked of an element that holds none.
	/// </summary>
	public abstract class JsonElement
	{
		public bool IsJsonObject
		{
			get
			{
				return this is JsonObject;
			}
		}

		public bool IsJsonPrimitive
		{
			get
			{
				return this is JsonPrimitive;
			}
		}

		public bool IsJsonNull
		{
			get
			{
				return this is JsonNull;
			}
		}

		public JsonObject AsJsonObject()
		{
			return As<JsonObject>();
		}

		public JsonArray AsJsonArray()
		{
			return As<JsonArray>();
		}

		public JsonPrimitive AsJsonPrimitive()
		{
			return As<JsonPrimitive>();
		}

		private T As<T>() where T : JsonElement
		{
			T element = this as T;
			if (element == null)
			{
				throw new InvalidCastException(string.Format("{0} is not a {1}.", GetType().Name, typeof(T).Name));
			}
			return element;
		}

		public virtual bool AsBool()
		{
			throw NoValue("bool");
		}

		public virtual byte AsByte()
		{
			throw NoValue("byte");
		}

		public virtual char AsChar()
		{
			throw NoValue("char");
		}

		public virtual float AsFloat()
		{
			throw NoValue("float");
		}

		public virtual double AsDouble()
		{
			throw NoValue("double");
		}

		public virtual short AsShort()
		{
			throw NoValue("short");
		}

		public virtual int AsInt()
		{
			throw NoValue("int");
		}

		public virtual long AsLong()
		{
			throw NoValue("long");
		}

		public virtual string AsString()
		{
			throw NoValue("string");
		}

		protected Exception NoValue(string typeName)
		{
			return new InvalidOperationException(string.Format("{0} holds no {1} value.", GetType().Name, typeName));
		}

		public abstract JsonElement DeepCopy();

		/// <summary>
		/// Writes the element as compact JSON text, with no spaces between tokens.
		/// </summary>
		internal abstract void Append(StringBuilder builder);

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			Append(builder);
			return builder.ToString();
		}
	}
}
