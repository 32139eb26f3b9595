using TelsaVio.Services;

namespace TelsaVio.ViewModels;

/// <summary>Một dòng tốc ký (chữ tắt và văn bản), có thể sửa hoặc bỏ.</summary>
public sealed class TocKyEntry : ObservableObject
{
    /// <summary>
    /// The edit fields start empty and are separate from Abbr and Text.
    /// </summary>
    private string _abbr, _text, _editAbbr = "", _editText = "";
    private bool _isEditing;

    public TocKyEntry(string abbr, string text)
    {
        _abbr = abbr;
        _text = text;
    }

    public string Abbr
    {
        get => _abbr;
        // EditLabel and RemoveLabel are built from Abbr, so they are raised when Abbr changes.
        set { if (Set(ref _abbr, value)) { OnPropertyChanged(nameof(EditLabel)); OnPropertyChanged(nameof(RemoveLabel)); } }
    }

    public string Text
    {
        get => _text;
        set => Set(ref _text, value);
    }

    public bool IsEditing
    {
        get => _isEditing;
        set => Set(ref _isEditing, value);
    }

    public string EditAbbr
    {
        get => _editAbbr;
        set => Set(ref _editAbbr, value);
    }

    public string EditText
    {
        get => _editText;
        set => Set(ref _editText, value);
    }

    public string EditLabel => "Sửa " + Abbr;
    public string RemoveLabel => "Bỏ " + Abbr;

    /// <summary>
    /// Uses only the current Abbr and Text. EditAbbr and EditText are not included.
    /// </summary>
    public TocKyItem ToItem() => new(Abbr, Text);
}
