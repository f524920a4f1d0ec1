// Stand-in for the ValviLix analytics service that the game's events are sent to: nothing leaves this machine; each record is kept in memory and written as one line to <persistentDataPath>/Analytics.log.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

namespace ValviLix.Analytics
{
	public static class AnalyticsService
	{
		public const string cLogFileName = "Analytics.log";

		private static List<IAnalyticsRecord> mRecords = new List<IAnalyticsRecord>();
		private static JsonSerializerOptions mJsonOptions = new JsonSerializerOptions { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };

		public static List<IAnalyticsRecord> Records
		{
			get { return mRecords; }
		}

		public static string LogPath
		{
			get { return Path.Combine(Application.persistentDataPath, cLogFileName); }
		}

		public static void Send(IAnalyticsRecord record)
		{
			mRecords.Add(record);
			WriteLine(record.RecordName, record.Data);
		}

		// one line of the log: the name, then the data as JSON (FMixpanel's events go here too)
		public static void WriteLine(string name, object data)
		{
			try
			{
				File.AppendAllText(LogPath, name + " " + JsonSerializer.Serialize(data, mJsonOptions) + "\n");
			}
			catch (IOException e)
			{
				Debug.LogWarning("Analytics log not written: " + e.Message);
			}
		}
	}
}
