/*
 * Wraps a native code-table handle that the engine opens from the INI bytes and a section name.
 * Open returns null when the engine hands back a zero handle, so callers must check before using
 * Kind or FromVncii. Both of those pass the stored handle straight to the engine. Dispose closes
 * the handle and zeroes it, so a second Dispose closes nothing.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace TelsaVio.Services;

/// <summary>Managed wrapper for the engine's code-table transcoder, used to preview
/// each table's characters.</summary>
public sealed class EngineCode : IDisposable
{
    public const int KindVncii = 0, KindUnicode = 1, KindLegacy = 2;

    private IntPtr _handle;

    private EngineCode(IntPtr handle) => _handle = handle;
    private const string Dll = "vpsengine_c.dll";

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] static extern IntPtr zalnovio_code_open(byte[] ini, nuint iniLen, byte[] name, byte[] err, nuint errCap);
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] static extern int zalnovio_code_kind(IntPtr code);
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] static extern nuint zalnovio_code_from_vncii(IntPtr code, byte[] input, nuint n, [Out] ushort[]? output, nuint cap);
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] static extern void zalnovio_code_close(IntPtr code);

    /// <param name="section">Code table section name as it appears in VELSAREN.INI (e.g. "VNI", ":VietNet").</param>
    public static EngineCode? Open(byte[] ini, string section)
    {
        // The section name goes to the engine as a NUL-terminated code page 1252 string, so "VNI"
        // becomes four bytes.
        var name = Encoding.GetEncoding(1252).GetBytes(section + "\0");
        var err = new byte[256];
        var h = zalnovio_code_open(ini, (nuint)ini.Length, name, err, (nuint)err.Length);
        return h == IntPtr.Zero ? null : new EngineCode(h);
    }

    public int Kind => zalnovio_code_kind(_handle);

    public ushort[] FromVncii(byte[] vncii)
    {
        // The first call has no output buffer and only returns the needed length. The second call
        // fills an array of exactly that size.
        var n = zalnovio_code_from_vncii(_handle, vncii, (nuint)vncii.Length, null, 0);
        var output = new ushort[(int)n];
        zalnovio_code_from_vncii(_handle, vncii, (nuint)vncii.Length, output, n);
        return output;
    }

    public void Dispose()
    {
        // The zero check plus the reset below stop the engine from being asked to close the same
        // handle twice.
        if (_handle != IntPtr.Zero)
            zalnovio_code_close(_handle);
        _handle = IntPtr.Zero;
    }
}
