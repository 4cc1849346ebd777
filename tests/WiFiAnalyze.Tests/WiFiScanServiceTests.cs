/*
 * Runs WiFiScanService against the netsh found first on PATH, with NETSH_NETWORKS and
 * NETSH_INTERFACES naming sample outputs under Data/. Each test sets both variables before
 * creating a service, then checks the parsed fields, the derived dBm, band and frequency, the
 * vendor lookup and which network is marked connected.
 */
using WiFiAnalyze.Models;
using WiFiAnalyze.Services;

namespace WiFiAnalyze.Tests;

/// <summary>ScanAsync and GetConnectedAsync, run against stubs/netsh and sample outputs in Data/.</summary>
public class WiFiScanServiceTests
{
    /// <summary>
    /// These are process environment variables that the started netsh inherits; they stay set for
    /// every later test in the run.
    /// </summary>
    private static void Netsh(string networks, string interfaces)
    {
        Environment.SetEnvironmentVariable("NETSH_NETWORKS", Path.Combine(TestSetup.DataDir, networks));
        Environment.SetEnvironmentVariable("NETSH_INTERFACES", Path.Combine(TestSetup.DataDir, interfaces));
    }

    [Fact]
    public async Task Scan_GivesOneModelPerBssid_WithTheConnectedOneMarked()
    {
        Netsh("networks.txt", "interfaces.txt");
        var nets = await new WiFiScanService().ScanAsync();

        // Five BSSIDs in all, three under HomeNet, returned in the order netsh printed them.
        Assert.Equal(5, nets.Count);
        Assert.Equal(3, nets.Count(n => n.Ssid == "HomeNet"));
        var home = nets[0];
        Assert.Equal("00:15:6d:aa:bb:01", home.Bssid);
        Assert.Equal(80, home.SignalPercent);
        // Complete gives 80 / 2.0 - 100 = -60 dBm.
        Assert.Equal(-60, home.SignalDbm);
        Assert.Equal("802.11ax", home.Protocol);
        Assert.Equal("WPA2-Personal", home.Authentication);
        Assert.Equal("CCMP", home.Encryption);
        Assert.Equal("Ubiquiti", home.VendorName);
        Assert.Equal("", nets[4].VendorName);
        // Only the network whose BSSID equals the connected interface's AP BSSID, compared
        // ignoring case, is marked.
        Assert.Equal(new[] { "00:15:6d:aa:bb:01" }, nets.Where(n => n.IsConnected).Select(n => n.Bssid));

        var hidden = nets[3];
        Assert.True(hidden.IsHidden);
        Assert.Equal("WPA2-Personal", hidden.Authentication);
        // Each SSID's security applies to its own BSSIDs only.
        Assert.Equal(("Open", "None"), (nets[4].Authentication, nets[4].Encryption));
    }

    [Fact]
    public async Task Scan_TakesBandFromTheBandLine_ElseFromTheChannel()
    {
        Netsh("networks.txt", "interfaces.txt");
        var nets = await new WiFiScanService().ScanAsync();

        // Frequencies follow Complete's formulas: 5000 + 5 × 36 = 5180, 2407 + 5 × 6 = 2437, 5950
        // + 5 × 5 = 5975, 5000 + 5 × 149 = 5745, and channel 14's own 2484.
        Assert.Equal(
            new (WiFiBand, int, double)[]
            {
                (WiFiBand.GHz5, 36, 5180), (WiFiBand.GHz24, 6, 2437), (WiFiBand.GHz6, 5, 5975),
                (WiFiBand.GHz5, 149, 5745), (WiFiBand.GHz24, 14, 2484),
            },
            nets.Select(n => (n.Band, n.Channel, n.FrequencyMHz)));
    }

    [Fact]
    public async Task Connected_ReadsTheConnectedInterface_InNewerAndOlderOutput()
    {
        Netsh("networks.txt", "interfaces.txt");
        var (net, _) = await new WiFiScanService().GetConnectedAsync();
        Assert.NotNull(net);
        Assert.True(net.IsConnected);
        // The 96 % signal differs from the scan's 80 %, showing these values come from the
        // interfaces output, not the network list.
        Assert.Equal(("HomeNet", "00:15:6d:aa:bb:01", 96, WiFiBand.GHz5, 36), (net.Ssid, net.Bssid, net.SignalPercent, net.Band, net.Channel));
        Assert.Equal(("802.11ax", "WPA2-Personal", "CCMP", "Ubiquiti"), (net.Protocol, net.Authentication, net.Encryption, net.VendorName));

        // Older Windows: "BSSID" for the AP, no Band line, and here a disconnected adapter first.
        Netsh("networks.txt", "interfaces-older.txt");
        (net, _) = await new WiFiScanService().GetConnectedAsync();
        Assert.NotNull(net);
        // ParseConnected skips the disconnected block because its State line clears the flag
        // before the next Name starts a new model; with no Band line, the channel gives 2.4 GHz
        // and 2462 MHz.
        Assert.Equal(("Office", "00:09:5b:10:20:30", WiFiBand.GHz24, 2462.0, "Netgear"), (net.Ssid, net.Bssid, net.Band, net.FrequencyMHz, net.VendorName));
    }

    [Fact]
    public async Task Connected_IsNull_WhenTheAdapterIsNotConnected()
    {
        Netsh("networks.txt", "interfaces-disconnected.txt");
        var svc = new WiFiScanService();
        var (net, _) = await svc.GetConnectedAsync();
        Assert.Null(net);
        // The scan reads the same interfaces output, so with no connection no network is marked.
        Assert.DoesNotContain(await svc.ScanAsync(), n => n.IsConnected);
    }

    [Fact]
    public async Task MissingOrFailingNetsh_GivesAnEmptyListAndNoConnection()
    {
        // The stand-in exits non-zero when its file is missing, as netsh does on an error.
        Netsh("missing.txt", "missing.txt");
        // A non-zero exit makes RunNetshAsync return "", so neither parser sees a single field.
        Assert.Empty(await new WiFiScanService().ScanAsync());
        Assert.Null((await new WiFiScanService().GetConnectedAsync()).Item1);

        var path = Environment.GetEnvironmentVariable("PATH");
        // PATH now holds only an empty folder, so starting netsh throws and RunNetshAsync catches
        // it.
        Environment.SetEnvironmentVariable("PATH", Directory.CreateTempSubdirectory().FullName);
        // PATH is restored in finally so tests that run afterwards still find the netsh under
        // stubs/.
        try
        {
            var svc = new WiFiScanService();
            Assert.Empty(await svc.ScanAsync());
            Assert.Null((await svc.GetConnectedAsync()).Item1);
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
    }
}
