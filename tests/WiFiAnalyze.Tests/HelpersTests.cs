/*
 * Pins how the quality score weighs ping, DNS time and loss, and how the vendor lookup reads the
 * first three groups of a BSSID.
 */
using WiFiAnalyze.Helpers;

namespace WiFiAnalyze.Tests;

public class HelpersTests
{
    [Fact]
    public void QualityScore_WeighsPingDnsAndLoss()
    {
        Assert.Equal(75, ConnectionQualityHelper.ComputeQualityScore(50, 20, 1));
        // No ping scores 0 and no DNS time a neutral 50: 0 + 10 + 40.
        Assert.Equal(50, ConnectionQualityHelper.ComputeQualityScore(0, 0, 0));
        // Very slow ping and DNS with 50 % loss bring the score all the way down to 0.
        Assert.Equal(0, ConnectionQualityHelper.ComputeQualityScore(500, 500, 50));
    }

    [Fact]
    public void OuiLookup_TakesDashesAnyCase_AndNeedsThreeGroups()
    {
        Assert.Equal("Netgear", OuiHelper.Lookup("00-09-5b-01-02-03"));
        Assert.Equal("Cisco", OuiHelper.Lookup("00:00:0C:12:34:56"));
        // Two groups are too few to match, so the lookup gives "" rather than a partial vendor.
        Assert.Equal("", OuiHelper.Lookup("00:09"));
        Assert.Equal("", OuiHelper.Lookup("ff:ff:ff:00:00:00"));
    }
}
