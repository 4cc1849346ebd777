using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WiFiAnalyze.Models;
using WiFiAnalyze.Services;

namespace WiFiAnalyze.Views
{
    /// <summary>
    /// The tab bar, the pages behind it and the settings overlay; hands the pages' tray calls on
    /// to the TrayService.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly TrayService _tray = new();
        private string _shownTab = "Connected";

        public MainWindow()
        {
            InitializeComponent();
            Loaded += async (_, __) =>
            {
                NavigateToTab("Connected");
                ApplyModePublic();
                await ConnectedView.StartAsync();
            };
            Closed += (_, __) => _tray.Dispose();
        }

        private void TabBtn_Click(object sender, RoutedEventArgs e) =>
            NavigateToTab((string)((Button)sender).Tag);

        /// <summary>Shows one page and hides the others; Analyze and Diagnostics start on first show.</summary>
        public void NavigateToTab(string tab)
        {
            _shownTab = tab;
            ConnectedView.Visibility   = tab == "Connected"   ? Visibility.Visible : Visibility.Collapsed;
            AnalyzeView.Visibility     = tab == "Analyze"     ? Visibility.Visible : Visibility.Collapsed;
            DiagnosticsView.Visibility = tab == "Diagnostics" ? Visibility.Visible : Visibility.Collapsed;
            HelpView.Visibility        = tab == "Help"        ? Visibility.Visible : Visibility.Collapsed;
            AboutView.Visibility       = tab == "About"       ? Visibility.Visible : Visibility.Collapsed;
            foreach (Button b in TabBar.Children)
                b.SetResourceReference(ForegroundProperty, (string)b.Tag == tab ? "AccentLightBrush" : "TextSecondary");

            if (tab == "Analyze") AnalyzeView.StartIfNeeded();
            else if (tab == "Diagnostics") DiagnosticsView.StartIfNeeded();
        }

        public void NavigateToHelp(string key)
        {
            NavigateToTab("Help");
            HelpView.NavigateTo(key);
        }

        /// <summary>
        /// A new page each time, because SettingsPage reads the settings and draws its Expert Mode
        /// card only when it loads, and Ctrl+E may have changed them since.
        /// </summary>
        private void SettingsBtn_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsOverlay.Visibility == Visibility.Visible) CloseSettingsOverlay();
            else
            {
                SettingsHost.Child = new SettingsPage();
                SettingsOverlay.Visibility = Visibility.Visible;
            }
        }

        /// <summary>The help text is redrawn so that a theme change made in Settings reaches it.</summary>
        public void CloseSettingsOverlay()
        {
            SettingsOverlay.Visibility = Visibility.Collapsed;
            HelpView.RefreshContent();
        }

        /// <summary>Brings every part of the window in line with AppSettings.Current.AppMode.</summary>
        public void ApplyModePublic()
        {
            bool expert = AppSettings.Current.AppMode;
            DiagnosticsTabBtn.Visibility = expert ? Visibility.Visible : Visibility.Collapsed;
            if (!expert && _shownTab == "Diagnostics") NavigateToTab("Connected");
            AnalyzeView.ApplyExpertUi();
            ConnectedView.ApplyExpertModeUi();
            RefreshExpertBaselinePill();
        }

        public void RefreshExpertBaselinePill() =>
            BaselinePill.Visibility = AppSettings.Current.AppMode && AnalyzeView.HasBaselineLoaded
                ? Visibility.Visible : Visibility.Collapsed;

        public void UpdateTrayStatus(TrayService.TrayStatus status, string ssid) => _tray.Update(status, ssid);

        public void ShowTrayAlert(string title, string message) => _tray.ShowAlert(title, message);

        /// <summary>The shortcuts the Help chapter "Keyboard Shortcuts" lists.</summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool ctrl = Keyboard.Modifiers == ModifierKeys.Control;
            if (ctrl && e.Key == Key.D1) NavigateToTab("Connected");
            else if (ctrl && e.Key == Key.D2) NavigateToTab("Analyze");
            else if (ctrl && e.Key == Key.E)
            {
                // As the Settings page's Expert Mode button does it.
                AppSettings.Current.AppMode = !AppSettings.Current.AppMode;
                AppSettings.Current.Save();
                ApplyModePublic();
            }
            else if (e.Key == Key.F5 && _shownTab == "Connected") _ = ConnectedView.RefreshAsync();
            else if (e.Key == Key.F5 && _shownTab == "Analyze") _ = AnalyzeView.RefreshAsync();
            else if (e.Key == Key.Escape && SettingsOverlay.Visibility == Visibility.Visible) CloseSettingsOverlay();
            else return;
            e.Handled = true;
        }
    }
}
