using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using WiFiAnalyze.Models;

namespace WiFiAnalyze.Services
{
    /// <summary>
    /// The roaming history, kept as JSON beside settings.json and read and written the way
    /// AppSettings is.
    /// </summary>
    public static class RoamingHistoryService
    {
        private static readonly string _path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "WiFiAnalyze", "roaming_history.json");

        /// <summary>
        /// Never throws: a missing, unreadable or malformed file gives an empty history.
        /// </summary>
        public static List<RoamingEvent> Load()
        {
            try
            {
                if (File.Exists(_path))
                    return JsonSerializer.Deserialize<List<RoamingEvent>>(File.ReadAllText(_path)) ?? new();
            }
            catch { }
            return new();
        }

        /// <summary>
        /// A failed write is swallowed; the event is then lost and the file stays as it was.
        /// </summary>
        public static void Append(RoamingEvent e)
        {
            var history = Load();
            history.Add(e);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
                File.WriteAllText(_path, JsonSerializer.Serialize(history,
                    new JsonSerializerOptions { WriteIndented = true }));
            }
            catch { }
        }
    }
}
