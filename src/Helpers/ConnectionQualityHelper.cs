/*
 * Combines average ping, DNS time and packet loss into one 0–100 score, weighting round-trip time
 * and loss at 40% each and DNS at 20%.
 */
using System;

namespace WiFiAnalyze.Helpers
{
    public static class ConnectionQualityHelper
    {
        /// <returns>0–100 (higher is better).</returns>
        public static int ComputeQualityScore(double pingAvgMs, double dnsAvgMs, double lossPercent)
        {
            double rttScore = pingAvgMs        <= 0 ? 0   : Math.Max(0, 100 - pingAvgMs        * 0.8);
            double dnsScore = dnsAvgMs         <= 0 ? 50  : Math.Max(0, 100 - dnsAvgMs         * 1.2);
            double lossScore                      = Math.Max(0, 100 - lossPercent * 10);
            // For ping 50 ms, DNS 20 ms and 1% loss: 60*0.4 + 76*0.2 + 90*0.4 = 75.2, truncated to
            // 75; a ping of zero or less scores 0, while DNS of zero or less scores a neutral 50.
            int raw = (int)(rttScore * 0.4 + dnsScore * 0.2 + lossScore * 0.4);
            return Math.Clamp(raw, 0, 100);
        }
    }
}
