using System;
using System.IO;

namespace Lumberjack
{
	/// <summary>Appends timestamped lines, tagged with a module code and an error flag, to a log file. Never throws.</summary>
	public class Logger
	{
		readonly object _lock = new object();

		public Logger(string logFilePath)
		{
			LogFilePath = logFilePath;
		}

		public string LogFilePath { get; }

		public void AddLine(string message, bool isError) => AddLine(message, null, isError);

		public void AddLine(string message, string moduleCode) => AddLine(message, moduleCode, false);

		public void AddLine(string message, string moduleCode, bool isError)
		{
			var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\t{(isError ? "ERROR" : "INFO")}\t{moduleCode ?? string.Empty}\t{message}";
			try
			{
				lock (_lock)
				{
					var folder = Path.GetDirectoryName(LogFilePath);
					if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
					File.AppendAllText(LogFilePath, line + Environment.NewLine);
				}
			}
			catch
			{
				// logging must never break the caller
			}
		}
	}
}
