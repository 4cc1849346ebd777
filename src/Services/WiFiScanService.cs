using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using WiFiAnalyze.Helpers;
using WiFiAnalyze.Models;

namespace WiFiAnalyze.Services
{
    /// <summary>
    /// Reads nearby networks and the current connection from netsh's text output. Never throws:
    /// a netsh that is missing, fails or prints nothing gives an empty list or no connection,
    /// since the pages call this from timers that have no catch.
    /// </summary>
    public class WiFiScanService
    {
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(5) };

        // The pages ask every 5 s, so the public IP is looked up in the background and kept once
        // known instead of being fetched on every call.
        private string? _publicIp;
        private bool _publicIpFailed;
        private Task? _publicIpLookup;

        /// <summary>One model per BSSID; an SSID with three access points gives three.</summary>
        public async Task<List<WiFiNetworkModel>> ScanAsync()
        {
            var networks = new List<WiFiNetworkModel>();
            string ssid = "", auth = "", enc = "";
            WiFiNetworkModel? ap = null;
            foreach (var (key, value) in Fields(await RunNetshAsync("wlan show networks mode=bssid")))
            {
                // "SSID 1 : name" opens a network and "BSSID 1 : mac" one of its access points;
                // authentication and encryption are given once per SSID, above its BSSIDs.
                if (key.StartsWith("SSID ")) { ssid = value; auth = enc = ""; ap = null; }
                else if (key.StartsWith("BSSID "))
                {
                    ap = new WiFiNetworkModel { Ssid = ssid, Bssid = value, Authentication = auth, Encryption = enc, Band = WiFiBand.Unknown };
                    networks.Add(ap);
                }
                else if (ap != null) Apply(ap, key, value);
                else if (key == "Authentication") auth = value;
                else if (key == "Encryption") enc = value;
            }

            var connected = ParseConnected(await RunNetshAsync("wlan show interfaces"));
            foreach (var n in networks)
            {
                Complete(n);
                n.IsConnected = connected != null && n.Bssid.Equals(connected.Bssid, StringComparison.OrdinalIgnoreCase);
            }
            return networks;
        }

        /// <summary>
        /// The access point the adapter is connected to (null when it is not), with the adapter's
        /// addresses.
        /// </summary>
        public async Task<(WiFiNetworkModel?, NetworkInfo)> GetConnectedAsync()
        {
            var net = ParseConnected(await RunNetshAsync("wlan show interfaces"));
            if (net != null) Complete(net);

            var info = new NetworkInfo();
            try
            {
                var address = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 &&
                                n.OperationalStatus == OperationalStatus.Up)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                if (address != null)
                {
                    info.PrivateIPv4 = address.Address.ToString();
                    info.PrivateSubnet = address.IPv4Mask.ToString();
                }
            }
            catch { }

            if (_publicIp == null && (_publicIpLookup == null || _publicIpLookup.IsCompleted))
                _publicIpLookup = LookUpPublicIpAsync();
            if (_publicIp != null) info.PublicIPv4 = _publicIp;
            else if (_publicIpFailed) info.PublicIPv4 = "Unavailable";
            info.HasInternet = _publicIp != null;
            return (net, info);
        }

        private async Task LookUpPublicIpAsync()
        {
            try { _publicIp = (await Http.GetStringAsync("https://api.ipify.org")).Trim(); }
            catch { _publicIpFailed = true; }
        }

        /// <summary>
        /// The first connected interface of `netsh wlan show interfaces`; each interface's block
        /// starts with its Name line.
        /// </summary>
        private static WiFiNetworkModel? ParseConnected(string output)
        {
            WiFiNetworkModel? current = null;
            bool connected = false;
            foreach (var (key, value) in Fields(output))
            {
                if (key == "Name")
                {
                    if (connected) break;
                    current = new WiFiNetworkModel { Band = WiFiBand.Unknown, IsConnected = true };
                }
                else if (key == "State") connected = value.Equals("connected", StringComparison.OrdinalIgnoreCase);
                else if (current != null) Apply(current, key, value);
            }
            return connected ? current : null;
        }

        private static void Apply(WiFiNetworkModel n, string key, string value)
        {
            switch (key)
            {
                case "SSID": n.Ssid = value; break;
                // Older Windows prints "BSSID" where newer prints "AP BSSID"; "Physical address"
                // is the adapter's own MAC and is not read.
                case "AP BSSID":
                case "BSSID": n.Bssid = value; break;
                case "Signal": n.SignalPercent = int.TryParse(value.TrimEnd('%'), out var pct) ? pct : 0; break;
                case "Channel": n.Channel = int.TryParse(value, out var ch) ? ch : 0; break;
                case "Band":
                    n.Band = value.StartsWith("2.4") ? WiFiBand.GHz24 : value.StartsWith("5") ? WiFiBand.GHz5 :
                             value.StartsWith("6") ? WiFiBand.GHz6 : WiFiBand.Unknown;
                    break;
                case "Radio type": n.Protocol = value; break;
                case "Authentication": n.Authentication = value; break;
                case "Cipher":
                case "Encryption": n.Encryption = value; break;
            }
        }

        /// <summary>Fills in what follows from the parsed fields.</summary>
        private static void Complete(WiFiNetworkModel n)
        {
            // The inverse of SignalHelper.DbmToPercent: 80 % is -60 dBm.
            n.SignalDbm = n.SignalPercent / 2.0 - 100;
            // Older netsh prints no Band line, so the channel places the network.
            if (n.Band == WiFiBand.Unknown)
                n.Band = n.Channel is >= 1 and <= 14 ? WiFiBand.GHz24 :
                         n.Channel is >= 32 and <= 177 ? WiFiBand.GHz5 : WiFiBand.Unknown;
            // The inverse of WiFiNetworkModel.FreqToChannel.
            n.FrequencyMHz = n.Band switch
            {
                WiFiBand.GHz24 => n.Channel == 14 ? 2484 : 2407 + 5 * n.Channel,
                WiFiBand.GHz5  => 5000 + 5 * n.Channel,
                WiFiBand.GHz6  => 5950 + 5 * n.Channel,
                _              => 0
            };
            n.VendorName = OuiHelper.Lookup(n.Bssid);
        }

        /// <summary>
        /// Each "key : value" line, split at its first colon and trimmed; a BSSID's own colons stay
        /// in the value.
        /// </summary>
        private static IEnumerable<(string Key, string Value)> Fields(string output)
        {
            foreach (var line in output.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) yield return (line[..colon].Trim(), line[(colon + 1)..].Trim());
            }
        }

        /// <summary>netsh's output, or "" when it is missing or fails.</summary>
        private static async Task<string> RunNetshAsync(string arguments)
        {
            try
            {
                using var p = Process.Start(new ProcessStartInfo("netsh", arguments)
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
                if (p == null) return "";
                string output = await p.StandardOutput.ReadToEndAsync();
                await p.WaitForExitAsync();
                return p.ExitCode == 0 ? output : "";
            }
            catch { return ""; }
        }
    }
}
