/*
 * A WPF control that scans nearby Wi-Fi networks and draws each one as a bell curve of signal
 * strength over channel, with a side panel of congestion statistics. Each scan result from
 * WiFiScanService.ScanAsync replaces _networks and refreshes the per-band caches; DrawGraph and
 * UpdateAnalysisPanel then both read the same band-filtered list from GetFiltered. The selected
 * band, zoom factor and pan offset are shared by every drawing helper through ChToX and
 * GetChannelRange. Scanning starts only when StartIfNeeded is called, and nothing is drawn until
 * the Loaded event sets _loaded. When AppSettings.Current.AppMode is on, the current scan can be
 * saved as a JSON snapshot and reloaded as a baseline, which is overlaid as dashed curves and
 * compared by BSSID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading.Tasks;
using WiFiAnalyze.Models;
using WiFiAnalyze.Services;
using WiFiAnalyze.Helpers;

namespace WiFiAnalyze.Views
{
    public partial class AnalyzePage : UserControl
    {
        /// <summary>
        /// Every scan path (initial passes, the periodic timer and RefreshAsync) goes through this
        /// one service instance.
        /// </summary>
        private readonly WiFiScanService _svc = new();
        /// <summary>
        /// Created once, at the end of InitialScanAsync. Its callback runs off the UI thread, so
        /// all UI work in it is sent through Dispatcher.Invoke.
        /// </summary>
        private System.Threading.Timer? _timer;
        /// <summary>
        /// The latest live scan, replaced as a whole on each scan; GetFiltered reads it before
        /// falling back to the band cache.
        /// </summary>
        private List<WiFiNetworkModel> _networks = new();
        /// <summary>
        /// Guards StartIfNeeded so the initial scans and the periodic timer are set up only once.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Set by the Loaded handler. DrawGraph, UpdateAnalysisPanel and the mouse-wheel handler
        /// return early while it is false.
        /// </summary>
        private bool _loaded;

        // Per-band cache: keep last non-empty result per band so scan gaps show stale data
        private readonly Dictionary<string, List<WiFiNetworkModel>> _bandCache = new()
        {
            ["All"]    = new(),
            ["2.4 GHz"] = new(),
            ["5 GHz"]  = new(),
            ["6 GHz"]  = new(),
        };
        /// <summary>
        /// Holds the time each band's cache entry was last replaced with a non-empty list.
        /// </summary>
        private readonly Dictionary<string, DateTime> _bandCacheTime = new();
        /// <summary>
        /// Must match a _bandCache key, a BandLabel value or "All", because FilterByBand,
        /// GetChannelRange and FindBestChannel all compare against these exact strings.
        /// </summary>
        private string _band = "2.4 GHz";

        // Zoom + pan state
        private double _zoomFactor = 1.0;
        /// <summary>
        /// ClampPan keeps this between 0 and 1 − 1/_zoomFactor; at zoom 4, for example, the largest
        /// allowed offset is 0.75.
        /// </summary>
        private double _panOffsetX = 0.0;    // 0.0–1.0 normalised left edge of visible window
        /// <summary>
        /// True only between a mouse-down while zoomed in and the matching mouse-up; it also stops
        /// the zoom label from hiding mid-drag.
        /// </summary>
        private bool _isPanning = false;
        /// <summary>
        /// Cursor position at mouse-down. MouseMove measures the whole drag from here instead of
        /// adding up small deltas.
        /// </summary>
        private Point _panStart;
        /// <summary>
        /// Pan offset at mouse-down; each move sets the offset to this value minus the drag
        /// distance.
        /// </summary>
        private double _panStartOffset;

        // Zoom-label timer
        private System.Threading.Timer? _zoomLabelTimer;

        // Baseline (Expert Mode)
        private List<WiFiNetworkModel>? _baseline = null;
        /// <summary>
        /// The file name of the loaded snapshot, shown in the baseline banner.
        /// </summary>
        private string _baselineName = "";
        /// <summary>
        /// An empty loaded list still counts as a baseline for drawing and the diff, because those
        /// checks only test for null, but it does not count here.
        /// </summary>
        public bool HasBaselineLoaded => _baseline != null && _baseline.Count > 0;

        /// <summary>
        /// Twelve colours chosen by list position (i % 12), so the 13th network reuses the first
        /// colour. A network's colour can change between scans if its place in the list changes.
        /// </summary>
        private static readonly System.Windows.Media.Color[] Palette = new[]
        {
            Color.FromRgb(76, 175, 80),
            Color.FromRgb(33, 150, 243),
            Color.FromRgb(255, 152, 0),
            Color.FromRgb(233, 30, 99),
            Color.FromRgb(156, 39, 176),
            Color.FromRgb(0, 188, 212),
            Color.FromRgb(255, 235, 59),
            Color.FromRgb(121, 85, 72),
            Color.FromRgb(96, 125, 139),
            Color.FromRgb(139, 195, 74),
            Color.FromRgb(255, 87, 34),
            Color.FromRgb(63, 81, 181),
        };

        public AnalyzePage()
        {
            InitializeComponent();
            // Wired once here, not on Loaded, which fires again each time the page re-enters the
            // visual tree and would pile the handlers up.
            MouseWheel += Graph_MouseWheel;
            // Both checkboxes only affect DrawCurves, which reads their state on each redraw, so a
            // redraw is all a toggle needs.
            ShowLabels.Checked   += (_, _) => DrawGraph();
            ShowLabels.Unchecked += (_, _) => DrawGraph();
            ShowBssid.Checked    += (_, _) => DrawGraph();
            ShowBssid.Unchecked  += (_, _) => DrawGraph();
            // _loaded is set before ApplyExpertUi so that its own DrawGraph call is not skipped.
            Loaded += (_, __) =>
            {
                _loaded = true;
                ApplyExpertUi();
            };
        }

        /// <summary>
        /// Callers can call this any number of times; only the first call starts scanning.
        /// </summary>
        public void StartIfNeeded()
        {
            if (_started) return;
            _started = true;
            // The task is discarded, so the caller does not wait for the first scans to finish.
            _ = InitialScanAsync();
        }

        private async Task InitialScanAsync()
        {
            // Two quick scans on first open, then a periodic rescan.
            for (int pass = 0; pass < 2; pass++)
            {
                // Both initial passes run the same update sequence as the timer callback: replace
                // _networks, refresh the caches, redraw, then rebuild the panel.
                var results = await _svc.ScanAsync();
                Dispatcher.Invoke(() =>
                {
                    _networks = results;
                    UpdateBandCache(results);
                    DrawGraph();
                    UpdateAnalysisPanel();
                });
                // The 500 ms pause happens only between the first and second pass, not after the
                // second.
                if (pass == 0) await Task.Delay(500);
            }

            // The first tick comes 6 s after creation and then every 6 s. Because the callback is
            // an async lambda, the timer does not wait for one scan to finish before starting the
            // next tick.
            _timer = new System.Threading.Timer(async _ =>
            {
                var results = await _svc.ScanAsync();
                Dispatcher.Invoke(() =>
                {
                    _networks = results;
                    UpdateBandCache(results);
                    DrawGraph();
                    UpdateAnalysisPanel();
                });
            }, null, TimeSpan.FromSeconds(6), TimeSpan.FromSeconds(6));
        }

        /// <summary>
        /// A manual rescan that runs on the UI thread and shows LoadingPanel while ScanAsync is
        /// pending.
        /// </summary>
        public async Task RefreshAsync()
        {
            LoadingPanel.Visibility = Visibility.Visible;
            // The new list is cached before drawing, so GetFiltered can fall back to it on later
            // empty scans.
            _networks = await _svc.ScanAsync();
            UpdateBandCache(_networks);
            DrawGraph();
            UpdateAnalysisPanel();
            // DrawGraph has already collapsed the panel if the canvas had a size; this also covers
            // the case where it returned early.
            LoadingPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The settings argument is not read; the call only redraws with the current state.
        /// </summary>
        public void ApplyFilters(AppSettings s) => DrawGraph();

        /// <summary>
        /// Zoom and pan are reset because each band has its own channel range, so an old offset
        /// would point at a different part of the axis.
        /// </summary>
        private void BandCombo_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // If no ComboBoxItem is selected, the band falls back to "All".
            _band = (BandCombo.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "All";
            _zoomFactor = 1.0;
            _panOffsetX = 0.0;
            DrawGraph();
            UpdateAnalysisPanel();
        }
        /// <summary>
        /// Every coordinate comes from Graph.ActualWidth and ActualHeight, so any resize needs a
        /// full redraw.
        /// </summary>
        private void Graph_SizeChanged(object s, SizeChangedEventArgs e) => DrawGraph();

        // ─── Graph drawing ────────────────────────────────────────────────

        private void DrawGraph()
        {
            // Also guards against calls from the checkbox handlers or scan callbacks that arrive
            // before the control has been loaded.
            if (!_loaded) return;

            // Update baseline banner visibility (shows when in Expert Mode with a baseline loaded)
            BaselineBanner.Visibility = AppSettings.Current.AppMode && _baseline != null
                ? Visibility.Visible : Visibility.Collapsed;

            // Each redraw throws away every shape and label and rebuilds them from scratch;
            // nothing is updated in place.
            Graph.Children.Clear();
            YAxis.Children.Clear();

            double w = Graph.ActualWidth, h = Graph.ActualHeight;
            // Before layout the canvas has zero size, and every y position would collapse to 0.
            if (w <= 0 || h <= 0) return;

            // This may be cached data from an earlier scan if the latest scan found nothing on
            // this band.
            var filtered = GetFiltered();
            // Hidden as soon as there is a canvas to draw on, even when the filtered list is
            // empty.
            LoadingPanel.Visibility = System.Windows.Visibility.Collapsed;

            // Canvas children paint in the order they are added, so grid lines go first and end up
            // under the curves, and channel labels are added last so they sit on top.
            DrawGridLines(w, h);
            DrawYLabels(h);
            DrawCurves(filtered, w, h);
            DrawXLabels(w, h);

            // Top bar
            ConnLabel.Text = _networks.FirstOrDefault(n => n.IsConnected)?.DisplaySsid ?? "";
            // Counts the filtered list, so after a blank scan this can show cached networks for
            // the band.
            CountLabel.Text = $"{filtered.Count} networks";

            // Rating banner
            int cnt = filtered.Count;
            // Bands of the count: 0, 1, 2–3 is low, 4–7 is moderate, and 8 or more is high
            // congestion.
            RatingText.Text = cnt switch
            {
                0 => $"No networks detected on {_band}. Try refreshing.",
                1 => $"1 network on {_band}. No interference.",
                <4 => $"{filtered.Count} networks on {_band}. Low congestion.",
                <8 => $"{filtered.Count} networks on {_band}. Moderate congestion — see Help → Change Channel to fix this.",
                _ => $"{filtered.Count} networks on {_band}. High congestion. Strongly recommend switching channels. (See Help → Change Channel for instructions.)"
            };
        }

        /// <summary>
        /// Ten dashed lines at −10, −20 … −100 dBm, each placed with the same DbmToY mapping that
        /// the curves use.
        /// </summary>
        private void DrawGridLines(double w, double h)
        {
            for (int dbm = -10; dbm >= -100; dbm -= 10)
            {
                double y = DbmToY(dbm, h);
                // C# remainder keeps the sign, so −20 % 20 is 0 (a major line) and −30 % 20 is −10
                // (a minor line). Major lines get double the alpha and thickness.
                bool major = dbm % 20 == 0;
                Graph.Children.Add(new Line
                {
                    X1 = 0, Y1 = y, X2 = w, Y2 = y,
                    Stroke = new SolidColorBrush(Color.FromArgb(major ? (byte)50 : (byte)25, 180, 180, 220)),
                    StrokeThickness = major ? 1 : 0.5,
                    StrokeDashArray = new DoubleCollection { 4, 4 }
                });
            }
            // Bottom axis line
            Graph.Children.Add(new Line
            {
                X1 = 0, Y1 = h, X2 = w, Y2 = h,
                Stroke = new SolidColorBrush(Color.FromArgb(80, 180, 180, 220)),
                StrokeThickness = 1
            });
        }

        /// <summary>
        /// The y-axis is a separate canvas whose height is matched to the graph, so each label
        /// lines up with its grid line.
        /// </summary>
        private void DrawYLabels(double h)
        {
            YAxis.Height = h;
            for (int dbm = -10; dbm >= -100; dbm -= 10)
            {
                double y = DbmToY(dbm, h);
                var tb = new TextBlock
                {
                    Text = $"{dbm}",
                    FontSize = 10,
                    Foreground = new SolidColorBrush(ThemeHelper.OverlayColor(160))
                };
                // Moving up 7 px roughly centres the 10-pt text on the grid line.
                Canvas.SetTop(tb, y - 7);
                Canvas.SetLeft(tb, 0);
                YAxis.Children.Add(tb);
            }
        }

        /// <summary>
        /// Draws all network curves. Zoom and pan transform ch→x:
        ///   normalised = (ch - chMin) / (chMax - chMin)
        ///   visible    = (normalised - panOffsetX) / (1 / zoomFactor)
        ///   x          = PAD + visible * plotWidth
        /// When zoomFactor = 1 and panOffsetX = 0 this matches the original mapping.
        /// </summary>
        private void DrawCurves(List<WiFiNetworkModel> nets, double w, double h)
        {
            // Fixed per band and not affected by zoom; zooming only changes how ChToX maps
            // channels into pixels.
            var (chMin, chMax) = GetChannelRange();
            // Sigma uses the ORIGINAL (unzoomed) channel pitch so curve widths are preserved
            double sigma = chMax - chMin > 0 ? w / (chMax - chMin + 2) * 1.2 : w / 10;
            bool showLabels = ShowLabels.IsChecked == true;
            bool showBssid  = ShowBssid.IsChecked  == true;

            // ── Baseline overlay (Expert Mode) — drawn BEFORE current networks ──
            if (AppSettings.Current.AppMode && _baseline != null)
            {
                // The baseline is filtered with the same band string as the live data, so the
                // overlay shows the matching band of the snapshot.
                var baselineFiltered = FilterByBand(_baseline, _band);
                for (int i = 0; i < baselineFiltered.Count; i++)
                {
                    var n   = baselineFiltered[i];
                    // Baseline colours use their own index, so baseline curve i and live curve i
                    // share a colour even when they are different networks.
                    var col = Palette[i % Palette.Length];
                    DrawBaselineCurve(n, chMin, chMax, w, h, col);
                }
            }

            // Live curves are added after the baseline so they paint over the dashed overlay.
            for (int i = 0; i < nets.Count; i++)
            {
                var n   = nets[i];
                var col = Palette[i % Palette.Length];
                // When zoomed in, cx can fall well outside 0..w; WPF simply draws those points off
                // the canvas.
                double cx = ChToX(n.Channel, chMin, chMax, w);   // zoom-aware x position

                // Skip curves far off-screen when zoomed in (efficiency)
                if (_zoomFactor > 1.0 && (cx < -sigma * 2 || cx > w + sigma * 2)) continue;

                double py = DbmToY(n.SignalDbm, h);

                // The connected network gets twice the fill alpha and a thicker outline, so it
                // stands out from the rest.
                if (n.IsConnected)
                    DrawGaussian(cx, py, sigma, h, col, fillAlpha: 90, strokeThickness: 2.5);
                else
                    DrawGaussian(cx, py, sigma, h, col, fillAlpha: 45, strokeThickness: 1.5);

                if (showLabels)
                {
                    // The checkbox switches the label between the BSSID and the display SSID; only
                    // one of the two is shown.
                    string label = showBssid ? n.Bssid : n.DisplaySsid;
                    var tb = new TextBlock
                    {
                        Text       = label,
                        FontSize   = n.IsConnected ? 11 : 10,
                        FontWeight = n.IsConnected ? FontWeights.SemiBold : FontWeights.Normal,
                        Foreground = new SolidColorBrush(col),
                        MaxWidth   = 130,
                        TextTrimming = TextTrimming.CharacterEllipsis
                    };
                    // The left edge is clamped at 0 so labels for channels near the left edge are
                    // not placed at negative x.
                    Canvas.SetLeft(tb, Math.Max(0, cx - 50));
                    Canvas.SetTop(tb, Math.Max(0, py - 20));
                    Graph.Children.Add(tb);

                    var dbm = new TextBlock
                    {
                        Text       = $"{n.SignalDbm:F0} dBm",
                        FontSize   = 9,
                        Foreground = new SolidColorBrush(Color.FromArgb(180, col.R, col.G, col.B))
                    };
                    Canvas.SetLeft(dbm, Math.Max(0, cx - 20));
                    // The dBm text is kept at least 10 px from the top, so for very strong signals
                    // it sits just below the name label, which is clamped at 0.
                    Canvas.SetTop(dbm, Math.Max(10, py - 7));
                    Graph.Children.Add(dbm);
                }
            }
        }

        /// <summary>
        /// Draw a Gaussian (bell curve) polygon anchored at x-position cx.
        /// </summary>
        private void DrawGaussian(double cx, double peakY, double sigma, double h,
                                   Color col, byte fillAlpha, double strokeThickness)
        {
            // Peak height above the bottom axis. Signals at or below −100 dBm map to y ≥ h and are
            // not drawn.
            double amplitude = h - peakY;
            if (amplitude <= 0) return;

            var pts = new PointCollection();
            // At 3.5σ the curve is exp(−6.125) ≈ 0.2 % of its peak, so the ends meet the axis with
            // no visible step.
            double startX = cx - sigma * 3.5;

            // Left anchor
            pts.Add(new Point(startX, h));

            // One point per pixel, so a curve has about 7σ + 3 points, including the two anchors.
            for (double x = startX; x <= cx + sigma * 3.5; x += 1.0)
            {
                double g = amplitude * Math.Exp(-0.5 * Math.Pow((x - cx) / sigma, 2));
                pts.Add(new Point(x, h - g));
            }

            // Right anchor
            pts.Add(new Point(cx + sigma * 3.5, h));

            // A Polygon closes itself from the right anchor back to the left anchor along the
            // bottom axis, which gives the filled area under the curve.
            Graph.Children.Add(new Polygon
            {
                Points          = pts,
                Fill            = new SolidColorBrush(Color.FromArgb(fillAlpha, col.R, col.G, col.B)),
                Stroke          = new SolidColorBrush(col),
                StrokeThickness = strokeThickness
            });
        }

        /// <summary>
        /// Draws a dashed, semi-transparent Gaussian curve for the baseline network.
        /// Only used in Expert Mode when a baseline snapshot is loaded.
        /// </summary>
        private void DrawBaselineCurve(WiFiNetworkModel n, int chMin, int chMax, double w, double h, Color col)
        {
            // Uses the same σ formula as DrawCurves so baseline and live curves have the same
            // width.
            double sigma = chMax - chMin > 0 ? w / (chMax - chMin + 2) * 1.2 : w / 10;
            double cx    = ChToX(n.Channel, chMin, chMax, w);
            double py    = DbmToY(n.SignalDbm, h);
            double amp   = h - py;
            // Unlike live curves, baseline curves are not culled off-screen when zoomed in.
            if (amp <= 0) return;

            var pts = new PointCollection();
            double startX = cx - sigma * 3.5;
            // No left/right anchor for dashed overlay — open curve
            for (double x = startX; x <= cx + sigma * 3.5; x += 1.0)
            {
                double g = amp * Math.Exp(-0.5 * Math.Pow((x - cx) / sigma, 2));
                pts.Add(new Point(x, h - g));
            }

            // An open Polyline with no fill and half-alpha dashes, so live curves stay readable
            // underneath.
            Graph.Children.Add(new System.Windows.Shapes.Polyline
            {
                Points          = pts,
                Stroke          = new SolidColorBrush(Color.FromArgb(128, col.R, col.G, col.B)),
                StrokeThickness = 1.5,
                StrokeDashArray = new DoubleCollection { 4, 3 }
            });
        }

        /// <summary>
        /// Labels use the full channel range no matter the zoom; ChToX places the ones outside the
        /// visible window off the canvas.
        /// </summary>
        private void DrawXLabels(double w, double h)
        {
            var (chMin, chMax) = GetChannelRange();
            int range = chMax - chMin;
            // The step depends on the range width: 2.4 GHz (range 12) labels every channel, 5 GHz
            // (range 129) gives 36, 44, … 164, and "All" with 5 GHz gives 1, 9, 17, ….
            int step  = range <= 14 ? 1 : range <= 50 ? 4 : 8;

            // The last label can stop short of chMax when the step does not divide the range, as
            // with 164 instead of 165.
            for (int ch = chMin; ch <= chMax; ch += step)
            {
                double x = ChToX(ch, chMin, chMax, w);
                var tb = new TextBlock
                {
                    Text       = ch.ToString(),
                    FontSize   = 10,
                    Foreground = new SolidColorBrush(ThemeHelper.OverlayColor(160))
                };
                // Placed 4 px below the canvas height, so it sits under the bottom axis line and
                // is centred roughly on the channel.
                Canvas.SetLeft(tb, x - 8);
                Canvas.SetTop(tb, h + 4);
                Graph.Children.Add(tb);
            }
        }

        // ─── Analysis panel ───────────────────────────────────────────────

        private void UpdateAnalysisPanel()
        {
            // Reads the same GetFiltered list as DrawGraph, so the panel and the graph always show
            // the same networks.
            if (!_loaded) return;
            var nets = GetFiltered();
            // With no networks the panel is blanked, including any baseline diff rows from
            // earlier.
            if (nets.Count == 0)
            {
                RecommendChannel.Text = "--";
                RecommendReason.Text = "No networks detected on this band.";
                ChannelTable.Children.Clear();
                WarningsList.Children.Clear();
                NetworkSummary.Children.Clear();
                return;
            }

            // Recommendation
            var (bestCh, reason) = FindBestChannel(nets);
            // A channel of 0 means FindBestChannel had no candidate list, which happens for the 6
            // GHz band.
            RecommendChannel.Text = bestCh > 0 ? $"Channel {bestCh}" : "N/A";
            RecommendReason.Text = reason;

            // Channel usage table
            ChannelTable.Children.Clear();
            // One row per channel in use, in ascending channel order.
            var byChannel = nets.GroupBy(n => n.Channel).OrderBy(g => g.Key).ToList();
            // Never 0 here, because nets is non-empty, so the division below is safe.
            int maxCount = byChannel.Max(g => g.Count());
            foreach (var g in byChannel)
            {
                var row = new Grid { Margin = new Thickness(0, 2, 0, 2) };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });

                var chLabel = new TextBlock { Text = $"CH {g.Key}", FontSize = 11, Foreground = ThemeHelper.TextSecondary, FontWeight = FontWeights.SemiBold };
                chLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                // Bars are scaled against the busiest channel: counts of 4 and 1 give 160 px and
                // 40 px, with a 4 px minimum.
                double pct = g.Count() / (double)maxCount;
                var barBg = new Border { Background = new SolidColorBrush(ThemeHelper.OverlayColor(40)), Height = 14, CornerRadius = new CornerRadius(2), VerticalAlignment = System.Windows.VerticalAlignment.Center };
                var bar = new Border
                {
                    Background = new SolidColorBrush(g.Count() >= 3 ? Color.FromRgb(229, 57, 53) : g.Count() == 2 ? Color.FromRgb(255, 152, 0) : Color.FromRgb(76, 175, 80)),
                    Width = Math.Max(4, pct * 160),
                    Height = 14,
                    CornerRadius = new CornerRadius(2),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left
                };
                var barGrid = new Grid();
                barGrid.Children.Add(barBg);
                barGrid.Children.Add(bar);

                var countLabel = new TextBlock { Text = g.Count().ToString(), FontSize = 11, Foreground = ThemeHelper.TextSecondary, FontWeight = FontWeights.SemiBold, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Center };

                Grid.SetColumn(chLabel, 0);
                Grid.SetColumn(barGrid, 1);
                Grid.SetColumn(countLabel, 2);
                row.Children.Add(chLabel);
                row.Children.Add(barGrid);
                row.Children.Add(countLabel);
                ChannelTable.Children.Add(row);
            }

            // Warnings
            WarningsList.Children.Clear();
            // An empty warning list shows a single green all-clear entry instead.
            var warnings = BuildWarnings(nets);
            if (warnings.Count == 0)
                AddWarning("✓ No interference issues detected.", Color.FromRgb(76, 175, 80));
            else
                foreach (var (msg, accentCol) in warnings) AddWarning(msg, accentCol);

            // Network summary
            NetworkSummary.Children.Clear();
            var conn = nets.FirstOrDefault(n => n.IsConnected);
            AddSummaryRow("Total networks", nets.Count.ToString());
            AddSummaryRow("Connected to", conn?.DisplaySsid ?? "—");
            if (conn != null)
            {
                AddSummaryRow("Your channel", conn.Channel.ToString());
                AddSummaryRow("Your signal", $"{conn.SignalDbm:F0} dBm ({SignalHelper.GetQualityLabel(conn.SignalPercent)})");
                // Excludes the connected network itself, so this counts only neighbours on the
                // same channel.
                var onSame = nets.Count(n => n.Channel == conn.Channel && !n.IsConnected);
                AddSummaryRow("Others on same channel", onSame.ToString(), onSame >= 2 ? Color.FromRgb(255, 152, 0) : Color.FromRgb(76, 175, 80));
            }
            // Strongest of the networks you are not connected to; it is skipped if every filtered
            // network is the connected one.
            var strongest = nets.Where(n => !n.IsConnected).OrderByDescending(n => n.SignalDbm).FirstOrDefault();
            if (strongest != null)
                AddSummaryRow("Strongest nearby", $"{strongest.DisplaySsid} ({strongest.SignalDbm:F0} dBm)");

            // Expert Mode: baseline comparison diff in the network summary
            if (AppSettings.Current.AppMode && _baseline != null)
            {
                // A blank value makes this row a heading for the diff counts below.
                AddSummaryRow("vs Baseline", " ");  // section spacer
                var baselineFiltered = FilterByBand(_baseline, _band);
                // Networks with empty BSSIDs are left out. Keys compare case-insensitively, and
                // ToDictionary needs each BSSID to appear only once in each list.
                var currentByBssid  = nets.Where(n => !string.IsNullOrEmpty(n.Bssid))
                                          .ToDictionary(n => n.Bssid, StringComparer.OrdinalIgnoreCase);
                var baselineByBssid = baselineFiltered.Where(n => !string.IsNullOrEmpty(n.Bssid))
                                                      .ToDictionary(n => n.Bssid, StringComparer.OrdinalIgnoreCase);

                // For example, current {A, B, C} against baseline {B, C, D}, where C has moved
                // channel, gives 1 appeared, 1 disappeared and 1 changed.
                int newCount     = currentByBssid.Keys.Count(k => !baselineByBssid.ContainsKey(k));
                int missingCount = baselineByBssid.Keys.Count(k => !currentByBssid.ContainsKey(k));
                int changedCount = currentByBssid.Keys.Count(k =>
                    baselineByBssid.ContainsKey(k) && currentByBssid[k].Channel != baselineByBssid[k].Channel);

                AddSummaryRow("Appeared",  newCount.ToString());
                AddSummaryRow("Disappeared", missingCount.ToString());
                AddSummaryRow("Changed channel", changedCount.ToString());
            }
        }

        /// <summary>
        /// A box with a 3 px left bar in the accent colour and a faint tint of the same colour
        /// behind the wrapped message.
        /// </summary>
        private void AddWarning(string msg, Color accentCol)
        {
            var border = new Border
            {
                CornerRadius = new CornerRadius(4),
                Background = new SolidColorBrush(Color.FromArgb(30, accentCol.R, accentCol.G, accentCol.B)),
                BorderBrush = new SolidColorBrush(accentCol),
                BorderThickness = new Thickness(3, 0, 0, 0),
                Margin = new Thickness(0, 3, 0, 3),
                Padding = new Thickness(10, 7, 10, 7)
            };
            border.Child = new TextBlock { Text = msg, FontSize = 11, Foreground = ThemeHelper.TextPrimary, TextWrapping = TextWrapping.Wrap };
            WarningsList.Children.Add(border);
        }

        /// <summary>
        /// Label and value share the width equally; the value is right-aligned and wraps. Its
        /// colour falls back to the theme's primary text colour.
        /// </summary>
        private void AddSummaryRow(string label, string value, Color? valueColor = null)
        {
            var grid = new Grid { Margin = new Thickness(0, 3, 0, 3) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var labelTb = new TextBlock { Text = label, FontSize = 11, Foreground = new SolidColorBrush(ThemeHelper.TextSecondary.Color) };
            var valueTb = new TextBlock
            {
                Text       = value,
                FontSize   = 11,
                Foreground = new SolidColorBrush(valueColor ?? ThemeHelper.TextPrimary.Color),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                TextWrapping = TextWrapping.Wrap
            };

            Grid.SetColumn(labelTb, 0);
            Grid.SetColumn(valueTb, 1);
            grid.Children.Add(labelTb);
            grid.Children.Add(valueTb);
            NetworkSummary.Children.Add(grid);
        }

        // ─── Analysis helpers ─────────────────────────────────────────────

        /// <summary>
        /// Recommends best channel. Per non-overlapping channel theory:
        /// For 2.4 GHz only channels 1, 6, 11 are truly non-overlapping.
        /// For 5 GHz all channels are non-overlapping (36, 40, 44, 48, 149, 153, 157, 161 are commonly used globally).
        /// </summary>
        private (int channel, string reason) FindBestChannel(List<WiFiNetworkModel> nets)
        {
            // In "All" mode, one live 5 GHz network is enough to switch the recommendation to 5
            // GHz channels, even if most networks are on 2.4 GHz.
            if (_band == "5 GHz" || (_band == "All" && nets.Any(n => n.Band == WiFiBand.GHz5)))
            {
                var candidates = new[] { 36, 40, 44, 48, 149, 153, 157, 161 };
                var byCh = nets.GroupBy(n => n.Channel).ToDictionary(g => g.Key, g => g.Count());
                // OrderBy is stable, so ties go to the earlier candidate: with all eight channels
                // empty, 36 wins. Counts for channels outside the candidate list are ignored.
                var best = candidates.OrderBy(c => byCh.GetValueOrDefault(c, 0)).First();
                int cnt = byCh.GetValueOrDefault(best, 0);
                return (best, cnt == 0 ? $"Channel {best} is completely free on 5 GHz." : $"Channel {best} has the fewest networks ({cnt}).");
            }
            else if (_band == "2.4 GHz" || _band == "All")
            {
                // Only 1, 6 and 11 are considered on 2.4 GHz.
                int[] candidates = { 1, 6, 11 };
                var byCh = nets.GroupBy(n => n.Channel).ToDictionary(g => g.Key, g => g.Count());
                // Proximity-weighted score: penalise channels close to others too
                int best = candidates.OrderBy(ch =>
                {
                    // A candidate's score is the number of networks within 4 channels of it. For
                    // networks on 1, 3 and 6, channel 1 scores 2, channel 6 scores 2 and channel
                    // 11 scores 0, so 11 wins.
                    int score = 0;
                    foreach (var n in nets)
                    {
                        int d = Math.Abs(n.Channel - ch);
                        // Five or more channels apart counts as no overlap; for example, 6 and 11
                        // do not affect each other.
                        if (d < 5) score++;
                    }
                    return score;
                }).First();
                // This counts only networks on exactly that channel. With networks on 3 and 9,
                // channel 1 wins on its score of 1, and this count of 0 picks the "is free"
                // message.
                int cnt = byCh.GetValueOrDefault(best, 0);
                return (best, cnt == 0 ? $"Channel {best} is free. Best choice for 2.4 GHz." : $"Channel {best} has fewest overlapping networks.");
            }
            // Reached only for the 6 GHz band.
            return (0, "Switch to 2.4 GHz or 5 GHz view for a recommendation.");
        }

        /// <summary>
        /// Builds up to three kinds of warnings, in this order: one adjacent-channel overlap, each
        /// crowded channel, then a weak connection.
        /// </summary>
        private static List<(string msg, Color col)> BuildWarnings(List<WiFiNetworkModel> nets)
        {
            var warnings = new List<(string, Color)>();
            foreach (var n in nets)
            {
                // Only networks 1–4 channels away count; networks on the same channel are left to
                // the crowded check below.
                var overlapping = nets.Where(o => o != n && Math.Abs(o.Channel - n.Channel) < 5 && Math.Abs(o.Channel - n.Channel) > 0).ToList();
                if (overlapping.Any())
                {
                    warnings.Add(($"⚠ {n.DisplaySsid} (CH {n.Channel}) overlaps with {string.Join(", ", overlapping.Select(o => $"CH {o.Channel}"))}.", Color.FromRgb(255, 152, 0)));
                    // Stops after the first network that has any overlap, so there is at most one
                    // overlap warning, naming that network's neighbours.
                    break;
                }
            }
            // A channel is crowded if it has three or more networks and at least one is stronger
            // than −70 dBm.
            var crowded = nets.GroupBy(n => n.Channel).Where(g => g.Count() >= 3 && g.Any(n => n.SignalDbm > -70)).ToList();
            foreach (var g in crowded)
                warnings.Add(($"🔴 Channel {g.Key} has {g.Count()} networks — high interference risk.", Color.FromRgb(229, 57, 53)));

            var conn = nets.FirstOrDefault(n => n.IsConnected);
            // Uses the same −70 dBm limit; it is added only when a connected network is in the
            // filtered list.
            if (conn != null && conn.SignalDbm < -70)
                warnings.Add(($"📶 Your signal is weak ({conn.SignalDbm:F0} dBm). Consider moving closer to your router.", Color.FromRgb(255, 152, 0)));

            return warnings;
        }

        // ─── Network/channel helpers ──────────────────────────────────────

        private List<WiFiNetworkModel> GetFiltered()
        {
            // First try live results
            var live = FilterByBand(_networks, _band);
            // If live results are empty, the last non-empty result for the band is shown instead,
            // so a band keeps its old networks until a scan finds new ones there.
            if (live.Count > 0) return live;

            // Fall back to band cache when WiFi adapter is between scans
            if (_bandCache.TryGetValue(_band, out var cached) && cached.Count > 0)
                return cached;

            // Nothing cached: return the empty live result
            return live;
        }

        private static List<WiFiNetworkModel> FilterByBand(List<WiFiNetworkModel> src, string band)
        {
            // "All" returns a copy of the whole list.
            if (band == "All") return src.ToList();
            // A network is kept if its BandLabel matches the band string exactly. If its Band is
            // Unknown, it can still be kept by channel number (1–14 for 2.4 GHz, 36–177 for 5
            // GHz); there is no channel fallback for 6 GHz.
            return src.Where(n =>
            {
                // Primary classification from the network's band label
                if (n.BandLabel == band) return true;
                // Secondary: if Band enum is Unknown, use channel heuristic
                if (n.Band == WiFiBand.Unknown)
                {
                    // Networks with a known Band but a different label are never matched by
                    // channel.
                    if (band == "2.4 GHz" && n.Channel >= 1 && n.Channel <= 14)  return true;
                    if (band == "5 GHz"  && n.Channel >= 36 && n.Channel <= 177) return true;
                }
                return false;
            }).ToList();
        }

        /// <summary>
        /// Must run on every scan before GetFiltered is used, or the fallback would show older
        /// data.
        /// </summary>
        private void UpdateBandCache(List<WiFiNetworkModel> networks)
        {
            // Update "All" cache
            if (networks.Count > 0)
            {
                // Each cache entry is overwritten only with a non-empty list, so an empty scan
                // leaves all cached bands as they were.
                _bandCache["All"] = networks.ToList();
                _bandCacheTime["All"] = DateTime.Now;
            }

            // Update per-band caches
            foreach (var b in new[] { "2.4 GHz", "5 GHz", "6 GHz" })
            {
                // Uses the same filter as GetFiltered, so cached lists hold exactly what a live
                // filter would have returned.
                var filtered = FilterByBand(networks, b);
                if (filtered.Count > 0)
                {
                    _bandCache[b] = filtered;
                    _bandCacheTime[b] = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Returns the channel span of the x-axis for the current band; ChToX, DrawXLabels and the
        /// σ calculation all depend on it.
        /// </summary>
        private (int, int) GetChannelRange()
        {
            if (_band == "All")
            {
                // In "All" mode this checks live _networks, not the cache, so the axis can switch
                // between 1–13 and 1–165 from one scan to the next.
                if (_networks.Any(n => n.Band == WiFiBand.GHz5)) return (1, 165);
                return (1, 13);
            }
            return _band switch
            {
                "5 GHz" => (36, 165),
                "6 GHz" => (1, 233),
                _       => (1, 13)
            };
        }

        /// <summary>
        /// With w = 660, channel 6 on 2.4 GHz at zoom 1 gives norm 5/12 ≈ 0.417 and x ≈ 30 + 0.417
        /// × 600 = 280. At zoom 2 with pan 0.25 it becomes (0.417 − 0.25) / 0.5 ≈ 0.333, so x ≈
        /// 230.
        /// </summary>
        private double ChToX(int ch, int chMin, int chMax, double w)
        {
            const double PAD = 30;
            // Base position in [0..1]
            double norm = (double)(ch - chMin) / Math.Max(1, chMax - chMin);
            // Apply zoom + pan
            double visible = 1.0 / _zoomFactor;
            // Dividing by the visible fraction stretches the window [pan, pan + 1/zoom] across the
            // whole plot; channels outside it give values below 0 or above 1.
            double transformed = (norm - _panOffsetX) / visible;
            return PAD + transformed * (w - 2 * PAD);
        }

        /// <summary>Inverse of ChToX — convert pixel x to normalised [0..1] channel fraction.</summary>
        private double XToChFrac(double x, double w)
        {
            const double PAD = 30;
            // x = PAD maps to the pan offset and x = w − PAD maps to pan + 1/zoom.
            double transformed = (x - PAD) / (w - 2 * PAD);
            double visible = 1.0 / _zoomFactor;
            return _panOffsetX + transformed * visible;
        }

        /// <summary>
        /// −100 dBm maps to the bottom (y = h) and 0 dBm to the top; with h = 400, −65 dBm gives
        /// 400 × 0.65 = 260.
        /// </summary>
        private static double DbmToY(double dbm, double h)
            => h * (1.0 - ((dbm + 100.0) / 100.0));

        // ─── Zoom + Pan ───────────────────────────────────────────────────

        /// <summary>Scroll wheel: zoom in/out centred on cursor position.</summary>
        private void Graph_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (!_loaded) return;
            double w = Graph.ActualWidth;
            if (w <= 0) return;

            double oldZoom = _zoomFactor;
            // 1.25 × 0.8 = 1.0, so one notch in and one notch out returns to the same zoom.
            double delta   = e.Delta > 0 ? 1.25 : 0.80;   // scroll up = zoom in
            // Zoom is limited to between 1× and 10×.
            double newZoom = Math.Clamp(oldZoom * delta, 1.0, 10.0);
            // At either limit nothing changes, but the event is still marked handled and no redraw
            // happens.
            if (Math.Abs(newZoom - oldZoom) < 0.001) { e.Handled = true; return; }

            // Keep cursor position fixed while zooming
            const double PAD = 30;
            double plotW  = Math.Max(1, w - 2 * PAD);
            double cursorX = e.GetPosition(Graph).X;
            // Normalised x-fraction of cursor in current zoom state
            double cursorFrac = double.IsNaN(cursorX) ? 0.5 : Math.Clamp((cursorX - PAD) / plotW, 0.0, 1.0);
            // Absolute channel position at cursor
            double oldVisible = 1.0 / _zoomFactor;
            // The point under the cursor in unzoomed 0..1 terms. This value must stay under the
            // cursor after the zoom.
            double absFrac    = _panOffsetX + cursorFrac * oldVisible;

            // Apply new zoom, then adjust pan so cursor stays at same absolute position
            _zoomFactor = newZoom;
            double newVisible = 1.0 / newZoom;
            // For example, at zoom 1 with the cursor at the centre (0.5), zooming to 1.25 shows
            // 0.8 of the axis, so pan becomes 0.5 − 0.4 = 0.1.
            _panOffsetX = absFrac - cursorFrac * newVisible;
            ClampPan();

            DrawGraph();
            ShowZoomLabel();
            e.Handled = true;
        }

        /// <summary>Mouse down: start panning (only when zoomed in).</summary>
        private void Graph_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // At zoom 1 the whole range is already visible, so a click does not start a drag.
            if (_zoomFactor <= 1.0) return;
            _isPanning       = true;
            _panStart        = e.GetPosition(Graph);
            _panStartOffset  = _panOffsetX;
            // Capturing the mouse keeps move and up events coming even when the cursor leaves the
            // canvas during a drag.
            Graph.CaptureMouse();
            Graph.Cursor = System.Windows.Input.Cursors.SizeWE;
            e.Handled = true;
        }

        /// <summary>Mouse move: pan the graph by dragging.</summary>
        private void Graph_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!_isPanning) return;
            const double PAD = 30;
            double plotW = Math.Max(1, Graph.ActualWidth - 2 * PAD);
            // Measured from the mouse-down point each time, so the offset does not drift across
            // many move events.
            double dx    = e.GetPosition(Graph).X - _panStart.X;
            // How many channel-units the drag shifted us
            double chShift    = dx / plotW;        // in [0..1] normalised channel space
            // With a 600 px plot at zoom 4, dragging 120 px moves the view by 0.2 / 4 = 0.05 of
            // the full range.
            double visibleFrac = chShift / _zoomFactor;  // convert to absolute shift
            // Dragging right lowers the offset, which brings lower channels into view, so the
            // content follows the cursor.
            _panOffsetX = _panStartOffset - visibleFrac;
            ClampPan();
            DrawGraph();
        }

        /// <summary>Mouse up: stop panning.</summary>
        private void Graph_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!_isPanning) return;
            _isPanning = false;
            Graph.ReleaseMouseCapture();
            // Puts back the crosshair cursor in place of the resize cursor set on mouse-down.
            Graph.Cursor = System.Windows.Input.Cursors.Cross;
        }

        /// <summary>Reset Zoom: restore to 1.0x and centre.</summary>
        private void ResetZoom_Click(object sender, RoutedEventArgs e)
        {
            _zoomFactor = 1.0;
            _panOffsetX = 0.0;
            DrawGraph();
            // The label is hidden straight away instead of waiting for its timer.
            if (ZoomLabel != null) ZoomLabel.Visibility = Visibility.Collapsed;
        }

        /// <summary>Ensure pan window stays within valid range.</summary>
        private void ClampPan()
        {
            // At zoom 1 the upper limit is 0, so the offset is always 0; at zoom 2 it can range
            // from 0 to 0.5.
            double visible = 1.0 / _zoomFactor;
            _panOffsetX = Math.Clamp(_panOffsetX, 0.0, Math.Max(0.0, 1.0 - visible));
        }

        /// <summary>Show zoom-level label for 3 seconds after change.</summary>
        private void ShowZoomLabel()
        {
            if (ZoomLabel == null || ZoomText == null) return;
            ZoomText.Text = $"Zoom {_zoomFactor:F1}×  (scroll to zoom · drag to pan · Reset Zoom to reset)";
            ZoomLabel.Visibility = Visibility.Visible;

            // Disposing the earlier timer means each zoom change restarts the 3 s countdown.
            _zoomLabelTimer?.Dispose();
            // A one-shot timer that hides the label on the UI thread unless a drag is still in
            // progress.
            _zoomLabelTimer = new System.Threading.Timer(_ =>
                Dispatcher.Invoke(() => { if (!_isPanning && ZoomLabel != null) ZoomLabel.Visibility = Visibility.Collapsed; }),
                null, TimeSpan.FromSeconds(3), System.Threading.Timeout.InfiniteTimeSpan);
        }

        private void HowToChangeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing if the main window is not a MainWindow.
            if (Application.Current.MainWindow is MainWindow mw)
            {
                mw.NavigateToHelp("ChangeChannel");
            }
        }

        // ─── Expert Mode UI ──────────────────────────────────────────────────

        /// <summary>
        /// Public method called by MainWindow after AppMode changes.
        /// Shows/hides Expert mode UI elements and triggers a graph redraw.
        /// </summary>
        public void ApplyExpertUi()
        {
            // Can be called by MainWindow before the page has loaded; the redraw at the end waits
            // for _loaded.
            bool expert = AppSettings.Current.AppMode;

            ExpertModeBanner.Visibility = expert ? Visibility.Visible : Visibility.Collapsed;

            // Baseline banner: only visible in expert mode when a baseline is loaded
            BaselineBanner.Visibility = (expert && _baseline != null)
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Clear baseline reference when leaving Expert Mode
            if (!expert)
            {
                // Leaving Expert Mode drops the baseline, so it has to be loaded again after
                // switching back.
                _baseline     = null;
                _baselineName = "";
            }

            if (_loaded) DrawGraph();
        }

        /// <summary>
        /// Save the current scan results as a JSON snapshot.
        /// Only available in Expert Mode (save button is hidden otherwise).
        /// The exported format is a list of WiFiNetworkModel and is what LoadBaseline expects.
        /// </summary>
        private void SaveSnapshot_Click(object sender, RoutedEventArgs e)
        {
            // Guards against the handler running while Expert Mode is off, even though the button
            // is normally hidden then.
            if (!AppSettings.Current.AppMode) return;

            string defaultDir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "WiFi Analyze", "Snapshots");

            // Failure to create the folder is ignored; the dialog still opens.
            try { System.IO.Directory.CreateDirectory(defaultDir); } catch { }

            // The default file name carries a timestamp to the second, so repeated saves do not
            // collide.
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter           = "JSON files|*.json",
                InitialDirectory = defaultDir,
                DefaultExt       = ".json",
                FileName         = $"snapshot_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.json"
            };

            if (dialog.ShowDialog() != true) return;

            try
            {
                // Saves the full live list for all bands, not just the band on screen;
                // LoadBaseline reads the same list format.
                string json = System.Text.Json.JsonSerializer.Serialize(_networks,
                    new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
                System.IO.File.WriteAllText(dialog.FileName, json);
                // Status goes into CountLabel and is replaced the next time DrawGraph runs.
                CountLabel.Text = $"Snapshot saved: {System.IO.Path.GetFileName(dialog.FileName)}";
            }
            catch (Exception ex)
            {
                CountLabel.Text = $"Snapshot save failed: {ex.Message}";
            }
        }

        /// <summary>
        /// Load a baseline snapshot (JSON array of WiFiNetworkModel from a prior scan).
        /// The loaded networks are rendered as dashed overlay curves when in Expert Mode.
        /// </summary>
        private void LoadBaseline_Click(object sender, RoutedEventArgs e)
        {
            if (!AppSettings.Current.AppMode) return;

            string defaultDir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "WiFi Analyze", "Snapshots");

            try { System.IO.Directory.CreateDirectory(defaultDir); } catch { }

            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter            = "JSON files|*.json",
                InitialDirectory  = defaultDir
            };

            if (dialog.ShowDialog() != true) return;

            try
            {
                string json    = System.IO.File.ReadAllText(dialog.FileName);
                // A JSON null gives an empty list, which still counts as a loaded baseline for
                // drawing. If reading or parsing throws, the earlier baseline is kept.
                _baseline      = System.Text.Json.JsonSerializer.Deserialize<List<WiFiNetworkModel>>(json) ?? new();
                _baselineName  = System.IO.Path.GetFileName(dialog.FileName);

                // The banner shows the total number of networks in the file, across all bands.
                BaselineBannerText.Text    = $"Baseline loaded: {_baselineName} — {_baseline.Count} networks";
                BaselineBanner.Visibility  = Visibility.Visible;

                DrawGraph();
                UpdateAnalysisPanel();

                // Refresh the pill in MainWindow
                if (Application.Current.MainWindow is MainWindow mw)
                    mw.RefreshExpertBaselinePill();
            }
            catch (Exception ex)
            {
                // Errors are shown in CountLabel, where the next redraw replaces them.
                CountLabel.Text = $"Baseline load failed: {ex.Message}";
            }
        }

        private void ClearBaseline_Click(object sender, RoutedEventArgs e)
        {
            // Clears the baseline in Expert Mode as well, then redraws the graph and panel without
            // the overlay or diff rows.
            _baseline     = null;
            _baselineName = "";
            BaselineBanner.Visibility = Visibility.Collapsed;
            DrawGraph();
            UpdateAnalysisPanel();

            // Refresh the pill in MainWindow
            if (Application.Current.MainWindow is MainWindow mw)
                mw.RefreshExpertBaselinePill();
        }
    }
}
