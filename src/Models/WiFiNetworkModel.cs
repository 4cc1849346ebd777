/*
 * Describes one scanned access point, with static helpers that derive band and channel number from
 * a centre frequency in MHz. An empty SSID marks the network as hidden and swaps in a placeholder
 * display name.
 */
using System;

namespace WiFiAnalyze.Models
{
    public enum WiFiBand { GHz24, GHz5, GHz6, Unknown }

    public class WiFiNetworkModel
    {
        public string Ssid           { get; set; } = "";
        public string Bssid          { get; set; } = "";
        public string VendorName     { get; set; } = "";
        public double SignalDbm      { get; set; }
        public int    SignalPercent  { get; set; }
        public int    Channel        { get; set; }
        public double FrequencyMHz   { get; set; }
        public WiFiBand Band         { get; set; }
        public string Protocol       { get; set; } = "";
        public string Authentication { get; set; } = "";
        public string Encryption     { get; set; } = "";
        public bool   IsConnected    { get; set; }
        /// <summary>
        /// Only null or empty counts as hidden; an SSID made of spaces does not.
        /// </summary>
        public bool   IsHidden       => string.IsNullOrEmpty(Ssid);
        public string DisplaySsid    => IsHidden ? "••••••|HIDDEN" : Ssid;
        public System.TimeSpan Uptime { get; set; }

        public string BandLabel => Band switch
        {
            WiFiBand.GHz24   => "2.4 GHz",
            WiFiBand.GHz5    => "5 GHz",
            WiFiBand.GHz6    => "6 GHz",
            _                => "Unknown"
        };

        /// <summary>
        /// Ranges are half-open: 2400–2499 MHz is 2.4 GHz, 4900–5999 MHz is 5 GHz, 6000 MHz and
        /// above is 6 GHz, and anything else is Unknown.
        /// </summary>
        public static WiFiBand FreqToBand(double mhz) => mhz switch
        {
            >= 2400 and < 2500   => WiFiBand.GHz24,
            >= 4900 and < 6000   => WiFiBand.GHz5,
            >= 6000              => WiFiBand.GHz6,
            _                    => WiFiBand.Unknown
        };

        public static int FreqToChannel(double mhz)
        {
            // Channels are spaced 5 MHz apart from 2407, so 2437 MHz gives (2437 − 2407) / 5 = 6;
            // 2484 MHz is outside that spacing and maps directly to 14.
            if (mhz >= 2412 && mhz <= 2484) return (mhz == 2484) ? 14 : (int)Math.Round((mhz - 2407) / 5);
            // For example 5180 MHz gives (5180 − 5000) / 5 = 36.
            if (mhz >= 5180 && mhz < 5905) return (int)Math.Round((mhz - 5000) / 5);
            // For example 5955 MHz gives 1; frequencies that fall between these ranges return 0.
            if (mhz >= 5955) return (int)Math.Round((mhz - 5950) / 5);
            return 0;
        }
    }
}
