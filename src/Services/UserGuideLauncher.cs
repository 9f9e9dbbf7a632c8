/*
 * Opens the HTML user guide that sits beside the application, using the shell's default handler.
 * The constructor can replace both the start action and the base directory.
 */
using System.Diagnostics;
using System.IO;

namespace BrariZa.Services;

public sealed class UserGuideLauncher
{
    public const string ManualFileName = "BrariZa_UserManual.html";
    private readonly Action<ProcessStartInfo> _start;
    private readonly Func<string> _baseDirectory;

    public UserGuideLauncher(Action<ProcessStartInfo>? start = null, Func<string>? baseDirectory = null)
    {
        _start = start ?? (info => Process.Start(info));
        _baseDirectory = baseDirectory ?? (() => AppContext.BaseDirectory);
    }

    public string ManualPath => Path.Combine(_baseDirectory(), ManualFileName);

    public void Open()
    {
        var path = ManualPath;
        // The file is checked first, so a missing guide raises FileNotFoundException with its path
        // before any process is started.
        if (!File.Exists(path))
            throw new FileNotFoundException("The User Guide file was not found beside the application executable.", path);

        _start(new ProcessStartInfo
        {
            FileName = path,
            UseShellExecute = true
        });
    }
}
