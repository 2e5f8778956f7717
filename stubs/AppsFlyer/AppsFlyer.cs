// Stand-in for the AppsFlyer attribution SDK's static API as the game calls it. It keeps the
// tracked event ids in TrackedEvents (a stand-in addition) instead of sending them, and prints one
// line per event ("[AppsFlyer] Track <event>"), as the Leanplum stand-in does.
using System.Collections.Generic;

public static class AppsFlyer
{
	public static readonly List<string> TrackedEvents = new List<string>();

	public static void track_event(string event_id)
	{
		TrackedEvents.Add(event_id);
		System.Console.WriteLine("[AppsFlyer] Track " + event_id);
	}
}
