/*
 * Applies the application-wide Windows Forms settings before the first window is created. The
 * .NET SDK generates this class only for .NET 6 and later, so it is written here for net48.
 */
namespace BrariZa;

internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
