/*
 * Maps signal strength to one of five colours in 10 dB bands, and a percentage to one of five text
 * labels. DbmToPercent scales linearly, so -75 dBm gives 2 × 25 = 50%.
 */
using System.Windows.Media;

namespace WiFiAnalyze.Helpers
{
    /// <summary>Signal quality colors and labels.</summary>
    public static class SignalHelper
    {
        /// <summary>
        /// Thresholds are strict, so exactly -50 dBm falls into the second band; a new brush is
        /// created on each call.
        /// </summary>
        public static SolidColorBrush GetBrush(double dbm) =>
            dbm switch
            {
                > -50 => new SolidColorBrush(Color.FromRgb(67, 160, 71)),
                > -60 => new SolidColorBrush(Color.FromRgb(139, 195, 74)),
                > -70 => new SolidColorBrush(Color.FromRgb(251, 192, 45)),
                > -80 => new SolidColorBrush(Color.FromRgb(255, 152, 0)),
                _     => new SolidColorBrush(Color.FromRgb(229, 57, 53))
            };

        /// <summary>
        /// Uses the same bands and colours as GetBrush, so the two must be changed together.
        /// </summary>
        public static Color GetColor(double dbm) =>
            dbm switch
            {
                > -50 => Color.FromRgb(67, 160, 71),
                > -60 => Color.FromRgb(139, 195, 74),
                > -70 => Color.FromRgb(251, 192, 45),
                > -80 => Color.FromRgb(255, 152, 0),
                _     => Color.FromRgb(229, 57, 53)
            };

        /// <summary>
        /// For example 79 gives "GOOD"; anything below 20, including negative values, gives "WEAK".
        /// </summary>
        public static string GetQualityLabel(int pct) =>
            pct switch { >= 80 => "EXCELLENT", >= 60 => "GOOD", >= 40 => "FAIR", >= 20 => "POOR", _ => "WEAK" };

        // dBm -> %: 2 x (dBm + 100), clamped 0-100
        public static int DbmToPercent(double dbm) =>
            dbm >= -50 ? 100 :
            dbm <= -100 ? 0 :
            (int)(2 * (dbm + 100));
    }
}
