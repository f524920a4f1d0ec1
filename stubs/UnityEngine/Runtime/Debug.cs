// Stand-in for the Unity engine's Debug: log lines to stderr and raise Application.logMessageReceived.
namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		private static void Write(string condition, string stackTrace, LogType type)
		{
			string prefix = type == LogType.Log ? "" : type.ToString() + ": ";
			System.Console.Error.WriteLine(prefix + condition);
			if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace))
			{
				System.Console.Error.WriteLine(stackTrace);
			}
			Application.RaiseLog(condition, stackTrace, type);
		}

		public static void Log(object message)
		{
			// These three pass an empty stack trace to RaiseLog; Unity's logMessageReceived gets
			// the caller's stack for them as well.
			Write(message == null ? "Null" : message.ToString(), "", LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Write(message == null ? "Null" : message.ToString(), "", LogType.Warning);
		}

		public static void LogError(object message)
		{
			Write(message == null ? "Null" : message.ToString(), "", LogType.Error);
		}

		public static void LogException(System.Exception exception)
		{
			Write(exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}
	}
}
