using System.Runtime.InteropServices;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Media.SpeechSynthesis;
using Microsoft.Win32;

namespace TelsaVio.Services;

/// <summary>
/// Reads text aloud with an installed Vietnamese Windows voice, played back
/// through a <see cref="MediaPlayer"/>.
/// </summary>
public sealed class VietnameseVoice : IDisposable
{
    public enum Result
    {
        Started,
        NoVoice,
        ReopenNeeded,
    }

    /// <summary>Whether a OneCore voice for language 42A is registered.</summary>
    public static bool Installed()
    {
        // SpeakAsync uses this registry check to tell ReopenNeeded, a voice registered but not
        // returned by Find, from NoVoice.
        using var voices = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Speech_OneCore\Voices\Tokens");
        if (voices is null)
            return false;
        foreach (var name in voices.GetSubKeyNames())
        {
            using var attributes = voices.OpenSubKey(name + @"\Attributes");
            if (attributes?.GetValue("Language") is string language &&
                language.Split(';').Any(l => string.Equals(l.Trim(), "42A", StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }
        }
        return false;
    }

    static VoiceInformation? Find()
    {
        try
        {
            // Takes the first voice whose language starts with "vi". A voice list that throws
            // counts as no voice.
            return SpeechSynthesizer.AllVoices.FirstOrDefault(v => v.Language.StartsWith("vi", StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception ex) when (ex is COMException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public event Action? Ended;

    MediaPlayer? _player;

    /// <summary>Counts Stop calls, so a synthesis that a later Stop or SpeakAsync overtook plays nothing.</summary>
    int _stops;

    public bool Speaking => _player is not null;

    public async Task<Result> SpeakAsync(string text)
    {
        // Ends earlier playback first, which raises Ended for it.
        Stop();
        var call = _stops;
        var voice = Find();
        if (voice is null)
            return Installed() ? Result.ReopenNeeded : Result.NoVoice;

        using var synth = new SpeechSynthesizer { Voice = voice };
        SpeechSynthesisStream stream;
        try
        {
            stream = await synth.SynthesizeTextToStreamAsync(text);
        }
        catch (COMException)
        {
            return Installed() ? Result.ReopenNeeded : Result.NoVoice;
        }
        if (call != _stops)
        {
            // Stopped while synthesizing: Ended tells the caller that nothing plays.
            stream.Dispose();
            Ended?.Invoke();
            return Result.Started;
        }

        var player = new MediaPlayer
        {
            Source = MediaSource.CreateFromStream(stream, stream.ContentType),
        };
        player.MediaEnded += (_, _) =>
        {
            // Keeps a late event from an already stopped player from stopping a newer one.
            if (_player == player)
                Stop();
        };
        player.MediaFailed += (_, _) =>
        {
            if (_player == player)
                Stop();
        };
        _player = player;
        player.Play();
        return Result.Started;
    }

    public void Stop()
    {
        _stops++;
        var player = _player;
        if (player is null)
            return;
        // Cleared first so any event arriving after this sees another player and does nothing.
        // Ended fires here only if something was playing.
        _player = null;
        player.Pause();
        player.Dispose();
        Ended?.Invoke();
    }

    public void Dispose() => Stop();
}
