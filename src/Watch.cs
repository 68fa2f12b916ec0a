using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Debug display of named values: each call keeps the latest value under its name, and while an
/// OnscreenValue exists its text shows every watched value, one "name: value" line each, in the
/// order the names were first seen.
/// </summary>
public static class Watch
{
	private static List<string> _names = new List<string>();
	private static Dictionary<string, string> _values = new Dictionary<string, string>();

	public static void Value(string name, object value)
	{
		if (!_values.ContainsKey(name))
		{
			_names.Add(name);
		}
		_values[name] = (value == null) ? "null" : value.ToString();

		if (OnscreenValue.Instance != null)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < _names.Count; i++)
			{
				text.Append(_names[i]).Append(": ").Append(_values[_names[i]]).Append('\n');
			}
			OnscreenValue.Text = text.ToString();
		}
	}
}
