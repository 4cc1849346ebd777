using System;

namespace WiFiAnalyze.Models
{
    /// <summary>
    /// One handoff between two access points of the same connection, as the Connected tab saw it.
    /// </summary>
    public class RoamingEvent
    {
        public DateTime Timestamp { get; set; }
        public string   FromBssid { get; set; } = "";
        public double   FromDbm   { get; set; }
        public string   ToBssid   { get; set; } = "";
        public double   ToDbm     { get; set; }
        public string   Ssid      { get; set; } = "";
    }
}
