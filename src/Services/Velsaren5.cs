/*
 * Drives a separate engine process by looking up its message-only window by class name and
 * messaging it. It can close the engine, toggle phien-am for a given window handle, and read the
 * phien-am flags. Each call looks the window up again, so nothing is cached and a missing engine
 * simply yields false, null or no action.
 */
using System.Runtime.InteropServices;

namespace TelsaVio.Services;

/// <summary>
/// Flags come from the engine's reply bits: Listening is 1, Busy is 2, HotkeyOk is 4.
/// </summary>
public sealed record PhienAmState(bool Listening, bool Busy, bool HotkeyOk);

/// <summary>
/// Talks to the running Velsaren5 engine through its message-only window. Commands travel by
/// PostMessage and carry nothing back; the phien-am state is read with SendMessageTimeout,
/// one bit per flag.
/// </summary>
public static class Velsaren5
{
  private const uint WM_CLOSE = 0x0010;
  private const uint WM_APP = 0x8000, WM_PHIENAM = WM_APP + 6, WM_PHIENAM_STATE = WM_APP + 7;
  /// <summary>
  /// -3 is HWND_MESSAGE; passing it as the parent makes FindWindowEx search only message-only
  /// windows.
  /// </summary>
  private static readonly IntPtr HWND_MESSAGE = new(-3);
  private const uint SMTO_ABORTIFHUNG = 0x2;

  public static void Stop()
  {
    var w = Window();
    if (w != IntPtr.Zero) PostMessage(w, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
  }

  public static bool IsRunning => Window() != IntPtr.Zero;

  /// <summary>
  /// True only means the message was queued; whether the engine acted on it is not reported back.
  /// </summary>
  public static bool TogglePhienAm(IntPtr target)
  {
    var w = Window();
    return w != IntPtr.Zero && PostMessage(w, WM_PHIENAM, IntPtr.Zero, target);
  }

  public static PhienAmState? PhienAm()
  {
    var w = Window();
    // Null covers both a missing window and a send that failed or ran past 200 ms.
    // SMTO_ABORTIFHUNG also returns at once if the engine's window is hung.
    if (w == IntPtr.Zero || SendMessageTimeout(w, WM_PHIENAM_STATE, IntPtr.Zero, IntPtr.Zero,
          SMTO_ABORTIFHUNG, 200, out var r) == IntPtr.Zero)
      return null;
    // For example, a reply of 5 sets bits 1 and 4, giving Listening and HotkeyOk true and Busy
    // false.
    var b = (int)r;
    return new PhienAmState((b & 1) != 0, (b & 2) != 0, (b & 4) != 0);
  }

  private static IntPtr Window() => FindWindowEx(HWND_MESSAGE, IntPtr.Zero, "Velsaren5", null);

  [DllImport("user32", CharSet = CharSet.Unicode)]
  private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr after, string? cls, string? title);

  [DllImport("user32")]
  private static extern bool PostMessage(IntPtr hwnd, uint msg, IntPtr wp, IntPtr lp);

  [DllImport("user32")]
  private static extern IntPtr SendMessageTimeout(IntPtr hwnd, uint msg, IntPtr wp, IntPtr lp,
    uint flags, uint timeout, out IntPtr result);
}
