using WiFiAnalyze.Models;

namespace WiFiAnalyze.Services
{
    /// <summary>One problem the security audit found on one network.</summary>
    public record SecurityFinding(SecuritySeverity Severity, string Title, WiFiNetworkModel Network);
}
