/*
 * Installs and uninstalls the Webroot SecureAnywhere agent by running msiexec.exe with a composed
 * argument string and waiting for it to exit. Install builds a /i command for wsasme.msi in the
 * setup directory, passing the key code and CMDLINE as quoted MSI properties. After msiexec exits,
 * Install looks up the product code in the registry. Uninstall builds a /x command from a product
 * code, which can come from an earlier InstallReponse or from GetMSIProductCode. Invalid arguments
 * throw before msiexec starts; failures after that are logged and returned to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using ELLEDEX.Monitor.Addons.Webroot.Extensions;
using ELLEDEX.Monitor.Addons.Webroot.Logging;
using ELLEDEX.Monitor.Addons.Webroot.Types;
using ELLEDEX.Monitor.Addons.Webroot.Utils;

namespace ELLEDEX.Monitor.Addons.Webroot
{
    public class WebrootInstaller
    {
        // Agent MSI product display name
        private const string AgentMsiProductName = "Webroot SecureAnywhere";

        /// <summary>
        /// Receives all progress and error messages. It is set only by the constructor, which
        /// rejects null.
        /// </summary>
        private readonly ILoggingFacade logger;

        internal WebrootInstaller(ILoggingFacade logger)
        {
            if (logger == null)
                throw new ArgumentNullException("logger", "Invalid logger.");

            this.logger = logger;
        }
        
        public InstallReponse Install(String setupDirectory, String keyCode, String logFileName = null)
        {
            // The key code is written as *** instead of its value.
            logger.Log(String.Format("Install: setupDirectory {0}, keyCode {1}", setupDirectory, "***"));

            if (String.IsNullOrWhiteSpace(setupDirectory))
                throw new ArgumentNullException("setupDirectory", "Invalid setup directory.");

            if (!Directory.Exists(setupDirectory))
                throw new ArgumentException("Setup directory doesn't exist.", "setupDirectory");

            if (String.IsNullOrWhiteSpace(keyCode))
                throw new ArgumentNullException("keyCode", "Invalid key code.");

            // The MSI file name is fixed; only the directory can vary.
            String agentMsi = Path.Combine(setupDirectory, "wsasme.msi");

            if (!File.Exists(agentMsi))
                throw new Exception("Missing wsasme.msi, aborting installation.");
            
            try
            {

                // Compose cmd line
                var builder = new StringBuilder("/i ");

                // The MSI path is quoted so that spaces in the setup directory keep it one
                // argument.
                builder.Append("\"");
                builder.Append(agentMsi);
                builder.Append("\"");

                // Embed activation key
                builder.AppendMSIProperty("GUILIC", keyCode);
                // Attach 'CMDLINE' property to Webroot's installer with 'SME,quiet' as a 'CMDLINE' value.
                builder.AppendMSIProperty("CMDLINE", "SME,quiet");

                // Quiet install
                builder.Append(" /qn ");
                
                // Optional logging
                if (!String.IsNullOrWhiteSpace(logFileName))
                {
                    // With /l*v, msiexec writes a verbose log to the named file. Double quotes are
                    // stripped from the name so it cannot end the quoted argument early.
                    builder.Append(" /l*v \"");
                    builder.Append(logFileName.Replace("\"", ""));
                    builder.Append("\"");
                }
                
                String msiCmdLine = builder.ToString();
                // Every occurrence of the key code, including the GUILIC value, is masked for
                // logging only; msiexec still receives the unmasked string.
                String loggedCmdLine = msiCmdLine.Replace(keyCode, "***");

                logger.Log("Starting msiexec with arguments: " + loggedCmdLine);

                using (var process = Process.Start("msiexec.exe", msiCmdLine))
                {
                    // Process can't start up
                    if (process == null)
                        throw new Exception(String.Format("Can't start the install process (cmd line: '{0}'), install aborted.", "msiexec.exe " + loggedCmdLine));
                
                    // Waits with no timeout, so the exit code and the registry lookup both come
                    // after msiexec has finished.
                    process.WaitForExit();

                    int installExitCode = process.ExitCode;

                    logger.Log("Webroot install exit code: " + installExitCode);

                    // The product code is null when no Uninstall entry has this display name; the
                    // response carries it through unchanged.
                    var productCode = RegistryHelper.GetProductCode(AgentMsiProductName);

                    if (!String.IsNullOrWhiteSpace(productCode))
                        logger.Log("Webroot msi product code: " + productCode);

                    // IsError stays false on this path even when the exit code reports a failure,
                    // so callers must also check ExitCode.
                    return new InstallReponse()
                    {
                        ExitCode = installExitCode,
                        MSIProductCode = productCode
                    };                
                }
            }
            catch (Exception ex)
            {
                logger.Log("Failed to Install Webroot with error: " + ex.Message);
                // Any exception inside the try, including a failed process start, becomes this
                // response. ExitCode is left at 0, so only IsError distinguishes this case.
                return new InstallReponse(){IsError = true, ErrorMessage = ex.Message};
            }
        }

        /// <summary>
        /// Performs silent uninstall of Webroot
        /// http://www.webroot.com/us/en/forms/business/secureanywhere_business_msi_command_lines
        /// </summary>
        /// <returns>a msi return code (0 - success)</returns>
        public int Uninstall(String productCode, String logFileName = null)
        {
            // Unlike the key code in Install, the product code is logged as given.
            logger.Log(String.Format("Uninstall: productCode {0}", productCode));

            if (String.IsNullOrWhiteSpace(productCode))
                throw new Exception(String.Format("Missing {0} product code, uninstall skipped.", AgentMsiProductName));
            
            try
            {
                // Compose cmd line
                var builder = new StringBuilder("/x ");

                builder.Append("\"");
                // Quotes are removed so the code stays one quoted argument, e.g. {ABC} gives /x
                // "{ABC}" /qn.
                builder.Append(productCode.Replace("\"", ""));
                builder.Append("\"");
                builder.Append(" /qn");

                // Optional logging
                if (!String.IsNullOrWhiteSpace(logFileName))
                {
                    builder.Append(" /L*V \"");
                    builder.Append(logFileName.Replace("\"", ""));
                    builder.Append("\"");
                }

                String msiCmdLine = builder.ToString();

                using (var process = Process.Start("msiexec.exe", msiCmdLine))
                {
                    // Process can't start up
                    if (process == null)
                        throw new Exception(String.Format("Can't start the uninstall process (cmd line: '{0}'), uninstall aborted.", "msiexec.exe " + msiCmdLine));

                    // Waits with no timeout, as Install does.
                    process.WaitForExit();

                    int uninstallExitCode = process.ExitCode;

                    logger.Log("Webroot uninstall exit code: " + uninstallExitCode);
            
                    return uninstallExitCode;            
                }
            }
            catch (Exception ex)
            {
                logger.Log("Failed to Uninstall Webroot with error: " + ex.Message);
                // Returns -1 for any exception in the try, as opposed to the exit code msiexec
                // reports on the path above.
                return -1;
            }
        }
    
        /// <summary>
        /// Gets the Webroot agent msi installer universal code.
        /// </summary>
        /// <returns>Webroot agent msi installer universal code (null if unknown)</returns>
        public String GetMSIProductCode()
        {
            // Runs the same registry search that Install runs after msiexec exits, so it can
            // supply the code that Uninstall needs.
            return RegistryHelper.GetProductCode(AgentMsiProductName);
        }

    }
}
