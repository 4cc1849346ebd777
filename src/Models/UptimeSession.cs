using System;

namespace WiFiAnalyze.Models
{
    /// <summary>
    /// One logged stretch of connected time from the Diagnostics uptime timer.
    /// </summary>
    public record UptimeSession(DateTime Start, TimeSpan Duration, string Reason);
}
