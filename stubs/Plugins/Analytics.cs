// Stand-in for the analytics plug-in (GA): design events are kept in a list instead of being sent.
using System.Collections.Generic;
using UnityEngine;

public static class GA
{
	public static class API
	{
		public static class Design
		{
			public class Event
			{
				public string name;
				public float? value;
			}

			// Every event recorded since the last reset, in order.
			public static readonly List<Event> Events = new List<Event>();

			static Design()
			{
				Engine.Resetting += () => Events.Clear();
			}

			public static void NewEvent(string eventName)
			{
				Events.Add(new Event { name = eventName });
			}

			public static void NewEvent(string eventName, float eventValue)
			{
				Events.Add(new Event { name = eventName, value = eventValue });
			}
		}
	}
}
