/*
 * Runs text through the engine's converter, which is opened from INI bytes and optional dictionary
 * bytes. Convert sends the text as UTF-16 units and the table names as NUL-terminated strings. It
 * grows the output buffer once if the engine reports more is needed. It returns the text, the
 * table the engine says it used, and any error. ReadText and Encode turn file bytes into text and
 * back. The clipboard helpers retry while the clipboard is busy.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace TelsaVio.Services;

/// <summary>Converts text between Vietnamese code tables through the engine, with an optional
/// VNDICT.DAT dictionary.</summary>
public sealed class TextConverter : IDisposable
{
    /// <summary>
    /// Text is null whenever Error is not None. From is filled in either case.
    /// </summary>
    public sealed record Result(string? Text, string From, ErrorCode Error);

    /// <summary>The engine's error numbers.</summary>
    public enum ErrorCode { None = 0, Unrecognized = 1, InvalidTable = 2 }

    private IntPtr _handle;
    private const string Dll = "vpsengine_c.dll";

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] static extern IntPtr zalnovio_converter_open(byte[] ini, nuint iniLen, byte[] dict, nuint dictLen);
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    static extern nuint zalnovio_convert_text(IntPtr c, ushort[] text, nuint n, byte[] from, byte[] to,
        int gomGiong, [Out] ushort[] output, nuint cap, byte[] used, nuint usedCap, out int error);
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] static extern void zalnovio_converter_close(IntPtr c);

    public const string Auto = "AUTO";
    public const string UnicodeName = ":Unicode";

    private TextConverter(IntPtr handle) => _handle = handle;

    public static string DictionaryPath(string configDir)
    {
        var c = Path.Combine(configDir, "VNDICT.DAT");
        // A copy in the config folder wins. Otherwise the path points next to the executable,
        // whether or not a file exists there.
        return File.Exists(c) ? c : Path.Combine(AppContext.BaseDirectory, "VNDICT.DAT");
    }

    /// <summary>Loads the converter with the dictionary; VNDICT.DAT may be absent, in which case
    /// an empty dictionary is passed.</summary>
    public static TextConverter Open(byte[] ini, string dictPath)
    {
        var dict = File.Exists(dictPath) ? File.ReadAllBytes(dictPath) : [];
        return new TextConverter(zalnovio_converter_open(ini, (nuint)ini.Length, dict, (nuint)dict.Length));
    }

    private static byte[] Cstr(string s) => Encoding.GetEncoding(1252).GetBytes(s + "\0");

    public Result Convert(string text, string from, string to, bool gomGiong)
    {
        // Each UTF-16 code unit is sent separately, so a surrogate pair goes to the engine as two
        // units.
        var units = text.Select(c => (ushort)c).ToArray();
        var fromB = Cstr(from);
        var toB = Cstr(to);
        // Receives the NUL-terminated name of the table the engine used, which matters when the
        // source is AUTO.
        var used = new byte[64];
        // The first guess is four units per input unit plus 64, so 10 characters give room for
        // 104.
        var output = new ushort[4 * units.Length + 64];
        var needed = zalnovio_convert_text(_handle, units, (nuint)units.Length, fromB, toB,
            gomGiong ? 1 : 0, output, (nuint)output.Length, used, (nuint)used.Length, out var error);
        // The retry only happens on success with a too-small buffer. It is sized exactly to the
        // reported length, and the second call's count and error replace the first.
        if (error == 0 && (int)needed > output.Length)
        {
            output = new ushort[(int)needed];
            needed = zalnovio_convert_text(_handle, units, (nuint)units.Length, fromB, toB,
                gomGiong ? 1 : 0, output, (nuint)output.Length, used, (nuint)used.Length, out error);
        }
        // The name is read up to the first NUL, or all 64 bytes when there is no NUL.
        var usedName = Encoding.GetEncoding(1252).GetString(used, 0,
            Array.IndexOf(used, (byte)0) is var z && z >= 0 ? z : used.Length);
        if (error != 0)
            return new Result(null, usedName, (ErrorCode)error);
        // The buffer may be longer than the result, so only the reported count of units becomes
        // text.
        return new Result(new string(output.Take((int)needed).Select(u => (char)u).ToArray()), usedName, ErrorCode.None);
    }

    public void Dispose()
    {
        if (_handle != IntPtr.Zero)
            zalnovio_converter_close(_handle);
        _handle = IntPtr.Zero;
    }

    /// <summary>Reads a text file: BOM-marked Unicode, strict UTF-8 when the source is Unicode or auto,
    /// otherwise code page 1252.</summary>
    public static string ReadText(byte[] data, string from)
    {
        // Byte order marks are checked first and stripped: EF BB BF for UTF-8, FF FE for
        // little-endian UTF-16, FE FF for big-endian UTF-16.
        if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
            return Encoding.UTF8.GetString(data, 3, data.Length - 3);
        if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE)
            return Encoding.Unicode.GetString(data, 2, data.Length - 2);
        if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF)
            return Encoding.BigEndianUnicode.GetString(data, 2, data.Length - 2);
        // Strict UTF-8 is only tried when some byte is 0x80 or above. Pure ASCII reads the same
        // either way. A decoding exception sends the bytes on to code page 1252.
        if ((from == UnicodeName || from == Auto) && data.Any(b => b >= 0x80))
        {
            try { return new UTF8Encoding(false, true).GetString(data); } catch (DecoderFallbackException) { /* legacy bytes */ }
        }
        return Encoding.GetEncoding(1252).GetString(data);
    }

    /// <summary>Encodes converter output for writing to a file.</summary>
    public static byte[] Encode(string text, string to) =>
        to == UnicodeName
            ? [.. Encoding.UTF8.GetPreamble(), .. Encoding.UTF8.GetBytes(text)]
            : Encoding.GetEncoding(1252).GetBytes(text);

    public static string? ReadClipboard()
    {
        // The filter lets attempts 0 to 4 sleep 50 ms and retry on a COMException. A sixth failure
        // propagates. Null means the clipboard holds no Unicode text.
        for (var attempt = 0; ; attempt++)
        {
            try { return System.Windows.Clipboard.ContainsText(System.Windows.TextDataFormat.UnicodeText) ? System.Windows.Clipboard.GetText(System.Windows.TextDataFormat.UnicodeText) : null; }
            catch (System.Runtime.InteropServices.COMException) when (attempt < 5) { Thread.Sleep(50); }
        }
    }

    public static void WriteClipboard(string text)
    {
        // Uses the same retry rule as reading: up to six tries, 50 ms apart, before a COMException
        // escapes.
        for (var attempt = 0; ; attempt++)
        {
            try { System.Windows.Clipboard.SetText(text, System.Windows.TextDataFormat.UnicodeText); return; }
            catch (System.Runtime.InteropServices.COMException) when (attempt < 5) { Thread.Sleep(50); }
        }
    }
}
