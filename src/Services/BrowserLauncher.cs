/*
 * Normalizes stored site addresses into absolute http or https URLs and opens them. A URL opens
 * either with the system's default handler or through a named browser executable. The process
 * starter can be replaced, so callers can observe launches without starting anything.
 */
using System.Diagnostics;

namespace BrariZa.Services;

public sealed class BrowserUnavailableException(string browser, Exception innerException)
    : Exception(browser + " could not be started.", innerException)
{
    public string Browser { get; } = browser;
}

public sealed class BrowserLauncher(Action<ProcessStartInfo>? start = null)
{
    private readonly Action<ProcessStartInfo> _start = start ?? (info => Process.Start(info));

    public static bool TryNormalizeUrl(string? value, out string url)
    {
        url = string.Empty;
        string candidate = value?.Trim() ?? string.Empty;
        if (candidate.Length is 0) return false;
        if (!candidate.Contains("://", StringComparison.Ordinal)) candidate = "https://" + candidate;
        if (!Uri.TryCreate(candidate, UriKind.Absolute, out Uri? uri) ||
            uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps ||
            string.IsNullOrWhiteSpace(uri.Host))
            return false;
        url = uri.AbsoluteUri;
        return true;
    }

    public void Launch(string url, string preferredBrowser)
    {
        string browser = preferredBrowser?.Trim() ?? string.Empty;
        string? executable = browser.ToUpperInvariant() switch
        {
            "CHROME" => "chrome.exe",
            "EDGE" => "msedge.exe",
            "FIREFOX" => "firefox.exe",
            _ => null
        };
        if (executable is null)
        {
            // Unknown or empty browser names fall through to the default handler, and its failures
            // propagate unwrapped.
            _start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            return;
        }
        try
        {
            _start(new ProcessStartInfo
            {
                FileName = executable,
                Arguments = "\"" + url?.Replace("\"", "%22") + "\"",
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            throw new BrowserUnavailableException(browser, ex);
        }
    }
}
