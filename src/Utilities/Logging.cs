using System;

namespace Utilities
{
	public enum LogType
	{
		Normal,
		Info,
		Warning
	}

	public interface IThreadLogger
	{
		void Log(LogType type, string status, string message);
	}

	public static class ThreadLogger
	{
		/// <summary>
		/// Logs a message that carries no status.
		/// </summary>
		public static void Log(this IThreadLogger logger, LogType type, string message)
		{
			logger.Log(type, string.Empty, message);
		}
	}
}
