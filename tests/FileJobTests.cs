/*
 * Tests the shorthand (Tốc ký) file, the list of files queued for conversion, and the version text
 * on the about page. The shorthand file is saved through VNCII bytes, which cannot hold every
 * character, so a save reports the first character it refuses. It can also be exported as UTF-8
 * text and parsed back. Parse is tested line by line on its skipping rules.
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using TelsaVio.Services;
using TelsaVio.ViewModels;

namespace TelsaVio.Tests;

/// <summary>Tốc ký's file, Hoán chuyển's file list and Biên soạn's lines.</summary>
public class FileJobTests
{
    private static readonly TocKyItem[] Rows = [new("vn", "Việt Nam"), new("hcm", "Thành phố Hồ Chí Minh")];

    [Fact]
    public void ShorthandFileSavesAndLoadsBack()
    {
        using var c = new TempConfig();
        // Save returns '\0' on success, and otherwise the first character it could not encode.
        Assert.Equal('\0', TocKyFile.Save(c["VPSTOCKY.DAT"], Rows));
        Assert.Equal(Rows, TocKyFile.Load(c["VPSTOCKY.DAT"]));
    }

    [Fact]
    public void ShorthandSaveStopsAtACharacterVnciiLacks()
    {
        using var c = new TempConfig();
        TocKyFile.Save(c["VPSTOCKY.DAT"], Rows);
        var before = File.ReadAllBytes(c["VPSTOCKY.DAT"]);
        Assert.Equal('€', TocKyFile.Save(c["VPSTOCKY.DAT"], [.. Rows, new("eu", "10 €")]));
        // After a refused save the file holds exactly the bytes from the earlier save, so nothing
        // is written unless the whole list encodes.
        Assert.Equal(before, File.ReadAllBytes(c["VPSTOCKY.DAT"]));
    }

    [Fact]
    public void ShorthandExportIsUtf8TextThatParseReads()
    {
        using var c = new TempConfig();
        TocKyFile.ExportText(c["tocky.txt"], Rows);
        // Only the first three bytes are compared, against the UTF-8 preamble.
        Assert.Equal(Encoding.UTF8.GetPreamble(), File.ReadAllBytes(c["tocky.txt"])[..3]);
        Assert.Equal(Rows, TocKyFile.Parse(File.ReadAllText(c["tocky.txt"])));
    }

    [Fact]
    public void ParseSkipsLinesWithoutAbbreviationOrText()
    {
        // Each line but one is dropped: an empty abbreviation, a line with no tab, an abbreviation
        // holding a space, and empty text after the tab. The \r of \r\n is trimmed, and the final
        // \x1a line yields no row.
        var items = TocKyFile.Parse("\tno abbr\nnotab\nsp ace\ttext\nok\t\nvn\tViệt Nam\r\n\x1a");
        Assert.Equal([new TocKyItem("vn", "Việt Nam")], items);
        // With spaceSeparates set, the first space splits the abbreviation from the text.
        Assert.Equal([new TocKyItem("vn", "Việt Nam")], TocKyFile.Parse("vn Việt Nam", spaceSeparates: true));
    }

    [Fact]
    public void VnciiRefusesACharacterItHasNoByteFor()
    {
        // ä's byte holds ả in VNCII.
        Assert.False(Vncii.TryEncode("Bä", out _, out var blocked));
        Assert.Equal('ä', blocked);
        // Written as a plus a combining hook above, the same letter is accepted and encodes to
        // that single byte.
        Assert.True(Vncii.TryEncode("Ba\u0309", out var bytes, out _));
        Assert.Equal([0x42, 0xE4], bytes);
    }

    [Fact]
    public void FilesToConvertAreCheckedAndShown()
    {
        using var c = new TempConfig();
        // Sets the invariant culture so the size is written with a dot, giving "1.5 KB".
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var name = "a-very-long-file-name-for-the-list-of-files.TXT";
        // 1536 bytes is 1.5 × 1024, which is where "1.5 KB" comes from.
        File.WriteAllBytes(c[name], new byte[1536]);
        File.WriteAllBytes(c["notes.doc"], []);
        Assert.True(HoanChuyenViewModel.IsSupported(c[name]));
        Assert.False(HoanChuyenViewModel.IsSupported(c["notes.doc"]));
        Assert.False(HoanChuyenViewModel.IsSupported(c["missing.txt"]));
        var file = new ConvertFile(c[name]);
        // The 47-character name keeps its first 16 and last 16 characters around an ellipsis:
        // "a-very-long-file" + … + "ist-of-files.TXT".
        Assert.Equal(("a-very-long-file…ist-of-files.TXT", "1.5 KB"), (file.ShortName, file.SizeText));
    }

    [Fact]
    public void AboutPageTakesVersionAndYearFromTheAssembly()
    {
        // The year is read from the assembly's BuildYear metadata, so the footer test does not fix
        // a year.
        var year = typeof(BienSoanViewModel).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "BuildYear").Value;
        var vm = new BienSoanViewModel();
        // The architecture text follows the bitness of the running process.
        var arch = Environment.Is64BitProcess ? "64 bits" : "32 bits";
        Assert.Equal(("5.1", $"Phiên bản 5.1.7 ({arch}) · Bản chính thức"), (vm.VersionShort, vm.VersionLine));
        Assert.Equal($"ZALNOVIO Software © 1992–{year} · Nhóm Phần Mềm Mẫu", vm.Footer);
    }
}
