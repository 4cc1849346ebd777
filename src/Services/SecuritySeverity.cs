/*
 * Three severity levels declared from least to most severe, so their numeric order follows
 * severity.
 */
namespace WiFiAnalyze.Services
{
    public enum SecuritySeverity { Info, Warning, Critical }
}
