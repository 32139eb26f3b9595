/*
 * Opens the help file or the web site through the Windows shell, trying the installation folder,
 * then the config folder, then the default install path, and falling back to the site when none of
 * them exists.
 */
using System.Diagnostics;

namespace TelsaVio.Services;

public static class ShellLauncher
{
    public const string WebSite = "https://www.typing-help.example/";

    public static void OpenHelp()
    {
        // Help file: installation folder, config folder, then the default install path.
        Open(new[]
        {
            Path.Combine(AppContext.BaseDirectory, "VELSAREN.CHM"),
            Path.Combine(AppPaths.ConfigDir, "VELSAREN.CHM"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Velsaren", "VELSAREN.CHM"),
        }.FirstOrDefault(File.Exists) ?? WebSite);
    }

    public static void Open(string target)
    {
        // Shell execute lets a file path or a URL open with its associated program; any failure is
        // ignored.
        try { Process.Start(new ProcessStartInfo(target) { UseShellExecute = true }); }
        catch (Exception) { /* nothing to open with */ }
    }
}
