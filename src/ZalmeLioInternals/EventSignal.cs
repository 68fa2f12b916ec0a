using System.Collections.Generic;

namespace ZalmeLioInternals
{
	public abstract class EventSignal
	{
		public class SignalData
		{
			public SignalData(string name, int deferMax, int signal)
			{
				Name = name;
				// A negative limit is clamped to 0, which turns off deferral for the signal.
				DeferMax = deferMax < 0 ? 0 : deferMax;
				Signal = signal;
			}

			public string Name {get; private set;}
			public int DeferMax {get; private set;}
			public int Signal {get; private set;}
		}

		// Following the guidelines of UML for hierarchical state machines, a signal can be deferred so that it can be processed later.  To ensure signal consumption, deferral is limited
		// to one instance per signal type by default, but can be set per signal type when it is defined.
		public const int DefaultDeferMax = 1;
		static Dictionary<int, SignalData> _signalData;

		protected EventSignal() {}

		static EventSignal()
		{
			_signalData = new Dictionary<int, SignalData>();
			// Id 0 is reserved for "None", which EventSignalBroadcast treats as undefined.
			_signalData.Add(0, new SignalData("None", 0, 0));
		}

		public static SignalData Data(int signal)
		{
			SignalData data;
			return _signalData.TryGetValue(signal, out data) ? data : null;
		}

		public static int DeferMax(int signal)
		{
			SignalData data;
			// An unregistered signal falls back to the default limit of 1.
			return _signalData.TryGetValue(signal, out data) ? data.DeferMax : DefaultDeferMax;
		}

		public static int Define(string name, int deferMax = DefaultDeferMax)
		{
			// The id is the string hash of the name plus the limit, so the same name with a
			// different deferMax gives a different signal; a duplicate definition returns the
			// existing id.
			var signal = (name + deferMax.ToString()).GetHashCode();
			if(!_signalData.ContainsKey(signal))
				_signalData[signal] = new SignalData(name, deferMax, signal);
			
			return signal;
		}

		/// <summary>
		/// Fills matching name and id arrays in dictionary order, for popup lists.
		/// </summary>
		public static void GetNames(out string[] optionNames, out int[] optionValues)
		{
			var count = _signalData.Count;
			optionNames = new string[count];
			optionValues = new int[count];
			count = 0;
			foreach(var pair in _signalData)
			{
				optionNames[count] = pair.Value.Name;
				optionValues[count] = pair.Key;
				count++;
			}
		}

		public static string Name(int signal)
		{
			if(signal == 0)
				return "None";
			
			SignalData data;
			return _signalData.TryGetValue(signal, out data) ? data.Name : "Unknown signal (" + signal + ")";
		}
	}
}
