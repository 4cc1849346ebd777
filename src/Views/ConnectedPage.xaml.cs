/*
 * Shows the current WiFi connection by polling a scan service for the connected network and for
 * all visible networks, then pushing both through ApplyData. ApplyData updates the text fields,
 * the ring gauge, the dBm bar, the tray status and the band counts. StartAsync runs one refresh,
 * then starts a five-second timer whose results are marshalled back through the Dispatcher. Fields
 * carry state between polls: the previous BSSID and signal drive roaming-event logging and the
 * sticky-client banner, and a rolling queue of samples feeds the trend chart. With the app-mode
 * setting on, extra panels show security-audit counts, recent roams, a signal trend and a
 * connection score from pings and a DNS lookup, throttled to one sample per eight seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using WiFiAnalyze.Helpers;
using WiFiAnalyze.Models;
using WiFiAnalyze.Services;

namespace WiFiAnalyze.Views;

public partial class ConnectedPage : UserControl
{
    private readonly WiFiScanService _svc = new();
    /// <summary>
    /// Created by StartAsync; its callback runs on a thread-pool thread, not the UI thread.
    /// </summary>
    private System.Threading.Timer? _timer;
    /// <summary>
    /// Latest scan of all visible networks, replaced whole on each poll and read by the expert
    /// panel, the sticky-client check and the band count.
    /// </summary>
    private List<WiFiNetworkModel> _allNetworks = new();
    /// <summary>
    /// Holds the selected radio button's text; "All" turns filtering off in UpdateBandCount.
    /// </summary>
    private string _bandFilter = "All";
    /// <summary>
    /// BSSID from the previous poll; empty means there was no earlier connection, so the next one
    /// is not logged as a roam.
    /// </summary>
    private string _lastBssid = "";
    /// <summary>
    /// When the current BSSID was first seen; the sticky-client banner requires more than 60
    /// seconds here.
    /// </summary>
    private DateTime _currentBssidSince = DateTime.Now;
    /// <summary>
    /// UTC time of the last quality sample; MinValue lets the first sample run at once.
    /// </summary>
    private DateTime _lastConnQualityUtc = DateTime.MinValue;
    /// <summary>
    /// Rolling (time, dBm) samples for the trend chart, capped at 60 and cleared on disconnect.
    /// </summary>
    private readonly Queue<(DateTime time, double dbm)> _signalHistory = new();
    /// <summary>
    /// -100 dBm and 0 percent are the disconnected defaults, which give an empty bar and an empty
    /// ring.
    /// </summary>
    private double _lastDbm = -100;
    private int _lastPct = 0;
    /// <summary>
    /// Makes StartAsync a no-op after the first call, so only one timer is ever created.
    /// </summary>
    private bool _started;
    /// <summary>
    /// Set together with _cachedConnScore on the UI thread; the score is displayed only when both
    /// say a measurement succeeded.
    /// </summary>
    private bool _connScoreReady;
    private int? _cachedConnScore;
    /// <summary>
    /// App-mode flag seen by the previous ApplyExpertModeUi call, used to detect the switch from
    /// off to on.
    /// </summary>
    private bool _lastExpertFlag;
    /// <summary>
    /// Set on entering app mode so the next sample bypasses the eight-second cooldown and uses a
    /// single ping.
    /// </summary>
    private bool _skipNextScoreCooldown;

    public ConnectedPage()
    {
        InitializeComponent();
        // Added once here; on Loaded, each return to the visual tree would add another.
        SizeChanged += (_,_) => UpdateBar();
    }

    private void SignalTrendCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The trend section is collapsed outside app mode, so redrawing would be wasted.
        if (AppSettings.Current.AppMode) DrawSignalTrend();
    }

    public async Task StartAsync()
    {
        // Repeated calls return here without a second refresh or timer.
        if (_started) return;
        _started = true;
        // Awaited first so the page is filled before the timer, whose first tick comes five
        // seconds later.
        await RefreshAsync();
        _timer = new System.Threading.Timer(async _ =>
        {
            // Both service calls run off the UI thread; only the field assignment and UI updates
            // go through Dispatcher.Invoke, because WPF controls can be touched only on their own
            // thread.
            var (net, info) = await _svc.GetConnectedAsync();
            var all = await _svc.ScanAsync();
            Dispatcher.Invoke(() =>
            {
                _allNetworks = all;
                ApplyData(net, info);
            });
        }, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
    }

    public async Task RefreshAsync()
    {
        // The progress indicator stays visible across both awaits and is hidden once ApplyData has
        // run.
        ScanProgress.Visibility = Visibility.Visible;
        var (net, info) = await _svc.GetConnectedAsync();
        _allNetworks = await _svc.ScanAsync();
        ApplyData(net, info);
        ScanProgress.Visibility = Visibility.Collapsed;
    }

    private void ApplyData(WiFiNetworkModel? n, NetworkInfo info)
    {
        bool expert = AppSettings.Current.AppMode;
        // Hidden on every poll, so UpdateStickyClientWarning only needs to show it when its
        // conditions still hold.
        StickyClientBanner.Visibility = Visibility.Collapsed;

        NotConnectedBanner.Visibility = n == null ? Visibility.Visible : Visibility.Collapsed;

        if (n != null)
        {
            // A roam is logged only when the previous and current BSSIDs are both known and differ
            // ignoring case; for example, moving from one BSSID at -72 dBm to another at -58 dBm
            // logs FromDbm -72 and ToDbm -58, with _lastDbm still holding the old value.
            if (!string.IsNullOrEmpty(_lastBssid) &&
                !string.IsNullOrEmpty(n.Bssid) &&
                !n.Bssid.Equals(_lastBssid, StringComparison.OrdinalIgnoreCase))
            {
                RoamingHistoryService.Append(new RoamingEvent
                {
                    Timestamp = DateTime.Now,
                    FromBssid = _lastBssid,
                    FromDbm = _lastDbm,
                    ToBssid = n.Bssid,
                    ToDbm = n.SignalDbm,
                    Ssid = n.Ssid
                });
                _currentBssidSince = DateTime.Now;
            }
            else if (string.IsNullOrEmpty(_lastBssid))
            {
                // First connection after none: start timing this BSSID without logging a roam.
                _currentBssidSince = DateTime.Now;
            }

            // Must come after the roam check above, which reads the previous values.
            _lastBssid = n.Bssid;
            _lastDbm = n.SignalDbm;
            _lastPct = n.SignalPercent;

            SsidVal.Text = n.DisplaySsid;
            ChVal.Text = n.Channel > 0 ? n.Channel.ToString() : "--";
            // For example, 5180 MHz shows as "5.180 GHz"; zero shows "--".
            FreqVal.Text = n.FrequencyMHz > 0 ? $"{n.FrequencyMHz / 1000.0:F3} GHz" : "--";
            BandVal.Text = n.BandLabel;
            ProtoVal.Text = n.Protocol;
            BssidVal.Text = n.Bssid;
            VendorVal.Text = string.IsNullOrEmpty(n.VendorName) ? "--" : n.VendorName;
            AuthVal.Text = n.Authentication;
            EncVal.Text = n.Encryption;
            BandBadge.Text = n.BandLabel;
            StatusText.Text = $"Connected · {SignalHelper.GetQualityLabel(n.SignalPercent)}";
            // Runs after _allNetworks has been replaced, so it compares against the scan from this
            // same poll.
            if (expert) UpdateStickyClientWarning(n);
        }
        else
        {
            // Resets to the disconnected defaults; clearing _lastBssid means the next connection
            // starts a fresh timer instead of logging a roam.
            _lastDbm = -100; _lastPct = 0;
            SsidVal.Text = "Not Connected"; VendorVal.Text = "--";
            StatusText.Text = "No WiFi connection"; BandBadge.Text = "--";
            _lastBssid = "";
        }

        // IP and internet details are shown whether or not WiFi is connected.
        Ipv4Val.Text = info.PrivateIPv4;
        SubnetVal.Text = info.PrivateSubnet;
        PublicIpVal.Text = info.PublicIPv4;
        ConnVal.Text = info.HasInternet ? "Internet access" : "Local only";

        // Uses the stored values, so a disconnected state shows -100 dBm and a 0% ring.
        DbmLabel.Text = $"{_lastDbm:F0} dBm";
        DrawRing(_lastPct);
        UpdateBar();

        if (expert && n != null)
        {
            // Only connected polls in app mode add samples; past 60, the oldest is dropped.
            _signalHistory.Enqueue((DateTime.Now, n.SignalDbm));
            while (_signalHistory.Count > 60) _signalHistory.Dequeue();
        }
        else if (n == null)
        {
            // Connected polls outside app mode leave the history untouched; a disconnect empties
            // it.
            _signalHistory.Clear();
        }

        // Also redraws the trend, so the sample just queued appears right away.
        ApplyExpertModeUi();
        if (expert)
        {
            // Fire-and-forget; the method applies its own cooldown.
            _ = SampleConnectionQualityIfDueAsync();
            if (n != null && !string.IsNullOrEmpty(_lastBssid) &&
                !n.Bssid.Equals(_lastBssid, StringComparison.OrdinalIgnoreCase))
                RefreshRoamingBar();
        }

        UpdateTrayFromConnection(n);
        UpdateBandCount();
    }

    private void UpdateTrayFromConnection(WiFiNetworkModel? n)
    {
        // Does nothing unless the page is hosted in MainWindow.
        if (Window.GetWindow(this) is not MainWindow mw) return;
        // Thresholds are strict: -59 dBm is Good, -60 is Warning, -74 is Warning and -75 is Poor.
        if (n == null) mw.UpdateTrayStatus(TrayService.TrayStatus.Disconnected, "");
        else if (n.SignalDbm > -60) mw.UpdateTrayStatus(TrayService.TrayStatus.Good, n.DisplaySsid);
        else if (n.SignalDbm > -75) mw.UpdateTrayStatus(TrayService.TrayStatus.Warning, n.DisplaySsid);
        else mw.UpdateTrayStatus(TrayService.TrayStatus.Poor, n.DisplaySsid);
    }

    public void ApplyExpertModeUi()
    {
        bool expert = AppSettings.Current.AppMode;
        // True only on the poll where app mode changes from off to on.
        bool enteringExpert = expert && !_lastExpertFlag;
        _lastExpertFlag = expert;

        if (enteringExpert)
        {
            // Set before the call so this first sample after switching runs at once as a quick
            // single-ping sample.
            _skipNextScoreCooldown = true;
            _ = SampleConnectionQualityIfDueAsync();
        }

        ExpertToolsPanel.Visibility = expert ? Visibility.Visible : Visibility.Collapsed;
        RoamingHistoryBar.Visibility = expert ? Visibility.Visible : Visibility.Collapsed;
        SignalTrendSection.Visibility = expert ? Visibility.Visible : Visibility.Collapsed;
        if (expert)
        {
            RefreshExpertToolsPanel();
            RefreshRoamingBar();
            DrawSignalTrend();
        }
    }

    private void RefreshExpertToolsPanel()
    {
        if (!AppSettings.Current.AppMode) return;

        // An empty list means no scan has returned yet, so the scanning text replaces the audit
        // results.
        if (_allNetworks.Count == 0)
        {
            ExpertSecurityScanningText.Visibility = Visibility.Visible;
            ExpertSecurityPillsRow.Visibility = Visibility.Collapsed;
            ExpertSecurityOkText.Visibility = Visibility.Collapsed;
            ExpertSecurityFindingSummary.Visibility = Visibility.Collapsed;
        }
        else
        {
            ExpertSecurityScanningText.Visibility = Visibility.Collapsed;
            var findings = SecurityAuditService.Audit(_allNetworks, AppSettings.Current.AuthorisedNetworks);
            int crit = findings.Count(x => x.Severity == SecuritySeverity.Critical);
            int warn = findings.Count(x => x.Severity == SecuritySeverity.Warning);
            int info = findings.Count(x => x.Severity == SecuritySeverity.Info);
            // The total is the sum of the three severity counts, e.g. 1 critical and 2 warnings
            // give "3 findings".
            int total = crit + warn + info;

            if (total == 0)
            {
                ExpertSecurityPillsRow.Visibility = Visibility.Collapsed;
                ExpertSecurityOkText.Visibility = Visibility.Visible;
                ExpertSecurityFindingSummary.Visibility = Visibility.Collapsed;
            }
            else
            {
                ExpertSecurityPillsRow.Visibility = Visibility.Visible;
                ExpertSecurityOkText.Visibility = Visibility.Collapsed;
                ExpertSecurityFindingSummary.Visibility = Visibility.Visible;
                ExpertSecurityFindingSummary.Text =
                    $"{total} finding{(total == 1 ? "" : "s")} — open Networks tab for details";
                ExpertCritCount.Text = $"{crit} Critical";
                ExpertWarnCount.Text = $"{warn} Warning";
                ExpertInfoCount.Text = $"{info} Info";
            }
        }

        int n = _allNetworks.Count;
        ExpertNetworkCount.Text = n.ToString();
        // Cleared first so each refresh rebuilds the pills instead of appending duplicates.
        ExpertBandPills.Children.Clear();

        // One pill per band label, sorted by label text, showing a count such as "7 × 5 GHz".
        var groups = _allNetworks
            .GroupBy(x => x.BandLabel)
            .OrderBy(g => g.Key)
            .ToList();
        foreach (var g in groups)
        {
            var pill = new Border
            {
                Background = (Brush)FindResource("Surface2Brush"),
                BorderBrush = (Brush)FindResource("BorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(6, 2, 6, 2),
                Margin = new Thickness(0, 0, 8, 4)
            };
            pill.Child = new TextBlock
            {
                Text = $"{g.Count()} × {g.Key}",
                FontSize = 10,
                Foreground = (Brush)FindResource("TextSecondary")
            };
            ExpertBandPills.Children.Add(pill);
        }

        // Shows the cached score only; measuring happens in SampleConnectionQualityIfDueAsync.
        UpdateExpertConnectionScoreDisplay();
    }

    private void RefreshRoamingBar()
    {
        if (RoamingBarRows == null) return;
        RoamingBarRows.Children.Clear();
        // The five most recent stored roaming events, newest first.
        var recent = RoamingHistoryService.Load()
            .OrderByDescending(x => x.Timestamp)
            .Take(5)
            .ToList();

        if (recent.Count == 0)
        {
            RoamingBarRows.Children.Add(new TextBlock
            {
                Text = "No roaming events yet — monitoring active",
                Foreground = ThemeHelper.TextTertiary,
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center
            });
            return;
        }

        foreach (var e in recent)
        {
            // Positive means the new access point was stronger: -72 to -58 gives +14, drawn in the
            // good colour. A zero delta uses the first format section, showing "+0" in the
            // secondary colour.
            var delta = e.ToDbm - e.FromDbm;
            var pill = new Border
            {
                Background = (Brush)FindResource("Surface2Brush"),
                BorderBrush = (Brush)FindResource("BorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(10, 4, 10, 4),
                Margin = new Thickness(0, 0, 8, 0)
            };
            var deltaBrush = delta > 0 ? (Brush)FindResource("GoodBrush")
                : delta < 0 ? (Brush)FindResource("PoorBrush")
                : (Brush)FindResource("TextSecondary");
            pill.Child = new TextBlock
            {
                Text = $"{e.Timestamp:HH:mm}  {BssidTail5(e.FromBssid)} → {BssidTail5(e.ToBssid)}  {delta:+0;-0} dBm",
                FontSize = 11,
                FontFamily = new FontFamily("Consolas"),
                Foreground = deltaBrush
            };
            RoamingBarRows.Children.Add(pill);
        }
    }

    /// <summary>
    /// Strips colons and hyphens, then keeps the last five characters, e.g. "aa:bb:cc:dd:ee:ff"
    /// becomes "deeff"; five or fewer characters are returned whole and a blank value gives
    /// "-----".
    /// </summary>
    private static string BssidTail5(string bssid)
    {
        if (string.IsNullOrWhiteSpace(bssid)) return "-----";
        var t = bssid.Replace(":", "", StringComparison.Ordinal).Replace("-", "", StringComparison.Ordinal);
        return t.Length <= 5 ? t : t[^5..];
    }

    private void UpdateExpertConnectionScoreDisplay()
    {
        if (ExpertConnScoreValue == null || ExpertConnScoreLabel == null) return;
        // Either flag unset shows the "measuring..." placeholder.
        if (!_connScoreReady || _cachedConnScore == null)
        {
            ExpertConnScoreValue.Text = "--";
            ExpertConnScoreValue.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondary");
            ExpertConnScoreLabel.Text = "measuring...";
            ExpertConnScoreLabel.SetResourceReference(TextBlock.ForegroundProperty, "TextTertiary");
        }
        else
        {
            int score = _cachedConnScore.Value;
            ExpertConnScoreValue.Text = score.ToString();
            // Score bands: 90+ Excellent, 75+ Good, 55+ Fair, 35+ Poor, else Very Poor; e.g. 80 is
            // "Good" in the good colour and 60 is "Fair" in the fair colour.
            string label = score >= 90 ? "Excellent"
                : score >= 75 ? "Good"
                : score >= 55 ? "Fair"
                : score >= 35 ? "Poor"
                : "Very Poor";
            string brushKey = score >= 75 ? "GoodBrush" : score >= 55 ? "FairBrush" : "PoorBrush";
            // SetResourceReference rather than a fixed brush, so the colour follows later resource
            // changes.
            ExpertConnScoreValue.SetResourceReference(TextBlock.ForegroundProperty, brushKey);
            ExpertConnScoreLabel.Text = label;
            ExpertConnScoreLabel.SetResourceReference(TextBlock.ForegroundProperty, brushKey);
        }
    }

    private async Task SampleConnectionQualityIfDueAsync()
    {
        if (!AppSettings.Current.AppMode) return;
        var now = DateTime.UtcNow;
        // Returns when the last sample was under eight seconds ago, unless the skip flag is set.
        if (!_skipNextScoreCooldown && (now - _lastConnQualityUtc) < TimeSpan.FromSeconds(8))
            return;
        bool quickSample = _skipNextScoreCooldown;
        _skipNextScoreCooldown = false;
        // Stamped before the slow network work, so calls arriving during the measurement hit the
        // cooldown.
        _lastConnQualityUtc = now;

        try
        {
            double pingSum = 0;
            int pingOk = 0, sent = 0, failed = 0;

            using var ping = new Ping();
            // Each ping waits up to 2000 ms; a non-success reply and a thrown exception both count
            // as failed.
            int pingCount = quickSample ? 1 : 3;
            for (int i = 0; i < pingCount; i++)
            {
                sent++;
                try
                {
                    var reply = await ping.SendPingAsync("1.1.1.1", 2000).ConfigureAwait(false);
                    if (reply.Status == IPStatus.Success)
                    {
                        pingOk++;
                        pingSum += reply.RoundtripTime;
                    }
                    else failed++;
                }
                catch { failed++; }
            }

            // Averaged over successful pings only; replies of 20 and 30 ms plus one timeout give
            // 25 ms and 33.3% loss.
            double pingAvg = pingOk > 0 ? pingSum / pingOk : 0;

            // -1 marks a failed DNS lookup.
            double dnsMs = -1;
            try
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                _ = await System.Net.Dns.GetHostAddressesAsync("cloudflare.com").ConfigureAwait(false);
                sw.Stop();
                dnsMs = sw.Elapsed.TotalMilliseconds;
            }
            catch { dnsMs = -1; }

            double loss = sent > 0 ? (failed * 100.0 / sent) : 0;
            // Scored if any ping succeeded or the lookup worked; otherwise the cached score is
            // cleared and the display goes back to "measuring...".
            bool ready = pingOk > 0 || dnsMs > 0;
            int score = ready
                ? ConnectionQualityHelper.ComputeQualityScore(pingAvg, dnsMs, loss)
                : 0;

            // ConfigureAwait(false) above leaves this code off the UI thread, so the fields and
            // display are updated through the Dispatcher.
            await Dispatcher.InvokeAsync(() =>
            {
                _connScoreReady = ready;
                _cachedConnScore = ready ? score : null;
                if (AppSettings.Current.AppMode) UpdateExpertConnectionScoreDisplay();
            });
        }
        catch { }
    }

    private void ExpertDiagnosticsLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (Window.GetWindow(this) is MainWindow mw)
            mw.NavigateToTab("Diagnostics");
        // Marks the click handled so it does not bubble to parent elements.
        e.Handled = true;
    }

    private void DrawSignalTrend()
    {
        if (SignalTrendCanvas == null || !AppSettings.Current.AppMode) return;
        SignalTrendCanvas.Children.Clear();
        var h = SignalTrendCanvas.ActualHeight;
        var w = SignalTrendCanvas.ActualWidth;
        // The canvas is rebuilt from scratch each call and needs more than 8 px each way; before
        // layout its size is zero.
        if (w <= 8 || h <= 8) return;

        // The 32 px left margin leaves room for the dBm labels drawn at x = 2.
        const double left = 32, right = 8;
        double plotW = Math.Max(1, w - left - right);

        // Oldest first, so time runs left to right.
        var list = _signalHistory.OrderBy(x => x.time).Select(x => x.dbm).ToList();
        if (list.Count == 0)
        {
            var lbl0 = new TextBlock { Text = "-60s", FontSize = 9, Foreground = new SolidColorBrush(ThemeHelper.TextTertiary.Color) };
            Canvas.SetLeft(lbl0, left);
            Canvas.SetTop(lbl0, h - 16);
            SignalTrendCanvas.Children.Add(lbl0);
            var now0 = new TextBlock { Text = "now", FontSize = 9, Foreground = new SolidColorBrush(ThemeHelper.TextTertiary.Color) };
            Canvas.SetLeft(now0, w - 28);
            Canvas.SetTop(now0, h - 16);
            SignalTrendCanvas.Children.Add(now0);
            return;
        }
        // A single sample is doubled so the line spans the plot and the index division below never
        // divides by zero.
        if (list.Count == 1) list = new List<double> { list[0], list[0] };

        double y(double dbm)
        {
            // Maps -85 dBm to the bottom and -50 dBm to the top, clamped; on a 100 px canvas, -60
            // dBm gives frac 25/35 ≈ 0.714 and y ≈ 28.6.
            double frac = (dbm - (-85)) / 35.0;
            frac = Math.Clamp(frac, 0, 1);
            return h * (1.0 - frac);
        }

        // Both line and fill take the colour of the newest sample.
        var lineColor = SignalHelper.GetColor(list[^1]);
        var pts = new PointCollection();
        // Starting and ending at the bottom edge closes the polygon, so the fill covers the area
        // under the curve.
        pts.Add(new Point(left, h));
        for (int i = 0; i < list.Count; i++)
        {
            // Points are spaced evenly by index, not by their timestamps.
            double px = left + (i / (double)(list.Count - 1)) * plotW;
            pts.Add(new Point(px, y(list[i])));
        }
        pts.Add(new Point(left + plotW, h));

        var poly = new Polygon
        {
            Points = pts,
            Fill = new SolidColorBrush(Color.FromArgb(30, lineColor.R, lineColor.G, lineColor.B)),
            Stroke = new SolidColorBrush(lineColor),
            StrokeThickness = 1.5
        };
        SignalTrendCanvas.Children.Add(poly);

        // Dashed reference lines at four levels, labelled in the left margin.
        foreach (var refDbm in new[] { -50.0, -60, -70, -80 })
        {
            double yy = y(refDbm);
            var gridLine = new Line
            {
                X1 = left,
                Y1 = yy,
                X2 = w - 4,
                Y2 = yy,
                Stroke = new SolidColorBrush(ThemeHelper.OverlayColor(25)),
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection { 2, 4 }
            };
            SignalTrendCanvas.Children.Add(gridLine);
            var lbl = new TextBlock
            {
                Text = $"{refDbm:F0}",
                FontSize = 9,
                Foreground = new SolidColorBrush(ThemeHelper.TextTertiary.Color)
            };
            Canvas.SetLeft(lbl, 2);
            Canvas.SetTop(lbl, yy - 8);
            SignalTrendCanvas.Children.Add(lbl);
        }

        var leftLabel = new TextBlock
        {
            Text = "-60s",
            FontSize = 9,
            Foreground = new SolidColorBrush(ThemeHelper.TextTertiary.Color)
        };
        Canvas.SetLeft(leftLabel, left);
        Canvas.SetTop(leftLabel, h - 16);
        SignalTrendCanvas.Children.Add(leftLabel);

        var rightLabel = new TextBlock
        {
            Text = "now",
            FontSize = 9,
            Foreground = new SolidColorBrush(ThemeHelper.TextTertiary.Color)
        };
        Canvas.SetLeft(rightLabel, w - 28);
        Canvas.SetTop(rightLabel, h - 16);
        SignalTrendCanvas.Children.Add(rightLabel);
    }

    private void UpdateStickyClientWarning(WiFiNetworkModel current)
    {
        if (!AppSettings.Current.AppMode) return;
        // Finds the strongest other BSSID with the same non-empty SSID, compared ignoring case.
        var stronger = _allNetworks
            .Where(x => !string.IsNullOrEmpty(x.Ssid))
            .Where(x => x.Ssid.Equals(current.Ssid, StringComparison.OrdinalIgnoreCase))
            .Where(x => !x.Bssid.Equals(current.Bssid, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(x => x.SignalDbm)
            .FirstOrDefault();

        // For example, current -78 dBm and another at -66 dBm differ by 12 dB, so the banner shows
        // once this BSSID has been held over a minute.
        if (stronger != null &&
            stronger.SignalDbm > current.SignalDbm + 10.0 &&
            DateTime.Now - _currentBssidSince > TimeSpan.FromSeconds(60))
        {
            StickyClientBanner.Visibility = Visibility.Visible;
        }
    }

    // -----------------------------------------------------------------------
    // Signal Ring — custom arc drawing (open gauge, 270deg sweep)
    // -----------------------------------------------------------------------
    private void DrawRing(int pct)
    {
        RingCanvas.Children.Clear();
        double cx = 55, cy = 55, r = 46, sw = 9;
        // In WPF's y-down coordinates, 135° is lower-left; a 270° clockwise sweep ends at 405°,
        // lower-right, leaving the gap at the bottom.
        double startDeg = 135, totalSweep = 270;

        // Track
        AddArc(cx, cy, r, sw, startDeg, totalSweep, ThemeHelper.OverlayColor(40));

        // Fill
        if (pct > 0)
        {
            var col = SignalHelper.GetColor(_lastDbm);
            // For example, 50% fills 135° of the 270° track; the colour comes from the dBm value,
            // not from the percentage.
            double fillSweep = (pct / 100.0) * totalSweep;
            AddArc(cx, cy, r, sw, startDeg, fillSweep, col);
        }

        // % text
        var pctTxt = new TextBlock
        {
            Text = $"{pct}%",
            FontSize = 24, FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Colors.White),
            Width = 110, TextAlignment = TextAlignment.Center
        };
        Canvas.SetTop(pctTxt, 30); Canvas.SetLeft(pctTxt, 0);
        RingCanvas.Children.Add(pctTxt);

        // Label
        var lbl = new TextBlock
        {
            Text = SignalHelper.GetQualityLabel(pct),
            FontSize = 10,
            Foreground = new SolidColorBrush(ThemeHelper.TextTertiary.Color),
            Width = 110, TextAlignment = TextAlignment.Center,
            FontWeight = FontWeights.SemiBold
        };
        Canvas.SetTop(lbl, 58); Canvas.SetLeft(lbl, 0);
        RingCanvas.Children.Add(lbl);
    }

    private void AddArc(double cx, double cy, double r, double sw, double startDeg, double sweepDeg, Color col)
    {
        // Zero or negative sweeps draw nothing, so 0% shows only the track.
        if (sweepDeg <= 0) return;
        double s = startDeg * Math.PI / 180.0;
        double e = (startDeg + sweepDeg) * Math.PI / 180.0;
        // Both endpoints lie on the circle of radius r around (cx, cy), at the start and end
        // angles.
        var p1 = new Point(cx + r * Math.Cos(s), cy + r * Math.Sin(s));
        var p2 = new Point(cx + r * Math.Cos(e), cy + r * Math.Sin(e));

        var fig = new PathFigure { StartPoint = p1, IsClosed = false };
        fig.Segments.Add(new ArcSegment(p2, new Size(r, r), 0,
            sweepDeg > 180, SweepDirection.Clockwise, true));
        var geo = new PathGeometry();
        geo.Figures.Add(fig);

        RingCanvas.Children.Add(new Path
        {
            Data = geo,
            Stroke = new SolidColorBrush(col),
            StrokeThickness = sw,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round
        });
    }

    // -----------------------------------------------------------------------
    // Signal Bar
    // -----------------------------------------------------------------------
    private void UpdateBar()
    {
        if (DbmBarFill == null) return;
        // Available width = panel total minus labels and border
        double totalW = ActualWidth - 48 - 110 - 48 - 160 - 24;
        // Falls back to 200 when the control is too narrow or not laid out yet.
        if (totalW <= 0) totalW = 200;
        // Maps -100..0 dBm onto the width; -65 dBm fills 35%.
        double fill = Math.Clamp((_lastDbm + 100) / 100.0, 0, 1) * totalW;
        DbmBarFill.Width = fill;
        DbmBarFill.Fill = SignalHelper.GetBrush(_lastDbm);
    }

    private void BandFilter_Changed(object sender, RoutedEventArgs e)
    {
        if (sender is not RadioButton rb) return;
        // Null content falls back to "All".
        _bandFilter = rb.Content?.ToString() ?? "All";
        UpdateBandCount();
    }

    private void UpdateBandCount()
    {
        // Leaves the previous text in place until networks are known.
        if (BandNetworkCount == null || _allNetworks.Count == 0) return;
        // Matches the band label exactly; networks with an unknown band fall back to channel
        // ranges, 1–14 for 2.4 GHz and 36–177 for 5 GHz, and other filters match by label only.
        var filtered = _bandFilter == "All" ? _allNetworks :
            _allNetworks.Where(n =>
                n.BandLabel == _bandFilter ||
                (n.Band == WiFiBand.Unknown &&
                    ((_bandFilter == "2.4 GHz" && n.Channel is >= 1 and <= 14) ||
                     (_bandFilter == "5 GHz" && n.Channel is >= 36 and <= 177)))
            ).ToList();
        int total = _allNetworks.Count;
        int shown = filtered.Count;
        // For example, 12 networks with 4 on 5 GHz shows "4 of 12 networks on 5 GHz".
        BandNetworkCount.Text = _bandFilter == "All"
            ? $"{total} network{(total == 1 ? "" : "s")} visible"
            : $"{shown} of {total} network{(total == 1 ? "" : "s")} on {_bandFilter}";
    }
}
