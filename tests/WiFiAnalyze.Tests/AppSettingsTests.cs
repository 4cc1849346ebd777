/*
 * Checks that ResetDefaults puts the colour scheme, theme, mode, refresh interval and
 * authorised-network list back to their defaults, while the welcome and remember-filters flags
 * keep the values set here.
 */
using WiFiAnalyze.Models;

namespace WiFiAnalyze.Tests;

public class AppSettingsTests
{
    [Fact]
    public void ResetDefaults_ResetsThePagesValues_AndKeepsTheOthers()
    {
        var s = new AppSettings
        {
            ColorScheme = "Triad", Theme = "Light", AppMode = true, IntervalDelaySec = 30,
            RememberFilters = true, HasSeenWelcome = true,
            AuthorisedNetworks = { new AuthorisedNetwork { Ssid = "Home", BssidPrefix = "AABBCCDD" } },
        };
        s.ResetDefaults();

        Assert.Equal(("Complement", "Dark", false, 5), (s.ColorScheme, s.Theme, s.AppMode, s.IntervalDelaySec));
        Assert.Empty(s.AuthorisedNetworks);
        // Both flags were set true above, so they still being true shows that the reset leaves
        // them alone.
        Assert.True(s.RememberFilters && s.HasSeenWelcome);
    }
}
