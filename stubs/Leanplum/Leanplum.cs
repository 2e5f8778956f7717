// Stand-in for the Leanplum Unity SDK (analytics and A/B service): LeanplumSDK.Leanplum.Track.
// It keeps every tracked event in TrackedEvents (a stand-in addition) instead of sending it, and prints one line
// per event (name, value where not 0, parameters), as a service stand-in shows what it received.
using System;
using System.Collections.Generic;
using System.Linq;

namespace LeanplumSDK
{
	public static class Leanplum
	{
		public sealed class TrackedEvent
		{
			public string EventName;
			public double Value;
			public Dictionary<string, object> Parameters;
		}

		public static readonly List<TrackedEvent> TrackedEvents = new List<TrackedEvent>();

		public static void Track(string eventName, double value, IDictionary<string, object> parameters)
		{
			// The caller reuses its parameter dictionary, so a copy is kept.
			TrackedEvents.Add(new TrackedEvent
			{
				EventName = eventName,
				Value = value,
				Parameters = parameters == null ? null : new Dictionary<string, object>(parameters),
			});
			string text = parameters == null ? "" : string.Join(",", parameters.Select(p => p.Key + "=" + p.Value));
			Console.WriteLine("[Leanplum] Track " + eventName + (value != 0 ? " value=" + value : "") + " {" + text + "}");
		}
	}
}
