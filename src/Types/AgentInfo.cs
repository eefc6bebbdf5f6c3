/*
 * Data holder for an agent's product, version, timing, licence and threat state; nullable dates
 * allow a value to be unknown.
 */
using System;

namespace ELLEDEX.Monitor.Addons.Webroot.Types
{
    public class AgentInfo
    {
        public String ProductName;
        public String ProductVersion;

        public DateTime? AgentStartupTime;
        public DateTime? LastRefreshTime;
        public int DaysRemaining;
        public DateTime? ExpirationDate;

        public Boolean IsManaged;

        public Boolean Infected;
        public int ActiveThreats;
        public DateTime? LastScan;
        public Threat LatestThreat;
    }
}
