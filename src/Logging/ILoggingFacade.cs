/*
 * Logging abstraction that accepts either a text message or an exception.
 */
using System;

namespace ELLEDEX.Monitor.Addons.Webroot.Logging
{
    public interface ILoggingFacade
    {
        void Log(String message);

        void Log(Exception ex);
    }
}
