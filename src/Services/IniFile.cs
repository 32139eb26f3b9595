/*
 * Reads and writes one INI file through the kernel32 profile functions, keyed by section and key.
 * Get returns at most what fits in a 2048-character buffer and strips one pair of enclosing
 * quotes. GetInt and GetBool build on Get. Set creates the file's folder before each write.
 * AppPaths supplies the per-user config folder under roaming AppData, the INI path inside it, and
 * the two section names.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace TelsaVio.Services;

/// <summary>Win32 profile API over an INI file. Values read keep no surrounding quotes;
/// values are written as given.</summary>
public sealed class IniFile
{
    [DllImport("kernel32", CharSet = CharSet.Unicode)]
    private static extern int GetPrivateProfileStringW(string section, string key, string def,
        StringBuilder ret, int size, string path);

    [DllImport("kernel32", CharSet = CharSet.Unicode)]
    private static extern bool WritePrivateProfileStringW(string section, string key, string value, string path);

    public IniFile(string path) => Path = path;

    public string Path { get; }

    public string Get(string section, string key, string fallback = "")
    {
        var buf = new StringBuilder(2048);
        GetPrivateProfileStringW(section, key, fallback, buf, buf.Capacity, Path);
        var v = buf.ToString();
        // Needs at least two characters, with a quote at each end, so "\":Unicode\"" yields
        // ":Unicode". A lone quote is returned unchanged.
        return v is ['"', .., '"'] ? v[1..^1] : v;
    }

    /// <summary>
    /// Get is called with an empty fallback, so a missing key parses as "" and returns the given
    /// fallback.
    /// </summary>
    public int GetInt(string section, string key, int fallback) =>
        int.TryParse(Get(section, key), out var v) ? v : fallback;

    public bool GetBool(string section, string key, bool fallback) =>
        Get(section, key) is "1" ? true : Get(section, key) is "0" ? false : fallback;

    public void Set(string section, string key, string value)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
        WritePrivateProfileStringW(section, key, value, Path);
    }

    public void Set(string section, string key, int value) => Set(section, key, value.ToString());
    public void Set(string section, string key, bool value) => Set(section, key, value ? "1" : "0");
}

public static class AppPaths
{
    public static string ConfigDir { get; } =
        System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VelsaRen");

    public static string IniPath => System.IO.Path.Combine(ConfigDir, "VELSAREN.INI");
    public const string Section5 = "VELSAREN5";
    public const string SectionParm = "VELSAREN_PARM";
}
