/*
 * Holds private and public address details plus an internet flag, with placeholder text shown
 * until real values are set.
 */
namespace WiFiAnalyze.Models
{
    public class NetworkInfo
    {
        public string PrivateIPv4  { get; set; } = "--";
        public string PrivateSubnet{ get; set; } = "--";
        public string PublicIPv4   { get; set; } = "Fetching...";
        public bool   HasInternet  { get; set; }
    }
}
