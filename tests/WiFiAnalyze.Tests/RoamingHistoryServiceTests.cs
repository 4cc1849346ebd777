/*
 * Round-trips roaming events through the JSON file in the tests' temporary app-data folder,
 * checking that appends keep their order and every field, and that a corrupt file neither throws
 * nor blocks later writes.
 */
using WiFiAnalyze.Models;
using WiFiAnalyze.Services;

namespace WiFiAnalyze.Tests;

public class RoamingHistoryServiceTests
{
    private static string HistoryFile => Path.Combine(TestSetup.AppDataDir, "roaming_history.json");

    [Fact]
    public void AppendedEvents_LoadBackInOrder()
    {
        // Append loads the existing file first, so events left by an earlier test would shift the
        // indices checked below.
        if (File.Exists(HistoryFile)) File.Delete(HistoryFile);
        var first = new RoamingEvent { Timestamp = new DateTime(2026, 1, 2, 3, 4, 5), FromBssid = "aa:01", FromDbm = -72, ToBssid = "aa:02", ToDbm = -55, Ssid = "Home" };
        RoamingHistoryService.Append(first);
        RoamingHistoryService.Append(new RoamingEvent { Timestamp = first.Timestamp.AddMinutes(1), FromBssid = "aa:02", ToBssid = "aa:01", Ssid = "Home" });

        var loaded = RoamingHistoryService.Load();
        Assert.Equal(2, loaded.Count);
        var e = loaded[0];
        Assert.Equal((first.Timestamp, "aa:01", -72.0, "aa:02", -55.0, "Home"), (e.Timestamp, e.FromBssid, e.FromDbm, e.ToBssid, e.ToDbm, e.Ssid));
        Assert.Equal("aa:02", loaded[1].FromBssid);
    }

    [Fact]
    public void ACorruptFile_LoadsAsEmpty_AndIsReplacedOnTheNextAppend()
    {
        Directory.CreateDirectory(TestSetup.AppDataDir);
        File.WriteAllText(HistoryFile, "{ not json");
        Assert.Empty(RoamingHistoryService.Load());

        // Load gave an empty list for the corrupt text, so Append rewrites the whole file from
        // that list plus this one event.
        RoamingHistoryService.Append(new RoamingEvent { Ssid = "Home" });
        Assert.Equal("Home", Assert.Single(RoamingHistoryService.Load()).Ssid);
    }
}
