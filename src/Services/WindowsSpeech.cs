using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace TelsaVio.Services;

/// <summary>
/// What Windows offers for Vietnamese: the keyboard layout, a microphone, and the speech voice,
/// with installers for the layout and the voice.
/// </summary>
public static class WindowsSpeech
{
  public enum VoiceInstall { Done, Cancelled, Failed }

  private const int LangVietnamese = 0x042A;

  [DllImport("user32")]
  private static extern int GetKeyboardLayoutList(int count,
    [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[]? list);

  [DllImport("winmm")]
  private static extern uint waveInGetNumDevs();

  /// <summary>
  /// Asks for the layout count first, then fetches that many; a Vietnamese layout carries
  /// 0x042A in the low word of its HKL.
  /// </summary>
  public static bool VietnameseInstalled()
  {
    // A count of 0 with no buffer returns how many layouts there are.
    var n = GetKeyboardLayoutList(0, null);
    // Math.Max keeps the array size from going negative.
    var hkl = new IntPtr[Math.Max(n, 0)];
    // The list can shrink between the two calls, so only the first n slots returned are read.
    n = GetKeyboardLayoutList(hkl.Length, hkl);
    // The low word of an HKL is its language id.
    return hkl.Take(n).Any(h => (h.ToInt64() & 0xFFFF) == LangVietnamese);
  }

  public static bool MicrophoneAvailable() => waveInGetNumDevs() > 0;

  /// <summary>
  /// Adds Vietnamese to the user's language list when it is missing, giving it the keyboard
  /// layout of the first language, and reports whether the layout is installed afterwards.
  /// </summary>
  public static async Task<bool> InstallVietnameseAsync()
  {
    var psi = new ProcessStartInfo("powershell.exe") { UseShellExecute = false, CreateNoWindow = true };
    psi.ArgumentList.Add("-NoProfile");
    psi.ArgumentList.Add("-Command");
    // Runs only when no tag starts with 'vi'. The first tip of the first language has its four-hex
    // prefix stripped, and an eight-hex layout id is reused under 042A. Otherwise vi-VN keeps its
    // default tips.
    psi.ArgumentList.Add("$l = Get-WinUserLanguageList\n" +
      "if (-not ($l | Where-Object LanguageTag -like 'vi*')) {\n" +
      "    $kb = (@($l[0].InputMethodTips) | Select-Object -First 1) -replace '^[0-9A-Fa-f]{4}:', ''\n" +
      "    $l.Add('vi-VN')\n" +
      "    $vi = $l[$l.Count - 1]\n" +
      "    if ($kb -match '^[0-9A-Fa-f]{8}$') { $vi.InputMethodTips.Clear(); $vi.InputMethodTips.Add(\"042A:$kb\") }\n" +
      "    Set-WinUserLanguageList $l -Force -WarningAction SilentlyContinue\n" +
      "}");
    try
    {
      using var p = Process.Start(psi);
      if (p == null) return false;
      // The exit code is ignored; the result comes from querying the layouts again.
      await p.WaitForExitAsync();
    }
    catch (Exception e) when (e is Win32Exception or InvalidOperationException)
    {
      return false;
    }
    return VietnameseInstalled();
  }

  public static async Task<VoiceInstall> InstallVoiceAsync()
  {
    // Add-WindowsCapability needs an elevated shell.
    var cmd = "try { Add-WindowsCapability -Online -Name 'Language.TextToSpeech~~~vi-VN~0.0.1.0'" +
      " -ErrorAction Stop | Out-Null }\ncatch { exit 1 }";
    // EncodedCommand takes base64 of UTF-16LE, so the quoted capability name passes through
    // ShellExecute without escaping.
    var psi = new ProcessStartInfo("powershell.exe")
    {
      UseShellExecute = true, // verb=runas needs ShellExecute under .NET Core
      Verb = "runas",
      WindowStyle = ProcessWindowStyle.Hidden,
      Arguments = "-NoProfile -EncodedCommand " +
        Convert.ToBase64String(Encoding.Unicode.GetBytes(cmd))
    };
    try
    {
      using var p = Process.Start(psi);
      if (p == null) return VoiceInstall.Failed;
      await p.WaitForExitAsync();
      // The script exits 1 on any capability error, so nonzero means Failed.
      return p.ExitCode == 0 ? VoiceInstall.Done : VoiceInstall.Failed;
    }
    catch (Win32Exception e) when (e.NativeErrorCode == 1223)
    {
      return VoiceInstall.Cancelled;
    }
    catch (Exception e) when (e is Win32Exception or InvalidOperationException)
    {
      return VoiceInstall.Failed;
    }
  }
}
