namespace Torveto.Services.Meeting;

/// <summary>
/// The page's meeting recorder: Start records; Stop transcribes the file and saves the text beside
/// the audio in the workspace's recordings folder. It can be started again after a stop.
/// </summary>
public sealed class RecordingHost
{
    readonly HostBridge _bridge;
    readonly RecordingStream _stream;

    public RecordingHost(HostBridge bridge, RecordingStream stream)
    {
        _bridge = bridge;
        _stream = stream;
    }

    public bool IsRecording { get; private set; }

    public Task Start()
    {
        _stream.Start();
        IsRecording = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Catches and logs its own failures: its caller does not await it. No text, nothing saved.
    /// </summary>
    public async Task Stop()
    {
        IsRecording = false;
        try
        {
            var audio = _stream.Stop();
            if (audio == null) return;
            var text = await MeetingTranscriber.TranscribeAsync(audio);
            if (text.Length == 0)
            {
                HandoffLog.Note($"recording {Path.GetFileName(audio)}: no speech");
                return;
            }
            MeetingTranscriber.Save(Path.Combine(_bridge.DataDir, "recordings", Path.GetFileNameWithoutExtension(audio) + ".txt"), text);
        }
        catch (Exception ex)
        {
            HandoffLog.Note("recording transcription failed: " + ex.Message);
        }
    }
}
