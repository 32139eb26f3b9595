using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace TelsaVio.Services;

/// <summary>First-run copy of an installed ZALNOVIO Keys setup into the config directory.</summary>
public static class ConfigImporter
{
    public const string KeyImportedFrom = "ImportedFrom";
    public const string KeyFixedKeys    = "ImportFixedKeys";
    public const string KeyImportShown  = "ImportShown";

    /// <summary>
    /// Files taken from the older installation; only VELSAREN.INI decides whether an import is
    /// needed.
    /// </summary>
    private static readonly string[] Files = ["VELSAREN.INI", "VELSAREN.DAU", "VPSTOCKY.DAT"];

    /// <summary>
    /// Each file comes from the first folder here that has it, so per-user VirtualStore copies win
    /// over the Program Files originals, and x86 folders win over the 64-bit ones.
    /// </summary>
    private static IEnumerable<string> LegacyDirs()
    {
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var pf86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        var pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        yield return Path.Combine(local, "VirtualStore", "Program Files (x86)", "Velsaren");
        yield return Path.Combine(pf86, "Velsaren");
        yield return Path.Combine(local, "VirtualStore", "Program Files", "Velsaren");
        yield return Path.Combine(pf, "Velsaren");
    }

    /// <summary>
    /// The presence of VELSAREN.INI alone marks the import as done; the other files may be absent.
    /// </summary>
    public static bool NeedsImport(string configDir) => !File.Exists(Path.Combine(configDir, "VELSAREN.INI"));

    public static void ImportIfNeeded(string configDir)
    {
        if (!NeedsImport(configDir))
            return;
        Directory.CreateDirectory(configDir);
        var copied = new List<string>();
        foreach (var name in Files)
        {
            var source = LegacyDirs().Select(d => Path.Combine(d, name)).FirstOrDefault(File.Exists);
            if (source == null)
                continue;
            File.Copy(source, Path.Combine(configDir, name), overwrite: false);
            // ImportedFrom takes the first recorded folder, which is the VELSAREN.INI source
            // whenever that file was found.
            copied.Add(Path.GetDirectoryName(source)!);
        }
        var ini = Path.Combine(configDir, "VELSAREN.INI");
        var legacyFile = new IniFile(ini);
        // An INI without a [:Unicode] table is replaced by the bundled defaults and switched to Unicode.
        if (!(File.Exists(ini) && File.ReadAllBytes(ini).AsSpan().IndexOf("[:Unicode]"u8) >= 0))
        {
            var defaults = Path.Combine(AppContext.BaseDirectory, "VELSAREN.INI");
            if (File.Exists(defaults))
                File.Copy(defaults, ini, overwrite: true);
            // The quotes are written literally; IniFile.Get strips them when the value is read
            // back.
            legacyFile.Set(AppPaths.SectionParm, "Used_Code", "\":Unicode\"");
            legacyFile.Set(AppPaths.SectionParm, "Mode_VNet", "0");
        }
        var fixedKeys = FixUntypableKeys(Path.Combine(configDir, "VELSAREN.DAU"));
        legacyFile.Set(AppPaths.Section5, KeyImportedFrom, copied.Count > 0 ? copied.Distinct().First() : "");
        legacyFile.Set(AppPaths.Section5, KeyFixedKeys, fixedKeys);
        legacyFile.Set(AppPaths.Section5, KeyImportShown, "0");
    }

    /// <summary>Replaces each of the ten word keys that can't be typed on the current keyboard layout
    /// with the layout's fallback key; returns how many were replaced.</summary>
    private static int FixUntypableKeys(string dauPath)
    {
        if (!File.Exists(dauPath))
            return 0;
        var data = File.ReadAllBytes(dauPath);
        // A file shorter than 68 bytes holds no key block and is left untouched.
        if (data.Length < 68)
            return 0;
        // The first 68 bytes are read as 34 native-order 16-bit words. Words 10 to 19 are the ten
        // keys, indexed in step with the fallback set.
        var words = MemoryMarshal.Cast<byte, ushort>(data.AsSpan(0, 68));
        var fallbacks = KeyboardIsFrench() ? SettingsStore.AzertySet : SettingsStore.DigitSet;
        var hkl = GetKeyboardLayout(0);
        var cp1252 = Encoding.GetEncoding(1252);
        var fixedCount = 0;
        for (var i = 0; i < 10; i++)
        {
            var key = words[10 + i];
            // Zero means no key is set. Values of 256 or more aren't single 1252 bytes and are
            // kept as they are.
            if (key == 0 || key >= 256)
                continue;
            var ch = cp1252.GetString(new[] { (byte)key })[0];
            // VkKeyScanExW returns -1 when no key on the layout produces the character.
            if (VkKeyScanExW(ch, hkl) != -1)
                continue;
            words[10 + i] = fallbacks[i];
            fixedCount++;
        }
        if (fixedCount > 0)
            File.WriteAllBytes(dauPath, data); // `words` writes through to data's first 68 bytes
        return fixedCount;
    }

    /// <summary>
    /// The low 10 bits of the layout handle hold the primary language id of the input language.
    /// </summary>
    private static bool KeyboardIsFrench() => (GetKeyboardLayout(0).ToInt64() & 0x3FF) == 0x0C;

    [DllImport("user32")] static extern nint GetKeyboardLayout(uint thread);
    [DllImport("user32", CharSet = CharSet.Unicode)] static extern short VkKeyScanExW(char ch, nint hkl);
}
