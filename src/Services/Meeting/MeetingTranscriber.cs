using Foundation;
using Speech;

namespace Torveto.Services.Meeting;

/// <summary>
/// The one transcriber for recordings and the watch: Speech's SFSpeechRecognizer on a file, on
/// device.
/// </summary>
public static class MeetingTranscriber
{
    /// <summary>
    /// Returns the recognized text, empty when there is no speech. partial, when given, gets the
    /// text so far while recognition runs.
    /// </summary>
    public static Task<string> TranscribeAsync(string path, Action<string>? partial = null)
    {
        var done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var request = new SFSpeechUrlRecognitionRequest(new NSUrl(path, false))
        {
            RequiresOnDeviceRecognition = true,
            ShouldReportPartialResults = partial != null,
        };
        new SFSpeechRecognizer().GetRecognitionTask(request, (result, error) =>
        {
            if (error != null) done.TrySetException(new InvalidOperationException(error.LocalizedDescription));
            else if (result is { Final: true }) done.TrySetResult(result.BestTranscription.FormattedString.Trim());
            else if (result != null) partial?.Invoke(result.BestTranscription.FormattedString);
        });
        return done.Task;
    }

    /// <summary>
    /// Writes the transcript and notes it in the handoff log.
    /// </summary>
    public static void Save(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        HandoffLog.Note($"transcript saved {path}: {text}");
    }

    /// <summary>
    /// Writes 16 kHz mono 16-bit PCM as a WAV file.
    /// </summary>
    public static void WriteWav(string path, byte[] pcm)
    {
        using var w = new BinaryWriter(File.Create(path));
        w.Write("RIFF"u8);
        w.Write(36 + pcm.Length);
        w.Write("WAVEfmt "u8);
        w.Write(16);
        w.Write((short)1);      // PCM
        w.Write((short)1);      // 单声道
        w.Write(16000);
        w.Write(16000 * 2);     // 每秒字节数
        w.Write((short)2);
        w.Write((short)16);
        w.Write("data"u8);
        w.Write(pcm.Length);
        w.Write(pcm);
    }
}
