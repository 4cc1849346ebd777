/*
 * Holds user filters, preferences, SLA targets and a list of authorised networks, persisted as
 * indented JSON in a settings file under the local application data folder. Current is loaded once
 * when the type is first used; Save writes the whole object back, and ResetDefaults restores most
 * fields in place on the same instance. AuthorisedNetwork entries are matched against scanned
 * networks by SSID and a hexadecimal prefix of the BSSID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace WiFiAnalyze.Models
{
    /// <summary>
    /// Property initializers double as defaults when the JSON lacks a property, because
    /// deserialization starts from a new instance and sets only the properties present.
    /// </summary>
    public class AppSettings
    {
        // ── Filters ───────────────────────────────────────────────────────
        public string SsidFilter        { get; set; } = "";
        public int    MinSignalBars      { get; set; } = 0;
        public bool   Show24GHz         { get; set; } = true;
        public bool   Show5GHz          { get; set; } = true;
        public bool   Show6GHz          { get; set; } = true;
        public bool   ShowSecure        { get; set; } = true;
        public bool   ShowOpen          { get; set; } = true;
        public bool   ShowHidden        { get; set; } = true;
        public bool   ShowOutOfRange    { get; set; } = true;
        public bool   ShowOverlappingOnly { get; set; } = false;
        public bool   RememberFilters   { get; set; } = false;

        // ── Preferences ───────────────────────────────────────────────────
        public string Theme             { get; set; } = "Dark";
        public string ColorScheme       { get; set; } = "Complement";
        public int    IntervalDelaySec  { get; set; } = 5;
        public int    UpperBorderDbm    { get; set; } = -10;
        public int    LowerBorderDbm    { get; set; } = -100;
        public bool   GraphAsTrapezoid  { get; set; } = false;
        public int    MinimalOpacityPct { get; set; } = 20;
        public int    MaxGraphTimeSec   { get; set; } = 120;
        public bool   AlwaysShowEncryption  { get; set; } = false;
        public bool   AutoSortNetworkList   { get; set; } = false;
        public int    BeeperVolume      { get; set; } = 100;
        public bool   AppMode           { get; set; } = false;
        // The name shown in the Settings adapter list; "Auto-detect" is its first entry.
        public string WiFiAdapter       { get; set; } = "Auto-detect";

        // ── UI State ─────────────────────────────────────────────────────
        public bool   HasSeenWelcome    { get; set; } = false;

        // ── SLA ──────────────────────────────────────────────────────────
        public double SlaDownloadMbps { get; set; } = 0;
        public double SlaUploadMbps   { get; set; } = 0;

        // ── Authorised Networks ───────────────────────────────────────────
        public List<AuthorisedNetwork> AuthorisedNetworks { get; set; } = new();

        // ── Persistence ───────────────────────────────────────────────────
        private static readonly string _path = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
            "WiFiAnalyze", "settings.json");

        /// <summary>
        /// Loaded once per process; later changes to the file are not re-read.
        /// </summary>
        public static AppSettings Current { get; } = Load();

        public static AppSettings Load()
        {
            // Any read or parse error falls through to the defaults below without reporting.
            try
            {
                if (File.Exists(_path))
                {
                    var s = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_path));
                    if (s != null)
                    {
                        // A JSON value of null for the list overrides the initializer, so an empty
                        // list is restored here to keep callers able to enumerate it.
                        s.AuthorisedNetworks ??= new List<AuthorisedNetwork>();
                        return s;
                    }
                }
            }
            catch { }
            // Reached for a missing file, a null result or any exception; the defaults are not
            // written to disk here.
            return new AppSettings();
        }

        public void Save()
        {
            try
            {
                // The folder must exist before writing; any error in either step is swallowed, so
                // a failed save gives the caller no signal.
                Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
                File.WriteAllText(_path, JsonSerializer.Serialize(this,
                    new JsonSerializerOptions { WriteIndented = true }));
            }
            catch { }
        }

        public void ResetDefaults()
        {
            // Values are copied from a fresh instance so the defaults live only in the property
            // initializers.
            var d = new AppSettings();
            SsidFilter          = d.SsidFilter;
            MinSignalBars       = d.MinSignalBars;
            Show24GHz           = d.Show24GHz;
            Show5GHz            = d.Show5GHz;
            Show6GHz            = d.Show6GHz;
            ShowSecure          = d.ShowSecure;
            ShowOpen            = d.ShowOpen;
            ShowHidden          = d.ShowHidden;
            ShowOutOfRange      = d.ShowOutOfRange;
            ShowOverlappingOnly = d.ShowOverlappingOnly;
            // RememberFilters and HasSeenWelcome are not on the Settings page and keep their
            // current values.
            Theme               = d.Theme;
            ColorScheme         = d.ColorScheme;
            IntervalDelaySec    = d.IntervalDelaySec;
            UpperBorderDbm      = d.UpperBorderDbm;
            LowerBorderDbm      = d.LowerBorderDbm;
            GraphAsTrapezoid    = d.GraphAsTrapezoid;
            MinimalOpacityPct   = d.MinimalOpacityPct;
            MaxGraphTimeSec     = d.MaxGraphTimeSec;
            AlwaysShowEncryption= d.AlwaysShowEncryption;
            AutoSortNetworkList = d.AutoSortNetworkList;
            BeeperVolume        = d.BeeperVolume;
            AppMode             = d.AppMode;
            WiFiAdapter         = d.WiFiAdapter;
            SlaDownloadMbps     = d.SlaDownloadMbps;
            SlaUploadMbps       = d.SlaUploadMbps;
            // A new list replaces the old one, so any reference held to the previous list keeps
            // its entries.
            AuthorisedNetworks  = new();
        }
    }

    /// <summary>
    /// One user-recorded network, identified by SSID plus a BSSID prefix, with a classification
    /// label and free-text notes.
    /// </summary>
    public class AuthorisedNetwork
    {
        public string Ssid           { get; set; } = "";
        public string BssidPrefix    { get; set; } = "";
        public string Classification { get; set; } = "Authorised";
        public string Notes          { get; set; } = "";

        /// <summary>
        /// Keeps only hex digits, uppercases them and takes at most the first eight, so
        /// "aa:bb:cc:dd:ee:ff" gives "AABBCCDD" and a short input such as "a-b" gives "AB".
        /// </summary>
        public static string GetBssidPrefix8(string? bssid)
        {
            if (string.IsNullOrWhiteSpace(bssid)) return "";
            var hex = new string(bssid.Where(char.IsAsciiHexDigit).ToArray());
            if (hex.Length == 0) return "";
            hex = hex.ToUpperInvariant();
            return hex.Length <= 8 ? hex : hex[..8];
        }

        /// <summary>
        /// Requires an equal SSID, ignoring case, and a network prefix that starts with the stored
        /// prefix; "AABBCC" matches "aa:bb:cc:dd:ee:ff".
        /// </summary>
        public static bool Matches(WiFiNetworkModel n, AuthorisedNetwork e)
        {
            // An entry without a stored prefix never matches, even when the SSID is equal.
            if (string.IsNullOrEmpty(e.BssidPrefix)) return false;
            var p = GetBssidPrefix8(n.Bssid);
            // A network whose hex digits are fewer than the stored prefix cannot match.
            if (p.Length < e.BssidPrefix.Length) return false;
            return n.Ssid.Equals(e.Ssid, StringComparison.OrdinalIgnoreCase) &&
                   p.StartsWith(e.BssidPrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the first matching entry in list order, or null when none match.
        /// </summary>
        public static AuthorisedNetwork? FindFor(WiFiNetworkModel n, IReadOnlyList<AuthorisedNetwork> list)
        {
            foreach (var e in list)
            {
                if (Matches(n, e)) return e;
            }
            return null;
        }
    }
}
