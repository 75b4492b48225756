using System;

namespace Encore.Logger
{
	/// <summary>
	/// Writes log lines to standard error.
	/// </summary>
	public static class Log
	{
		/// <summary>
		/// Logs information.
		/// </summary>
		public static void LogInfo(string message, Type type)
		{
			Write("INFO", message, type);
		}

		/// <summary>
		/// Logs a warning.
		/// </summary>
		public static void LogWarn(string message, Type type)
		{
			Write("WARN", message, type);
		}

		/// <summary>
		/// Logs an error.
		/// </summary>
		public static void LogError(string message, Type type)
		{
			Write("ERROR", message, type);
		}

		/// <summary>
		/// Logs an error with its exception.
		/// </summary>
		public static void LogError(string message, Exception exception, Type type)
		{
			Write("ERROR", message + " " + exception.Message, type);
		}

		private static void Write(string level, string message, Type type)
		{
			Console.Error.WriteLine(level + " [" + type + "] " + message);
		}
	}
}
