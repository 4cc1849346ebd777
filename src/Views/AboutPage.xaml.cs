/*
 * Builds the About page in code the first time the control loads. It shows a version string read
 * from assembly metadata, fills two feature panels with styled bordered rows and fills a tech
 * panel with icon-and-text rows. The constructor hooks Loaded to Build, and a one-shot flag stops
 * repeated Loaded events from adding the rows again. Brushes are looked up by resource key, so
 * those keys must resolve from this control when Loaded fires. A mouse handler opens a web address
 * through the shell.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace WiFiAnalyze.Views
{
    public partial class AboutPage : UserControl
    {
        /// <summary>
        /// Set by the first Build call. Loaded can fire again each time the control re-enters the
        /// visual tree, and without this flag every panel would gain another full copy of its rows.
        /// </summary>
        private bool _started;

        public AboutPage()
        {
            InitializeComponent();
            // Building on Loaded instead of in the constructor means the resource lookups in Build
            // run after the control has joined its parent tree, where the inherited resource
            // dictionaries are in scope.
            Loaded += (_, __) => Build();
        }

        private void Build()
        {
            if (_started) return;
            _started = true;

            var asm = Assembly.GetExecutingAssembly();
            // Null when the assembly carries no informational version attribute. Otherwise it is
            // preferred, since it can hold text beyond the four numeric parts.
            var infoVer = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            var semVer  = asm.GetName().Version?.ToString() ?? "2.0.0";

            VersionText.Text = "Version " + (infoVer ?? semVer);

            // Each item becomes a Border wrapping a TextBlock, appended to the panel in array
            // order. The brushes are assigned as fixed values rather than dynamic references, so
            // rows keep the brush instances found at build time. FindResource throws if a key
            // cannot be found.
            void AddList(StackPanel panel, string[] items, bool accent)
            {
                foreach (var item in items)
                {
                    var b = new Border
                    {
                        Margin = new Thickness(0, 0, 0, 2),
                        Padding = new Thickness(8, 5, 8, 5),
                        CornerRadius = new CornerRadius(3),
                        Background = (System.Windows.Media.Brush)FindResource("Surface2Brush"),
                    };
                    // Only the accented list gets a 3-pixel left edge, with top, right and bottom
                    // left at zero.
                    if (accent)
                    {
                        b.BorderBrush = (System.Windows.Media.Brush)FindResource("AccentLightBrush");
                        b.BorderThickness = new Thickness(3, 0, 0, 0);
                    }
                    b.Child = new TextBlock
                    {
                        Text = item,
                        FontSize = 12,
                        VerticalAlignment = VerticalAlignment.Center,
                        Foreground = (System.Windows.Media.Brush)FindResource("TextPrimary"),
                    };
                    panel.Children.Add(b);
                }
            }

            // The basic list is drawn without the accent edge.
            AddList(BasicFeatureList, new[]
            {
                "📶  Connected — live signal ring and dBm",
                "📊  Analyze — real-time channel overlap graph",
                "📡  Networks — nearby SSIDs with roaming alerts",
                "🔧  Properties — device, security and IP info",
                "⚡  Speed Test — ping, jitter, download, upload",
                "❓  Help — full in-app documentation",
                "ℹ  About — version and feature info",
            }, false);

            // The expert list is drawn with the accent edge, which sets it apart from the basic
            // list above.
            AddList(ExpertFeatureList, new[]
            {
                "🔒  Security Audit — open nets, evil twins, WPA1",
                "🏷  Network Inventory — classify and track APs",
                "📍  Roaming Tracker — log every AP handoff",
                "📸  Baseline Comparison — before/after RF snapshots",
                "📈  SLA Monitor — ISP compliance over 30 days",
                "📉  Signal Trend — rolling 60-reading dBm graph",
                "🗝  Saved Profiles — WiFi passwords with reveal",
                "🗺  Signal Map — walk-around heatmap with labels",
                "🩺  Full Diagnostics — traffic, ping, DNS, uptime",
                "📄  CSV Export — Networks and Diagnostics data",
            }, true);

            // Tech — what you actually need to know
            var tech = new (string Icon, string Text)[]
            {
                ("⚙", "C# 12 with .NET 8 WPF — because life is too short for Java"),
                ("🔁", "Timers via System.Threading — not Task.Delay, we're not savages"),
                ("📐", "Zero MVVM frameworks abused. Just vibes and code-behind"),
                ("🌀", "Gaussian curve rendering done by hand in 47 lines of trigonometry"),
                ("🔬", "netsh.exe piped and parsed — because WiFi APIs cost money we don't have"),
                ("🧠", "Expert Mode architecture — because one mode was not enough"),
                ("🔔", "System Tray — so it can watch your WiFi while you pretend to work"),
                ("🔒", "Security Audit engine — finds problems you did not know you had"),
                ("🧵", "Cross-thread UI access caught via Dispatcher.Invoke — the hard way"),
                ("📦", "1 NuGet package (CommunityToolkit.Mvvm) — barely used"),
                ("🎨", "Hand-tuned design system with 22 dynamic theme tokens"),
                ("🏴\U000E0067\U000E0062\U000E0073\U000E0063\U000E0074\U000E007F", "Compiled on a machine that was also running YouTube and 47 browser tabs"),
                ("☁",  "Public IP fetched from ipify.org — the only free thing left on the internet"),
                ("📡", "Cloudflare 1.1.1.1 pinged every 2 seconds — they haven't complained yet"),
                ("🤝", "netsh BSSID parser written from scratch (v3) — don't ask about v1/v2"),
                ("🧠", "Expert Mode — because one mode was not enough to contain the ambition"),
                ("🔔", "System Tray — so it watches your WiFi while you pretend to work"),
                ("🔒", "Security Audit engine — finds problems you did not know you had"),
                ("📍", "Roaming Tracker — logging every AP handoff since you stopped trusting your router"),
                ("📸", "Baseline Comparison — before and after proof that yes, it did get worse"),
                ("📈", "SLA Monitor — cold hard evidence for your next ISP complaint call"),
                ("📉", "Signal Trend graph — 60 readings of slow-motion disappointment"),
                ("🗝", "Saved Profiles — your WiFi passwords, one click from embarrassment"),
                ("🗺", "Signal Map — because walking around with a laptop was not weird enough"),
                ("🏷", "Network Inventory — classify strangers on your airwaves since 2025"),
                ("👁", "OUI vendor lookup — so you know who made the thing slowing you down"),
                ("📄", "CSV Export — for the spreadsheet people who need to make it a meeting"),
                ("🌐", "Public IP via ipify.org — still free, still mildly terrifying"),
                ("🎨", "22 dynamic theme tokens — light mode exists but no one uses it"),
                ("🤝", "netsh BSSID parser written from scratch — third attempt, do not ask"),
                ("💸", "Total budget: £0.00 — NuGet package not included in this figure"),
            };

            // Each tuple is deconstructed into an icon block with a 12-pixel gap on its right,
            // followed by the text block. Unlike the feature rows, these rows have no Border.
            foreach (var (icon, text) in tech)
            {
                var row = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(0, 4, 0, 4),
                };
                row.Children.Add(new TextBlock
                {
                    Text = icon,
                    FontSize = 13,
                    Margin = new Thickness(0, 0, 12, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                });
                // foreground set explicitly — don't inherit from parent context
                row.Children.Add(new TextBlock
                {
                    Text = text,
                    FontSize = 12,
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = (System.Windows.Media.Brush)FindResource("TextPrimary"),
                });
                // Rows appear in the same order as the array.
                TechList.Children.Add(row);
            }
        }

        /// <summary>
        /// Runs on a mouse button event from the page's link element.
        /// </summary>
        private void WebsiteLink_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // UseShellExecute hands the address to the shell, which opens it in the default
                // browser. On .NET 8 this setting defaults to false, and a URL cannot be started
                // as an executable, so the launch would fail without it.
                Process.Start(new ProcessStartInfo("https://www.vendor.example")
                {
                    UseShellExecute = true,
                });
            }
            catch { }
        }
    }
}
