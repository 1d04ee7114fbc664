// Stand-in for the GameAnalytics SDK (GA.API.Design), for running the game outside Unity: it records the events.
using System.Collections.Generic;

public static class GA
{
	public static readonly GA_API API = new GA_API();
}

public class GA_API
{
	public readonly GA_Design Design = new GA_Design();
}

public class GA_Design
{
	internal readonly List<KeyValuePair<string, float?>> events = new List<KeyValuePair<string, float?>>();

	public void NewEvent(string eventName) { events.Add(new KeyValuePair<string, float?>(eventName, null)); }
	public void NewEvent(string eventName, float eventValue) { events.Add(new KeyValuePair<string, float?>(eventName, eventValue)); }
}
