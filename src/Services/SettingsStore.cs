/*
 * Keeps the 34-word keyboard settings file in memory and reads and writes typing-method parameters
 * in an INI file in the same config directory. The constructor loads the words once. Property
 * setters and the preset and key-set methods change the array, rewrite the whole file through
 * SaveDau, and raise change notifications. Reload pulls in edits made to the file from outside.
 * Read-only mode applies every change in memory only and never writes either file.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TelsaVio.ViewModels;

namespace TelsaVio.Services;

/// <summary>Reads and writes the keyboard settings file (34 words) and the INI parameters.</summary>
public sealed class SettingsStore : ObservableObject
{
    const int DauWords = 34;
    /// <summary>
    /// Word layout: 0 selects the active key set, 1 to 6 hold flags, 10 to 19 hold key set 0 and 20
    /// to 29 hold key set 1.
    /// </summary>
    const int IdxNumEnsDau = 0, IdxTocKy = 1, IdxChinhTa = 2, IdxHoiNga = 3, IdxDouble = 4;
    /// <summary>
    /// Words 7 to 9 and 30 to 33 are never named here; they are only loaded, snapshotted, restored
    /// and saved as they are.
    /// </summary>
    const int IdxVnMode = 5, IdxEnsDau = 10, IdxOptions = 6;

    public const ushort SameVowelKey = 0xAFF;
    public static readonly ushort[] FunctionKeySet = [0xA70, 0xA71, 0xA72, 0xA73, 0xA74, 0xA75, 0xA76, 0xA77, 0xA78, 0xA7A];
    public static readonly ushort[] AzertySet = [0x26, 0xE9, 0x22, 0x27, 0x28, 0x2D, 0xE8, 0x5F, 0xE7, 0x21];
    public static readonly ushort[] DigitSet = [0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x5C];
    public static readonly ushort[] ViqrSet = [39, 96, 63, 126, 46, 94, 43, 40, 100, 92];
    public static readonly ushort[] TelexSet = [115, 102, 114, 120, 106, SameVowelKey, 119, 119, 0, 92];

    public static ushort[] VniSet => DigitSet;

    /// <summary>
    /// Which preset, if any, a slot set exactly equals.
    /// </summary>
    public static KeyPreset Detect(int activeSet, ReadOnlySpan<ushort> keys, bool doubleLetter)
    {
        // Set 1 counts as the function preset whatever its keys hold. Otherwise only the first
        // nine slots are compared, in the order VNI, VIQR, Telex. Because VniSet is DigitSet,
        // digit keys report Vni. Telex keys with DoubleLetter off report Custom.
        if (activeSet == 1)
            return KeyPreset.Function;
        if (keys[..9].SequenceEqual(VniSet.AsSpan(0, 9)))
            return KeyPreset.Vni;
        if (keys[..9].SequenceEqual(ViqrSet.AsSpan(0, 9)))
            return KeyPreset.Viqr;
        if (keys[..9].SequenceEqual(TelexSet.AsSpan(0, 9)) && doubleLetter)
            return KeyPreset.Telex;
        return KeyPreset.Custom;
    }

    public void ApplyPreset(KeyPreset preset)
    {
        // Custom maps to no array, so it copies no keys but still selects set 0 and saves.
        ushort[]? keys = preset switch
        {
            KeyPreset.Vni => VniSet,
            KeyPreset.Viqr => ViqrSet,
            KeyPreset.Telex => TelexSet,
            _ => null,
        };
        // The function preset fills only set 1 (words 20 to 29) and leaves set 0 untouched.
        if (preset == KeyPreset.Function)
        {
            FunctionKeySet.CopyTo(_dau, 20);
        }
        else if (keys is not null)
        {
            // The tenth key is kept when it is set and does not clash with the preset's tone keys.
            var tenth = _dau[IdxEnsDau + 9];
            keys.CopyTo(_dau, IdxEnsDau);
            // Example: if slot 19 held a value that is not among the preset's first nine keys, it
            // is written back over the preset's tenth key. If slot 19 was zero or clashes with one
            // of those keys, the preset's tenth key stays.
            if (tenth != 0 && Array.IndexOf(keys, tenth, 0, 9) < 0)
                _dau[IdxEnsDau + 9] = tenth;
        }
        if (preset == KeyPreset.Telex)
            _dau[IdxDouble] = 1;
        // Function selects set 1, and every other preset, Custom included, selects set 0.
        _dau[IdxNumEnsDau] = (ushort)(preset == KeyPreset.Function ? 1 : 0);
        SaveDau();
        // GetKeySet is a method, so the notification only carries its name as a string for
        // listeners that watch it.
        foreach (var name in new[] { nameof(DoubleLetter), nameof(ActiveKeySet), nameof(GetKeySet) })
            OnPropertyChanged(name);
    }

    readonly ushort[] _dau = new ushort[DauWords];
    readonly IniFile _ini;
    readonly bool _readOnly;

    public SettingsStore(string configDir, bool readOnly = false)
    {
        ConfigDir = configDir;
        _readOnly = readOnly;
        _ini = new IniFile(Path.Combine(configDir, "VELSAREN.INI"));
        // Load runs before any property is read, so the array is filled from the file or from
        // defaults.
        Load();
    }

    public string ConfigDir { get; }
    public string DauPath => Path.Combine(ConfigDir, "VELSAREN.DAU");
    public IniFile Ini => _ini;

    public bool Vietnamese
    {
        get => _dau[IdxVnMode] != 0;
        set => SetWord(IdxVnMode, value);
    }

    public TypingMethod Method
    {
        // Non-Vietnamese mode is DiaPhuong whatever Used_Code holds. In Vietnamese mode, a
        // Used_Code of ':VietNet' gives VietNet and anything else gives VietNam.
        get => Vietnamese ? (UsedCode == ":VietNet" ? TypingMethod.VietNet : TypingMethod.VietNam) : TypingMethod.DiaPhuong;
        set
        {
            if (value == Method)
                return;
            switch (value)
            {
                case TypingMethod.DiaPhuong:
                    Vietnamese = false;
                    break;

                case TypingMethod.VietNet:
                    UseVietNet();
                    Vietnamese = true;
                    break;

                default:
                    // Leaving VietNet restores Memo_Code. A missing, empty or ':VietNet' memo
                    // gives ':Unicode', and '.ZALNOVIO.' becomes the empty section name.
                    if (UsedCode == ":VietNet")
                    {
                        var memo = _ini.Get(AppPaths.SectionParm, "Memo_Code", ":Unicode");
                        if (memo is "" or ":VietNet")
                            memo = ":Unicode";
                        WriteIni("Used_Code", "\"" + (memo == ".ZALNOVIO." ? "" : memo) + "\"");
                    }
                    // Mode_VNet is written even when Used_Code was not ':VietNet'.
                    WriteIni("Mode_VNet", "0");
                    Vietnamese = true;
                    break;
            }
            OnPropertyChanged(nameof(Method));
            OnPropertyChanged(nameof(UsedCode));
        }
    }

    /// <summary>
    /// Marks a missing <c>Used_Code</c> key, which means ":Unicode".
    /// </summary>
    const string Absent = "\x01";

    /// <remarks>An absent value is not an empty one: <c>""</c> is a legal section name (".ZALNOVIO.").</remarks>
    public string UsedCode => _ini.Get(AppPaths.SectionParm, "Used_Code", Absent) is Absent ? ":Unicode" : _ini.Get(AppPaths.SectionParm, "Used_Code", Absent)!;

    public void SetUsedCode(string section)
    {
        // Returning early keeps Memo_Code from being rewritten with the value it already
        // remembers.
        if (section == UsedCode)
            return;
        if (section == ":VietNet")
        {
            UseVietNet();
        }
        else
        {
            // Vietnamese mode is left as it is; only the INI keys change.
            WriteIni("Used_Code", "\"" + section + "\"");
            // An empty memo reads back as ':Unicode', so the empty section name is stored as
            // '.ZALNOVIO.'.
            WriteIni("Memo_Code", section.Length == 0 ? ".ZALNOVIO." : section);
            WriteIni("Mode_VNet", "0");
        }
        OnPropertyChanged(nameof(UsedCode));
        OnPropertyChanged(nameof(Method));
    }

    void UseVietNet()
    {
        // Memo_Code must be written before Used_Code, because the new Used_Code would make
        // UsedCode read ':VietNet'.
        if (UsedCode != ":VietNet")
            WriteIni("Memo_Code", UsedCode.Length == 0 ? ".ZALNOVIO." : UsedCode);
        WriteIni("Mode_VNet", "1");
        WriteIni("Used_Code", "\":VietNet\"");
    }

    public void ResetKeys()
    {
        (KeyboardIsFrench() ? AzertySet : DigitSet).CopyTo(_dau, IdxEnsDau);
        // Set 0 gets the layout-dependent tone keys and set 1 the function keys; the active set is
        // not changed.
        FunctionKeySet.CopyTo(_dau, IdxEnsDau + 10);
        _dau[IdxDouble] = 1;
        SaveDau();
        OnPropertyChanged(nameof(DoubleLetter));
        OnPropertyChanged(nameof(GetKeySet));
    }

    /// <summary>A copy of all 34 words.</summary>
    public ushort[] Snapshot() => (ushort[])_dau.Clone();

    public void Restore(ushort[] snapshot)
    {
        // Words past the snapshot's length keep their current values.
        snapshot.CopyTo(_dau, 0);
        SaveDau();
        foreach (var name in new[] { nameof(DoubleLetter), nameof(FreeMarking), nameof(ActiveKeySet), nameof(GetKeySet), nameof(Vietnamese), nameof(Method), nameof(TocKy), nameof(ChinhTa), nameof(HoiNga) })
            OnPropertyChanged(name);
    }

    public bool TocKy { get => _dau[IdxTocKy] != 0; set => SetWord(IdxTocKy, value); }

    public bool ChinhTa { get => _dau[IdxChinhTa] != 0; set => SetWord(IdxChinhTa, value); }

    public bool HoiNga { get => _dau[IdxHoiNga] != 0; set => SetWord(IdxHoiNga, value); }

    public bool DoubleLetter { get => _dau[IdxDouble] != 0; set => SetWord(IdxDouble, value); }

    /// <summary>
    /// The getter tests only bit 0. The setter goes through SetWord, which writes the whole word as
    /// 0 or 1.
    /// </summary>
    public bool FreeMarking { get => (_dau[IdxOptions] & 1) != 0; set => SetWord(IdxOptions, value); }

    /// <summary>
    /// Looks at the first five keys of the active set; a code below 128 counts only if it is an
    /// ASCII letter.
    /// </summary>
    public bool TonesOnLetters => GetKeySet(ActiveKeySet)[..5].Any(k => k < 128 && char.IsAsciiLetter((char)k));

    public bool TonesOnPunctuation => GetKeySet(ActiveKeySet)[..5].Any(k => k is 0x2e or 0x3f);

    public int ActiveKeySet
    {
        // Any stored value other than 1 reads as set 0.
        get => _dau[IdxNumEnsDau] == 1 ? 1 : 0;
        set => SetWord(IdxNumEnsDau, value == 1);
    }

    /// <summary>
    /// Set 0 covers words 10 to 19 and set 1 covers words 20 to 29. IdxEnsDau doubles as the
    /// length, ten, and the result is a copy.
    /// </summary>
    public ushort[] GetKeySet(int set) => _dau.AsSpan(IdxEnsDau + IdxEnsDau * set, IdxEnsDau).ToArray();

    public void SetKeySet(int set, ReadOnlySpan<ushort> keys)
    {
        // Only the first ten keys are used, so a shorter span throws.
        keys[..IdxEnsDau].CopyTo(_dau.AsSpan(IdxEnsDau + IdxEnsDau * set, IdxEnsDau));
        SaveDau();
        OnPropertyChanged(nameof(GetKeySet));
    }

    /// <summary>
    /// Picks up edits made to the file while the page was open.
    /// </summary>
    public void Reload()
    {
        // A missing or locked file, or one under 68 bytes, keeps the current values; so does a file
        // that holds them already, and read-only mode, where the file never holds the changes.
        if (_readOnly)
            return;
        byte[] raw;
        try { raw = File.ReadAllBytes(DauPath); }
        catch (IOException) { return; }
        // The comparison uses the file's 34 words in native byte order, the same order SaveDau
        // writes, so an unchanged file raises no notifications.
        if (raw.Length < DauWords * 2 || MemoryMarshal.Cast<byte, ushort>(raw.AsSpan(0, DauWords * 2)).SequenceEqual(_dau))
            return;
        MemoryMarshal.Cast<byte, ushort>(raw.AsSpan(0, DauWords * 2)).CopyTo(_dau);
        foreach (var name in new[] { nameof(Vietnamese), nameof(Method), nameof(UsedCode), nameof(TocKy), nameof(ChinhTa), nameof(HoiNga), nameof(DoubleLetter), nameof(FreeMarking), nameof(ActiveKeySet), nameof(GetKeySet) })
            OnPropertyChanged(name);
    }

    void Load()
    {
        if (File.Exists(DauPath))
        {
            // A locked file counts as a short one; outside read-only mode Reload reads it when the
            // window is activated.
            byte[] raw = [];
            try { raw = File.ReadAllBytes(DauPath); }
            catch (IOException) { }
            if (raw.Length >= DauWords * 2)
            {
                // Bytes past the first 68 are ignored.
                MemoryMarshal.Cast<byte, ushort>(raw.AsSpan(0, DauWords * 2)).CopyTo(_dau);
                return;
            }
        }
        // Defaults for a missing, locked or short file; they reach disk only with the next change.
        _dau[IdxVnMode] = 1;
        _dau[IdxTocKy] = 1;
        _dau[IdxDouble] = 1;
        (KeyboardIsFrench() ? AzertySet : DigitSet).CopyTo(_dau, IdxEnsDau);
        // Offset 20 is the start of key set 1.
        FunctionKeySet.CopyTo(_dau, 20);
    }

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so the notification matches the
    /// property that changed.
    /// </summary>
    void SetWord(int index, bool value, [CallerMemberName] string? name = null)
    {
        ushort v = value ? (ushort)1 : (ushort)0;
        // Setting a word to the value it already holds neither saves nor notifies.
        if (_dau[index] == v)
            return;
        _dau[index] = v;
        SaveDau();
        OnPropertyChanged(name);
        // Method depends on the Vietnamese word, so it is notified as well.
        if (index == IdxVnMode)
            OnPropertyChanged(nameof(Method));
    }

    void SaveDau()
    {
        if (_readOnly)
            return;
        Directory.CreateDirectory(ConfigDir);
        // The whole array is rewritten as 68 bytes in native byte order each time.
        File.WriteAllBytes(DauPath, MemoryMarshal.AsBytes(_dau.AsSpan()).ToArray());
    }

    void WriteIni(string key, string value)
    {
        if (!_readOnly)
            _ini.Set(AppPaths.SectionParm, key, value);
    }

    [DllImport("user32")]
    static extern nint GetKeyboardLayout(uint thread);

    /// <summary>
    /// The low word of the layout handle is a language identifier, and its low ten bits are the
    /// primary language.
    /// </summary>
    static bool KeyboardIsFrench() => (GetKeyboardLayout(0).ToInt64() & 0x3ff) == 0xc; // LANG_FRENCH, primary
}
