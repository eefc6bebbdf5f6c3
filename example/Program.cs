/*
 * Runs one installer job from the command line through an Addon built with a console logger, and
 * turns the outcome into an exit code: 0 when a job ran, 1 when it threw, 2 when the arguments
 * matched no job.
 */
using System;
using ELLEDEX.Monitor.Addons.Webroot;
using ELLEDEX.Monitor.Addons.Webroot.Logging;

namespace Example
{
    /// <summary>
    /// Does the host program's part: creates the add-on with a logger that writes to the console,
    /// and runs the one job named on the command line.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Writes each message to the console; for an exception only its Message is printed, not
        /// the stack trace.
        /// </summary>
        class ConsoleLogger : ILoggingFacade
        {
            public void Log(String message)
            {
                Console.WriteLine(message);
            }

            public void Log(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        static int Main(String[] args)
        {
            var installer = new Addon(new ConsoleLogger()).Installer;
            // With no arguments the job is the empty string, which matches no branch and falls
            // through to the usage text.
            String job = args.Length > 0 ? args[0] : "";

            try
            {
                if (job == "install" && (args.Length == 3 || args.Length == 4))
                {
                    // The arguments are job, setup folder, key code and an optional log file;
                    // without the fourth, null is passed as the log file.
                    var response = installer.Install(args[1], args[2], args.Length == 4 ? args[3] : null);

                    if (response.IsError)
                        Console.WriteLine("Error: " + response.ErrorMessage);
                    else
                        Console.WriteLine("Exit code: {0}, product code: {1}", response.ExitCode, response.MSIProductCode);
                    // An error carried in the response still exits 0; only a thrown exception
                    // gives 1.
                    return 0;
                }

                if (job == "uninstall" && (args.Length == 2 || args.Length == 3))
                {
                    Console.WriteLine("Exit code: " + installer.Uninstall(args[1], args.Length == 3 ? args[2] : null));
                    return 0;
                }

                if (job == "product-code" && args.Length == 1)
                {
                    Console.WriteLine(installer.GetMSIProductCode() ?? "No product code found.");
                    return 0;
                }
            }
            catch (Exception ex)
            {
                // Newlines are replaced by spaces so the message prints on one line.
                Console.WriteLine("Error: " + ex.Message.Replace(Environment.NewLine, " "));
                return 1;
            }

            Console.WriteLine("Usage: Example.exe install SETUP_FOLDER KEY_CODE [LOG_FILE] | uninstall PRODUCT_CODE [LOG_FILE] | product-code");
            return 2;
        }
    }
}
