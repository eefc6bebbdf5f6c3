/*
 * Implements the logging interface by discarding every message and exception passed to it.
 */
using System;

namespace ELLEDEX.Monitor.Addons.Webroot.Logging
{
    public class NullLogger : ILoggingFacade
    {
        public void Log(String message)
        {
        }

        public void Log(Exception ex)
        {
        }
    }
}
