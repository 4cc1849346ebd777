using System.Runtime.CompilerServices;

namespace WiFiAnalyze.Tests;

/// <summary>
/// Runs before any test: puts the repository's stubs/ (the netsh stand-in) first on PATH, and
/// points LocalApplicationData, where the app keeps its files, at a fresh temporary folder.
/// </summary>
internal static class TestSetup
{
    public static string DataDir => Path.Combine(AppContext.BaseDirectory, "Data");

    /// <summary>The app's folder under LocalApplicationData, as the tests set it.</summary>
    public static string AppDataDir => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WiFiAnalyze");

    [ModuleInitializer]
    internal static void Init()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent!;
        Environment.SetEnvironmentVariable("PATH",
            Path.Combine(dir.FullName, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("wifianalyze-").FullName);
    }
}
