// Stand-in for the game's Mixpanel analytics: nothing is sent; a device that reports keeps its events in memory and writes each as one line to <persistentDataPath>/Analytics.log, as the analytics stand-in does.
using System.Collections.Generic;

public static class FMixpanel
{
	public class Event
	{
		public string Name;
		public Dictionary<string, object> Properties;
	}

	private static List<Event> mEvents = new List<Event>();
	// this device's place in 0..100, drawn once; it reports while below FConfig.MixpanelReportingPercent
	private static float mReportingRoll = (float)(new System.Random().NextDouble() * 100.0);
	private static bool mReporting;

	static FMixpanel()
	{
		UpdateReportingPercent();
	}

	public static List<Event> Events { get { return mEvents; } }

	public static void UpdateReportingPercent()
	{
		mReporting = mReportingRoll < FConfig.MixpanelReportingPercent;
	}

	public static void LogEvent(string name, Dictionary<string, object> properties)
	{
		if (!mReporting || !name.Valid())
		{
			return;
		}
		Event logged = new Event();
		logged.Name = name;
		logged.Properties = properties != null ? new Dictionary<string, object>(properties) : new Dictionary<string, object>();
		mEvents.Add(logged);
		ValviLix.Analytics.AnalyticsService.WriteLine(name, logged.Properties);
	}
}
