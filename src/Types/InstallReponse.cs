/*
 * Result of an install attempt: the msiexec exit code and product code, or an error flag and
 * message.
 */
using System;

namespace ELLEDEX.Monitor.Addons.Webroot.Types
{
    public class InstallReponse
    {
        public int ExitCode;

        public string MSIProductCode;

        public bool IsError;

        public String ErrorMessage;
    }
}
