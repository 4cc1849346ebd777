/*
 * Backs the settings page. It reads the shared AppSettings instance into the page's combo boxes,
 * radio buttons, sliders and check boxes. Each user edit is written straight back into that
 * instance, and the page shows it as unsaved until Save persists it. The Loaded handler sets the
 * order: adapter list, then values, then event hooks, so the first fill can find the saved adapter
 * and does not count as an edit. A _loading flag silences the hooks whenever code pushes values
 * into the controls. The page also builds a system status list, drives the Expert Mode toggle and
 * swaps the application's theme brushes in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WiFiAnalyze.Models;

namespace WiFiAnalyze.Views
{
    public partial class SettingsPage : UserControl
    {
        /// <summary>
        /// Captured once from AppSettings.Current when the type initializes. Every handler on this
        /// page edits this same object, so other code reading it sees edits before they are saved.
        /// </summary>
        public static AppSettings Current { get; } = AppSettings.Current;
        /// <summary>
        /// True while code, not the user, is setting control values. Every change handler checks it
        /// first, so a programmatic fill neither writes back nor enables Save.
        /// </summary>
        private bool _loading = false;

        public SettingsPage()
        {
            InitializeComponent();
            // Setup waits for Loaded, so the named controls exist and the dispatcher is running
            // when they are filled.
            Loaded += SettingsPage_Loaded;
        }

        /// <summary>
        /// Adapters must be listed before LoadAllValues looks up the saved adapter by name. Values
        /// must be loaded before WireEvents, so the first fill cannot fire any edit handlers.
        /// </summary>
        private async void SettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            await PopulateAdaptersAsync();
            LoadAllValues();
            WireEvents();
            BuildSystemStatus();
            ApplyThemeNow();
            RefreshExpertToggleBtn();
        }

        /// <summary>
        /// Called on first load and again after Reset. On that second call the handlers are already
        /// attached, so the _loading guard is what keeps these assignments from marking the page
        /// dirty.
        /// </summary>
        private void LoadAllValues()
        {
            _loading = true;
            // Only the exact string "Light" selects index 1; any other value shows index 0.
            ThemeCombo.SelectedIndex = Current.Theme == "Light" ? 1 : 0;
            RbTriad.IsChecked = Current.ColorScheme == "Triad";
            RbAccent.IsChecked = Current.ColorScheme == "Accent";
            // Any scheme other than "Triad" or "Accent" checks Complement.
            RbComplement.IsChecked = Current.ColorScheme is not ("Triad" or "Accent");
            // An adapter that is no longer listed falls back to Auto-detect.
            AdapterCombo.SelectedIndex = Math.Max(0, AdapterCombo.Items.Cast<ComboBoxItem>()
                .ToList().FindIndex(i => i.Content as string == Current.WiFiAdapter));
            // Each label is formatted the same way its slider handler formats it, so the text
            // matches whether it came from load or from dragging.
            IntervalSlider.Value = Current.IntervalDelaySec;
            IntervalLabel.Text = FormatSeconds(Current.IntervalDelaySec);
            LowerDbmSlider.Value = Current.LowerBorderDbm;
            LowerDbmLabel.Text = $"{Current.LowerBorderDbm} dBm";
            BeeperSlider.Value = Current.BeeperVolume;
            BeeperLabel.Text = $"{Current.BeeperVolume} %";
            OpacSlider.Value = Current.MinimalOpacityPct;
            OpacLabel.Text = $"{Current.MinimalOpacityPct} %";
            GraphTimeSlider.Value = Current.MaxGraphTimeSec;
            GraphTimeLabel.Text = $"{Current.MaxGraphTimeSec} sec";
            TrapezoidCb.IsChecked = Current.GraphAsTrapezoid;
            EncCb.IsChecked = Current.AlwaysShowEncryption;
            SortCb.IsChecked = Current.AutoSortNetworkList;
            // A fresh load has nothing to save, so the button starts disabled and any old status
            // message is cleared.
            SaveBtn.IsEnabled = false;
            SavedLabel.Text = "";
            _loading = false;
        }

        /// <summary>
        /// Each handler copies the control's value into Current and calls MarkChanged. Nothing
        /// reaches disk until Save or Reset.
        /// </summary>
        private void WireEvents()
        {
            ThemeCombo.SelectionChanged += (_, __) =>
            {
                // Theme is the one setting applied at once, before Save, so the user can preview
                // it.
                if (_loading) return;
                Current.Theme = ThemeCombo.SelectedIndex == 1 ? "Light" : "Dark";
                ApplyThemeNow(); MarkChanged();
            };
            RbTriad.Checked += (_, __) => { if (!_loading) { Current.ColorScheme = "Triad"; MarkChanged(); } };
            RbComplement.Checked += (_, __) => { if (!_loading) { Current.ColorScheme = "Complement"; MarkChanged(); } };
            RbAccent.Checked += (_, __) => { if (!_loading) { Current.ColorScheme = "Accent"; MarkChanged(); } };

            AdapterCombo.SelectionChanged += (_, __) =>
            {
                if (_loading) return;
                // Stores the visible adapter name. With no ComboBoxItem selected it falls back to
                // the "Auto-detect" label.
                Current.WiFiAdapter = (AdapterCombo.SelectedItem as ComboBoxItem)?.Content as string ?? "Auto-detect";
                MarkChanged();
            };
            // The (int) cast truncates, so a slider value of 4.7 is stored as 4. A value of 0
            // shows the "Off" text from FormatSeconds.
            IntervalSlider.ValueChanged += (_, __) => { if (_loading) return; int v = (int)IntervalSlider.Value; IntervalLabel.Text = FormatSeconds(v); Current.IntervalDelaySec = v; MarkChanged(); };
            LowerDbmSlider.ValueChanged += (_, __) => { if (_loading) return; int v = (int)LowerDbmSlider.Value; LowerDbmLabel.Text = $"{v} dBm"; Current.LowerBorderDbm = v; MarkChanged(); };
            BeeperSlider.ValueChanged += (_, __) => { if (_loading) return; int v = (int)BeeperSlider.Value; BeeperLabel.Text = $"{v} %"; Current.BeeperVolume = v; MarkChanged(); };
            OpacSlider.ValueChanged += (_, __) => { if (_loading) return; int v = (int)OpacSlider.Value; OpacLabel.Text = $"{v} %"; Current.MinimalOpacityPct = v; MarkChanged(); };
            GraphTimeSlider.ValueChanged += (_, __) => { if (_loading) return; int v = (int)GraphTimeSlider.Value; GraphTimeLabel.Text = $"{v} sec"; Current.MaxGraphTimeSec = v; MarkChanged(); };
            TrapezoidCb.Checked += (_, __) => { if (!_loading) { Current.GraphAsTrapezoid = true; MarkChanged(); } };
            TrapezoidCb.Unchecked += (_, __) => { if (!_loading) { Current.GraphAsTrapezoid = false; MarkChanged(); } };
            EncCb.Checked += (_, __) => { if (!_loading) { Current.AlwaysShowEncryption = true; MarkChanged(); } };
            EncCb.Unchecked += (_, __) => { if (!_loading) { Current.AlwaysShowEncryption = false; MarkChanged(); } };
            SortCb.Checked += (_, __) => { if (!_loading) { Current.AutoSortNetworkList = true; MarkChanged(); } };
            SortCb.Unchecked += (_, __) => { if (!_loading) { Current.AutoSortNetworkList = false; MarkChanged(); } };
            ResetBtn.Click += ResetBtn_Click;
            SaveBtn.Click += SaveBtn_Click;
        }

        /// <summary>
        /// Public so it can also be called from outside the page.
        /// </summary>
        public void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Persists everything edited so far, including changes already applied live such as
            // the theme.
            Current.Save();
            ShowSaved("✓  Settings saved");
            // Only acts when the main window is a MainWindow; otherwise the page stays open after
            // saving.
            if (Application.Current.MainWindow is MainWindow mw) mw.CloseSettingsOverlay();
        }
        /// <summary>
        /// Marks pending, unsaved edits with a fixed warning brush and enables Save.
        /// </summary>
        private void MarkChanged() { SaveBtn.IsEnabled = true; SavedLabel.Text = "Unsaved changes — press Save"; SavedLabel.Foreground = new SolidColorBrush(Color.FromRgb(255, 152, 0)); }
        /// <summary>
        /// Disposes any earlier timer, so only the latest message is cleared. The timer fires once
        /// after 4 seconds on a pool thread, because its period is InfiniteTimeSpan.
        /// Dispatcher.Invoke moves the clear onto the UI thread.
        /// </summary>
        private void ShowSaved(string msg) { SavedLabel.Text = msg; SavedLabel.Foreground = new SolidColorBrush(Color.FromRgb(102, 187, 106)); SaveBtn.IsEnabled = false; _savedFadeTimer?.Dispose(); _savedFadeTimer = new System.Threading.Timer(_ => Dispatcher.Invoke(() => SavedLabel.Text = ""), null, TimeSpan.FromSeconds(4), System.Threading.Timeout.InfiniteTimeSpan); }
        /// <summary>
        /// Holds the pending clear so a later ShowSaved can cancel it.
        /// </summary>
        private System.Threading.Timer? _savedFadeTimer;
        /// <summary>
        /// Order matters. Defaults are saved first, and LoadAllValues then refreshes the controls
        /// under _loading, leaving Save disabled. The theme is reapplied because ResetDefaults may
        /// have changed it.
        /// </summary>
        private void ResetBtn_Click(object sender, RoutedEventArgs e) { Current.ResetDefaults(); Current.Save(); LoadAllValues(); ApplyThemeNow(); ShowSaved("✓  Reset to defaults and saved"); }

        /// <summary>
        /// "Auto-detect" is always item 0, and LoadAllValues falls back to that index.
        /// Wireless80211 interfaces are appended in enumeration order, listed by display name. If
        /// enumeration throws, only Auto-detect remains.
        /// </summary>
        private async Task PopulateAdaptersAsync()
        {
            AdapterCombo.Items.Clear();
            AdapterCombo.Items.Add(new ComboBoxItem { Content = "Auto-detect" });
            try { foreach (var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211)) AdapterCombo.Items.Add(new ComboBoxItem { Content = nic.Name }); }
            catch { }
            AdapterCombo.SelectedIndex = 0;
            // The method contains no real asynchronous work, so the await finishes at once.
            await Task.CompletedTask;
        }

        // ── System Status ─────────────────────────────────────

        public void BuildSystemStatus()
        {
            // Clears and rebuilds the panel, so calling it again shows fresh results instead of
            // duplicate rows.
            StatusPanel.Children.Clear();

            // Each row holds a label, a pass flag, the text to show and an optional help link.
            // Only the .NET and Windows rows can carry a link, and only when they fail.
            var rows = new List<(string label, bool ok, string value, string? fixUrl)>();

            // .NET version
            var dotnetVer = System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;
            // Passes when the framework description contains "8." or "9." anywhere.
            bool dotnetOk = dotnetVer.Contains("8.") || dotnetVer.Contains("9.");
            rows.Add((".NET Runtime", dotnetOk, dotnetVer, dotnetOk ? null : "https://dotnet.microsoft.com/download/dotnet/8.0"));

            // Windows version
            var winVer = System.Environment.OSVersion.Version;
            bool winOk = winVer.Major >= 10;
            // Build 22631 with major version 10 shows as "Windows 11 (Build 22631)". Build 19045
            // shows as "Windows 10 (Build 19045)".
            string winName = winVer.Major == 10 && winVer.Build >= 22000 ? "Windows 11" : $"Windows {winVer.Major}";
            string winVal = $"{winName} (Build {winVer.Build})";
            rows.Add(("Windows version", winOk, winVal, winOk ? null : "https://microsoft.com/windows"));

            // WiFi adapter
            bool hasWifi = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Any(n => n.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211);
            rows.Add(("WiFi adapter", hasWifi, hasWifi ? "Detected" : "No adapter found — scanning disabled", null));

            // Internet
            bool hasInternet = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Any(n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                          n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback);
            // Counts as connected when any non-loopback interface is Up. No remote host is
            // contacted.
            rows.Add(("Internet access", hasInternet, hasInternet ? "Connected" : "No connection — Speed Test unavailable", null));

            // App version
            var asmVer = Assembly.GetExecutingAssembly().GetName().Version;
            // Always passes. A missing assembly version is shown as v1.0.
            rows.Add(("WiFi Analyze", true, $"v{asmVer?.Major ?? 1}.{asmVer?.Minor ?? 0}", null));

            // Overall ok
            bool allOk = rows.All(r => r.ok);
            // All rows passing picks one colour set, and any failure picks the other. The
            // background uses the border's colour at alpha 20 of 255, so it is faint.
            StatusBorder.Background = new SolidColorBrush(Color.FromArgb(20, allOk ? (byte)46 : (byte)229, allOk ? (byte)125 : (byte)57, allOk ? (byte)50 : (byte)53));
            StatusBorder.BorderBrush = new SolidColorBrush(allOk ? Color.FromRgb(46, 125, 50) : Color.FromRgb(229, 57, 53));

            foreach (var (label, ok, value, fixUrl) in rows)
            {
                // Columns are a 20 px icon, a 160 px label, the value filling the remaining width,
                // and, only for rows with a link, a 48 px link column.
                var grid = new Grid { Margin = new Thickness(0, 4, 0, 4) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });   // icon
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });  // label
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // value
                if (fixUrl != null)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) }); // fix link

                // Icon dot
                var dot = new System.Windows.Shapes.Ellipse
                {
                    Width = 10, Height = 10,
                    Fill = new SolidColorBrush(ok ? Color.FromRgb(76, 175, 80) : Color.FromRgb(229, 57, 53)),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(dot, 0);
                grid.Children.Add(dot);

                // Reads the TextPrimary brush once. If that key is missing or is not a
                // SolidColorBrush, white is used. Rows keep this brush object even if
                // ApplyThemeNow later replaces the resource.
                var lbl = new TextBlock { Text = label, FontSize = 12, Foreground = (Application.Current.Resources["TextPrimary"] as SolidColorBrush) ?? new SolidColorBrush(Colors.White), VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(lbl, 1);
                grid.Children.Add(lbl);

                // A failing row's value is drawn in the same fixed brush as its dot.
                var val = new TextBlock { Text = value, FontSize = 12, Foreground = ok ? (Application.Current.Resources["TextPrimary"] as SolidColorBrush) ?? new SolidColorBrush(Colors.White) : new SolidColorBrush(Color.FromRgb(229, 57, 53)), TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(val, 2);
                grid.Children.Add(val);

                if (fixUrl != null)
                {
                    var link = new System.Windows.Documents.Hyperlink { NavigateUri = new Uri(fixUrl) };
                    link.Inlines.Add("Fix ↗");
                    // Opens the link through the shell. Any launch exception is swallowed, and the
                    // event is always marked handled.
                    link.RequestNavigate += (s, e) => { try { Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true }); } catch { } e.Handled = true; };
                    var lblLink = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
                    lblLink.Inlines.Add(link);
                    Grid.SetColumn(lblLink, 3);
                    grid.Children.Add(lblLink);
                }

                StatusPanel.Children.Add(grid);
            }

            // The summary line below the rows uses the same all-pass result as the border.
            var summary = new TextBlock { Text = allOk ? "✓  All systems ready" : "⚠  Issues detected above", FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(allOk ? Color.FromRgb(129, 199, 132) : Color.FromRgb(255, 204, 128)), Margin = new Thickness(0, 8, 0, 0) };
            StatusPanel.Children.Add(summary);
        }

        /// <summary>
        /// Reads and writes AppSettings.Current directly rather than through the Current property.
        /// </summary>
        private void RefreshExpertToggleBtn()
        {
            if (AppSettings.Current.AppMode)
            {
                SettingsExpertToggleBtn.Content = "● ON — click to disable";
                // A resource reference keeps the background following AccentBrush when
                // ApplyThemeNow later replaces that brush.
                SettingsExpertToggleBtn.SetResourceReference(Control.BackgroundProperty, "AccentBrush");
                SettingsExpertToggleBtn.Foreground = Brushes.White;
                SettingsExpertDescription.Text = "Expert Mode is active. Advanced tools are enabled across all tabs.";
            }
            else
            {
                SettingsExpertToggleBtn.Content = "⚡ Enable Expert Mode";
                // Clearing the local value lets the button's style background apply again after
                // the ON state set one.
                SettingsExpertToggleBtn.ClearValue(Control.BackgroundProperty);
                SettingsExpertToggleBtn.SetResourceReference(Control.ForegroundProperty, "TextPrimary");
                SettingsExpertDescription.Text = "Enable Expert Mode to unlock advanced WiFi analysis tools.";
            }
        }

        /// <summary>
        /// Unlike the other settings, this toggle saves at once and does not go through the Save
        /// button.
        /// </summary>
        private void SettingsExpertToggleBtn_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.Current.AppMode = !AppSettings.Current.AppMode;
            AppSettings.Current.Save();
            RefreshExpertToggleBtn();
            // Lets the main window re-apply the new mode; skipped when the window is not a
            // MainWindow.
            if (Window.GetWindow(this) is MainWindow mw) mw.ApplyModePublic();
        }

        // ── Theme ─────────────────────────────────────────────
        public static void ApplyThemeNow()
        {
            // Any theme other than "Light" gets the dark set. Both branches assign the same 17
            // brush keys plus OverlayBackdrop, so switching never leaves a key from the other
            // theme behind. New brush objects are put in the resources rather than edited, so only
            // DynamicResource and SetResourceReference users update.
            bool isLight = Current.Theme == "Light";
            var res = Application.Current.Resources;
            if (isLight)
            {
                SetBrush("BgBrush", 240, 242, 248);
                SetBrush("SurfaceBrush", 255, 255, 255);
                SetBrush("Surface2Brush", 228, 230, 240);
                SetBrush("BorderBrush", 180, 185, 210);
                SetBrush("AccentBrush", 21, 101, 192);
                SetBrush("AccentLightBrush", 21, 101, 192);
                SetBrush("TextPrimary", 15, 15, 35);
                SetBrush("TextSecondary", 55, 60, 100);
                SetBrush("TextTertiary", 90, 95, 130);
                SetBrush("GoodBrush", 27, 120, 55);
                SetBrush("FairBrush", 155, 100, 0);
                SetBrush("PoorBrush", 185, 28, 28);
                SetBrush("HoverBrush", 210, 215, 235);
                SetBrush("TabHoverBrush", 200, 210, 230);
                SetBrush("DropdownBrush", 245, 246, 252);
                SetBrush("ComboItemBrush", 245, 246, 252);
                SetBrush("ComboItemHoverBrush", 220, 225, 245);
                // OverlayBackdrop carries an alpha value, unlike the opaque SetBrush entries.
                Application.Current.Resources["OverlayBackdrop"] = new SolidColorBrush(Color.FromArgb(180, 200, 205, 220));
            }
            else
            {
                SetBrush("BgBrush", 30, 30, 46);
                SetBrush("SurfaceBrush", 42, 42, 62);
                SetBrush("Surface2Brush", 49, 49, 72);
                SetBrush("BorderBrush", 58, 58, 85);
                SetBrush("AccentBrush", 21, 101, 192);
                SetBrush("AccentLightBrush", 66, 165, 245);
                SetBrush("TextPrimary", 238, 238, 245);
                SetBrush("TextSecondary", 153, 153, 187);
                SetBrush("TextTertiary", 102, 102, 136);
                SetBrush("GoodBrush", 67, 160, 71);
                SetBrush("FairBrush", 251, 192, 45);
                SetBrush("PoorBrush", 229, 57, 53);
                SetBrush("HoverBrush", 42, 42, 74);
                SetBrush("TabHoverBrush", 34, 51, 74);
                SetBrush("DropdownBrush", 37, 37, 53);
                SetBrush("ComboItemBrush", 42, 42, 62);
                SetBrush("ComboItemHoverBrush", 58, 58, 94);
                Application.Current.Resources["OverlayBackdrop"] = new SolidColorBrush(Color.FromArgb(204, 0, 0, 24));
            }

            // Local helper writing an opaque SolidColorBrush into the application's resources
            // under the given key.
            void SetBrush(string key, byte r, byte g, byte b) => res[key] = new SolidColorBrush(Color.FromRgb(r, g, b));
        }

        /// <summary>
        /// 0 yields "Off (manual only)"; 5 yields "5 sec".
        /// </summary>
        private static string FormatSeconds(int v) => v == 0 ? "Off (manual only)" : $"{v} sec";
    }
}
