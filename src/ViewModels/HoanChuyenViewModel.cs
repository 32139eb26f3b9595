/*
 * Drives conversion of text between code tables, either for the clipboard or for a queue of files.
 * The source and target picks, the save folder and the GomGiong flag are read from Section5 of the
 * settings ini at construction and written back on each change unless read-only. Every conversion
 * goes through one TextConverter opened on first use. Files are read as bytes, decoded by the
 * source section, converted, encoded for the target section and written out, and each converted
 * file leaves the queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using TelsaVio.Services;

namespace TelsaVio.ViewModels;

/// <summary>
/// Holds one queued file, with its size text worked out once at construction; a path that does not
/// exist shows as 0 B.
/// </summary>
public sealed class ConvertFile
{
    public ConvertFile(string path) { Path = path; SizeText = FormatSize(new FileInfo(path).Exists ? new FileInfo(path).Length : 0); }
    public string Path { get; }
    public string Name => System.IO.Path.GetFileName(Path);
    public string ShortName
    {
        get
        {
            // Names over 34 characters keep their first and last 16 characters around an ellipsis,
            // so a 40-character name shrinks to 33.
            if (Name.Length <= MaxName) return Name;
            const int keep = 16;
            return Name[..keep] + "\u2026" + Name[^keep..];
        }
    }
    public string SizeText { get; }
    public string RemoveLabel => "Bỏ " + Name;

    /// <summary>
    /// Sizes under 1024 are shown as whole bytes; above that one optional decimal is shown, so 1536
    /// gives 1.5 KB and 1048576 gives 1 MB.
    /// </summary>
    private static string FormatSize(long bytes)
    {
        if (bytes < 1024) return $"{bytes} B";
        if (bytes < 1024 * 1024) return $"{bytes / 1024.0:0.#} KB";
        return $"{bytes / 1048576.0:0.#} MB";
    }

    private const int MaxName = 34;
}

public sealed class HoanChuyenViewModel : ObservableObject
{
    private readonly MainViewModel _main;
    private readonly IniFile _ini;
    private readonly bool _readOnly;

    public HoanChuyenViewModel(MainViewModel main, bool readOnly)
    {
        _main = main;
        _readOnly = readOnly;
        _ini = main.Store.Ini;

        // The source list has Auto first, while the target list holds only real tables; the
        // :VietNet entry is marked supported in both. A stored section not found in a list falls
        // back to Auto or to the first target.
        var real = CodeCatalog.Tables.Select(t => t.Section == ":VietNet" ? t with { Supported = true } : t).ToList();
        FromTables = new[] { Auto }.Concat(real).ToList();
        ToTables = real;
        _from = FromTables.FirstOrDefault(t => t.Section == _ini.Get(AppPaths.Section5, CvFrom, TextConverter.Auto)) ?? Auto;
        _to = ToTables.FirstOrDefault(t => t.Section == _ini.Get(AppPaths.Section5, CvTo, TextConverter.UnicodeName)) ?? ToTables[0];
        _saveFolder = _ini.Get(AppPaths.Section5, CvFolder, "");
        _gomGiong = _ini.GetBool(AppPaths.Section5, GomGiongKey, false);

        // The convert-files command's CanExecute depends on HasFiles, so command state is
        // re-queried whenever the list changes.
        Files.CollectionChanged += (_, _) => { OnPropertyChanged(nameof(HasFiles)); CommandManager.InvalidateRequerySuggested(); };
        SwapCommand = new RelayCommand(Swap);
        RemoveFileCommand = new RelayCommand(p => { if (p is ConvertFile f) Files.Remove(f); });
        ConvertClipboardCommand = new RelayCommand(_ => ConvertClipboard(), _ => CanConvert);
        ConvertFilesCommand = new RelayCommand(_ => ConvertFiles(), _ => CanConvert && HasFiles);
    }

    public ObservableCollection<ConvertFile> Files { get; } = [];
    public ICommand SwapCommand { get; }
    public ICommand RemoveFileCommand { get; }
    public ICommand ConvertClipboardCommand { get; }
    public ICommand ConvertFilesCommand { get; }

    public static readonly CodeTableInfo Auto = new CodeTableInfo("AUTO — tự nhận dạng", TextConverter.Auto, true);
    public IReadOnlyList<CodeTableInfo> FromTables { get; }
    public IReadOnlyList<CodeTableInfo> ToTables { get; }

    private CodeTableInfo _from;
    public CodeTableInfo From
    {
        get => _from;
        set
        {
            // Null, unsupported or unchanged picks are ignored, so nothing is persisted or
            // re-announced for them.
            if (value is null || !value.Supported || !Set(ref _from, value)) return;
            Persist(CvFrom, value.Section);
            OnTablesChanged();
        }
    }

    private CodeTableInfo _to;
    public CodeTableInfo To
    {
        get => _to;
        set
        {
            if (value is null || !value.Supported || !Set(ref _to, value)) return;
            Persist(CvTo, value.Section);
            OnTablesChanged();
        }
    }

    /// <summary>
    /// From is set first, then To gets the saved old source; Auto has no place in the target list,
    /// so it becomes the first target. Starting from source Auto and target Unicode, the result is
    /// source Unicode and target the first table.
    /// </summary>
    private void Swap()
    {
        var oldFrom = _from;
        From = _to;
        To = oldFrom == Auto ? ToTables[0] : oldFrom;
    }

    private void OnTablesChanged()
    {
        OnPropertyChanged(nameof(SameTables));
        OnPropertyChanged(nameof(CanConvert));
        OnPropertyChanged(nameof(Caption));
        OnPropertyChanged(nameof(SavePlaceholder));
    }

    /// <summary>
    /// Auto never counts as equal to the target, so conversion from Auto is always allowed.
    /// </summary>
    public bool SameTables => _from != Auto && _from.Section == _to.Section;
    public bool CanConvert => !SameTables;
    public string Caption => SameTables ? "Bảng mã nguồn và đích giống nhau" : "";

    private TextConverter? _converter;

    private TextConverter Converter => _converter
        ??= TextConverter.Open(CodeCatalog.DefinitionsIni(AppPaths.IniPath), TextConverter.DictionaryPath(_main.Store.ConfigDir));

    private static string Label(string section) => CodeCatalog.Find(section).Label;

    private static string? Failure(TextConverter.Result r, string what) => r.Error switch
    {
        TextConverter.ErrorCode.None => null,
        TextConverter.ErrorCode.Unrecognized => "Không nhận dạng được bảng mã của " + what,
        _ => "Bảng mã không hợp lệ",
    };

    private void ConvertClipboard()
    {
        var text = TextConverter.ReadClipboard();
        if (string.IsNullOrEmpty(text)) { _main.ShowStatus("Bộ nhớ tạm không có văn bản", StatusKind.Error); return; }
        // The fourth argument is false here, so GomGiong only affects file conversion. The status
        // message names r.From as returned in the result, not the picked source.
        var r = Converter.Convert(text, _from.Section, _to.Section, false);
        var failure = Failure(r, "bộ nhớ tạm");
        if (failure is not null) { _main.ShowStatus(failure, StatusKind.Error); return; }
        TextConverter.WriteClipboard(r.Text);
        _main.ShowStatus("Đã hoán chuyển Clipboard: " + Label(r.From) + " → " + _to.Label, StatusKind.Success);
    }

    private void ConvertFiles()
    {
        var converted = 0;
        string? folder = null;
        // A snapshot is enumerated because converted files are removed from Files inside the loop.
        // The first read, conversion or write failure shows an error and stops: earlier files are
        // already written and removed, that file and later ones stay queued, and no success
        // message appears.
        foreach (var f in Files.ToList())
        {
            byte[] data;
            try { data = System.IO.File.ReadAllBytes(f.Path); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            { _main.ShowStatus("Không đọc được hồ sơ “" + f.Name + "”", StatusKind.Error); return; }

            var r = Converter.Convert(TextConverter.ReadText(data, _from.Section), _from.Section, _to.Section, GomGiong);
            if (Failure(r, "“" + f.Name + "”") is { } failure)
            { _main.ShowStatus(failure, StatusKind.Error); return; }

            var dest = OutputPath(f.Path);
            try { System.IO.File.WriteAllBytes(dest, TextConverter.Encode(r.Text, _to.Section)); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            { _main.ShowStatus("Không ghi được hồ sơ “" + Path.GetFileName(dest) + "”", StatusKind.Error); return; }

            Files.Remove(f);
            folder = Path.GetDirectoryName(dest);
            converted++;
        }
        // The open-folder action points at the folder of the last written file.
        _main.ShowStatus($"Đã hoán chuyển {converted} hồ sơ", StatusKind.Success, "Mở thư mục",
            folder is null ? null : () => ShellLauncher.Open(folder));
    }

    private string OutputPath(string source)
    {
        var srcDir = Path.GetDirectoryName(source) ?? "";
        // A blank SaveFolder means the source folder. When the target folder resolves to the
        // source folder, ignoring case, a suffix keeps the source from being overwritten:
        // C:\a\note.txt converted to Unicode becomes C:\a\note_unicode.txt, while a SaveFolder of
        // D:\out gives D:\out\note.txt.
        var dir = string.IsNullOrWhiteSpace(_saveFolder) ? srcDir : _saveFolder.Trim();
        var name = Path.GetFileNameWithoutExtension(source);
        if (string.Equals(Path.GetFullPath(dir), Path.GetFullPath(srcDir), StringComparison.OrdinalIgnoreCase))
            name += "_" + Suffix(_to);
        return Path.Combine(dir, name + Path.GetExtension(source));
    }

    public bool HasFiles => Files.Count > 0;

    /// <summary>
    /// Returns false if any path is unsupported or missing, while later paths are still tried.
    /// Paths already queued (compared ignoring case) are skipped without affecting the result, and
    /// empty input returns true.
    /// </summary>
    public bool AddFiles(IEnumerable<string> paths)
    {
        var accepted = true;
        foreach (var p in paths)
        {
            if (!IsSupported(p)) { accepted = false; continue; }
            if (Files.Any(f => string.Equals(f.Path, p, StringComparison.OrdinalIgnoreCase))) continue;
            Files.Add(new ConvertFile(p));
        }
        return accepted;
    }

    public static readonly string[] Extensions = [".txt", ".htm", ".html", ".rtf", ".csv", ".xml"];
    /// <summary>
    /// The extension is lowercased before matching, so A.TXT is accepted.
    /// </summary>
    public static bool IsSupported(string path) =>
        System.IO.File.Exists(path) && Array.Exists(Extensions, e => e == Path.GetExtension(path).ToLowerInvariant());

    private string _saveFolder;
    /// <summary>Trống: cùng thư mục với hồ sơ nguồn.</summary>
    public string SaveFolder
    {
        get => _saveFolder;
        set
        {
            if (Set(ref _saveFolder, value))
                Persist(CvFolder, value);
        }
    }

    public string SavePlaceholder => "Cùng thư mục, thêm hậu tố _" + Suffix(_to);

    /// <summary>
    /// Unicode and Zalnovio have fixed suffixes. Other tables use their label lowercased up to the
    /// first character that is not a letter or digit, so a label "Abc Xyz" gives "abc".
    /// </summary>
    private static string Suffix(CodeTableInfo t) => t.Section switch
    {
        TextConverter.UnicodeName => "unicode",
        CodeCatalog.Zalnovio => "zalnovio",
        _ => new string(t.Label.ToLowerInvariant().TakeWhile(char.IsLetterOrDigit).ToArray()),
    };

    private bool _gomGiong;
    public bool GomGiong
    {
        get => _gomGiong;
        set { if (Set(ref _gomGiong, value)) Persist(GomGiongKey, value ? "1" : "0"); }
    }

    private const string CvFrom = "ConvertFrom";
    private const string CvTo = "ConvertTo";
    private const string CvFolder = "ConvertFolder";
    private const string GomGiongKey = "GomGiong";

    /// <summary>
    /// In read-only mode, choices change in memory only and the ini is left as it is.
    /// </summary>
    private void Persist(string key, string value) { if (!_readOnly) _ini.Set(AppPaths.Section5, key, value); }
}
