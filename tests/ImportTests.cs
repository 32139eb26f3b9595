/*
 * Tests the first run, in which ConfigImporter copies an older setup into a new configuration
 * folder. The test builds that setup under a VirtualStore folder and points XDG_DATA_HOME at it.
 * It then checks the rewritten INI, the import markers, the repaired key set, and that a second
 * import is not wanted.
 */
using System.Runtime.InteropServices;
using TelsaVio.Services;

namespace TelsaVio.Tests;

/// <summary>
/// Parallel runs are turned off for this collection because the test changes XDG_DATA_HOME for the
/// whole process.
/// </summary>
[CollectionDefinition("Environment", DisableParallelization = true)]
public class EnvironmentCollection;

/// <summary>The first run: ConfigImporter finds the older setup under the per-user VirtualStore.</summary>
[Collection("Environment")]
public class ImportTests
{
    [Fact]
    public void FirstRunCopiesAnOlderSetup()
    {
        using var home = new TempConfig();
        var old = Directory.CreateDirectory(Path.Combine(home.Dir, "VirtualStore", "Program Files (x86)", "Velsaren")).FullName;
        File.WriteAllText(Path.Combine(old, "VELSAREN.INI"), "[VELSAREN_PARM]\r\nUsed_Code=\"VNI\"\r\n");
        // 34 words in all, with key set 0 at words 10 to 19, the same place SettingsTests reads it
        // from.
        var words = new ushort[34];
        // é cannot be typed on the US layout, so the first key is replaced; \ can and stays.
        SettingsStore.DigitSet.CopyTo(words, 10);
        words[10] = 0xE9;
        File.WriteAllBytes(Path.Combine(old, "VELSAREN.DAU"), MemoryMarshal.AsBytes(words.AsSpan()).ToArray());
        var config = Path.Combine(home.Dir, "config");

        var before = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", home.Dir);
        // The old value is put back in finally, so other tests never see the temporary path, even
        // if the import throws.
        try { ConfigImporter.ImportIfNeeded(config); }
        finally { Environment.SetEnvironmentVariable("XDG_DATA_HOME", before); }

        var ini = new IniFile(Path.Combine(config, "VELSAREN.INI"));
        Assert.Contains("[:Unicode]", File.ReadAllText(ini.Path));
        // The imported Used_Code of "VNI" ends up as ":Unicode".
        Assert.Equal(":Unicode", ini.Get(AppPaths.SectionParm, "Used_Code"));
        // The folder it came from is recorded, FixedKeys is "1" because a key was replaced, and
        // ImportShown is still "0".
        Assert.Equal((old, "1", "0"), (ini.Get(AppPaths.Section5, ConfigImporter.KeyImportedFrom),
            ini.Get(AppPaths.Section5, ConfigImporter.KeyFixedKeys), ini.Get(AppPaths.Section5, ConfigImporter.KeyImportShown)));
        // The replaced key is given its DigitSet value, so the whole set now equals DigitSet.
        Assert.Equal(SettingsStore.DigitSet, new SettingsStore(config).GetKeySet(0));
        // Once imported, the folder no longer needs an import, so the copy happens only on the
        // first run.
        Assert.False(ConfigImporter.NeedsImport(config));
    }
}
