using System;
using System.Diagnostics;

namespace ALVARIO.Log
{
    /// <summary>
    /// Event log writer that registers its source on first use; if registration fails, every later
    /// LogEntry call does nothing.
    /// </summary>
    class ALVARIOEventLog : EventLog
    {
        public ALVARIOEventLog()
        {
            try
            {
                // Checking for and creating an event source usually needs administrative rights;
                // any exception leaves eventLogInitialized false.
                if (!EventLog.SourceExists(EVENTLOG_SOURCE))
                {
                    CreateEventSource(EVENTLOG_SOURCE, EVENTLOG_NAME);
                }

                this.Source = EVENTLOG_SOURCE;
                this.Log = EVENTLOG_NAME;
                this.eventLogInitialized = true;
            }
            catch (Exception ex)
            {
            }
        }

        public void LogEntry(string message, EventLogEntryType type)
        {
            // Skipped when the constructor could not set up the source, so logging never throws to
            // callers.
            if (this.eventLogInitialized)
            {
                try
                {
                    this.WriteEntry(message, type);
                }
                catch (Exception ex)
                {
                }
            }
        }

        private bool eventLogInitialized = false;
        public const string EVENTLOG_SOURCE = "ALVARIO_EventLog";
        public const string EVENTLOG_NAME = "ALVARIO Event Log";
    }
}
