using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WiFiAnalyze.Helpers;

namespace WiFiAnalyze.Services
{
    /// <summary>
    /// The notification-area icon: a dot in the connection's status colour, a tooltip with the
    /// status and SSID, and balloon tips for alerts.
    /// </summary>
    public sealed class TrayService : IDisposable
    {
        public enum TrayStatus { Disconnected, Good, Warning, Poor }

        private readonly NotifyIcon _icon = new() { Visible = true };
        /// <summary>
        /// One icon per status, made on first use and kept: Icon.FromHandle does not free the
        /// handle GetHicon makes, so making one on every 5 s update would leak them.
        /// </summary>
        private readonly Dictionary<TrayStatus, Icon> _dots = new();

        public TrayService() => Update(TrayStatus.Disconnected, "");

        public void Update(TrayStatus status, string ssid)
        {
            if (!_dots.TryGetValue(status, out var dot)) _dots[status] = dot = MakeDot(status);
            _icon.Icon = dot;
            _icon.Text = status == TrayStatus.Disconnected ? "WiFi Analyze — Not connected" : $"WiFi Analyze — {status} · {ssid}";
        }

        public void ShowAlert(string title, string message) =>
            _icon.ShowBalloonTip(5000, title, message, ToolTipIcon.Warning);

        private static Icon MakeDot(TrayStatus status)
        {
            // The theme's good, fair and poor colours; grey while disconnected.
            var c = status switch
            {
                TrayStatus.Good    => ThemeHelper.Good.Color,
                TrayStatus.Warning => ThemeHelper.Fair.Color,
                TrayStatus.Poor    => ThemeHelper.Poor.Color,
                _                  => System.Windows.Media.Colors.Gray
            };
            using var bmp = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(bmp))
            using (var brush = new SolidBrush(System.Drawing.Color.FromArgb(c.R, c.G, c.B)))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.FillEllipse(brush, 2, 2, 12, 12);
            }
            return Icon.FromHandle(bmp.GetHicon());
        }

        public void Dispose()
        {
            _icon.Visible = false;
            _icon.Dispose();
        }
    }
}
