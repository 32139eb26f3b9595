using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;

namespace TelsaVio.Services;

/// <summary>
/// One code table as the pages list it: the label shown, its section in VELSAREN.INI, and
/// whether it can be chosen.
/// </summary>
public sealed record CodeTableInfo(string Label, string Section, bool Supported);

/// <summary>
/// Static catalogue of the code tables the settings UI lists, plus helpers that read each table's
/// preview font and preview text from the definitions INI.
/// </summary>
public static class CodeCatalog
{
    /// <summary>
    /// The ZALNOVIO table has the empty section name; ".ZALNOVIO." stands for it where a value
    /// can't be empty.
    /// </summary>
    public const string Zalnovio = "";

    public static readonly CodeTableInfo[] Tables =
    [
        new("Unicode", ":Unicode", true), new("ZALNOVIO", Zalnovio, true),
        new("VNI", "VNI", true), new("TCVN3 (ABC)", "VNS TiêuChuÄnVN", true),
        new("VISCII", "Viscii 1.1", true), new("VietWare", "VietWare", true),
        new("VNU", "VNU", true), new("VNLAB", "VNLAB", true),
        new("ThinArt", "ThinArt", true), new("CP1258", "VN Win95 (MS CP1258)", true),
        new("VIQR", ":VietNet", true),
    ];

    /// <summary>
    /// Matches on the exact section name, and ".ZALNOVIO." maps to the table whose section is
    /// empty. An unknown name still yields an entry, labelled without its leading colons, so ":Foo"
    /// gives "Foo".
    /// </summary>
    public static CodeTableInfo Find(string usedCode) =>
        Tables.FirstOrDefault(t => t.Section == usedCode ||
                                   (usedCode == ".ZALNOVIO." && t.Section == "")) ??
        new CodeTableInfo(usedCode.TrimStart(':'), usedCode, true);

    /// <summary>
    /// Returns an empty array when neither file exists or neither contains [:Unicode].
    /// </summary>
    public static byte[] DefinitionsIni(string configIni)
    {
        var sibling = Path.Combine(AppContext.BaseDirectory, "VELSAREN.INI");
        foreach (var path in new[] { configIni, sibling })
        {
            if (!File.Exists(path))
                continue;
            // Prefer the user's file; fall back to a sibling only when the user's lacks
            // [:Unicode], so the Unicode table still resolves.
            var data = File.ReadAllBytes(path);
            if (Contains(data, "[:Unicode]"))
                return data;
        }
        return [];
    }

    /// <summary>
    /// Searches the raw bytes, so the file's text encoding doesn't matter for an ASCII marker.
    /// </summary>
    private static bool Contains(byte[] data, string ascii)
    {
        return data.AsSpan().IndexOf(Encoding.ASCII.GetBytes(ascii)) >= 0;
    }

    /// <summary>Preview font named after "font" (and an optional colon) in the table's <c>comment=</c>.
    /// Falls back to Tahoma when none is named; returns the installed family's name when one matches,
    /// otherwise the name as written.</summary>
    public static string PreviewFont(CodeTableInfo table, byte[] ini)
    {
        switch (table.Section)
        {
            // The ZALNOVIO table always gets this fixed font and never reads a comment from the
            // INI.
            case "": case ".ZALNOVIO.": return "ZALNOVIO Times";
        }
        var comment = SectionValue(ini, table.Section, "comment");
        var i = comment.IndexOf("font", StringComparison.OrdinalIgnoreCase);
        if (i < 0)
            return "Tahoma";
        // Example: the comment "(font: VNI-Times, 12)" leaves ": VNI-Times, 12)", then "
        // VNI-Times, 12)" after the colon, and finally "VNI-Times".
        var field = comment[(i + 4)..];
        var colon = field.IndexOf(':');
        if (colon >= 0)
            field = field[(colon + 1)..];
        var first = field.Split(',', ')')[0].Trim().Trim('"');
        if (first.Length == 0)
            return "Tahoma";
        return Fonts.SystemFontFamilies.FirstOrDefault(f => f.Source.Equals(first, StringComparison.OrdinalIgnoreCase))?.Source
               ?? first;
    }

    /// <summary>Whether a font family is installed.</summary>
    public static bool IsFontInstalled(string family) =>
        Fonts.SystemFontFamilies.Any(f => f.Source.Equals(family, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Scans by hand so that section names with non-ASCII characters match byte for byte. The name
    /// goes through its code page 1252 bytes, and both sides are compared as Latin-1 characters.
    /// Returns "" when the section or key is missing.
    /// </summary>
    private static string SectionValue(byte[] ini, string section, string key)
    {
        var text = Encoding.Latin1.GetString(ini);
        var header = "[" + Encoding.Latin1.GetString(Encoding.GetEncoding(1252).GetBytes(section)) + "]";
        var inSection = false;
        // Splitting on '\n' leaves a trailing '\r', which Trim removes.
        foreach (var raw in text.Split('\n'))
        {
            var line = raw.Trim();
            if (line.StartsWith('['))
                inSection = line.StartsWith(header, StringComparison.OrdinalIgnoreCase);
            else if (inSection && line.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                return line[(key.Length + 1)..].Trim().Trim('"');
        }
        return "";
    }

    /// <summary>Preview string in the table's own characters, shown in the table's preview font;
    /// null when the text can't be encoded or the table can't be opened.</summary>
    public static string? PreviewText(string unicodeText, CodeTableInfo table, byte[] ini)
    {
        // Only the Unicode preview keeps em dashes; every other table gets plain hyphens before
        // encoding.
        var dashes = table.Section == ":Unicode" ? unicodeText : unicodeText.Replace('—', '-');
        if (!Vncii.TryEncode(dashes, out var vncii, out _))
            return null;
        var code = EngineCode.Open(ini, table.Section);
        try
        {
            if (code == null)
                return null;
            var units = code.FromVncii(vncii);
            // Unicode tables yield UTF-16 units. Legacy tables yield one byte per unit, and code
            // page 1252 turns each byte back into a character for display in the table's font.
            if (code.Kind == EngineCode.KindUnicode)
                return new string(units.Select(u => (char)u).ToArray());
            var bytes = units.Select(u => (byte)u).ToArray();
            return Encoding.GetEncoding(1252).GetString(bytes);
        }
        finally
        {
            // Releases the native handle even when FromVncii throws.
            code?.Dispose();
        }
    }
}
