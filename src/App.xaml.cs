namespace WiFiAnalyze
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            // Base startup runs first so the application object is initialised before the theme
            // resources are applied.
            base.OnStartup(e);
            // Apply saved theme before any window renders
            Views.SettingsPage.ApplyThemeNow();
        }
    }
}
