/*
 * Reads and writes the abbreviation list. Load picks UTF-8 or the legacy encoding and hands the
 * text to Parse. Save encodes each entry back to the legacy form, then replaces the file through a
 * temporary copy. ExportText writes UTF-8 text instead.
 */
using System.Text;

namespace TelsaVio.Services;

public sealed record TocKyItem(string Abbr, string Text);

/// <summary>
/// Abbreviation list file: one tab-separated line per entry, ended by CTRL+Z.
/// </summary>
public static class TocKyFile
{
    const byte EndOfFile = 0x1A;

    public const int MaxAbbr = 8;
    public static readonly TocKyItem[] Defaults =
    [
        new("cd", "cộng đồng"),
        new("dhttac", "Đại Hội Thể Thao Việt Nam Âu Châu"),
        new("hg", "Nhóm Ví Dụ"),
        new("vn", "Việt Nam"),
    ];

    /// <summary>
    /// Reads UTF-8 when the bytes look like it, the legacy encoding otherwise;
    /// a space also separates the abbreviation from its text.
    /// </summary>
    public static List<TocKyItem> Load(string path)
    {
        var bytes = File.ReadAllBytes(path);
        // Pure-ASCII files count as legacy, which decodes them the same way.
        return Parse(LooksLikeUtf8(bytes) ? Encoding.UTF8.GetString(bytes) : Vncii.Decode(bytes), spaceSeparates: true);
    }

    public static List<TocKyItem> Parse(string text, bool spaceSeparates = false)
    {
        var items = new List<TocKyItem>();
        foreach (var raw in text.Split('\n'))
        {
            // Strips the end marker, stray carriage returns and a leading byte-order mark.
            var line = raw.TrimEnd('\r', '\x1a').TrimStart('\uFEFF');
            var sep = spaceSeparates ? line.IndexOfAny(['\t', ' ']) : line.IndexOf('\t');
            // A line with no separator, or one that starts with it, is skipped.
            if (sep <= 0)
                continue;
            var abbr = line[..sep].Trim();
            var text2 = line[(sep + 1)..].Trim();
            // With tab-only separation, an abbreviation containing a space is rejected rather than
            // split.
            if (abbr.Length > 0 && text2.Length > 0 && !abbr.Contains(' '))
                items.Add(new TocKyItem(abbr, text2));
        }
        return items;
    }

    /// <inheritdoc cref="Vncii.TryEncode"/>
    public static char Save(string path, IEnumerable<TocKyItem> items)
    {
        using var ms = new MemoryStream();
        foreach (var item in items)
        {
            // Stops at the first entry that cannot be encoded and returns the character that
            // blocked it, leaving the file untouched.
            if (!Vncii.TryEncode(item.Abbr + "\t" + item.Text, out var line, out var blocked))
                return blocked;
            ms.Write(line);
            ms.Write("\r\n"u8);
        }
        ms.WriteByte(EndOfFile);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var tmp = path + ".tmp"; // page still open must not see half a file
        File.WriteAllBytes(tmp, ms.ToArray());
        File.Move(tmp, path, overwrite: true);
        // The null character means every entry was written.
        return '\0';
    }

    /// <summary>
    /// The byte-order mark lets Load read this file back as UTF-8.
    /// </summary>
    public static void ExportText(string path, IEnumerable<TocKyItem> items) =>
        File.WriteAllText(path, string.Concat(items.Select(i => i.Abbr + "\t" + i.Text + "\r\n")), new UTF8Encoding(true));

    static bool LooksLikeUtf8(byte[] data)
    {
        if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
            return true;
        // Valid UTF-8 counts only if at least one byte is non-ASCII.
        try { new UTF8Encoding(false, throwOnInvalidBytes: true).GetString(data); return data.Any(b => b >= 0x80); }
        catch (DecoderFallbackException) { return false; }
    }
}
