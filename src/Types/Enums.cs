/*
 * Declares a system power state and a scan schedule where zero means daily and one to seven pick a
 * single weekday, starting Monday.
 */
namespace ELLEDEX.Monitor.Addons.Webroot.Types
{
    public enum SystemState
    {
        Unknown = 0,
        BootedUp = 1,
        ShutDown = 2,
        StandBy = 3
    }

    public enum ScanFrequency
    {
        Daily = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        Sunday = 7,
    }
}
