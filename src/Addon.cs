using ELLEDEX.Monitor.Addons.Webroot.Logging;

namespace ELLEDEX.Monitor.Addons.Webroot
{
    /// <summary>
    /// The add-on's entry class, which the host program creates with its logger; it hands the
    /// installer to the host.
    /// </summary>
    public class Addon
    {
        public Addon(ILoggingFacade logger)
        {
            Installer = new WebrootInstaller(logger);
        }

        public WebrootInstaller Installer { get; }
    }
}
