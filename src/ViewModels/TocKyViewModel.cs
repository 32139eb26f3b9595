using System.Collections.ObjectModel;
using System.Windows.Input;
using TelsaVio.Services;

namespace TelsaVio.ViewModels;

/// <summary>Tốc ký: danh sách chữ tắt trong VPSTOCKY.DAT, lưu ngay sau mỗi thay đổi.</summary>
public sealed class TocKyViewModel : ObservableObject
{
    private readonly bool _readOnly;
    private readonly string _path;
    private string _newAbbr = "", _newText = "";

    public TocKyViewModel(MainViewModel main, bool readOnly)
    {
        Main = main;
        _readOnly = readOnly;
        _path = Path.Combine(main.Store.ConfigDir, "VPSTOCKY.DAT");
        // Without a file the defaults are shown; they reach disk only with the first change.
        var items = File.Exists(_path) ? TocKyFile.Load(_path) : [.. TocKyFile.Defaults];
        Items = new(items.Select(i => new TocKyEntry(i.Abbr, i.Text)));

        AddCommand = new RelayCommand(Add);
        EditCommand = new RelayCommand(p => { if (p is TocKyEntry e) StartEdit(e); });
        SaveEditCommand = new RelayCommand(p => { if (p is TocKyEntry e) SaveEdit(e); });
        CancelEditCommand = new RelayCommand(p => { if (p is TocKyEntry e) e.IsEditing = false; });
        RemoveCommand = new RelayCommand(p => { if (p is TocKyEntry e) Remove(e); });
    }

    public MainViewModel Main { get; }
    public ObservableCollection<TocKyEntry> Items { get; }

    public ICommand AddCommand { get; }
    public ICommand EditCommand { get; }
    public ICommand SaveEditCommand { get; }
    public ICommand CancelEditCommand { get; }
    public ICommand RemoveCommand { get; }

    /// <summary>Raised with the row that a new entry added or replaced.</summary>
    public event Action<TocKyEntry>? EntryAdded;

    public string NewAbbr { get => _newAbbr; set => Set(ref _newAbbr, value); }
    public string NewText { get => _newText; set => Set(ref _newText, value); }

    /// <summary>The rows ordered by abbreviation, as the file and the export write them.</summary>
    public IEnumerable<TocKyItem> SortedItems =>
        Items.OrderBy(e => e.Abbr, StringComparer.Ordinal).Select(e => e.ToItem());

    /// <summary>Adds or replaces each item by abbreviation, e.g. after a paste or an import.</summary>
    public void Merge(IReadOnlyCollection<TocKyItem> items, string verb)
    {
        if (Change(() => { foreach (var i in items) Upsert(i.Abbr, i.Text); }))
            Main.ShowStatus($"Đã {verb} {items.Count} mục", StatusKind.Success);
    }

    private void Add()
    {
        var abbr = NewAbbr.Trim();
        var text = NewText.Trim();
        if (Invalid(abbr, text) is { } error) { Main.ShowStatus(error, StatusKind.Error); return; }
        TocKyEntry? entry = null;
        if (!Change(() => entry = Upsert(abbr, text))) return;
        NewAbbr = NewText = "";
        EntryAdded?.Invoke(entry!);
    }

    private void StartEdit(TocKyEntry entry)
    {
        entry.EditAbbr = entry.Abbr;
        entry.EditText = entry.Text;
        entry.IsEditing = true;
    }

    private void SaveEdit(TocKyEntry entry)
    {
        var abbr = entry.EditAbbr.Trim();
        var text = entry.EditText.Trim();
        if (Invalid(abbr, text) is { } error) { Main.ShowStatus(error, StatusKind.Error); return; }
        // A row that already had the new abbreviation gives way to the edited one.
        if (Change(() =>
            {
                foreach (var other in Items.Where(e => e != entry && e.Abbr == abbr).ToList()) Items.Remove(other);
                entry.Abbr = abbr;
                entry.Text = text;
            }))
            entry.IsEditing = false;
    }

    private void Remove(TocKyEntry entry)
    {
        var item = entry.ToItem();
        if (Change(() => Items.Remove(entry)))
            Main.ShowStatus($"Đã bỏ “{item.Abbr}”", StatusKind.Normal, "Hoàn tác",
                () => Change(() => Upsert(item.Abbr, item.Text)));
    }

    private static string? Invalid(string abbr, string text) =>
        abbr.Length == 0 || text.Length == 0 ? "Cần có cả chữ tắt và văn bản"
        : abbr.Length > TocKyFile.MaxAbbr ? $"Chữ tắt dài nhất {TocKyFile.MaxAbbr} ký tự"
        : abbr.Contains(' ') ? "Chữ tắt không được có dấu cách"
        : null;

    private TocKyEntry Upsert(string abbr, string text)
    {
        var entry = Items.FirstOrDefault(e => e.Abbr == abbr);
        if (entry is null) Items.Add(entry = new TocKyEntry(abbr, text));
        else entry.Text = text;
        return entry;
    }

    /// <summary>
    /// Applies a change and saves the list at once. When the file can't hold a character, the rows
    /// go back to how they were and the character is named; returns whether the change stands.
    /// </summary>
    private bool Change(Action change)
    {
        var before = Items.Select(e => (Entry: e, e.Abbr, e.Text)).ToList();
        change();
        if (_readOnly)
            return true;
        var blocked = TocKyFile.Save(_path, SortedItems);
        if (blocked == '\0')
            return true;
        Items.Clear();
        foreach (var (entry, abbr, text) in before)
        {
            entry.Abbr = abbr;
            entry.Text = text;
            Items.Add(entry);
        }
        Main.ShowStatus($"Không lưu được: tốc ký không ghi được ký tự “{blocked}”", StatusKind.Error);
        return false;
    }
}
