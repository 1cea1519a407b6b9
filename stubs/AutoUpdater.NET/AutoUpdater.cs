// Stand-in for AutoUpdater.NET: Start reads the update XML (<item><version/><url/><mandatory/></item>) at the URL,
// compares its version with the running program's and raises CheckForUpdateEvent, or raises it with the Error
// (a failed download as a WebException, as the library does); DownloadUpdate downloads the installer and starts it.
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Xml.Linq;

namespace AutoUpdaterDotNET;

/// <summary>
/// Start raises CheckForUpdateEvent only when a handler is subscribed, and with none nothing is
/// shown, whereas AutoUpdater.NET shows its own update dialog; RemindLaterTimeSpan and
/// RemindLaterAt are stored here and never read.
/// </summary>
public enum RemindLaterFormat
{
    Minutes,
    Hours,
    Days
}

public class Mandatory
{
    public bool Value { get; set; }
}

public class UpdateInfoEventArgs : EventArgs
{
    public Exception? Error { get; set; }

    public bool IsUpdateAvailable { get; set; }

    public Mandatory Mandatory { get; set; } = new();

    public string CurrentVersion { get; set; } = string.Empty;

    public Version InstalledVersion { get; set; } = new();

    public string DownloadURL { get; set; } = string.Empty;
}

public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

public static class AutoUpdater
{
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(60) };

    public static RemindLaterFormat RemindLaterTimeSpan { get; set; } = RemindLaterFormat.Days;

    public static int RemindLaterAt { get; set; } = 2;

    public static bool RunUpdateAsAdmin { get; set; } = true;

    public static string InstallationPath { get; set; } = string.Empty;

    public static event CheckForUpdateEventHandler? CheckForUpdateEvent;

    public static void Start(string appCast) => _ = CheckAsync(appCast);

    private static async Task CheckAsync(string appCast)
    {
        UpdateInfoEventArgs args = new()
        {
            InstalledVersion = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version ?? new Version(),
        };

        try
        {
            XElement item = XDocument.Parse(await _http.GetStringAsync(appCast)).Descendants("item").First();
            args.CurrentVersion = item.Element("version")?.Value.Trim() ?? string.Empty;
            args.DownloadURL = item.Element("url")?.Value.Trim() ?? string.Empty;
            args.Mandatory.Value = bool.TryParse(item.Element("mandatory")?.Value.Trim(), out bool mandatory) && mandatory;
            args.IsUpdateAvailable = Version.TryParse(args.CurrentVersion, out Version? current) && current > args.InstalledVersion;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            args.Error = new WebException(ex.Message, ex);
        }
        catch (Exception ex)
        {
            args.Error = ex;
        }

        if (System.Windows.Application.Current is { } application)
            await application.Dispatcher.InvokeAsync(() => CheckForUpdateEvent?.Invoke(args));
        else
            CheckForUpdateEvent?.Invoke(args);
    }

    /// <summary>Downloads the installer into a temporary folder and starts it; false when there is nothing to download.</summary>
    public static bool DownloadUpdate(UpdateInfoEventArgs args)
    {
        // The installer is downloaded synchronously with no progress window, where AutoUpdater.NET
        // shows its download dialog.
        if (string.IsNullOrEmpty(args.DownloadURL))
            return false;

        string installer = Path.Combine(Directory.CreateTempSubdirectory("JCFDI-update").FullName,
            Path.GetFileName(new Uri(args.DownloadURL).LocalPath));
        using (Stream download = _http.GetStreamAsync(args.DownloadURL).GetAwaiter().GetResult())
        using (FileStream file = File.Create(installer))
            download.CopyTo(file);

        ProcessStartInfo start = new(installer) { UseShellExecute = true };
        if (RunUpdateAsAdmin)
            start.Verb = "runas";
        if (!string.IsNullOrEmpty(InstallationPath))
            start.WorkingDirectory = InstallationPath;
        Process.Start(start);
        return true;
    }
}
