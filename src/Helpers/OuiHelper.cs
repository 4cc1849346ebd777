/*
 * Maps the first three octets of a hardware address to a vendor name, using a comma-separated
 * table read once from an embedded resource whose name ends in "oui.txt". The table is built by
 * the static initializer; if no such resource exists the map stays empty and every lookup returns
 * an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace WiFiAnalyze.Helpers
{
    public static class OuiHelper
    {
        /// <summary>
        /// Built once when the type is first used; keys compare case-insensitively.
        /// </summary>
        private static readonly Dictionary<string, string> Map = Load();

        private static Dictionary<string, string> Load()
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var asm = Assembly.GetExecutingAssembly();
            using var stream = OpenOuiStream(asm);
            if (stream == null) return dict;

            using var reader = new StreamReader(stream);
            while (reader.ReadLine() is { } line)
            {
                line = line.Trim();
                // Blank lines and lines starting with '#' are skipped, as are lines with no comma
                // or a comma in first position.
                if (line.Length == 0 || line[0] == '#') continue;

                var sep = line.IndexOf(',');
                if (sep <= 0) continue;

                var prefix = line[..sep].Trim().ToUpperInvariant();
                var name = line[(sep + 1)..].Trim();
                // Keys shorter than 8 characters, such as "AABBCC" without colons, are dropped,
                // because Lookup always builds colon-separated keys like "AA:BB:CC"; a later
                // duplicate prefix overwrites the earlier name.
                if (prefix.Length >= 8 && name.Length > 0) dict[prefix] = name;
            }
            return dict;
        }
        
        public static string Lookup(string bssid)
        {
            if (string.IsNullOrWhiteSpace(bssid)) return "";

            // Dashes become colons so "aa-bb-cc-dd-ee-ff" and "aa:bb:cc:dd:ee:ff" both produce the
            // key "AA:BB:CC"; fewer than three groups returns an empty string.
            var normalized = bssid.Trim().Replace('-', ':');
            var parts = normalized.Split(':', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3) return "";

            var prefix = $"{parts[0]}:{parts[1]}:{parts[2]}".ToUpperInvariant();
            return Map.TryGetValue(prefix, out var name) ? name : "";
        }
        
        private static Stream? OpenOuiStream(Assembly asm)
        {
            foreach (var resourceName in asm.GetManifestResourceNames())
            {
                // The first resource name with this suffix wins.
                if (resourceName.EndsWith("oui.txt", StringComparison.OrdinalIgnoreCase))
                    return asm.GetManifestResourceStream(resourceName);
            }

            return null;
        }
    }
}
