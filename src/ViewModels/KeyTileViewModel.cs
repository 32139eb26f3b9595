/*
 * Backs one key tile for a tone mark, plus the key preset options. User edits to Key notify
 * ShowHint and call the owner's changed callback, while Load sets the key from stored settings
 * without that callback. Hint and Conflict each re-announce the display property that depends on
 * them.
 */
using TelsaVio.Services;

namespace TelsaVio.ViewModels;

public sealed class KeyTileViewModel : ObservableObject
{
    private readonly Action _changed;
    public KeyTileViewModel(string glyph, string name, Action changed)
    {
        Glyph = glyph;
        Name = name;
        _changed = changed;
    }

    public string Glyph { get; }
    public string Name { get; }
    public string Label => "Phím cho dấu " + Name;

    private ushort _key;
    public ushort Key
    {
        get => _key;
        set
        {
            if (!Set(ref _key, value)) return;
            OnPropertyChanged(nameof(ShowHint));
            _changed();
        }
    }

    /// <summary>
    /// Assigns the field directly, so _changed is not run, and notifications are raised even when
    /// the value is unchanged.
    /// </summary>
    public void Load(ushort key) { _key = key; OnPropertyChanged(nameof(Key)); OnPropertyChanged(nameof(ShowHint)); }

    private string _hint = "";
    public string Hint { get => _hint; set { if (Set(ref _hint, value)) OnPropertyChanged(nameof(ShowHint)); } }

    /// <summary>
    /// True only for key 0 or SameVowelKey with a non-empty hint. The "is … or" pattern binds before
    /// &amp;&amp;.
    /// </summary>
    public bool ShowHint => _key is 0 or SettingsStore.SameVowelKey && _hint.Length > 0;

    private bool _conflict;
    public bool Conflict
    {
        get => _conflict;
        set { if (Set(ref _conflict, value)) OnPropertyChanged(nameof(ConflictMark)); }
    }

    public string ConflictMark => Conflict ? " " : "";
}

/// <summary>
/// ToString returns Label, so list controls that fall back to ToString show the label.
/// </summary>
public sealed record KeyPresetOption(KeyPreset Value, string Label)
{
    public override string ToString() => Label;
}
