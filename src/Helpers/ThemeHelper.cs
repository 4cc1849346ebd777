/*
 * Supplies brushes for the current theme by looking up a named brush in the application resources,
 * falling back to fixed light or dark colours chosen from the theme name in SettingsPage.Current.
 * Every property is evaluated on each access, so callers get the value for whichever theme is
 * active at that moment. Fallback, overlay and status brushes are new instances on every call.
 */
using System.Windows.Media;
using WiFiAnalyze.Views;

namespace WiFiAnalyze.Helpers
{
    /// <summary>Returns theme-aware brushes that update when the user switches theme.</summary>
    public static class ThemeHelper
    {
        /// <summary>
        /// Exact, case-sensitive comparison: any theme name other than "Light" is treated as dark.
        /// </summary>
        public static bool IsLight => SettingsPage.Current.Theme == "Light";

        /// <summary>
        /// The fallback is used only when the key is missing, holds something other than a
        /// SolidColorBrush, or the lookup throws.
        /// </summary>
        public static SolidColorBrush TextPrimary   => Get("TextPrimary")   ?? new SolidColorBrush(IsLight ? Color.FromRgb(15,15,35)   : Color.FromRgb(238,238,245));
        public static SolidColorBrush TextSecondary => Get("TextSecondary") ?? new SolidColorBrush(IsLight ? Color.FromRgb(55,60,100)  : Color.FromRgb(153,153,187));
        public static SolidColorBrush TextTertiary  => Get("TextTertiary")  ?? new SolidColorBrush(IsLight ? Color.FromRgb(90,95,130)  : Color.FromRgb(102,102,136));
        public static SolidColorBrush Accent        => Get("AccentLightBrush") ?? new SolidColorBrush(IsLight ? Color.FromRgb(21,101,192) : Color.FromRgb(66,165,245));
        public static SolidColorBrush Surface       => Get("SurfaceBrush")  ?? new SolidColorBrush(IsLight ? System.Windows.Media.Colors.White : Color.FromRgb(42,42,62));
        public static SolidColorBrush Surface2      => Get("Surface2Brush") ?? new SolidColorBrush(IsLight ? Color.FromRgb(228,230,240) : Color.FromRgb(49,49,72));
        public static SolidColorBrush Border        => Get("BorderBrush")   ?? new SolidColorBrush(IsLight ? Color.FromRgb(180,185,210)  : Color.FromRgb(58,58,85));

        // Translucent overlay tinted per theme
        public static Color OverlayColor(byte alpha) =>
            IsLight ? Color.FromArgb(alpha, 80,90,140) : Color.FromArgb(alpha, 180,180,220);

        /// <summary>
        /// Alpha 0 gives a fully transparent overlay and 255 an opaque one.
        /// </summary>
        public static SolidColorBrush OverlayBrush(byte alpha) => new(OverlayColor(alpha));

        // Speed / security semantics
        public static SolidColorBrush Good => new(IsLight ? Color.FromRgb(27,120,55)  : Color.FromRgb(67,160,71));
        /// <summary>
        /// Like Good, these never consult application resources and depend only on IsLight.
        /// </summary>
        public static SolidColorBrush Fair => new(IsLight ? Color.FromRgb(155,100,0) : Color.FromRgb(251,192,45));
        public static SolidColorBrush Poor => new(IsLight ? Color.FromRgb(185,28,28) : Color.FromRgb(229,57,53));

        /// <summary>
        /// Any exception during lookup, for example when no Application is running, yields null so
        /// the caller's fallback colour applies.
        /// </summary>
        private static SolidColorBrush? Get(string key)
        {
            try { return System.Windows.Application.Current.Resources[key] as SolidColorBrush; }
            catch { return null; }
        }
    }
}
