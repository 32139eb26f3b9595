/*
 * Tests that convert Vietnamese text between Unicode and the byte code tables. Each conversion
 * writes the input bytes to a file in a temporary folder, reads them back, decodes them with
 * TextConverter.ReadText under the source table's name, converts them, and then encodes the result
 * for the target table. Round trips check the exact bytes in one direction and the text in the
 * other. Auto detection, refused input and the preview that shows a sample in a table's characters
 * are tested as well.
 */
using System.Text;
using TelsaVio.Services;

namespace TelsaVio.Tests;

/// <summary>Hoán chuyển and the Kỹ thuật preview, through the engine stand-in and the bundled tables.</summary>
public class ConversionTests
{
    private const string Sample = "Tiếng Việt có dấu";
    private const string Tcvn3 = "VNS TiêuChuÄnVN";

    /// <summary>Converts a file's bytes the way HoanChuyenViewModel does.</summary>
    private static (byte[]? Bytes, TextConverter.Result Result) ConvertFile(TempConfig c, byte[] data, string from, string to)
    {
        // The converter is disposable and is opened fresh on each call, from the definitions that
        // CodeCatalog.DefinitionsIni builds for this folder's VELSAREN.INI and from the dictionary
        // path of the folder.
        using var converter = TextConverter.Open(CodeCatalog.DefinitionsIni(c["VELSAREN.INI"]), TextConverter.DictionaryPath(c.Dir));
        File.WriteAllBytes(c["in.txt"], data);
        // The source name goes to ReadText as well as to Convert, because the source table decides
        // how the raw bytes are decoded before any conversion happens.
        var r = converter.Convert(TextConverter.ReadText(File.ReadAllBytes(c["in.txt"]), from), from, to, false);
        // Bytes is null whenever Text is null, meaning the conversion failed. Callers add ! only
        // where the test expects the conversion to succeed.
        return (r.Text is null ? null : TextConverter.Encode(r.Text, to), r);
    }

    /// <summary>
    /// Takes spaced byte pairs such as "54 69" and strips the spaces, because Convert.FromHexString
    /// needs an unbroken string.
    /// </summary>
    private static byte[] Hex(string hex) => Convert.FromHexString(hex.Replace(" ", ""));

    [Fact]
    public void FileGoesToVniAndBack()
    {
        using var c = new TempConfig();
        var vni = ConvertFile(c, Encoding.UTF8.GetBytes(Sample), TextConverter.UnicodeName, "VNI").Bytes!;
        Assert.Equal(Hex("54 69 65 E1 6E 67 20 56 69 65 E4 74 20 63 6F F9 20 64 61 E1 75"), vni);
        var back = ConvertFile(c, vni, "VNI", TextConverter.UnicodeName).Bytes!;
        // Output converted back to Unicode starts with the UTF-8 preamble, so the expected array
        // is the byte order mark followed by the sample's bytes.
        Assert.Equal([.. Encoding.UTF8.GetPreamble(), .. Encoding.UTF8.GetBytes(Sample)], back);
    }

    [Theory]
    [InlineData(Tcvn3, "54 69 D5 6E 67 20 56 69 D6 74 20 63 E3 20 64 CA 75")]
    [InlineData(":VietNet", "54 69 65 5E 27 6E 67 20 56 69 65 5E 2E 74 20 63 6F 27 20 64 61 5E 27 75")]
    public void FileGoesThroughByteTables(string table, string hex)
    {
        using var c = new TempConfig();
        var bytes = ConvertFile(c, Encoding.UTF8.GetBytes(Sample), TextConverter.UnicodeName, table).Bytes!;
        Assert.Equal(Hex(hex), bytes);
        // The way back is compared as Result.Text rather than as bytes, so the preamble the
        // Unicode encoding adds does not matter here.
        Assert.Equal(Sample, ConvertFile(c, bytes, table, TextConverter.UnicodeName).Result.Text);
    }

    [Fact]
    public void AutoNamesTheTableItDetectedAndRefusesWhatItCannot()
    {
        using var c = new TempConfig();
        var tcvn3 = Hex("54 69 D5 6E 67 20 56 69 D6 74 20 63 E3 20 64 CA 75");
        // With Auto as the source, Result.From names the table that was detected, here the Tcvn3
        // table name.
        var detected = ConvertFile(c, tcvn3, TextConverter.Auto, TextConverter.UnicodeName).Result;
        Assert.Equal((Sample, Tcvn3), (detected.Text, detected.From));

        var vni = ConvertFile(c, Hex("54 72 F6 F4 F8 6E 67 20 68 6F EF 63"), TextConverter.Auto, TextConverter.UnicodeName).Result;
        Assert.Equal(("Trường học", "VNI"), (vni.Text, vni.From));

        var ascii = ConvertFile(c, "Plain ASCII text"u8.ToArray(), TextConverter.Auto, TextConverter.UnicodeName).Result;
        // Plain ASCII matches no table, so detection gives no text and reports Unrecognized rather
        // than passing the input through.
        Assert.Equal((null, TextConverter.ErrorCode.Unrecognized), (ascii.Text, ascii.Error));

        var missing = ConvertFile(c, Encoding.UTF8.GetBytes(Sample), TextConverter.UnicodeName, "VietWare").Result;
        // A target named VietWare produces the InvalidTable error instead of output.
        Assert.Equal(TextConverter.ErrorCode.InvalidTable, missing.Error);
    }

    [Fact]
    public void PreviewShowsTheSampleInTheTablesCharacters()
    {
        var ini = CodeCatalog.DefinitionsIni("");
        Assert.Equal("Vieät Nam", CodeCatalog.PreviewText("Việt Nam", CodeCatalog.Find("VNI"), ini));
        // With the Unicode table the preview returns the sample unchanged.
        Assert.Equal("Xưởng Gỗ ăâđ", CodeCatalog.PreviewText("Xưởng Gỗ ăâđ", CodeCatalog.Find(":Unicode"), ini));
    }
}
