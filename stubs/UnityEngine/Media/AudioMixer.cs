// Stand-in for the engine's audio mixer: keeps the float parameters it is given; groups are plain handles.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			if (string.IsNullOrEmpty(name))
				return false;
			parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return parameters.TryGetValue(name ?? "", out value);
		}
	}

	public class AudioMixerGroup : Object
	{
	}
}
