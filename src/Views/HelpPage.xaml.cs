/*
 * Shows an in-app help viewer and can export the same help as a standalone HTML page. A static
 * table maps string keys to chapters, and each chapter holds a title, an icon glyph and an ordered
 * list of heading/body sections. Nav buttons carry a key in their Tag; clicking one calls
 * HighlightNav to recolour the buttons, then ShowContent to rebuild the content panel from the
 * table. NavigateTo lets outside code jump to a chapter, and RefreshContent redraws the chapter
 * last shown, which is kept in _currentKey. The export handler renders every chapter into one HTML
 * file under Documents and opens it with the shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using WiFiAnalyze.Helpers;

namespace WiFiAnalyze.Views
{
    public partial class HelpPage : UserControl
    {
        /// <summary>
        /// Single source for both the on-screen help and the HTML export. Each key must equal the
        /// Tag of one nav button for click navigation to reach it. The key is also written
        /// unescaped into the export's id and href attributes, so keys should stay simple
        /// identifiers. Bodies may contain \n; the TextBlock shows these as line breaks, and the
        /// export keeps them through its pre-line CSS. Entries are read-only after construction, so
        /// ShowContent and BuildFullHtml share the table without any locking.
        /// </summary>
        private static readonly Dictionary<string, (string Title, string Icon, HelpSection[] Sections)> _helpContent
            = new()
            {
                ["ExpertMode"]    = ("Expert Mode Guide", "⚡", new HelpSection[]
                {
                    new("What is Expert Mode?", "Expert Mode unlocks advanced WiFi analysis tools designed for IT professionals, network engineers, and power users. Toggle it using the Expert Mode button in the toolbar or via Settings."),

                    new("Security Audit", "Automatically scans all visible networks for security issues including open networks, legacy WPA encryption, possible evil twin attacks, and unclassified access points. Results appear on the Networks tab."),

                    new("Network Inventory", "Use the Classify button on each network row to mark access points as Authorised, Neighbour, or Unknown. Once your inventory is set, any new unrecognised AP triggers a security finding automatically."),

                    new("Roaming Tracker", "Every time your device switches between access points, the event is logged with timestamps, signal levels, and the dBm delta. View the history on the Connected tab roaming bar."),

                    new("Baseline Comparison", "On the Analyze tab, use Save Snapshot to capture the current RF environment. Load it later as a baseline to see ghosted curves showing what changed — new networks, moved channels, or signal degradation."),

                    new("SLA Monitor", "On the Speed Test tab, enter your contracted download and upload speeds. The SLA Monitor tracks every test result and shows your ISP compliance percentage over the last 30 days — useful evidence for ISP disputes."),

                    new("Signal Trend", "The Connected tab shows a live rolling graph of your signal strength over the last 60 readings. Useful for identifying intermittent drops or gradual degradation."),

                    new("Saved WiFi Profiles", "The Properties tab gains a Saved Profiles section listing every WiFi network saved on this Windows device, including the stored password with a Show/Hide toggle. Profiles can be deleted from here."),

                    new("Signal Map", "Walk your physical space and record signal strength per zone on a grid. Double-click any cell to label it with a room name. Save completed maps to disk and reload them later for comparison."),

                    new("Full Diagnostics", "The Diagnostics tab provides live traffic graphs, ping stability, DNS response time, connection quality score, adapter stats, uptime monitoring with auto HTML reports on drops, and a persistent event log. Use Export CSV to extract the session data."),
                }),

                ["Connected"]     = ("Connected Tab", "📶", new HelpSection[]
                {
                    new("What it shows", "The Connected tab displays your currently active WiFi connection in real time. The signal ring shows strength as a percentage, the dBm bar shows the raw signal level, and the details panel shows network name, channel, frequency, band, protocol, BSSID, vendor, IP addresses, and security settings. Data refreshes every 5 seconds automatically."),

                    new("Signal ring colours", "Dark green means excellent signal above -50 dBm. Light green means good signal between -50 and -60 dBm. Yellow means fair signal between -60 and -70 dBm. Orange means poor signal between -70 and -80 dBm. Red means weak signal below -80 dBm."),

                    new("Band filter", "The radio buttons at the top (All / 2.4 GHz / 5 GHz / 6 GHz) filter the network count display. They do not affect which network you are connected to — they only change what the band count label shows."),

                    new("Vendor identification", "The Vendor field under BSSID shows the manufacturer of your access point identified from the OUI prefix of the MAC address. Common vendors include TP-Link, Asus, Cisco, Ubiquiti, Netgear, and many others."),

                    new("Expert Mode — Expert Tools panel", "When Expert Mode is enabled, a panel appears directly below the signal header showing three cards: Security Status (findings from the last scan), Network Environment (total nearby networks and band breakdown), and Connection Score (0-100 quality rating based on ping, DNS and packet loss). The score updates every 8 seconds."),

                    new("Expert Mode — Signal Trend graph", "Scroll down in Expert Mode to see a rolling graph of your signal strength over the last 60 readings. Grid lines at -50, -60, -70 and -80 dBm help you spot gradual degradation or intermittent drops. The line colour matches the current signal quality."),

                    new("Expert Mode — Roaming History bar", "A bar below the Expert Tools panel shows your last 5 roaming events as compact pills. Each pill shows the time, the abbreviated BSSIDs you moved between, and the dBm delta. Green means signal improved, red means it got worse."),

                    new("Expert Mode — Sticky client warning", "If a stronger access point on the same SSID has been available for more than 60 seconds and your device has not roamed to it, a yellow warning banner appears. This is the sticky client problem — your device is holding onto a weaker AP. Check the Networks tab to see which AP is stronger."),
                }),

                ["Analyze"]       = ("Analyze Tab", "📊", new HelpSection[]
                {
                    new("What it shows", "The Analyze tab displays a real-time Gaussian channel overlap graph for all visible networks. Each network is drawn as a bell curve centred on its channel. Overlapping curves indicate interference. The right panel shows the recommended channel, channel usage bars, interference warnings, and a network summary."),

                    new("Band selector", "Use the Band dropdown at the bottom to switch between 2.4 GHz, 5 GHz, 6 GHz, and All. The default is 2.4 GHz. The app caches results per band so switching bands does not clear the graph."),

                    new("Zoom and pan", "Scroll the mouse wheel anywhere on the graph to zoom in or out. Click and drag to pan left or right. Press Reset Zoom to return to the full channel range view. Zoom level is shown briefly in the bottom left when you scroll."),

                    new("Show labels and BSSID", "The Show labels checkbox displays the SSID and dBm value above each curve peak. The Show BSSID checkbox adds the MAC address below the label. Both can be toggled without affecting the scan."),

                    new("Recommended channel", "The analysis panel recommends the least congested channel for your band. On 2.4 GHz, channels 1, 6 and 11 are the only fully non-overlapping options. On 5 GHz there are many more options. Click How to change your channel for step-by-step router instructions."),

                    new("Expert Mode — Baseline Comparison", "When Expert Mode is on, a blue banner appears at the top of the Analyze tab with Save Snapshot and Load Baseline buttons. Save Snapshot captures the current RF environment to a JSON file. Load Baseline reloads a saved snapshot and draws it as dashed ghost curves behind the live data. The analysis panel adds a vs Baseline section showing what appeared, disappeared, or changed channel since the snapshot was taken."),
                }),

                ["Networks"]      = ("Networks Tab", "📡", new HelpSection[]
                {
                    new("What it shows", "The Networks tab lists every visible SSID sorted by signal strength by default. Each row shows the signal bar, channel, band, protocol badge, and action buttons. The connected network appears at the top in a summary banner. Use the search box to filter by SSID name and the sort dropdown to sort by signal, channel, or name."),

                    new("Roaming suggestion banner", "If a network with the same SSID as your connected network is visible and is more than 6 dBm stronger, a blue banner appears suggesting you consider switching. This usually means your mesh or enterprise system has a closer access point your device has not roamed to yet."),

                    new("Flag button", "Each row has a Flag button. Flagging a network marks it as not yours and excludes it from roaming suggestions. Flagged networks are shown with a red tint and a Flagged pill. Click Unflag to restore them."),

                    new("Expert Mode — Security Audit panel", "In Expert Mode the Security Audit panel opens automatically below the toolbar. It shows colour-coded findings: red for Critical issues like open networks or possible evil twin attacks, amber for Warnings like legacy WPA encryption, and blue for Info items like hidden SSIDs. The available count in the toolbar shows the critical finding count when any are present."),

                    new("Expert Mode — Network Inventory", "Each network row gains a Classify button in Expert Mode. Click it to mark the network as Authorised (your own AP), Neighbour (a known nearby network), or Unknown. Classified networks show a coloured pill: green for Authorised, grey for Neighbour. Any network not yet classified shows an amber ? New pill. Once you have classified at least one network, the Security Audit will flag any unclassified AP as a finding."),

                    new("Expert Mode — Export CSV", "The Export CSV button saves all visible networks to a CSV file including SSID, BSSID, vendor, channel, band, protocol, signal, authentication, encryption, and inventory classification. The file is saved to your Documents folder under WiFi Analyze."),
                }),

                ["Properties"]    = ("Properties Tab", "🔧", new HelpSection[]
                {
                    new("What it shows", "The Properties tab shows detailed information about your currently connected network in three sections: Device and Connection (SSID, BSSID, protocol, channel, band, frequency, radio type), Status and Security (RSSI, signal quality, authentication, encryption), and IP Information (private IPv4, subnet, gateway, DNS servers, public IPv4). Data refreshes every 5 seconds."),

                    new("Navigation", "Use the three buttons on the left (Device and Connection, Status and Security, IP Information) to switch between the three sections. The Refresh button at the top right forces an immediate data update."),

                    new("Expert Mode — Saved Profiles", "When Expert Mode is on, a fourth nav button appears: Saved Profiles. This section lists every WiFi network saved on this Windows device. For each profile it shows the network name, authentication type, and the stored password hidden as dots. Click Show to reveal the password or Hide to conceal it again. Click Delete to remove a saved profile from Windows entirely — you will be asked to confirm first. Passwords are read directly from Windows using netsh and are never transmitted anywhere."),
                }),

                ["SpeedTest"]     = ("Speed Test Tab", "⚡", new HelpSection[]
                {
                    new("How to run a test", "Click Run Test to start. The test measures latency (ping average over 10 pings to 1.1.1.1), jitter (average variation between consecutive pings), download speed (10 MB file from Cloudflare), and upload speed (2 MB to Cloudflare). Results appear in the metric cards and on the arc gauge. The test takes approximately 15-30 seconds depending on your connection."),

                    new("Recent results", "The last 20 test results are shown below the gauge with timestamp, ping, jitter, download, and upload. Results persist between app sessions — they are saved to disk and reloaded each time you open the app. Use Clear History to wipe the saved results."),

                    new("Expert Mode — SLA Monitor", "When Expert Mode is on, the SLA Monitor card appears below the gauge. Enter your contracted download and upload speeds in Mbps and click Set SLA. The monitor reads your saved test history and calculates what percentage of tests in the last 30 days met both thresholds. Green means 95% or better compliance, amber means 80-95%, red means below 80%. The best and worst recorded download speeds are also shown. This data is useful evidence when disputing service quality with your ISP."),
                }),

                ["SignalMap"]     = ("Signal Map Tab", "🗺", new HelpSection[]
                {
                    new("What it does", "Signal Map lets you walk around your home or office and record the WiFi signal strength at different physical locations. The result is a colour-coded grid showing where your signal is strong, weak, or dead. This helps you decide where to place a router, extender, or mesh node."),

                    new("Grid sizes", "Choose a grid size from the dropdown. A 10x8 grid works well for most homes. A 12x10 grid suits larger spaces. Each cell represents one physical zone in your space. Cell (1,1) is top-left and the last cell is bottom-right."),

                    new("Scanning cells", "Click one or more cells to select them (blue border). Walk to the physical location those cells represent, then press Scan Selected Cell. Your live signal is recorded as an average of 3 readings. Or press Scan All Cells to scan every zone automatically in sequence — move to each spot as it scans. Press Stop at any time to halt."),

                    new("Reading the colours", "Dark green means excellent signal above -50 dBm. Light green means good signal between -50 and -60 dBm. Yellow means fair between -60 and -70 dBm. Orange means poor between -70 and -80 dBm. Red means weak below -80 dBm. Grey cells have not been scanned yet."),

                    new("Expert Mode — Cell labels", "In Expert Mode, double-click any cell to type a room label such as Kitchen, Office, or Bedroom. The label appears inside the cell below the dBm value. Labels help you identify zones when reviewing or sharing the map."),

                    new("Expert Mode — Save and Load maps", "In Expert Mode, the Save Map and Load Map buttons appear in the toolbar. Save Map exports your completed grid including all signal readings and room labels to a JSON file in your AppData folder. Load Map reloads a previously saved map so you can compare coverage over time or share results with someone else."),
                }),

                ["Diagnostics"]   = ("Diagnostics Tab", "🩺", new HelpSection[]
                {
                    new("Overview", "The Diagnostics tab is an Expert Mode tab providing continuous live monitoring of your connection health. It runs automatically the moment you switch to the tab and continues running in the background. All graphs update in real time."),

                    new("Live Traffic graph", "Shows download (blue) and upload (green) throughput in Kbps or Mbps sampled every second across the last 60 seconds. Peak speeds and session totals are shown on the right. This reflects all traffic on your WiFi adapter, not just traffic from this app."),

                    new("Ping Stability graph", "Pings your chosen target (default 1.1.1.1, configurable in Alert Settings) every 2 seconds and plots the results. The orange dashed line shows your latency threshold. Average ping, jitter, packet loss percentage, and total drop count are shown on the right."),

                    new("DNS Response Time graph", "Resolves cloudflare.com every 3 seconds and plots how long DNS lookup takes. The amber line shows DNS latency over time. Current, average, and maximum DNS times are shown on the right. High DNS times often explain sluggish browsing even when ping is good."),

                    new("Connection Quality Score", "A 0-100 score calculated from ping average (40% weight), DNS average (20% weight), and packet loss (40% weight). Scores of 90+ are Excellent, 75-90 are Good, 55-75 are Fair, 35-55 are Poor, and below 35 are Very Poor."),

                    new("Network Adapter stats", "Shows your WiFi adapter name, link speed, and cumulative bytes received and sent since the adapter was last reset. Updates every 10 seconds. Useful for confirming which adapter is active and whether the link speed matches what your router reports."),

                    new("Uptime Timer", "Press Start to begin monitoring connection uptime. If the connection drops, the timer records how long you were online, saves an HTML report to AppData, and marks the event in the event log. Press Stop to end the session and save a final report. Click View Logs to open the folder containing all saved reports."),

                    new("Alert Settings", "Click Alert Settings to configure thresholds. You can enable or disable alerts for weak signal, high latency, connection drops, and packet loss. The signal threshold slider sets the dBm level below which a weak signal alert fires. The latency threshold sets the millisecond level for high latency alerts. When an alert fires it appears in the event log and as a system tray notification."),

                    new("Export CSV", "The Export CSV button saves the current session data to a CSV file including all ping, DNS, and traffic samples with timestamps. The file is saved to your Documents folder under WiFi Analyze. Useful for sharing diagnostic data or importing into Excel."),

                    new("Event Log", "The event log at the bottom records timestamped events including monitoring start, connection drops, reconnections, latency alerts, signal alerts, and export confirmations. The last 50 events are kept. Blue events are informational, amber are warnings, red are critical."),
                }),

                ["ChangeChannel"] = ("How to Change Your WiFi Channel", "🔧", new HelpSection[]
                {
                    new("What is a channel?", "A WiFi channel is a specific radio frequency your router broadcasts on. Think of it like a lane on a motorway. If too many routers in your area are using the same channel, they slow each other down — this is called interference or congestion. Switching to a less crowded channel can dramatically improve your speed and reliability."),

                    new("Which channel should I pick?", "Check the Analyze tab — the Recommended Channel panel tells you exactly which channel has the least competition.\n\nFor 2.4 GHz: Only channels 1, 6, and 11 are truly non-overlapping. Always pick one of these three.\n\nFor 5 GHz: Channels 36, 40, 44, 48, 149, 153, 157, and 161 are all non-overlapping. Any of these is fine.\n\nFor 6 GHz: Any channel is non-overlapping. Pick the one WiFi Analyze recommends."),

                    new("Step 1 — Open your router admin page", "Open a web browser and type one of these into the address bar:\n\n  192.168.1.1  (most common)\n  192.168.0.1\n  192.168.68.1  (some BT / Sky routers)\n\nIf none work, open Command Prompt and type: ipconfig\nLook for Default Gateway — that is your router address."),

                    new("Step 2 — Log in", "The username and password are usually on a sticker on the back of your router.\n\nCommon defaults:\n  Username: admin   Password: admin\n  Username: admin   Password: password\n  Username: admin   Password: (blank)\n\nBT, Sky, and Virgin routers use the password printed on the router sticker."),

                    new("Step 3 — Find the wireless settings", "Every router looks different but look for a menu labelled:\n\n  Wireless\n  WiFi Settings\n  Advanced Wireless\n  Radio Settings\n\nSome routers have separate sections for 2.4 GHz and 5 GHz. Make sure you change the right one."),

                    new("Step 4 — Change the channel", "Find the Channel dropdown (usually set to Auto) and change it to the channel number WiFi Analyze recommended. Save the settings. Your WiFi will disconnect for about 10-30 seconds while the router applies the change. Reconnect and come back to the Analyze tab to confirm."),

                    new("Step 5 — Verify in WiFi Analyze", "After reconnecting, go to the Analyze tab and check:\n\n  Connected tab shows your new channel number\n  Analyze graph shows your network peak has moved\n  Channel Analysis bar shows less congestion\n\nIf others switch to that channel over time, run the scan again and WiFi Analyze will recommend a new best channel."),

                    new("My router does not let me change the channel", "Some ISP-supplied routers lock the channel to Auto. Your options:\n\n  Ask your ISP if a firmware update unlocks the setting\n  Buy your own router (TP-Link, ASUS, or Netgear) and put the\n  ISP router into modem-only mode\n  Add a WiFi access point on ethernet that you can control"),
                }),

                ["Filters"]       = ("Filters Panel", "🔧", new HelpSection[]
                {
                    new("Opening Filters", "Click the Filters button in the top-right toolbar. The panel appears as a flyout and closes when you click elsewhere."),
                    new("SSID Search", "Type part of a network name to show only matching networks. Prefix a term with − to exclude it (e.g. −guest hides all guest networks)."),
                    new("Minimal Signal Bars", "Drag the slider to hide networks below a certain signal strength. 0 bars = show all. 4 bars = show only excellent-signal networks."),
                    new("Band Filters", "Toggle the 2.4 GHz, 5 GHz, and 6 GHz checkboxes to hide entire bands. Useful when you only want to compare networks on one frequency."),
                    new("Network Type Filters", "• Secure      — networks with WPA/WPA2/WPA3 encryption.\n• Open        — networks with no password.\n• Hidden      — networks that broadcast no SSID name.\n• Overlapping — only shows networks sharing a channel with another.\n• Out of range — show/hide very weak networks (below scan threshold)."),
                    new("Remember Between Sessions", "Toggle this on to save your filter choices to disk. They will be automatically restored the next time you open WiFi Analyze."),
                }),

                ["Settings"]      = ("Settings", "⚙", new HelpSection[]
                {
                    new("Expert Mode toggle", "The Expert Mode card at the top of Settings lets you enable or disable Expert Mode without using the toolbar button. The current mode is shown with its status and a description of what is unlocked. Expert Mode can also be toggled with Ctrl+E from anywhere in the app."),
                    new("Theme", "Choose between Dark mode (default) and Light mode. The theme applies instantly across all tabs without restarting."),
                    new("Colour scheme", "Controls how the Analyze tab colours multiple networks. Complement uses contrasting colours, Triad uses three evenly-spaced hues, and Accent uses variations of the blue accent colour."),
                    new("Scan interval", "Controls how often the app rescans for networks on the Connected, Analyze, and Networks tabs. The default is 5 seconds. Lower values give more responsive updates but use slightly more CPU."),
                    new("Graph settings", "Upper and lower dBm borders control the visible range of the Analyze graph. Graph as trapezoid changes the bell curve shape. Minimal opacity sets how transparent overlapping curves are. Max graph time controls how many seconds of history the Diagnostics graphs display."),
                    new("Adapter", "If your machine has multiple WiFi adapters, choose which one the app reads from. Auto-detect picks the first active wireless adapter."),
                    new("System check", "The system check panel at the bottom of Settings shows whether a WiFi adapter is detected, whether internet access is available, and your Windows version. A green tick means the check passed, a red cross means there is a problem."),
                }),

                ["Hotkeys"]       = ("Keyboard Shortcuts", "⌨", new HelpSection[]
                {
                    new("Navigation shortcuts", "Ctrl+1 switches to the Connected tab. Ctrl+2 switches to Analyze. Ctrl+3 switches to Networks. F5 refreshes the current tab. Escape closes the Settings panel if it is open."),
                    new("Expert Mode shortcut", "Ctrl+E toggles Expert Mode on and off from anywhere in the app. A notification bar slides down briefly to confirm the mode change."),
                }),
            };

        /// <summary>
        /// The button most recently passed to HighlightNav.
        /// </summary>
        private Button? _activeNav;
        /// <summary>
        /// Key of the chapter ShowContent last handled. It starts as "Connected", so RefreshContent
        /// before any navigation shows that chapter. ShowContent stores the key even when it is not
        /// in the table.
        /// </summary>
        private string _currentKey = "Connected";

        /// <summary>
        /// Builds the control, selects the default chapter on every load, and attaches the click
        /// handlers.
        /// </summary>
        public HelpPage()
        {
            // Must run before anything below, because the named nav buttons, ContentArea and
            // export buttons are created here; subscribing earlier would dereference null fields.
            InitializeComponent();

            // Loaded fires again each time the page re-enters the visual tree. Each time it does,
            // the view resets to the Connected chapter and its button, replacing whatever chapter
            // was showing, including one chosen by an earlier NavigateTo call.
            Loaded += (_, __) =>
            {
                HighlightNav(NavConnected);
                ShowContent("Connected");
            };
            // Wired once here, not on Loaded, which fires again each time the page re-enters the
            // visual tree and would add every handler once more.
            NavExpert.Click       += NavBtn_Click;
            // Every nav button shares one handler, which tells them apart only by Tag. Adding a
            // chapter therefore takes a dictionary entry, a button whose Tag equals the key, a
            // subscription here, and the button in the arrays inside NavigateTo and HighlightNav.
            NavConnected.Click    += NavBtn_Click;
            NavAnalyze.Click      += NavBtn_Click;
            NavNetworks.Click     += NavBtn_Click;
            NavProperties.Click   += NavBtn_Click;
            NavSpeedTest.Click    += NavBtn_Click;
            NavSignalMap.Click    += NavBtn_Click;
            NavFilters.Click      += NavBtn_Click;
            NavSettings.Click     += NavBtn_Click;
            NavDiagnostics.Click  += NavBtn_Click;
            NavChangeChannel.Click += NavBtn_Click;
            NavHotkeys.Click      += NavBtn_Click;
            // Both export buttons run the same handler, so each one produces the identical file.
            ExportHtmlBtn.Click   += ExportHtmlBtn_Click;
            ExportHtmlBtnTop.Click += ExportHtmlBtn_Click;
        }

        /// <summary>
        /// Routes a nav click to its chapter. A button with no Tag falls back to "Connected". A Tag
        /// that is not a dictionary key still highlights the button, but ShowContent then leaves an
        /// empty content panel.
        /// </summary>
        private void NavBtn_Click(object sender, RoutedEventArgs e)
        {
            // Guards against the handler being attached to something other than a Button, in which
            // case nothing changes.
            if (sender is not Button btn) return;
            HighlightNav(btn);
            ShowContent(btn.Tag?.ToString() ?? "Connected");
        }

        /// <summary>
        /// Public entry for jumping to a chapter by key. Unknown keys are ignored outright, so the
        /// current view and highlight stay as they were, unlike a bad Tag on click. The button is
        /// found by comparing each Tag's string form with the key. If no button matches, the
        /// chapter is still shown but the highlight stays on the previous button.
        /// </summary>
        public void NavigateTo(string key)
        {
            if (!_helpContent.ContainsKey(key)) return;
            // Same twelve buttons as in HighlightNav. The order only matters for which button wins
            // if two share a Tag, because FirstOrDefault takes the earliest.
            var btn = new[] { NavExpert, NavConnected, NavAnalyze, NavNetworks,
                              NavProperties, NavSpeedTest, NavSignalMap, NavDiagnostics, NavChangeChannel, NavFilters, NavSettings, NavHotkeys }
                      .FirstOrDefault(b => b?.Tag?.ToString() == key);
            if (btn != null) HighlightNav(btn);
            ShowContent(key);
        }

        /// <summary>
        /// Rebuilds the current chapter from scratch. ShowContent reads the ThemeHelper brushes and
        /// colours each time it runs, so this picks up a changed theme for the content. It does not
        /// call HighlightNav, so nav button colours keep the brushes they were given last.
        /// </summary>
        public void RefreshContent() => ShowContent(_currentKey);

        /// <summary>
        /// Colours the given button with the accent and every other listed button with secondary
        /// text. A button missing from this array is never recoloured.
        /// </summary>
        private void HighlightNav(Button active)
        {
            _activeNav = active;
            foreach (var b in new[] { NavExpert, NavConnected, NavAnalyze, NavNetworks,
                                       NavProperties, NavSpeedTest, NavSignalMap, NavDiagnostics, NavChangeChannel, NavFilters, NavSettings, NavHotkeys })
            {
                // Each button gets a new SolidColorBrush built from the theme colour value. This
                // captures the colour at this moment instead of sharing ThemeHelper's brush, so a
                // later theme change only shows after HighlightNav runs again.
                b.Foreground = b == active
                    ? new SolidColorBrush(ThemeHelper.Accent.Color)
                    : new SolidColorBrush(ThemeHelper.TextSecondary.Color);
            }
        }

        /// <summary>
        /// Replaces the content panel with the chapter for key. The panel gets a large heading,
        /// then for each section a heading, a wrapped body and a 1px rule, so N sections add 3N + 1
        /// children. For example, "Hotkeys" with two sections yields 7 children.
        /// </summary>
        private void ShowContent(string key)
        {
            // ContentArea is null before InitializeComponent has run, so an early call does
            // nothing and leaves _currentKey unchanged.
            if (ContentArea == null) return;

            // Stored before the lookup so RefreshContent repeats exactly this request, even for a
            // missing key.
            _currentKey = key;
            // The title bar changes only for a known key. For an unknown key it keeps the previous
            // chapter's title while the panel below is cleared.
            if (ContentTitleBar != null && _helpContent.TryGetValue(key, out var kv))
                ContentTitleBar.Text = kv.Icon + "  " + kv.Title;

            // Clearing comes before the lookup, so an unknown key leaves the panel empty instead
            // of showing the previous chapter.
            ContentArea.Children.Clear();

            if (!_helpContent.TryGetValue(key, out var data)) return;
            // Tuple deconstruction follows the dictionary value's element order: title, icon,
            // sections.
            var (title, icon, sections) = data;

            // The heading uses the shared TextPrimary brush directly, while the bodies below get
            // copies of its colour. Either way, the colour is read at build time.
            var heading = new TextBlock
            {
                Text       = icon + "  " + title,
                FontSize   = 22,
                FontWeight = FontWeights.SemiBold,
                Foreground = ThemeHelper.TextPrimary,
                Margin     = new Thickness(0, 0, 0, 24)
            };
            ContentArea.Children.Add(heading);

            // Sections appear in array order, and the heading and body controls are fresh per
            // call, so the UI holds no state between chapters.
            foreach (var section in sections)
            {
                ContentArea.Children.Add(new TextBlock
                {
                    Text       = section.Heading,
                    FontSize   = 13,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(ThemeHelper.Accent.Color),
                    Margin     = new Thickness(0, 16, 0, 6)
                });
                // The wrap and fixed 22-unit line height keep the long help paragraphs and their
                // \n breaks readable in the panel's width.
                ContentArea.Children.Add(new TextBlock
                {
                    Text        = section.Body,
                    FontSize    = 13,
                    Foreground  = new SolidColorBrush(ThemeHelper.TextPrimary.Color),
                    TextWrapping = TextWrapping.Wrap,
                    LineHeight  = 22
                });
                // A rule follows every section, including the last one, so the chapter always ends
                // with a separator.
                ContentArea.Children.Add(new Rectangle
                {
                    Height  = 1,
                    Fill    = new SolidColorBrush(ThemeHelper.OverlayColor(40)),
                    Margin  = new Thickness(0, 16, 0, 0)
                });
            }
        }

        /// <summary>
        /// Writes the full help as HTML under Documents\WiFi Analyze and opens it with the default
        /// handler for .html files. Any failure in folder creation, writing or launching is caught
        /// and reported in a message box, so the page stays usable.
        /// </summary>
        private void ExportHtmlBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // GetFolderPath resolves the user's Documents folder, including a redirected one,
                // instead of a fixed path.
                var dir  = System.IO.Path.Combine(
                               Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                               "WiFi Analyze");
                // CreateDirectory does nothing if the folder already exists, so it is safe to call
                // on every export.
                Directory.CreateDirectory(dir);
                // The file name carries only the local date, so a second export on the same day
                // overwrites the first through WriteAllText.
                var path = System.IO.Path.Combine(dir, $"WiFiAnalyze_Help_{DateTime.Now:yyyy-MM-dd}.html");
                // Written as UTF-8 to match the meta charset in the page head, which the emoji
                // icons rely on.
                File.WriteAllText(path, BuildFullHtml(), System.Text.Encoding.UTF8);
                // UseShellExecute is needed to open a document path rather than an executable;
                // without it, Process.Start would try to run the .html file and throw.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and the export is simply abandoned; nothing
                // is retried or partly cleaned up.
                MessageBox.Show("Could not save help file:\n" + ex.Message, "Export Failed");
            }
        }

        /// <summary>
        /// Builds the whole HTML document in one pass: head with inline CSS, a header band, a
        /// contents grid, an Expert Mode banner, one chapter card per table entry, and a footer.
        /// The page is self-contained, with no external stylesheet or script, so the file works
        /// offline.
        /// </summary>
        private static string BuildFullHtml()
        {
            // The assembly version can be null, so each part falls back separately: a null version
            // gives "v1.0". Only major and minor appear in the header.
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string ver  = $"v{version?.Major ?? 1}.{version?.Minor ?? 0}";
            var sb = new System.Text.StringBuilder();

            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html lang=\"en\"><head><meta charset=\"UTF-8\"/>");
            sb.AppendLine("<meta name=\"viewport\" content=\"width=device-width,initial-scale=1\"/>");
            sb.AppendLine("<title>WiFi Analyze — Help & User Guide</title>");
            sb.AppendLine("<style>");
            // In print, each chapter keeps the card layout but the body switches to 11pt.
            sb.AppendLine("@media print{.no-print{display:none}body{font-size:11pt}.page-break{page-break-before:always}}");
            sb.AppendLine("*{box-sizing:border-box;margin:0;padding:0}");
            sb.AppendLine("body{font-family:'Segoe UI',Arial,sans-serif;background:#F5F6FA;color:#1A1A2E;line-height:1.6}");
            sb.AppendLine(".header{background:linear-gradient(135deg,#1565C0 0%,#0D47A1 100%);color:white;padding:40px 60px;display:flex;align-items:center;justify-content:space-between}");
            sb.AppendLine(".header-left{display:flex;align-items:center;gap:20px}");
            sb.AppendLine(".header-icon{width:60px;height:60px;background:rgba(255,255,255,0.2);border-radius:14px;display:flex;align-items:center;justify-content:center;font-size:30px}");
            sb.AppendLine(".header-title{font-size:26px;font-weight:700;letter-spacing:-0.5px}");
            sb.AppendLine(".header-sub{font-size:14px;opacity:0.8;margin-top:3px}");
            sb.AppendLine(".header-right{text-align:right;font-size:12px;opacity:0.75}");
            sb.AppendLine(".toc{background:white;border-radius:10px;padding:28px 36px;margin:32px auto;max-width:900px;box-shadow:0 2px 12px rgba(0,0,0,0.08)}");
            sb.AppendLine(".toc-title{font-size:13px;font-weight:700;color:#9999BB;text-transform:uppercase;letter-spacing:0.8px;margin-bottom:16px}");
            sb.AppendLine(".toc-grid{display:grid;grid-template-columns:repeat(auto-fill,minmax(180px,1fr));gap:10px}");
            sb.AppendLine(".toc-item{display:flex;align-items:center;gap:8px;padding:8px 12px;border-radius:6px;background:#F0F2F8;font-size:13px;color:#1565C0;text-decoration:none}");
            sb.AppendLine(".toc-item:hover{background:#E0E6F5}");
            sb.AppendLine(".content{max-width:900px;margin:0 auto;padding:0 24px 60px}");
            sb.AppendLine(".chapter{background:white;border-radius:10px;padding:32px 36px;margin-bottom:24px;box-shadow:0 2px 12px rgba(0,0,0,0.08)}");
            sb.AppendLine(".chapter-header{display:flex;align-items:center;gap:14px;margin-bottom:24px;padding-bottom:16px;border-bottom:2px solid #E8E8F5}");
            sb.AppendLine(".chapter-icon{font-size:28px}");
            sb.AppendLine(".chapter-title{font-size:20px;font-weight:700;color:#1A1A2E}");
            sb.AppendLine(".expert-banner{background:#1565C0;color:white;padding:14px 20px;border-radius:6px;margin-bottom:24px;font-size:13px;}");
            sb.AppendLine(".section{margin-bottom:22px}");
            sb.AppendLine(".section-heading{font-size:13px;font-weight:700;color:#1565C0;margin-bottom:6px;text-transform:uppercase;letter-spacing:0.4px}");
            // pre-line turns the \n breaks in section bodies into visible line breaks, so the HTML
            // matches the in-app layout.
            sb.AppendLine(".section-body{font-size:13px;color:#2A2A4A;white-space:pre-line;line-height:1.7}");
            sb.AppendLine(".section-divider{height:1px;background:#F0F0F8;margin-top:22px}");
            sb.AppendLine(".footer{text-align:center;font-size:12px;color:#9999BB;padding:24px;border-top:1px solid #E0E0EE;max-width:900px;margin:0 auto}");
            sb.AppendLine("</style></head><body>");

            // Header
            sb.AppendLine("<div class=\"header\">");
            sb.AppendLine("<div class=\"header-left\">");
            sb.AppendLine("<div class=\"header-icon\">📶</div>");
            sb.AppendLine("<div>");
            sb.AppendLine("<div class=\"header-title\">WiFi Analyze</div>");
            sb.AppendLine("<div class=\"header-sub\">User Guide &amp; Documentation</div>");
            sb.AppendLine("</div></div>");
            // The date uses the current culture's month names, so the header text follows the
            // user's locale.
            sb.AppendLine($"<div class=\"header-right\">WiFi Analyze {ver}<br/>Generated {DateTime.Now:dd MMMM yyyy}<br/>belbero</div>");
            sb.AppendLine("</div>");

            // ToC
            sb.AppendLine("<div class=\"toc\">");
            sb.AppendLine("<div class=\"toc-title\">Contents</div>");
            sb.AppendLine("<div class=\"toc-grid\">");
            // Each TOC link targets "#" plus the key, matching the id written on the chapter
            // below, so the links and cards stay paired through the shared key. Titles are
            // escaped; icons are inserted as-is.
            foreach (var (key, val) in _helpContent)
                sb.AppendLine($"<a class=\"toc-item\" href=\"#{key}\">{val.Icon} {HtmlEnc(val.Title)}</a>");
            sb.AppendLine("</div></div>");

            sb.AppendLine("<div class=\"content\">");

            // Expert Mode banner
            sb.AppendLine("<div class=\"expert-banner\">");
            sb.AppendLine("<strong>⚡ Expert Mode</strong> — Press Ctrl+E or use the ");
            sb.AppendLine("toolbar button to unlock advanced tools including Security Audit, ");
            sb.AppendLine("Network Inventory, Roaming Tracker, Baseline Comparison, SLA ");
            sb.AppendLine("Monitor, Signal Trend, Saved Profiles, Signal Map and ");
            sb.AppendLine("full Diagnostics.");
            sb.AppendLine("</div>");

            // first suppresses the divider before the first chapter, so dividers appear only
            // between chapters.
            bool first = true;
            foreach (var (key, val) in _helpContent)
            {
                if (!first) sb.AppendLine("<div class=\"section-divider\"></div><br/>");
                first = false;
                // The chapter id is the raw dictionary key, the same string used in the TOC href
                // above.
                sb.AppendLine($"<div class=\"chapter\" id=\"{key}\">");
                sb.AppendLine("<div class=\"chapter-header\">");
                sb.AppendLine($"<span class=\"chapter-icon\">{val.Icon}</span>");
                sb.AppendLine($"<span class=\"chapter-title\">{HtmlEnc(val.Title)}</span>");
                sb.AppendLine("</div>");

                // Headings and bodies pass through HtmlEnc, so characters like & and < in the help
                // text render literally instead of as markup.
                foreach (var sec in val.Sections)
                {
                    sb.AppendLine("<div class=\"section\">");
                    sb.AppendLine($"<div class=\"section-heading\">{HtmlEnc(sec.Heading)}</div>");
                    sb.AppendLine($"<div class=\"section-body\">{HtmlEnc(sec.Body)}</div>");
                    sb.AppendLine("</div>");
                }
                sb.AppendLine("</div>");
            }

            sb.AppendLine("</div>");
            // The year comes from the local clock at export time.
            sb.AppendLine($"<div class=\"footer\">WiFi Analyze 2.0 Expert Edition &nbsp;&middot;&nbsp; belbero.com &nbsp;&middot;&nbsp; {DateTime.Now.Year}</div>");
            sb.AppendLine("</body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// Ampersands are replaced first; doing it later would turn the &amp;lt; and &amp;gt; just
        /// produced into &amp;amp;lt; and &amp;amp;gt;. For example, "A &amp; &lt;b&gt;" becomes "A
        /// &amp;amp; &amp;lt;b&amp;gt;". Quotes are left as they are, and here the result is only
        /// placed in element content.
        /// </summary>
        private static string HtmlEnc(string s) =>
            s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
    }
}
