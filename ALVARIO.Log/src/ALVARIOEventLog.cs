/*
 * Wraps the Windows event log, registering its source on first construction; setup or write
 * failures are swallowed, so logging never throws to the caller.
 */
using System.Diagnostics;

namespace ALVARIO.Log
{
	class ALVARIOEventLog : EventLog
	{
		public const string EVENTLOG_SOURCE = "ALVARIO_EventLog";
		public const string EVENTLOG_NAME = "ALVARIO Event Log";
		/// <summary>
		/// Stays false if setup threw, after which LogEntry silently writes nothing.
		/// </summary>
		private bool eventLogInitialized;

		public ALVARIOEventLog() 
		{
			try
			{
				if (!EventLog.SourceExists(EVENTLOG_SOURCE))
				{
					EventLog.CreateEventSource(EVENTLOG_SOURCE, EVENTLOG_NAME);
				}
				this.Source = EVENTLOG_SOURCE;
				this.Log = EVENTLOG_NAME;
				eventLogInitialized = true;
			}
			catch
			{
			}
		}

		public void LogEntry(string message, EventLogEntryType type)
		{
			if (eventLogInitialized)
			{
				try
				{
					this.WriteEntry(message, type);
				}
				catch
				{
				}

			}
		}
	}
}
