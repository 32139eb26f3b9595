/*
 * Tests how INI values are read, how table names are looked up in the catalogue, when the bundled
 * definitions file is used, and how text file bytes are decoded depending on their byte order mark
 * and the source table.
 */
using System.Text;
using TelsaVio.Services;

namespace TelsaVio.Tests;

/// <summary>The rules under the pages: INI values, the table catalogue and how text files are read.</summary>
public class ReadingTests
{
    [Fact]
    public void IniDropsOnlyAPairOfQuotesAndTakesOnlyZeroOrOneAsBool()
    {
        using var c = new TempConfig();
        // The value lone has an opening quote and no closing one, so it keeps its quote.
        File.WriteAllText(c["a.ini"], "[S]\r\nq=\"x\"\r\nlone=\"x\r\nb=true\r\none=1\r\n");
        var ini = new IniFile(c["a.ini"]);
        Assert.Equal(("x", "\"x"), (ini.Get("S", "q"), ini.Get("S", "lone")));
        // "true" is not taken as a boolean, so each call returns the default it was given.
        Assert.Equal((true, false), (ini.GetBool("S", "b", true), ini.GetBool("S", "b", false)));
        Assert.True(ini.GetBool("S", "one", false));
    }

    [Fact]
    public void FindMapsZalnovioAndLabelsAnUnknownName()
    {
        Assert.Equal("ZALNOVIO", CodeCatalog.Find(".ZALNOVIO.").Label);
        // An unknown name gets a label without its leading colon and true as its third value.
        Assert.Equal(new CodeTableInfo("Foo", ":Foo", true), CodeCatalog.Find(":Foo"));
    }

    [Fact]
    public void DefinitionsFallBackToTheBundledFile()
    {
        using var c = new TempConfig();
        File.WriteAllText(c["VELSAREN.INI"], "[VELSAREN_PARM]\r\n");
        // A user INI with no table sections is replaced byte for byte by the bundled copy beside
        // the test assembly. Once it has a [:Unicode] section, the user's own bytes are returned.
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "VELSAREN.INI")), CodeCatalog.DefinitionsIni(c["VELSAREN.INI"]));
        File.WriteAllText(c["VELSAREN.INI"], "[:Unicode]\r\n");
        Assert.Equal("[:Unicode]\r\n"u8.ToArray(), CodeCatalog.DefinitionsIni(c["VELSAREN.INI"]));
    }

    [Fact]
    public void ReadTextFollowsTheByteOrderMark()
    {
        const string text = "Việt";
        // The byte order mark decides the decoding even though the source table is VNI.
        Assert.Equal(text, TextConverter.ReadText([.. Encoding.UTF8.GetPreamble(), .. Encoding.UTF8.GetBytes(text)], "VNI"));
        Assert.Equal(text, TextConverter.ReadText([0xFF, 0xFE, .. Encoding.Unicode.GetBytes(text)], "VNI"));
        Assert.Equal(text, TextConverter.ReadText([0xFE, 0xFF, .. Encoding.BigEndianUnicode.GetBytes(text)], "VNI"));
    }

    [Fact]
    public void ReadTextTakesCodePage1252WhenTheBytesAreNotUtf8()
    {
        // Without a byte order mark, bytes that are not valid UTF-8 are read as code page 1252
        // even for a Unicode source.
        Assert.Equal("Vieät", TextConverter.ReadText([0x56, 0x69, 0x65, 0xE4, 0x74], TextConverter.UnicodeName));
        // Under Auto, valid UTF-8 is read as UTF-8.
        Assert.Equal("Việt", TextConverter.ReadText(Encoding.UTF8.GetBytes("Việt"), TextConverter.Auto));
        // A VNI source is always read as code page 1252, so valid UTF-8 comes out as its single
        // bytes.
        Assert.Equal("Viá»‡t", TextConverter.ReadText(Encoding.UTF8.GetBytes("Việt"), "VNI"));
    }
}
