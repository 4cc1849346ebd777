using System;
using System.Collections.Generic;
using System.Linq;
using WiFiAnalyze.Models;

namespace WiFiAnalyze.Services
{
    /// <summary>
    /// Checks the visible networks against the rules the Help text states: open networks and
    /// possible evil twins are Critical, legacy security and unclassified access points are
    /// Warnings, hidden SSIDs are Info.
    /// </summary>
    public static class SecurityAuditService
    {
        public static List<SecurityFinding> Audit(List<WiFiNetworkModel> networks, List<AuthorisedNetwork> inventory)
        {
            var findings = new List<SecurityFinding>();
            // The SSIDs of the user's own APs; another AP broadcasting one of them is a possible
            // twin.
            var authorisedSsids = inventory
                .Where(e => e.Classification == "Authorised")
                .Select(e => e.Ssid)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            foreach (var n in networks)
            {
                if (IsOpen(n))
                    findings.Add(new(SecuritySeverity.Critical, "Open network", n));
                else if (IsLegacy(n))
                    findings.Add(new(SecuritySeverity.Warning, "Legacy security", n));

                // The BSSID prefix in the entry is what tells the real AP from one copying its
                // SSID.
                bool known = AuthorisedNetwork.FindFor(n, inventory) != null;
                if (!known && authorisedSsids.Contains(n.Ssid))
                    findings.Add(new(SecuritySeverity.Critical, "Possible evil twin", n));
                else if (!known && inventory.Count > 0)
                    findings.Add(new(SecuritySeverity.Warning, "Unclassified access point", n));

                if (n.IsHidden)
                    findings.Add(new(SecuritySeverity.Info, "Hidden SSID", n));
            }
            return findings;
        }

        // netsh reports an open network as Encryption "None"; WEP keeps Authentication "Open"
        // but has an encryption, so the authentication alone does not decide.
        private static bool IsOpen(WiFiNetworkModel n) =>
            n.Encryption.Equals("None", StringComparison.OrdinalIgnoreCase) ||
            (n.Encryption.Length == 0 && n.Authentication.Equals("Open", StringComparison.OrdinalIgnoreCase));

        // WPA1 shows as "WPA-Personal" / "WPA-Enterprise", unlike "WPA2-…" and "WPA3-…".
        private static bool IsLegacy(WiFiNetworkModel n) =>
            n.Authentication.StartsWith("WPA-", StringComparison.OrdinalIgnoreCase) ||
            n.Encryption.Contains("TKIP", StringComparison.OrdinalIgnoreCase) ||
            n.Encryption.Contains("WEP", StringComparison.OrdinalIgnoreCase);
    }
}
