/*
 * Data holder for a detected threat's name, file path and optional detection time.
 */
using System;

namespace ELLEDEX.Monitor.Addons.Webroot.Types
{
    public class Threat
    {
        public String Name;
        public String Path;
        public DateTime? DetectionTime;
    }
}
