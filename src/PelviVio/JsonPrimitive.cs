/*
 * Wraps one JSON scalar as a boxed value: a string, a bool, or one of the numeric kinds byte,
 * short, int, long, float and double. Typed As methods convert it on demand, through casts or by
 * parsing its text. A char is stored as a one-character string. Any other type is stored as null,
 * with a warning.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace PelviVio
{
	public sealed class JsonPrimitive : JsonElement
	{
		/// <summary>
		/// Values are matched by exact runtime type, so uint or decimal values are rejected even
		/// though they are numeric.
		/// </summary>
		private static readonly Type[] _PrimitiveTypes = new Type[8]
		{
			typeof(byte),
			typeof(short),
			typeof(int),
			typeof(long),
			typeof(float),
			typeof(double),
			typeof(bool),
			typeof(char)
		};

		private const string _FALSE_STRING = "false";

		private const string _TRUE_STRING = "true";

		/// <summary>
		/// Set only through SetValue during construction, so an instance never changes afterwards;
		/// this is why DeepCopy can return the instance itself.
		/// </summary>
		private object _value;

		public bool IsBoolean
		{
			get
			{
				return _value is bool;
			}
		}

		public bool IsNumber
		{
			get
			{
				return _value is byte || _value is short || _value is int || _value is long || _value is float || _value is double;
			}
		}

		public bool IsString
		{
			get
			{
				return _value is string;
			}
		}

		public object Value
		{
			get
			{
				return _value;
			}
		}

		public JsonPrimitive(bool value)
		{
			SetValue(value);
		}

		public JsonPrimitive(byte value)
		{
			SetValue(value);
		}

		public JsonPrimitive(char value)
		{
			SetValue(value);
		}

		public JsonPrimitive(float value)
		{
			SetValue(value);
		}

		public JsonPrimitive(double value)
		{
			SetValue(value);
		}

		public JsonPrimitive(short value)
		{
			SetValue(value);
		}

		public JsonPrimitive(int value)
		{
			SetValue(value);
		}

		public JsonPrimitive(long value)
		{
			SetValue(value);
		}

		public JsonPrimitive(string value)
		{
			SetValue(value);
		}

		internal JsonPrimitive(object value)
		{
			SetValue(value);
		}

		/// <summary>
		/// The char check comes first, so 'x' is stored as "x" and IsString reports true for it. A
		/// null argument fails both tests and ends up as null with a warning.
		/// </summary>
		private void SetValue(object value)
		{
			if (value is char)
			{
				_value = ((char)value).ToString(CultureInfo.InvariantCulture);
			}
			else if (value != null && (value is string || Array.FindIndex(_PrimitiveTypes, (Type t) => ((object)t) == value.GetType()) != -1))
			{
				_value = value;
			}
			else
			{
				_value = null;
				Debug.LogWarning("Unable to store unsupported type as JsonPrimitive");
			}
		}

		public override JsonElement DeepCopy()
		{
			return this;
		}

		/// <summary>
		/// A non-boolean goes through bool.Parse of its text: the string "True" gives true, while
		/// the number 1 becomes "1" and throws FormatException.
		/// </summary>
		public override bool AsBool()
		{
			return IsBoolean ? ((bool)_value) : bool.Parse(AsString());
		}

		/// <summary>
		/// Integer kinds are narrowed by unchecked casts, so 300 gives 44. Floats, doubles and
		/// strings are parsed from their text.
		/// </summary>
		public override byte AsByte()
		{
			if (_value is byte)
			{
				return (byte)_value;
			}
			if (_value is short)
			{
				return (byte)((short)_value);
			}
			if (_value is int)
			{
				return (byte)((int)_value);
			}
			if (_value is long)
			{
				return (byte)((long)_value);
			}
			return byte.Parse(AsString());
		}

		public override char AsChar()
		{
			return AsString()[0];
		}

		public override float AsFloat()
		{
			if (_value is float)
			{
				return (float)_value;
			}
			if (_value is double)
			{
				return (float)((double)_value);
			}
			return float.Parse(AsString());
		}

		/// <summary>
		/// Only float and double are read directly; integer kinds go through the text parse.
		/// </summary>
		public override double AsDouble()
		{
			if (_value is float)
			{
				return (float)_value;
			}
			if (_value is double)
			{
				return (double)_value;
			}
			return double.Parse(AsString());
		}

		public override short AsShort()
		{
			if (_value is byte)
			{
				return (byte)_value;
			}
			if (_value is short)
			{
				return (short)_value;
			}
			if (_value is int)
			{
				return (short)((int)_value);
			}
			if (_value is long)
			{
				return (short)((long)_value);
			}
			return short.Parse(AsString());
		}

		public override int AsInt()
		{
			if (_value is byte)
			{
				return (byte)_value;
			}
			if (_value is short)
			{
				return (short)_value;
			}
			if (_value is int)
			{
				return (int)_value;
			}
			if (_value is long)
			{
				return (int)((long)_value);
			}
			return int.Parse(AsString());
		}

		public override long AsLong()
		{
			if (_value is byte)
			{
				return (byte)_value;
			}
			if (_value is short)
			{
				return (short)_value;
			}
			if (_value is int)
			{
				return (int)_value;
			}
			if (_value is long)
			{
				return (long)_value;
			}
			return long.Parse(AsString());
		}

		/// <summary>
		/// Calling this on a primitive that holds null, from an unsupported input type, throws
		/// NullReferenceException.
		/// </summary>
		public override string AsString()
		{
			if (IsString)
			{
				return (string)_value;
			}
			return _value.ToString();
		}

		public override string ToString()
		{
			if (IsString)
			{
				return "\"" + _value + "\"";
			}
			if (IsBoolean)
			{
				return ((bool)_value) ? _TRUE_STRING : _FALSE_STRING;
			}
			return Convert.ToString(_value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Numbers are written with the invariant culture, so the decimal separator is always "."
		/// whatever the current locale is.
		/// </summary>
		internal override void Append(StringBuilder builder)
		{
			if (IsString)
			{
				builder.Append("\"");
				builder.Append(_value);
				builder.Append("\"");
				return;
			}
			if (IsBoolean)
			{
				builder.Append(((bool)_value) ? _TRUE_STRING : _FALSE_STRING);
				return;
			}
			builder.Append(Convert.ToString(_value, CultureInfo.InvariantCulture));
		}
	}
}
