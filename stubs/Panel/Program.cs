// Stands in for the hosting panel: loads SitesPlugin with the settings and data files beside it (or
// the paths given), then runs the calls typed on standard input, one a line, until the input ends.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Stubs.Panel;

var settingsPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "panel.settings.json");
var dataPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "panel.data.json");
var settings = new ConfigurationBuilder().AddJsonFile(Path.GetFullPath(settingsPath)).Build();
using var logs = LoggerFactory.Create(logging => logging.AddSimpleConsole(console => console.SingleLine = true)
    .AddConsole(console => console.LogToStandardErrorThreshold = LogLevel.Trace));
var session = new PanelSession(settings, PanelData.Read(dataPath), logs);
while (Console.ReadLine() is { } line)
{
    if (line.Trim() is { Length: > 0 } typed && !typed.StartsWith('#'))
    {
        await session.RunAsync(typed, Console.Out, CancellationToken.None);
    }
}
