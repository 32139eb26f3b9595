/*
 * Tests SettingsStore, which keeps the settings in the words of VELSAREN.DAU and the values of the
 * INI. Setters write straight through to the files, and other stores only see those changes after
 * Reload. The tests cover typing method and code table choices, key presets and their detection,
 * snapshots and restores, and how Reload behaves on short files and on read-only stores.
 */
using System.Runtime.InteropServices;
using TelsaVio.Services;

namespace TelsaVio.Tests;

/// <summary>Điều chỉnh and Kỹ thuật, through SettingsStore as their view models call it.</summary>
public class SettingsTests
{
    /// <summary>
    /// Reads the file as 16-bit words in the machine's byte order, the same way the import test
    /// writes them.
    /// </summary>
    private static ushort[] Words(TempConfig c) => MemoryMarshal.Cast<byte, ushort>(File.ReadAllBytes(c["VELSAREN.DAU"])).ToArray();

    /// <summary>
    /// "(none)" tells a missing key apart from an empty value such as the Used_Code for ZALNOVIO.
    /// </summary>
    private static string Parm(SettingsStore s, string key) => s.Ini.Get(AppPaths.SectionParm, key, "(none)");

    [Fact]
    public void SwitchesReachTheirWords()
    {
        using var c = new TempConfig();
        var store = new SettingsStore(c.Dir);
        store.Vietnamese = false;
        store.TocKy = false;
        store.ChinhTa = true;
        store.HoiNga = true;
        // No save call is made, because every setter writes to VELSAREN.DAU at once.
        Assert.Equal<ushort>([0, 0, 1, 1, 1, 0], Words(c)[..6]);
    }

    [Fact]
    public void VietNetRemembersTheTableAndGivesItBack()
    {
        using var c = new TempConfig();
        var store = new SettingsStore(c.Dir);
        store.SetUsedCode("VNI");
        store.Method = TypingMethod.VietNet;
        // Choosing VietNet moves the current table into Memo_Code, puts ":VietNet" in Used_Code
        // and sets Mode_VNet to "1".
        Assert.Equal(("VNI", ":VietNet", "1"), (Parm(store, "Memo_Code"), Parm(store, "Used_Code"), Parm(store, "Mode_VNet")));
        store.Method = TypingMethod.VietNam;
        // Leaving VietNet gives back the table kept in Memo_Code and sets Mode_VNet back to "0".
        Assert.Equal(("VNI", "0", TypingMethod.VietNam), (store.UsedCode, Parm(store, "Mode_VNet"), store.Method));
    }

    [Fact]
    public void CodeTableChoiceWritesUsedAndMemo()
    {
        using var c = new TempConfig();
        var store = new SettingsStore(c.Dir);
        store.SetUsedCode(":VietNet");
        store.SetUsedCode(CodeCatalog.Zalnovio);
        // ZALNOVIO is stored as an empty Used_Code with ".ZALNOVIO." in Memo_Code, and choosing it
        // clears Mode_VNet.
        Assert.Equal(("", ".ZALNOVIO.", "0"), (Parm(store, "Used_Code"), Parm(store, "Memo_Code"), Parm(store, "Mode_VNet")));
        // A fresh store that reads the empty Used_Code still resolves to the ZALNOVIO label.
        Assert.Equal("ZALNOVIO", CodeCatalog.Find(new SettingsStore(c.Dir).UsedCode).Label);
    }

    [Theory]
    [InlineData(KeyPreset.Vni)]
    [InlineData(KeyPreset.Viqr)]
    [InlineData(KeyPreset.Telex)]
    [InlineData(KeyPreset.Function)]
    public void PresetsAreDetectedAgain(KeyPreset preset)
    {
        using var c = new TempConfig();
        var store = new SettingsStore(c.Dir);
        // DoubleLetter is turned off first, so the Telex case only passes if ApplyPreset turns it
        // back on, which Detect needs for Telex.
        store.DoubleLetter = false;
        store.ApplyPreset(preset);
        var reread = new SettingsStore(c.Dir);
        // A second store reads the files again, proving that the preset was saved and not just
        // held in memory.
        Assert.Equal(preset, SettingsStore.Detect(reread.ActiveKeySet, reread.GetKeySet(reread.ActiveKeySet), reread.DoubleLetter));
    }

    [Fact]
    public void PresetKeepsACustomTenthKeyThatDoesNotClash()
    {
        using var c = new TempConfig();
        var store = new SettingsStore(c.Dir);
        // A custom tenth key that clashes with none of the preset's nine keys is kept. In the
        // second case the tenth key clashes, so the whole preset set is written.
        store.SetKeySet(0, [.. SettingsStore.DigitSet[..9], 0x2F]);
        store.ApplyPreset(KeyPreset.Viqr);
        Assert.Equal([.. SettingsStore.ViqrSet[..9], (ushort)0x2F], store.GetKeySet(0));
        store.SetKeySet(0, [.. SettingsStore.DigitSet[..9], 0x27]);
        store.ApplyPreset(KeyPreset.Viqr);
        Assert.Equal(SettingsStore.ViqrSet, store.GetKeySet(0));
    }

    [Fact]
    public void CustomKeysReachTheFileAndReadBack()
    {
        using var c = new TempConfig();
        var page = new SettingsStore(c.Dir);
        var other = new SettingsStore(c.Dir);
        ushort[] keys = [0x71, 0x77, 0x65, 0x72, 0x74, 0x79, 0x75, 0x75, 0x6F, 0x70];
        page.SetKeySet(page.ActiveKeySet, keys);
        // Key set 0 takes up words 10 to 19 of the file.
        Assert.Equal(keys, Words(c)[10..20]);
        // The other store still holds the values it read earlier until Reload reads the file
        // again.
        other.Reload();
        Assert.Equal(keys, other.GetKeySet(0));
    }

    [Fact]
    public void ResetCanBeUndone()
    {
        using var c = new TempConfig();
        var store = new SettingsStore(c.Dir);
        store.ApplyPreset(KeyPreset.Telex);
        store.DoubleLetter = false;
        var before = store.Snapshot();
        store.ResetKeys();
        Assert.Equal(SettingsStore.DigitSet, store.GetKeySet(0));
        Assert.True(store.DoubleLetter);
        store.Restore(before);
        // Restore writes the snapshot back so the file matches it word for word.
        Assert.Equal(before, Words(c));
        store.ChinhTa = true;
        var raised = new List<string?>();
        store.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        store.Restore(before);
        // Restoring over a changed switch raises PropertyChanged for that property, so pages bound
        // to it refresh.
        Assert.Contains(nameof(store.ChinhTa), raised);
    }

    [Fact]
    public void DetectNeedsAllNineKeysAndTelexItsDoubleLetter()
    {
        // The active set index counts: DigitSet as set 1 is Function.
        Assert.Equal(KeyPreset.Function, SettingsStore.Detect(1, SettingsStore.DigitSet, false));
        Assert.Equal(KeyPreset.Custom, SettingsStore.Detect(0, SettingsStore.TelexSet, false));
        Assert.Equal(KeyPreset.Telex, SettingsStore.Detect(0, SettingsStore.TelexSet, true));
        // Eight ViQR keys followed by a different ninth key count as Custom, because all nine must
        // match.
        Assert.Equal(KeyPreset.Custom, SettingsStore.Detect(0, [.. SettingsStore.ViqrSet[..8], 0x39, 0x5C], true));
    }

    [Theory]
    [InlineData(KeyPreset.Telex, true, false)]
    [InlineData(KeyPreset.Viqr, false, true)]
    [InlineData(KeyPreset.Function, false, false)]
    public void ToneKeysDecideFreeMarking(KeyPreset preset, bool onLetters, bool onPunctuation)
    {
        using var c = new TempConfig();
        var store = new SettingsStore(c.Dir);
        store.ApplyPreset(preset);
        // The two free-marking flags follow the preset's tone keys.
        Assert.Equal((onLetters, onPunctuation), (store.TonesOnLetters, store.TonesOnPunctuation));
    }

    [Fact]
    public void ReloadKeepsTheValuesWhenTheFileIsShort()
    {
        using var c = new TempConfig();
        var store = new SettingsStore(c.Dir);
        store.ChinhTa = true;
        // 66 bytes is 33 words, fewer than the 34 words the import test writes. Reload keeps the
        // values it holds instead of reading zeros.
        File.WriteAllBytes(c["VELSAREN.DAU"], new byte[66]);
        store.Reload();
        Assert.True(store.ChinhTa && store.Vietnamese);
    }

    [Fact]
    public void ReloadLeavesTheWindowsChangesAlone()
    {
        using var c = new TempConfig();
        var store = new SettingsStore(c.Dir);
        store.ChinhTa = true;
        // Changes made to a read-only store stay in memory, and its Reload does not replace them
        // with what is in the file.
        var readOnly = new SettingsStore(c.Dir, readOnly: true);
        readOnly.HoiNga = !store.HoiNga;
        readOnly.Reload();
        Assert.NotEqual(store.HoiNga, readOnly.HoiNga);

        var raised = 0;
        store.PropertyChanged += (_, _) => raised++;
        // When the file matches what the store holds, Reload raises no events.
        store.Reload();
        Assert.Equal(0, raised);
    }
}
