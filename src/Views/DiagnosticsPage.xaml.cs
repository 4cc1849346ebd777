/*
 * Samples the wireless link on four thread-pool timers (traffic every second, ping every 2 s, DNS
 * every 3 s, adapter details every 10 s) and draws the results as labels and canvas graphs. Each
 * timer callback measures off the UI thread, pushes the result into a bounded queue guarded by a
 * lock on that queue, then uses Dispatcher.Invoke to update controls and redraw. The ping loop
 * also keeps the shared counters, alert toggles and last-ping value that the status pill, quality
 * score and uptime counter read. Loaded must set _loaded before the UI callbacks do anything, and
 * Unloaded disposes the four monitoring timers and clears _started so the next Loaded creates them
 * again. A separate uptime timer, started by a button, tracks online and offline changes and
 * writes an HTML report for each stretch that ends. AddEvent feeds the on-page log that those
 * reports copy and that raises tray alerts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading;
using System.Threading.Tasks;
using WiFiAnalyze.Models;
using WiFiAnalyze.Services;
using WiFiAnalyze.Helpers;

namespace WiFiAnalyze.Views
{
    public partial class DiagnosticsPage : UserControl
    {
        /// <summary>
        /// Used only by the weak-signal check in the ping loop, where GetConnectedAsync supplies
        /// the connected network's dBm and SSID.
        /// </summary>
        private readonly WiFiScanService _svc = new();

        // ── Traffic ──────────────────────────────────────────────────────────
        private long _prevBytesRx = -1, _prevBytesTx = -1;
        /// <summary>
        /// Cumulative byte counts built from per-tick deltas. StartIfNeeded does not reset them, so
        /// they keep adding up across every load of the page.
        /// </summary>
        private long _totalRx = 0, _totalTx = 0;
        /// <summary>
        /// Highest per-tick rates seen, in Kbps. Like the totals, they are not reset when
        /// monitoring restarts.
        /// </summary>
        private double _peakDown = 0, _peakUp = 0;
        /// <summary>
        /// One entry per traffic tick, written on the timer thread and read on the UI thread, so
        /// every access locks on the queue itself.
        /// </summary>
        private readonly Queue<(DateTime Time, double Down, double Up)> _trafficHistory = new();
        /// <summary>
        /// A System.Threading.Timer, so callbacks run on thread-pool threads and must marshal to
        /// the UI through the Dispatcher.
        /// </summary>
        private Timer? _trafficTimer;
        /// <summary>
        /// Sixty one-second samples make the traffic graph a one-minute window.
        /// </summary>
        private const int TrafficSamples = 60;

        // ── Ping ─────────────────────────────────────────────────────────────
        private readonly Queue<(DateTime Time, double Ms)> _pingHistory = new();
        /// <summary>
        /// Ping timer. Its callback is async, so the timer fires every period whether or not the
        /// previous body has finished.
        /// </summary>
        private Timer? _pingTimer;
        /// <summary>
        /// Holds up to 60 successful pings at 2 s each. Timeouts are not queued, so the window
        /// stretches further back in time when pings fail.
        /// </summary>
        private const int PingSamples = 60;
        /// <summary>
        /// Lifetime counters behind the loss percentage, failed × 100 / sent. Nothing here resets
        /// them.
        /// </summary>
        private int _pingsSent = 0, _pingsFailed = 0;
        /// <summary>
        /// Counts outages, not timed-out pings. Each outage is counted once, on its first timeout.
        /// </summary>
        private int _drops = 0;
        /// <summary>
        /// Cleared by the first timeout of an outage and set again by the next successful ping,
        /// which limits drops to one per outage.
        /// </summary>
        private bool _wasConnected = true;
        private DateTime _sessionStart = DateTime.Now;
        /// <summary>
        /// Holds the last round-trip time in ms, or -1 after a timeout or before any ping. The
        /// status pill and the uptime online test read it.
        /// </summary>
        private double _lastPing = -1;

        // ── DNS ──────────────────────────────────────────────────────────────
        private readonly Queue<(DateTime Time, double Ms)> _dnsHistory = new();
        /// <summary>
        /// DNS timer, firing every 3 s.
        /// </summary>
        private Timer? _dnsTimer;
        /// <summary>
        /// Largest lookup time ever seen. It is not limited to the queued window, so an old spike
        /// stays shown.
        /// </summary>
        private double _dnsMax = 0;
        /// <summary>
        /// Thirty lookups at 3 s cover a 90-second window.
        /// </summary>
        private const int DnsSamples = 30;

        // ── Adapter stats ─────────────────────────────────────────────────────
        private Timer? _adapterTimer;

        // ── Uptime Counter ────────────────────────────────────────────────────
        private Timer? _uptimeTimer;
        /// <summary>
        /// Start of the whole uptime run. It drives the clock, which keeps counting through
        /// outages.
        /// </summary>
        private DateTime _uptimeStart;
        /// <summary>
        /// Start of the current online stretch. It moves forward on each reconnect and becomes the
        /// start time in the stretch's report.
        /// </summary>
        private DateTime _currentSessionStart;
        /// <summary>
        /// Set to the length of a stretch when a drop ends it.
        /// </summary>
        private TimeSpan _currentUptimeDuration;
        /// <summary>
        /// Gates the uptime tick. StopUptimeTimer clears it, so a tick already queued on the
        /// dispatcher does nothing.
        /// </summary>
        private bool _uptimeRunning = false;
        /// <summary>
        /// Last online state seen by the uptime tick. Only a change of state logs an event or
        /// writes a report.
        /// </summary>
        private bool _wasOnline = true;
        /// <summary>
        /// Gets one record for each report file written successfully.
        /// </summary>
        private readonly List<UptimeSession> _uptimeSessions = new();
        /// <summary>
        /// Reports go under the user's local application data folder, and the folder is created on
        /// demand before each write or open.
        /// </summary>
        private static readonly string LogFolder = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "WiFiAnalyze", "Logs");

        // ── Alerts ───────────────────────────────────────────────────────────
        private bool _alertSignal, _alertLatency, _alertDisconnect, _alertPacketLoss;
        /// <summary>
        /// Thresholds set by the sliders on the UI thread and read by the ping loop, the status
        /// pill and the ping graph. The defaults seed the labels in WireAlertControls.
        /// </summary>
        private double _signalThresholdDbm = -75;
        private double _pingThresholdMs = 100;
        /// <summary>
        /// First space-separated word of the selected combo item, read at the start of each ping
        /// tick.
        /// </summary>
        private string _pingTarget = "1.1.1.1";

        /// <summary>
        /// Guards StartIfNeeded so that at most one set of monitoring timers exists per load.
        /// </summary>
        private bool _started;

        /// <summary>
        /// Set on the first Loaded and not cleared by Unloaded. The UI callbacks check it so they
        /// skip work before the controls have loaded.
        /// </summary>
        private bool _loaded;

        public DiagnosticsPage()
        {
            // Must run before WireAlertControls, which subscribes to and writes named XAML
            // controls.
            InitializeComponent();
            // The controls are wired once; Loaded fires again each time the page re-enters the
            // visual tree. Monitoring stops on Unloaded and starts again on Loaded if the page
            // is showing, or on the next visit to its tab.
            WireAlertControls();
            // Starts only when the page is visible. A page that loads hidden waits for an outside
            // call to StartIfNeeded.
            Loaded  += (_, __) => { _loaded = true; if (IsVisible) StartIfNeeded(); };
            Unloaded += (_, __) =>
            {
                // Disposing stops further callbacks, but a callback already running can still
                // reach its Dispatcher.Invoke, which the _loaded checks inside it absorb. The
                // uptime timer is left running.
                _trafficTimer?.Dispose(); _pingTimer?.Dispose(); _dnsTimer?.Dispose(); _adapterTimer?.Dispose();
                // Clearing the guard lets the next Loaded create fresh timers.
                _started = false;
            };
        }

        private void WireAlertControls()
        {
            SignalThresholdSlider.ValueChanged  += SignalThreshold_Changed;
            PingThresholdSlider.ValueChanged    += PingThreshold_Changed;
            PingTargetCombo.SelectionChanged     += (_, __) =>
                _pingTarget = (PingTargetCombo.SelectedItem as ComboBoxItem)?.Content?.ToString()?.Split(' ')?.First() ?? "1.1.1.1";
            // Seeds the labels from the field defaults, because the sliders' ValueChanged handlers
            // only run when a value changes.
            SignalThresholdLabel.Text = $"{_signalThresholdDbm:F0} dBm";
            PingThresholdLabel.Text   = $"{_pingThresholdMs:F0} ms";
        }

        /// <summary>
        /// Public so a host can start monitoring when the page's tab becomes visible, since Loaded
        /// skips start-up while the page is hidden.
        /// </summary>
        public void StartIfNeeded()
        {
            // This guard makes repeated calls harmless, so timers are created only once per load.
            if (_started) return;
            _started = true;
            // Restarts the session clock shown by the traffic and ping labels. The byte totals and
            // ping counters are not reset.
            _sessionStart = DateTime.Now;
            // Takes the byte baseline before the timer exists, so the first tick measures one
            // second of traffic rather than everything since the adapter came up.
            InitTrafficBaseline();
            StartTrafficTimer();
            StartPingTimer();
            StartDnsTimer();
            StartAdapterTimer();
            // This message matches none of AddEvent's alert phrases, so it goes only into the log.
            AddEvent("▶ Diagnostics monitoring started", Colors.CornflowerBlue);
        }

        // ── Traffic Monitor ───────────────────────────────────────────────────

        private void InitTrafficBaseline()
        {
            // Reads the current totals of every wireless adapter that is up and stores them as the
            // previous reading.
            var (rx, tx) = GetNetworkBytes();
            _prevBytesRx = rx; _prevBytesTx = tx;
        }

        private void StartTrafficTimer()
        {
            // First tick after 1 s, then every second. The rate calculation below assumes this
            // one-second period.
            _trafficTimer = new Timer(_ =>
            {
                var (rx, tx) = GetNetworkBytes();
                // With no baseline yet, this tick only records one and returns without a sample.
                if (_prevBytesRx < 0) { _prevBytesRx = rx; _prevBytesTx = tx; return; }

                // Clamped at zero because the sum can fall, for example when an adapter goes down
                // and drops out of the total. Without the clamp a negative delta would pull down
                // the totals.
                long deltaRx = Math.Max(0, rx - _prevBytesRx);
                long deltaTx = Math.Max(0, tx - _prevBytesTx);
                _prevBytesRx = rx; _prevBytesTx = tx;
                _totalRx += deltaRx; _totalTx += deltaTx;

                // Converts bytes per one-second tick to kilobits per second. For example, 125,000
                // bytes gives 1000 Kbps, which FormatSpeed shows as "1.0 Mbps".
                double downKbps = deltaRx * 8.0 / 1000.0;
                double upKbps   = deltaTx * 8.0 / 1000.0;
                if (downKbps > _peakDown) _peakDown = downKbps;
                if (upKbps > _peakUp) _peakUp = upKbps;

                // Trims to the newest 60 samples while holding the lock, so DrawTrafficGraph's
                // copy never sees a half-trimmed queue.
                lock (_trafficHistory)
                {
                    _trafficHistory.Enqueue((DateTime.Now, downKbps, upKbps));
                    while (_trafficHistory.Count > TrafficSamples) _trafficHistory.Dequeue();
                }

                // Invoke blocks this pool thread until the UI update and redraw finish.
                Dispatcher.Invoke(() =>
                {
                    if (!_loaded) return;
                    DownSpeedLabel.Text  = FormatSpeed(downKbps);
                    UpSpeedLabel.Text    = FormatSpeed(upKbps);
                    TotalDownLabel.Text  = FormatBytes(_totalRx);
                    TotalUpLabel.Text    = FormatBytes(_totalTx);
                    PeakDownLabel.Text   = FormatSpeed(_peakDown);
                    PeakUpLabel.Text     = FormatSpeed(_peakUp);
                    // The hh format shows the hours part of the TimeSpan, so days beyond 24 hours
                    // are not shown.
                    SessionLabel.Text    = $"Session: {FormatBytes(_totalRx + _totalTx)} total · {DateTime.Now - _sessionStart:hh\\:mm\\:ss}";
                    DrawTrafficGraph();
                });
            }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Sums the IP statistics of every wireless adapter that is up. An exception part-way
        /// through returns whatever was summed so far, and with no such adapter it returns (0, 0).
        /// </summary>
        private static (long Rx, long Tx) GetNetworkBytes()
        {
            long rx = 0, tx = 0;
            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 &&
                                n.OperationalStatus == OperationalStatus.Up))
                {
                    var stats = nic.GetIPStatistics();
                    rx += stats.BytesReceived;
                    tx += stats.BytesSent;
                }
            }
            catch { }
            return (rx, tx);
        }

        // ── Ping Monitor ──────────────────────────────────────────────────────

        private void StartPingTimer()
        {
            // Each tick pings the target, updates the counters and history, works out loss,
            // average and jitter, decides on alerts, updates the UI, and every fifth tick checks
            // the signal.
            _pingTimer = new Timer(async _ =>
            {
                // Capture alert toggle settings on the UI thread before going to threadpool
                Dispatcher.Invoke(SnapshotAlertSettings);

                // Returns the round-trip time in ms, or -1 on timeout or error.
                double ms = await PingOnceAsync(_pingTarget);
                // Counted before the timeout check, so the loss ratio's denominator includes this
                // ping.
                _pingsSent++;

                bool timeout = ms < 0;
                if (timeout) _pingsFailed++;

                lock (_pingHistory)
                {
                    // Only successful pings enter the history, so average, jitter and the graph
                    // reflect successes only.
                    if (!timeout) _pingHistory.Enqueue((DateTime.Now, ms));
                    while (_pingHistory.Count > PingSamples) _pingHistory.Dequeue();
                }

                // For example, 3 failures in 40 pings gives 7.5%.
                double lossPercent = _pingsSent > 0 ? _pingsFailed * 100.0 / _pingsSent : 0;

                double avg, jitter;
                lock (_pingHistory)
                {
                    // Mean of the queued successful round trips.
                    avg    = _pingHistory.Count > 0 ? _pingHistory.Average(x => x.Ms) : 0;
                    // Mean absolute difference between consecutive samples. For example, 20, 30
                    // and 25 ms give differences of 10 and 5, so jitter is 7.5 ms.
                    jitter = _pingHistory.Count > 1
                        ? _pingHistory.Zip(_pingHistory.Skip(1), (a, b) => Math.Abs(b.Ms - a.Ms)).Average()
                        : 0;
                }

                // Drop detection
                bool dropped = timeout && _wasConnected;
                // After a timeout, a success re-arms detection, so the next outage counts as a new
                // drop.
                if (dropped) { _drops++; _wasConnected = false; }
                else if (!timeout) { _wasConnected = true; }

                // Alert checks (toggles captured on UI thread above — no cross-thread control reads here)
                var alerts = new List<(string Msg, Color Col)>();
                // Latency is checked on every successful ping against the current slider
                // threshold.
                if (!timeout && _alertLatency && ms > _pingThresholdMs)
                    alerts.Add(($"⚠ High latency: {ms:F0} ms (threshold: {_pingThresholdMs:F0} ms)", Color.FromRgb(255, 152, 0)));
                // Fires once per outage, on the timed-out ping that starts it.
                if (dropped && _alertDisconnect)
                    alerts.Add(("🔴 Connection drop detected — ping timed out", Color.FromRgb(229, 57, 53)));
                // Checked only on every 20th ping, using cumulative loss over the whole run. For
                // example, at 40 pings with 3 failures, 7.5% is above 5%, so the alert fires.
                if (_pingsSent % 20 == 0 && _alertPacketLoss && lossPercent > 5)
                    alerts.Add(($"⚠ Packet loss: {lossPercent:F1}% over last {_pingsSent} pings", Color.FromRgb(255, 152, 0)));

                // The UI work, including _lastPing, happens on the dispatcher. When _loaded is
                // false, _lastPing is not updated.
                Dispatcher.Invoke(() =>
                {
                    if (!_loaded) return;
                    // Written here so that UpdateStatusPill, called below in the same block, sees
                    // this ping's value.
                    _lastPing = timeout ? -1 : ms;
                    CurrentPingLabel.Text  = timeout ? "Timeout" : $"{ms:F0} ms";
                    // Color bands by latency are under 30, under 80 and under 150 ms, plus the
                    // timeout color. For example, 95 ms falls in the third band.
                    CurrentPingLabel.Foreground = new SolidColorBrush(
                        timeout ? Color.FromRgb(229, 57, 53) :
                        ms < 30  ? Color.FromRgb(76,175,80) :
                        ms < 80  ? Color.FromRgb(139,195,74) :
                        ms < 150 ? Color.FromRgb(251,192,45) : Color.FromRgb(229,57,53));
                    // A zero average or jitter, including an empty history, shows "--".
                    AvgPingLabel.Text      = avg > 0 ? $"{avg:F0} ms" : "--";
                    JitterLabel.Text       = jitter > 0 ? $"{jitter:F0} ms" : "--";
                    PacketLossLabel.Text   = $"{lossPercent:F1}% packet loss";
                    // Loss bands are under 1%, under 5%, and the rest.
                    PacketLossLabel.Foreground = new SolidColorBrush(
                        lossPercent < 1 ? Color.FromRgb(76,175,80) :
                        lossPercent < 5 ? Color.FromRgb(255,152,0) : Color.FromRgb(229,57,53));
                    // Adds "s" for every count except 1, so 0 reads "0 drops".
                    DropsLabel.Text    = $"{_drops} drop{(_drops != 1 ? "s" : "")} detected";
                    UptimeLabel.Text   = $"Session: {DateTime.Now - _sessionStart:hh\\:mm\\:ss}";

                    foreach (var (msg, col) in alerts)
                        AddEvent(msg, col);

                    // Runs after the labels so the pill reflects the same loss figure and ping
                    // result.
                    UpdateStatusPill(lossPercent, timeout);
                    DrawPingGraph();
                });

                // Check signal strength alert
                if (_alertSignal && _pingsSent % 5 == 0)
                {
                    // Runs on about every fifth ping, roughly every 10 s. The await runs off the
                    // UI thread, and only the log call is marshalled.
                    var (net, _) = await _svc.GetConnectedAsync();
                    // Alerts only when a network is returned and its dBm is below the threshold.
                    // For example, -80 against -75 alerts.
                    if (net != null && net.SignalDbm < _signalThresholdDbm)
                        Dispatcher.Invoke(() => AddEvent(
                            $"⚠ Weak signal: {net.SignalDbm:F0} dBm on {net.DisplaySsid} (threshold: {_signalThresholdDbm:F0} dBm)",
                            Color.FromRgb(255, 152, 0)));
                }
            }, null, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
        }

        // Must be called on the UI thread — reads WPF controls directly
        private void SnapshotAlertSettings()
        {
            // IsChecked is a nullable bool, so an unchecked or indeterminate box counts as off.
            _alertSignal     = SignalAlertCb?.IsChecked ?? false;
            _alertLatency    = LatencyAlertCb?.IsChecked ?? false;
            _alertDisconnect = DisconnectAlertCb?.IsChecked ?? false;
            _alertPacketLoss = PacketLossAlertCb?.IsChecked ?? false;
        }

        /// <summary>
        /// Each call creates and disposes its own Ping and waits up to 1500 ms. A non-success
        /// status or any exception, such as a name that cannot be resolved, returns -1.
        /// </summary>
        private static async Task<double> PingOnceAsync(string host)
        {
            try
            {
                using var ping = new Ping();
                var reply = await ping.SendPingAsync(host, 1500);
                return reply.Status == IPStatus.Success ? reply.RoundtripTime : -1;
            }
            catch { return -1; }
        }

        private void UpdateStatusPill(double lossPercent, bool timedOut)
        {
            // The checks run in order from most severe. A timeout or more than 10% loss is
            // Degraded before the Warning test is reached, so 12% loss with fast pings still shows
            // Degraded.
            if (timedOut || lossPercent > 10)
            {
                StatusPill.Background     = new SolidColorBrush(Color.FromArgb(30, 229, 57, 53));
                StatusPill.BorderBrush    = new SolidColorBrush(Color.FromRgb(229, 57, 53));
                StatusPillText.Text       = "● Degraded";
                StatusPillText.Foreground = new SolidColorBrush(Color.FromRgb(239, 154, 154));
            }
            else if (lossPercent > 2 || _lastPing > _pingThresholdMs)
            {
                StatusPill.Background     = new SolidColorBrush(Color.FromArgb(30, 255, 152, 0));
                StatusPill.BorderBrush    = new SolidColorBrush(Color.FromRgb(255, 152, 0));
                StatusPillText.Text       = "● Warning";
                StatusPillText.Foreground = new SolidColorBrush(Color.FromRgb(255, 204, 128));
            }
            else
            {
                StatusPill.Background     = new SolidColorBrush(Color.FromArgb(26, 46, 125, 50));
                StatusPill.BorderBrush    = new SolidColorBrush(Color.FromRgb(46, 125, 50));
                StatusPillText.Text       = "● Good";
                StatusPillText.Foreground = new SolidColorBrush(Color.FromRgb(129, 199, 132));
            }
        }

        // ── Graphing ──────────────────────────────────────────────────────────

        private void DrawTrafficGraph()
        {
            // Every redraw clears and rebuilds all shapes. The y-axis labels live on a separate
            // canvas that is cleared too.
            TrafficCanvas.Children.Clear();
            TrafficYAxis.Children.Clear();
            double w = TrafficCanvas.ActualWidth, h = TrafficCanvas.ActualHeight;
            // Before layout the size is zero, so nothing is drawn until a SizeChanged redraw.
            if (w <= 0 || h <= 0) return;

            List<(DateTime Time, double Down, double Up)> snapshot;
            // Copies under the lock and draws outside it, so the traffic timer is not held up by
            // the drawing.
            lock (_trafficHistory) { snapshot = _trafficHistory.ToList(); }
            // A line needs at least two points, and DrawLine divides by count − 1.
            if (snapshot.Count < 2) return;

            // The floor of 1 keeps Log10 finite when all samples are zero.
            double maxVal = Math.Max(1, snapshot.Max(s => Math.Max(s.Down, s.Up)));
            // Rounds the scale up to one significant digit. For example, a peak of 3,470 Kbps
            // gives a step of 1000, and the ceiling of 3.47 times 1000 is 4000.
            double niceMax = Math.Pow(10, Math.Floor(Math.Log10(maxVal)));
            maxVal = Math.Ceiling(maxVal / niceMax) * niceMax;

            DrawGraphGrid(TrafficCanvas, TrafficYAxis, w, h, maxVal, FormatSpeed);
            // Download uses the theme accent with fill alpha 40, and upload a fixed color with
            // alpha 30, drawn second so it sits on top.
            DrawLine(TrafficCanvas, snapshot.Select(s => s.Down).ToList(), maxVal, w, h, ThemeHelper.Accent.Color, 40);
            DrawLine(TrafficCanvas, snapshot.Select(s => s.Up).ToList(),   maxVal, w, h, Color.FromRgb(102, 187, 106), 30);
            // One second per sample, matching the traffic timer.
            DrawTimeLabels(TrafficCanvas, w, h, snapshot.Count, 1);
        }

        private void DrawPingGraph()
        {
            PingCanvas.Children.Clear();
            PingYAxis.Children.Clear();
            double w = PingCanvas.ActualWidth, h = PingCanvas.ActualHeight;
            if (w <= 0 || h <= 0) return;

            List<double> values;
            // X positions follow sample order, not time, because timeouts leave no entry.
            lock (_pingHistory) { values = _pingHistory.Select(x => x.Ms).ToList(); }
            if (values.Count < 2) return;

            // The scale is at least 50 ms. A peak of 23 ms gives 50, and a peak of 137 ms rounds
            // up to 200.
            double maxVal = Math.Max(50, values.Max());
            double niceMax = Math.Pow(10, Math.Floor(Math.Log10(maxVal)));
            maxVal = Math.Ceiling(maxVal / niceMax) * niceMax;

            DrawGraphGrid(PingCanvas, PingYAxis, w, h, maxVal, v => $"{v:F0}ms");

            // Threshold line
            if (_pingThresholdMs < maxVal)
            {
                // WPF y grows downward. A 100 ms threshold on a 200 ms scale lands at h/2.
                double ty = h * (1 - _pingThresholdMs / maxVal);
                PingCanvas.Children.Add(new Line
                {
                    X1 = 0, Y1 = ty, X2 = w, Y2 = ty,
                    Stroke = new SolidColorBrush(Color.FromArgb(120, 255, 152, 0)),
                    StrokeThickness = 1,
                    StrokeDashArray = new DoubleCollection { 6, 3 }
                });
            }

            DrawLine(PingCanvas, values, maxVal, w, h, Color.FromRgb(171, 71, 188), 40);
            DrawTimeLabels(PingCanvas, w, h, values.Count, 2);
        }

        /// <summary>
        /// Draws five grid lines at 0, 25, 50, 75 and 100% of maxVal, with labels formatted by the
        /// caller.
        /// </summary>
        private static void DrawGraphGrid(Canvas canvas, Canvas yAxis, double w, double h, double maxVal, Func<double,string> label)
        {
            // The axis canvas is sized to the graph height so its labels line up with the grid
            // lines.
            yAxis.Height = h;
            for (int i = 0; i <= 4; i++)
            {
                double frac = i / 4.0;
                // Because y grows downward, frac 1 maps to the top edge.
                double y = h * (1 - frac);
                double val = maxVal * frac;

                canvas.Children.Add(new Line
                {
                    X1 = 0, Y1 = y, X2 = w, Y2 = y,
                    Stroke = new SolidColorBrush(ThemeHelper.OverlayColor(25)),
                    StrokeThickness = 1
                });

                var lbl = new TextBlock
                {
                    Text = label(val),
                    FontSize = 9,
                    Foreground = new SolidColorBrush(ThemeHelper.OverlayColor(130))
                };
                Canvas.SetLeft(lbl, 0);
                // Shifts each 9-point label up so its text sits roughly centred on its grid line.
                Canvas.SetTop(lbl, y - 7);
                yAxis.Children.Add(lbl);
            }

            // Baseline
            canvas.Children.Add(new Line
            {
                X1 = 0, Y1 = h, X2 = w, Y2 = h,
                Stroke = new SolidColorBrush(ThemeHelper.OverlayColor(60)),
                StrokeThickness = 1
            });
        }

        /// <summary>
        /// Builds one closed polygon whose stroke is the data line and whose translucent fill runs
        /// down to the baseline.
        /// </summary>
        private static void DrawLine(Canvas canvas, List<double> values, double maxVal, double w, double h, Color col, byte fillAlpha)
        {
            if (values.Count < 2 || maxVal <= 0) return;
            // The values spread across the full width with count − 1 gaps. For example, 60 values
            // on a width of 590 gives a 10 px step.
            double xStep = w / (values.Count - 1);
            // Starting and ending the polygon on the baseline closes the filled area under the
            // line.
            var pts = new PointCollection { new(0, h) };
            for (int i = 0; i < values.Count; i++)
            {
                double x = i * xStep;
                // Values above the scale are pinned to the top edge and negative values to the
                // baseline.
                double y = h * (1.0 - Math.Clamp(values[i] / maxVal, 0, 1));
                pts.Add(new Point(x, y));
            }
            pts.Add(new Point((values.Count - 1) * xStep, h));
            canvas.Children.Add(new Polygon
            {
                Points = pts,
                Fill = new SolidColorBrush(Color.FromArgb(fillAlpha, col.R, col.G, col.B)),
                Stroke = new SolidColorBrush(col),
                StrokeThickness = 1.5
            });
        }

        /// <summary>
        /// Places four labels evenly from the left edge to the right edge.
        /// </summary>
        private static void DrawTimeLabels(Canvas canvas, double w, double h, int count, double secondsPerSample)
        {
            for (int i = 0; i <= 3; i++)
            {
                double x = w * i / 3.0;
                // The caller gives its sampling interval. With 60 samples a second apart, the
                // labels read -60s, -40s, -20s and now, at x = 0, w/3, 2w/3 and w.
                int secsAgo = (int)((3 - i) * count * secondsPerSample / 3.0);
                canvas.Children.Add(new TextBlock
                {
                    Text = secsAgo == 0 ? "now" : $"-{secsAgo}s",
                    FontSize = 9,
                    Foreground = new SolidColorBrush(ThemeHelper.OverlayColor(120))
                });
                // Canvas.Children.Add appends, so the last TextBlock is the one just added.
                var tb = canvas.Children.OfType<TextBlock>().Last();
                Canvas.SetLeft(tb, x - 10);
                Canvas.SetTop(tb, h + 4);
            }
        }

        // ── Event Log ─────────────────────────────────────────────────────────

        private void AddEvent(string msg, Color col)
        {
            // Returns early when the log panel is not available.
            if (EventLog == null) return;
            var row = new Grid { Margin = new Thickness(0, 2, 0, 2) };
            // Time goes in a fixed 80 px column, and the message takes the remaining width and
            // wraps.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var time = new TextBlock
            {
                Text = DateTime.Now.ToString("HH:mm:ss"),
                FontSize = 11,
                FontFamily = new FontFamily("Consolas"),
                Foreground = new SolidColorBrush(Color.FromArgb(150, 160, 160, 200))
            };
            var txt = new TextBlock
            {
                Text = msg,
                FontSize = 11,
                Foreground = new SolidColorBrush(col),
                TextWrapping = TextWrapping.Wrap
            };
            Grid.SetColumn(time, 0); row.Children.Add(time);
            Grid.SetColumn(txt,  1); row.Children.Add(txt);

            // The newest entry goes at index 0. SaveSessionLog relies on this order and on each
            // row holding the time then the message.
            EventLog.Children.Insert(0, row);

            // Keep max 50 entries
            while (EventLog.Children.Count > 50)
                EventLog.Children.RemoveAt(EventLog.Children.Count - 1);

            // Tray notification for actual alerts
            bool isAlert = msg.Contains("High latency", StringComparison.OrdinalIgnoreCase)
                        || msg.Contains("Connection drop", StringComparison.OrdinalIgnoreCase)
                        || (msg.Contains("timed out", StringComparison.OrdinalIgnoreCase)
                            && msg.Contains("ping", StringComparison.OrdinalIgnoreCase));
            if (isAlert)
            {
                // Shown only when the application's main window is a MainWindow.
                if (Application.Current.MainWindow is MainWindow mw)
                    mw.ShowTrayAlert("WiFi Analyze Alert", msg);
            }
        }

        /// <summary>
        /// Redraws at the new size, which is also how the graphs first appear after layout.
        /// </summary>
        private void TrafficCanvas_SizeChanged(object s, SizeChangedEventArgs e) => DrawTrafficGraph();
        private void PingCanvas_SizeChanged(object s, SizeChangedEventArgs e)    => DrawPingGraph();

        private void ExportCsvBtn_Click(object sender, RoutedEventArgs e)
        {
            // Ensure export folder exists before the dialog opens
            string folder = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "WiFi Analyze");
            // A failure to create the folder is ignored, and the dialog still opens.
            try { System.IO.Directory.CreateDirectory(folder); } catch { }

            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter          = "CSV files|*.csv",
                InitialDirectory = folder,
                FileName        = $"diagnostics_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.csv"
            };
            // ShowDialog returns a nullable bool, so a cancel or null result aborts the export.
            if (dlg.ShowDialog() != true) return;

            var rows = new System.Text.StringBuilder();
            // Long format with one row per measurement. Each traffic sample gives two rows,
            // Download and Upload.
            rows.AppendLine("Timestamp,Type,Value,Unit");

            // Each queue is copied under its lock. Round-trip timestamps and invariant-culture
            // numbers keep the CSV parseable whatever the locale's decimal separator.
            lock (_pingHistory)
                foreach (var (t, ms) in _pingHistory.ToList())
                    rows.AppendLine($"{t:O},Ping,{ms.ToString(System.Globalization.CultureInfo.InvariantCulture)},ms");

            lock (_dnsHistory)
                foreach (var (t, ms) in _dnsHistory.ToList())
                    rows.AppendLine($"{t:O},DNS,{ms.ToString(System.Globalization.CultureInfo.InvariantCulture)},ms");

            lock (_trafficHistory)
                foreach (var (t, down, up) in _trafficHistory.ToList())
                {
                    rows.AppendLine($"{t:O},Download,{down.ToString(System.Globalization.CultureInfo.InvariantCulture)},Kbps");
                    rows.AppendLine($"{t:O},Upload,{up.ToString(System.Globalization.CultureInfo.InvariantCulture)},Kbps");
                }

            // Success or failure is reported through the event log. Neither message matches a
            // tray-alert phrase unless the exception text happens to.
            try { System.IO.File.WriteAllText(dlg.FileName, rows.ToString()); AddEvent($"📄 Diagnostics exported to {System.IO.Path.GetFileName(dlg.FileName)}", Color.FromRgb(102, 187, 106)); }
            catch (Exception ex) { AddEvent($"Export failed: {ex.Message}", Color.FromRgb(229, 57, 53)); }
        }

        private void AlertSettingsBtn_Click(object s, RoutedEventArgs e) =>
            AlertSettingsPanel.Visibility = Visibility.Visible;
        private void CloseAlertSettings_Click(object s, RoutedEventArgs e) =>
            AlertSettingsPanel.Visibility = Visibility.Collapsed;

        private void SignalThreshold_Changed(object s, RoutedPropertyChangedEventArgs<double> e)
        {
            if (SignalThresholdLabel == null) return;
            // The new value takes effect at the next signal check, which runs on about every fifth
            // ping.
            _signalThresholdDbm = SignalThresholdSlider.Value;
            SignalThresholdLabel.Text = $"{_signalThresholdDbm:F0} dBm";
        }

        private void PingThreshold_Changed(object s, RoutedPropertyChangedEventArgs<double> e)
        {
            if (PingThresholdLabel == null) return;
            // The new value is used by the next ping's latency alert, the status pill and the ping
            // graph's dashed line.
            _pingThresholdMs = PingThresholdSlider.Value;
            PingThresholdLabel.Text = $"{_pingThresholdMs:F0} ms";
        }

        // ── Formatting helpers ────────────────────────────────────────────────

        private static string FormatSpeed(double kbps)
        {
            // Uses decimal units. For example, 1,500 Kbps shows as "1.5 Mbps", and 2,000,000 Kbps
            // as "2.00 Gbps".
            if (kbps >= 1_000_000) return $"{kbps / 1_000_000:F2} Gbps";
            if (kbps >= 1000)      return $"{kbps / 1000:F1} Mbps";
            return $"{kbps:F0} Kbps";
        }

        private static string FormatBytes(long bytes)
        {
            // Uses binary units. For example, 1,572,864 bytes shows as "1.5 MB".
            if (bytes >= 1_073_741_824) return $"{bytes / 1_073_741_824.0:F2} GB";
            if (bytes >= 1_048_576)     return $"{bytes / 1_048_576.0:F1} MB";
            if (bytes >= 1024)          return $"{bytes / 1024.0:F0} KB";
            return $"{bytes} B";
        }

        // ── DNS Lookup Speed ──────────────────────────────────────────────────

        private void StartDnsTimer()
        {
            // First lookup after 3 s, then every 3 s.
            _dnsTimer = new Timer(async _ =>
            {
                // Returns -1 on failure, which is still queued. It takes a window slot but is
                // filtered out of the average and the graph.
                double ms = await MeasureDnsAsync();

                lock (_dnsHistory)
                {
                    _dnsHistory.Enqueue((DateTime.Now, ms));
                    while (_dnsHistory.Count > DnsSamples) _dnsHistory.Dequeue();
                }
                // A failed lookup (-1) never raises the maximum.
                if (ms > _dnsMax) _dnsMax = ms;

                Dispatcher.Invoke(() =>
                {
                    if (!_loaded) return;

                    double avg;
                    lock (_dnsHistory)
                    {
                        // The average uses only successful lookups. With every lookup in the
                        // window failed, it shows "--".
                        var valid = _dnsHistory.Where(x => x.Ms > 0).Select(x => x.Ms).ToList();
                        avg = valid.Count > 0 ? valid.Average() : 0;
                    }

                    DnsCurrentLabel.Text = ms > 0 ? $"{ms:F0} ms" : "Timeout";
                    // Bands are under 20 and under 50 ms. A failure shares the top band's color.
                    DnsCurrentLabel.Foreground = new SolidColorBrush(
                        ms <= 0  ? Color.FromRgb(229,57,53) :
                        ms < 20  ? Color.FromRgb(76,175,80) :
                        ms < 50  ? Color.FromRgb(251,192,45) : Color.FromRgb(229,57,53));
                    DnsAvgLabel.Text  = avg > 0 ? $"{avg:F0} ms" : "--";
                    DnsMaxLabel.Text  = _dnsMax > 0 ? $"{_dnsMax:F0} ms" : "--";

                    // The quality score is refreshed on the DNS cadence, using whatever ping data
                    // exists at that moment.
                    UpdateQualityScore();
                    DrawDnsGraph();
                });
            }, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// Times the whole call to resolve a fixed name, as wall-clock milliseconds. Any exception
        /// returns -1.
        /// </summary>
        private static async Task<double> MeasureDnsAsync()
        {
            try
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                await Dns.GetHostAddressesAsync("cloudflare.com");
                sw.Stop();
                return sw.Elapsed.TotalMilliseconds;
            }
            catch { return -1; }
        }

        // ── Connection Quality Score ──────────────────────────────────────────

        private void UpdateQualityScore()
        {
            if (!_loaded) return;

            double avgPing, avgDns;
            lock (_pingHistory)
                avgPing = _pingHistory.Count > 0 ? _pingHistory.Average(x => x.Ms) : 0;
            lock (_dnsHistory)
            {
                var valid = _dnsHistory.Where(x => x.Ms > 0).Select(x => x.Ms).ToList();
                avgDns = valid.Count > 0 ? valid.Average() : 0;
            }
            double lossPercent = _pingsSent > 0 ? _pingsFailed * 100.0 / _pingsSent : 0;

            // Combines the three figures into the integer score banded below.
            int score = ConnectionQualityHelper.ComputeQualityScore(avgPing, avgDns, lossPercent);

            // Thresholds are 90, 75, 55 and 35. For example, 80 reads "Good" and 34 reads "Very
            // Poor".
            string label = score >= 90 ? "Excellent"   :
                           score >= 75 ? "Good"        :
                           score >= 55 ? "Fair"        :
                           score >= 35 ? "Poor"        : "Very Poor";

            Color col = score >= 90 ? Color.FromRgb( 76,175, 80) :
                        score >= 75 ? Color.FromRgb(139,195, 74) :
                        score >= 55 ? Color.FromRgb(251,192, 45) :
                        score >= 35 ? Color.FromRgb(255,152,  0) : Color.FromRgb(229, 57, 53);

            QualityScoreLabel.Text = $"{score}/100 — {label}";
            QualityScoreLabel.Foreground = new SolidColorBrush(col);
            QualityDetailLabel.Text = $"Ping avg: {(avgPing > 0 ? $"{avgPing:F0} ms" : "--")}  " +
                                      $"DNS: {(avgDns > 0 ? $"{avgDns:F0} ms" : "--")}  " +
                                      $"Loss: {lossPercent:F1}%";
        }

        // ── DNS Graph ─────────────────────────────────────────────────────────

        private void DrawDnsGraph()
        {
            // Returns early when the DNS canvas is not available.
            if (DnsCanvas == null) return;
            DnsCanvas.Children.Clear();
            DnsYAxis.Children.Clear();
            double w = DnsCanvas.ActualWidth, h = DnsCanvas.ActualHeight;
            if (w <= 0 || h <= 0) return;

            List<double> values;
            lock (_dnsHistory)
                values = _dnsHistory.Where(v => v.Ms > 0).Select(v => v.Ms).ToList();
            if (values.Count < 2) return;

            // The scale is at least 50 ms, rounded up to one significant digit as in the ping
            // graph.
            double maxVal = Math.Max(50, values.Max());
            double niceMax = Math.Pow(10, Math.Floor(Math.Log10(maxVal)));
            maxVal = Math.Ceiling(maxVal / niceMax) * niceMax;

            DrawGraphGrid(DnsCanvas, DnsYAxis, w, h, maxVal, v => $"{v:F0}ms");
            // Unlike the other graphs, the DNS graph has no time labels.
            DrawLine(DnsCanvas, values, maxVal, w, h, Color.FromRgb(255, 167, 38), 40);
        }

        private void DnsCanvas_SizeChanged(object s, SizeChangedEventArgs e) => DrawDnsGraph();

        // ── Adapter Stats ─────────────────────────────────────────────────────

        private void StartAdapterTimer()
        {
            // Fills the panel right away, on the thread that called StartIfNeeded (the UI thread
            // when called from Loaded). Later updates come every 10 s through the Dispatcher.
            UpdateAdapterStats();
            _adapterTimer = new Timer(_ => Dispatcher.Invoke(UpdateAdapterStats),
                null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
        }

        private void UpdateAdapterStats()
        {
            if (!_loaded) return;
            try
            {
                // Uses the first wireless adapter that is up, whereas GetNetworkBytes sums all of
                // them.
                var nic = NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 &&
                                         n.OperationalStatus == OperationalStatus.Up);
                if (nic == null)
                {
                    AdapterNameLabel.Text = "Not connected";
                    LinkSpeedLabel.Text   = "--";
                    TotalRxLabel.Text     = "--";
                    TotalTxLabel.Text     = "--";
                    return;
                }
                var stats = nic.GetIPStatistics();
                AdapterNameLabel.Text = nic.Name;
                LinkSpeedLabel.Text   = FormatLinkSpeed(nic.Speed);
                // These are the adapter's own lifetime counters, not the session totals from the
                // traffic timer.
                TotalRxLabel.Text     = FormatBytes(stats.BytesReceived);
                // Any exception leaves the labels as they were.
                TotalTxLabel.Text     = FormatBytes(stats.BytesSent);
            }
            catch { }
        }

        /// <summary>
        /// Takes bits per second and rounds to whole units. For example, 866,700,000 shows as "867
        /// Mbps", and a zero or unknown speed shows "--".
        /// </summary>
        private static string FormatLinkSpeed(long bps)
        {
            if (bps <= 0) return "--";
            if (bps >= 1_000_000_000) return $"{bps / 1_000_000_000.0:F0} Gbps";
            if (bps >= 1_000_000)     return $"{bps / 1_000_000.0:F0} Mbps";
            return $"{bps / 1000.0:F0} Kbps";
        }

        // ── Uptime Counter ────────────────────────────────────────────────────

        private void UptimeStartBtn_Click(object sender, RoutedEventArgs e)
        {
            // One button toggles the counter. Stopping records why the run ended.
            if (_uptimeRunning)
            {
                StopUptimeTimer("Manually stopped");
            }
            else
            {
                StartUptimeTimer();
            }
        }

        private void StartUptimeTimer()
        {
            // Resets all run state so a restart begins a fresh stretch marked online.
            _uptimeRunning      = true;
            _uptimeStart        = DateTime.Now;
            _currentSessionStart = DateTime.Now;
            _wasOnline          = true;
            _currentUptimeDuration = TimeSpan.Zero;
            UptimeStartBtn.Content = "⏹  Stop";
            UptimeStatusLabel.Text = "Connected — monitoring";
            UptimeStatusDot.Foreground = new SolidColorBrush(Color.FromRgb(102, 187, 106));
            UptimeSubLabel.Text = $"Started {_uptimeStart:HH:mm:ss}";

            // The whole tick runs on the UI thread, so the state changes below never race each
            // other.
            _uptimeTimer = new Timer(_ =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (!_uptimeRunning) return;
                    // Measured from _uptimeStart, so the clock counts the whole run rather than
                    // the current stretch.
                    var elapsed = DateTime.Now - _uptimeStart;
                    UptimeClockLabel.Text = elapsed.ToString(@"hh\:mm\:ss");

                    // The online test depends on the connection-drop toggle. When it is set, the
                    // last ping result decides. Otherwise, any wireless adapter being up counts as
                    // online.
                    bool isOnline = _alertDisconnect ? (_lastPing >= 0) : IsNetworkUp();

                    // On a change to offline, the current stretch is closed and reported. A report
                    // is written only on this change and in StopUptimeTimer.
                    if (!isOnline && _wasOnline)
                    {
                        _wasOnline = false;
                        var sessionDuration = DateTime.Now - _currentSessionStart;
                        _currentUptimeDuration = sessionDuration;
                        // Writes the report synchronously inside this UI callback, and also opens
                        // it on success.
                        bool saved = SaveSessionLog(_currentSessionStart, sessionDuration, "Connection lost");
                        UptimeStatusLabel.Text = "⚠  Connection lost!";
                        UptimeStatusDot.Foreground = new SolidColorBrush(Color.FromRgb(229, 57, 53));
                        UptimeSubLabel.Text = $"Was up for {FormatDuration(sessionDuration)} — {(saved ? "log saved" : "log not saved")}";
                        // The text contains "Connection drop", so AddEvent also raises a tray
                        // alert.
                        AddEvent($"📋 Connection drop logged: was online for {FormatDuration(sessionDuration)}",
                                 Color.FromRgb(255, 152, 0));
                    }
                    else if (isOnline && !_wasOnline)
                    {
                        _wasOnline = true;
                        _currentSessionStart = DateTime.Now;
                        UptimeStatusLabel.Text = "Connected — monitoring";
                        UptimeStatusDot.Foreground = new SolidColorBrush(Color.FromRgb(102, 187, 106));
                        UptimeSubLabel.Text = $"Reconnected at {DateTime.Now:HH:mm:ss}";
                        AddEvent("✓ Connection restored — new uptime session started",
                                 Color.FromRgb(102, 187, 106));
                    }
                });
            }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        private void StopUptimeTimer(string reason)
        {
            // Disposing stops further ticks, and clearing the flag stops a tick already queued
            // from updating the labels.
            _uptimeTimer?.Dispose();
            _uptimeTimer = null;
            _uptimeRunning = false;

            // A report is written only if the run was online. When stopped during an outage, that
            // stretch was already reported when it dropped.
            if (_wasOnline)
            {
                var duration = DateTime.Now - _currentSessionStart;
                bool saved = SaveSessionLog(_currentSessionStart, duration, reason);
                UptimeSubLabel.Text = $"Final uptime: {FormatDuration(duration)} — {(saved ? "log saved" : "log not saved")}";
            }

            UptimeStartBtn.Content = "▶  Start";
            UptimeStatusLabel.Text = "Stopped";
            UptimeStatusDot.Foreground = new SolidColorBrush(Color.FromRgb(153, 153, 187));
            UptimeClockLabel.Text = "00:00:00";
        }

        /// <summary>Returns whether the report file was written, so callers do not claim a saved log.</summary>
        private bool SaveSessionLog(DateTime start, TimeSpan duration, string reason)
        {
            // Stays false unless the file write succeeds.
            bool saved = false;
            try
            {
                System.IO.Directory.CreateDirectory(LogFolder);
                // The file name uses the stretch's start time, to the second.
                string fileName = $"WiFiAnalyze_uptime_{start:yyyy-MM-dd_HH-mm-ss}.html";
                string filePath = System.IO.Path.Combine(LogFolder, fileName);

                var logEntries = new System.Text.StringBuilder();
                // Copies the top 30 log rows, which are the newest first because AddEvent inserts
                // at index 0.
                foreach (var child in EventLog.Children.Cast<FrameworkElement>().Take(30))
                {
                    if (child is Grid row)
                    {
                        string time = (row.Children[0] as TextBlock)?.Text ?? "";
                        string msg  = (row.Children[1] as TextBlock)?.Text ?? "";
                        // Rows are classed by the symbols they contain. "⚠ High latency" becomes
                        // alert, "✓ Connection restored" becomes good, and "📋 …" stays normal.
                        bool isAlert = msg.Contains("⚠") || msg.Contains("🔴");
                        bool isInfo  = msg.Contains("✓") || msg.Contains("▶");
                        string cls = isAlert ? "alert" : isInfo ? "good" : "normal";
                        logEntries.Append($"<tr class=\"{cls}\"><td class=\"time\">{HtmlEnc(time)}</td><td>{HtmlEnc(msg)}</td></tr>\n");
                    }
                }

                // Exact match against the reason string the uptime tick passes. Any other reason
                // renders as "Session Ended".
                bool isConnectionLost = reason == "Connection lost";
                string statusColor = isConnectionLost ? "#E53935" : "#43A047";
                string statusIcon  = isConnectionLost ? "⚠" : "✓";
                string statusTitle = isConnectionLost ? "Connection Lost" : "Session Ended";

                var html = new System.Text.StringBuilder();
                html.AppendLine("<!DOCTYPE html>");
                html.AppendLine("<html lang=\"en\"><head><meta charset=\"UTF-8\"/>");
                html.AppendLine("<title>WiFi Analyze - Uptime Report</title>");
                html.AppendLine("<style>");
                html.AppendLine("*{box-sizing:border-box;margin:0;padding:0}");
                html.AppendLine("body{font-family:'Segoe UI',Arial,sans-serif;background:#F0F2F8;color:#0F0F23}");
                html.AppendLine(".header{background:linear-gradient(135deg,#1565C0,#0D47A1);color:white;padding:32px 40px;display:flex;align-items:center;justify-content:space-between}");
                html.AppendLine(".header-icon{width:52px;height:52px;background:rgba(255,255,255,0.2);border-radius:12px;display:flex;align-items:center;justify-content:center;font-size:26px}");
                html.AppendLine(".header-left{display:flex;align-items:center;gap:16px}");
                html.AppendLine(".header-title{font-size:22px;font-weight:700}");
                html.AppendLine(".header-sub{font-size:13px;opacity:0.8;margin-top:2px}");
                html.AppendLine(".header-date{font-size:13px;opacity:0.7;text-align:right}");
                html.AppendLine(".content{max-width:860px;margin:32px auto;padding:0 24px 40px}");
                html.AppendLine($".status-banner{{background:white;border-radius:8px;padding:20px 24px;margin-bottom:24px;display:flex;align-items:center;gap:16px;box-shadow:0 2px 8px rgba(0,0,0,0.08)}}");
                html.AppendLine($".status-title{{font-size:18px;font-weight:700;color:{statusColor}}}");
                html.AppendLine(".status-sub{font-size:13px;color:#555577;margin-top:3px}");
                html.AppendLine(".status-icon{font-size:32px}");
                // A second .status-banner rule adds the left border in the status color. CSS
                // applies both rules.
                html.AppendLine($".status-banner{{border-left:5px solid {statusColor}}}");
                html.AppendLine(".metrics{display:grid;grid-template-columns:repeat(auto-fit,minmax(180px,1fr));gap:16px;margin-bottom:24px}");
                html.AppendLine(".metric{background:white;border-radius:8px;padding:18px 20px;box-shadow:0 2px 8px rgba(0,0,0,0.08)}");
                html.AppendLine(".metric-label{font-size:11px;font-weight:600;color:#9999BB;text-transform:uppercase;letter-spacing:0.5px;margin-bottom:6px}");
                html.AppendLine(".metric-value{font-size:20px;font-weight:700;color:#1565C0;font-family:Consolas,monospace}");
                html.AppendLine(".metric-sub{font-size:11px;color:#9999BB;margin-top:3px}");
                html.AppendLine(".section{background:white;border-radius:8px;padding:20px 24px;box-shadow:0 2px 8px rgba(0,0,0,0.08);margin-bottom:24px}");
                html.AppendLine(".section-title{font-size:11px;font-weight:600;color:#9999BB;text-transform:uppercase;letter-spacing:0.5px;margin-bottom:16px;border-bottom:1px solid #E8E8F0;padding-bottom:10px}");
                html.AppendLine("table{width:100%;border-collapse:collapse}");
                html.AppendLine("th{text-align:left;font-size:11px;font-weight:600;color:#9999BB;text-transform:uppercase;padding:8px 12px;border-bottom:2px solid #E8E8F0}");
                html.AppendLine("td{padding:8px 12px;font-size:13px;border-bottom:1px solid #F0F0F8;vertical-align:top}");
                html.AppendLine("td.time{font-family:Consolas,monospace;font-size:12px;color:#9999BB;white-space:nowrap;width:80px}");
                html.AppendLine("tr.alert td{color:#E53935}tr.good td{color:#43A047}tr.normal td{color:#0F0F23}");
                html.AppendLine("tr:last-child td{border-bottom:none}");
                html.AppendLine(".footer{text-align:center;font-size:12px;color:#9999BB;margin-top:32px;padding-top:16px;border-top:1px solid #E0E0EE}");
                html.AppendLine("</style></head><body>");
                html.AppendLine("<div class=\"header\"><div class=\"header-left\">");
                html.AppendLine("<div class=\"header-icon\">📶</div>");
                html.AppendLine("<div><div class=\"header-title\">WiFi Analyze</div>");
                html.AppendLine("<div class=\"header-sub\">Connection Uptime Report</div></div></div>");
                html.AppendLine($"<div class=\"header-date\">Generated: {System.DateTime.Now:dddd, dd MMMM yyyy}<br/>{System.DateTime.Now:HH:mm:ss}</div>");
                html.AppendLine("</div>");
                html.AppendLine("<div class=\"content\">");
                html.AppendLine($"<div class=\"status-banner\">");
                html.AppendLine($"<div class=\"status-icon\">{statusIcon}</div>");
                html.AppendLine($"<div><div class=\"status-title\">{statusTitle}</div>");
                html.AppendLine($"<div class=\"status-sub\">End reason: {HtmlEnc(reason)}</div></div>");
                html.AppendLine("</div>");
                html.AppendLine("<div class=\"metrics\">");
                html.AppendLine($"<div class=\"metric\"><div class=\"metric-label\">Session Duration</div><div class=\"metric-value\">{FormatDuration(duration)}</div><div class=\"metric-sub\">Connected uptime</div></div>");
                html.AppendLine($"<div class=\"metric\"><div class=\"metric-label\">Session Start</div><div class=\"metric-value\">{start:HH:mm:ss}</div><div class=\"metric-sub\">{start:dd MMM yyyy}</div></div>");
                html.AppendLine($"<div class=\"metric\"><div class=\"metric-label\">Session End</div><div class=\"metric-value\">{System.DateTime.Now:HH:mm:ss}</div><div class=\"metric-sub\">{System.DateTime.Now:dd MMM yyyy}</div></div>");
                html.AppendLine($"<div class=\"metric\"><div class=\"metric-label\">Ping Target</div><div class=\"metric-value\">{_pingTarget}</div><div class=\"metric-sub\">Monitoring server</div></div>");
                html.AppendLine("</div>");
                html.AppendLine("<div class=\"section\"><div class=\"section-title\">Event Log</div>");
                html.AppendLine("<table><tr><th>Time</th><th>Event</th></tr>");
                html.Append(logEntries);
                html.AppendLine("</table></div>");
                html.AppendLine($"<div class=\"footer\">WiFi Analyze &nbsp;&middot;&nbsp; Report generated {System.DateTime.Now:yyyy-MM-dd HH:mm:ss}</div>");
                html.AppendLine("</div></body></html>");

                // Written as UTF-8 so the emoji and symbols in the log survive.
                System.IO.File.WriteAllText(filePath, html.ToString(), System.Text.Encoding.UTF8);
                // Set before the record and the shell launch, so a failure to open the file still
                // counts as saved.
                saved = true;
                _uptimeSessions.Add(new UptimeSession(start, duration, reason));
                // Opens the report with the shell's default handler for .html files.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true });
            }
            catch { }
            // An exception at any earlier step returns false, and the callers then show "log not
            // saved".
            return saved;
        }

        private void UptimeLogBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The folder is created first so the shell has something to open even before any
                // report exists.
                System.IO.Directory.CreateDirectory(LogFolder);
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(LogFolder) { UseShellExecute = true });
            }
            catch { }
        }

        /// <summary>
        /// Used for the uptime online test when the drop alert is off. Any wireless adapter that is
        /// up counts, and an exception counts as offline.
        /// </summary>
        private static bool IsNetworkUp()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                    n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 &&
                    n.OperationalStatus == OperationalStatus.Up);
            }
            catch { return false; }
        }

        /// <summary>
        /// Replaces "&amp;" first, so the entities added by the later replacements are not escaped
        /// again.
        /// </summary>
        private static string HtmlEnc(string s) =>
            s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");

        /// <summary>
        /// Hours come from TotalHours, so 26 hours stays "26h". For example, 3,725 s gives "1h 2m
        /// 5s" and 125 s gives "2m 5s".
        /// </summary>
        private static string FormatDuration(TimeSpan t)
        {
            if (t.TotalHours >= 1)   return $"{(int)t.TotalHours}h {t.Minutes}m {t.Seconds}s";
            if (t.TotalMinutes >= 1) return $"{t.Minutes}m {t.Seconds}s";
            return $"{t.Seconds}s";
        }
    }
}
