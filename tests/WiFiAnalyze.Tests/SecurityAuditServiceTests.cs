/*
 * Feeds SecurityAuditService.Audit hand-built networks and inventories and compares each finding's
 * severity and title, in order. Net defaults to a WPA2-Personal/CCMP network on one fixed BSSID,
 * so each test changes only the field its rule looks at. An empty inventory turns off the
 * unclassified-access-point rule, which is why most tests pass NoInventory.
 */
using WiFiAnalyze.Models;
using WiFiAnalyze.Services;

namespace WiFiAnalyze.Tests;

/// <summary>Each rule of the audit that decides a severity.</summary>
public class SecurityAuditServiceTests
{
    private static WiFiNetworkModel Net(string ssid, string bssid = "aa:bb:cc:dd:ee:01",
        string auth = "WPA2-Personal", string enc = "CCMP") =>
        new() { Ssid = ssid, Bssid = bssid, Authentication = auth, Encryption = enc };

    private static readonly List<AuthorisedNetwork> NoInventory = new();

    private static (SecuritySeverity, string)[] Audit(List<AuthorisedNetwork> inventory, params WiFiNetworkModel[] nets) =>
        SecurityAuditService.Audit(nets.ToList(), inventory).Select(f => (f.Severity, f.Title)).ToArray();

    [Fact]
    public void SecureNetwork_WithNoInventory_HasNoFinding() =>
        Assert.Empty(Audit(NoInventory, Net("Home")));

    [Fact]
    public void OpenNetwork_IsCritical_ButWepIsNotOpen()
    {
        Assert.Equal(new[] { (SecuritySeverity.Critical, "Open network") }, Audit(NoInventory, Net("Cafe", auth: "Open", enc: "None")));
        // Encryption is "WEP" rather than "None" or empty, so IsOpen is false despite the Open
        // authentication, and only the legacy rule fires.
        Assert.Equal(new[] { (SecuritySeverity.Warning, "Legacy security") }, Audit(NoInventory, Net("Old", auth: "Open", enc: "WEP")));
    }

    /// <summary>
    /// One case trips the "WPA-" authentication prefix, the other the TKIP cipher under WPA2.
    /// </summary>
    [Theory]
    [InlineData("WPA-Personal", "CCMP")]
    [InlineData("WPA2-Personal", "TKIP")]
    public void LegacySecurity_IsAWarning(string auth, string enc) =>
        Assert.Equal(new[] { (SecuritySeverity.Warning, "Legacy security") }, Audit(NoInventory, Net("Old", auth: auth, enc: enc)));

    [Fact]
    public void HiddenSsid_IsInfo() =>
        Assert.Equal(new[] { (SecuritySeverity.Info, "Hidden SSID") }, Audit(NoInventory, Net("")));

    [Fact]
    public void AnApCopyingAnAuthorisedSsid_IsAPossibleEvilTwin()
    {
        // No Classification is set, so the twin finding below relies on the default counting as
        // Authorised.
        var inventory = new List<AuthorisedNetwork> { new() { Ssid = "Home", BssidPrefix = "AABBCCDD" } };
        var findings = SecurityAuditService.Audit(
            new() { Net("home", "aa-bb-cc-dd-ee-01"), Net("Home", "11:22:33:44:55:66") }, inventory);

        var twin = Assert.Single(findings);
        Assert.Equal((SecuritySeverity.Critical, "Possible evil twin", "11:22:33:44:55:66"), (twin.Severity, twin.Title, twin.Network.Bssid));
    }

    [Fact]
    public void OnceTheInventoryHoldsAnEntry_AnUnmatchedNetworkIsAWarning()
    {
        // A Neighbour entry matches its own AP but makes no twin of others with its SSID.
        var inventory = new List<AuthorisedNetwork>
        {
            new() { Ssid = "Next door", BssidPrefix = "11223344", Classification = "Neighbour" },
        };
        // Matching the Neighbour entry's prefix makes this AP known, so no rule fires.
        Assert.Empty(Audit(inventory, Net("Next door", "11:22:33:44:55:66")));
        // Same SSID on another BSSID is unknown, but Neighbour SSIDs are not in the twin set, so
        // it is only a warning.
        Assert.Equal(new[] { (SecuritySeverity.Warning, "Unclassified access point") }, Audit(inventory, Net("Next door")));
        Assert.Equal(new[] { (SecuritySeverity.Warning, "Unclassified access point") }, Audit(inventory, Net("Stranger")));
    }

    [Fact]
    public void AnEntryWithoutABssidPrefix_ApprovesNothing()
    {
        var inventory = new List<AuthorisedNetwork> { new() { Ssid = "Home" } };
        // With no prefix the entry matches no AP, yet it still puts Home in the twin set, so
        // Home's own AP counts as a twin.
        Assert.Equal(new[] { (SecuritySeverity.Critical, "Possible evil twin") }, Audit(inventory, Net("Home")));
    }
}
