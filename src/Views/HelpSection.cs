namespace WiFiAnalyze.Views
{
    /// <summary>
    /// One heading and its body text within a help chapter.
    /// </summary>
    public record HelpSection(string Heading, string Body);
}
