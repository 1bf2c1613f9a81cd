using System.Threading.Channels;
using Foundation;
using Torveto.Services.Meeting;
using WatchConnectivity;

namespace Torveto;

/// <summary>WatchBridge 的转写半边：手表的 live-start/live-end 消息、实时 PCM 泵，以及手表传来的文件转写。
/// 音频一律是 16 kHz·单声道·16 bit PCM；无识别文本则不发不存。</summary>
public sealed partial class WatchBridge
{
    // 实时泵每攒够约 5 秒音频转写一段（16 kHz × 2 字节 × 5 秒）
    const int LiveStepBytes = 16000 * 2 * 5;

    void HandleMessage(WCSession session, NSDictionary<NSString, NSObject> message)
    {
        var type = message[(NSString)"type"]?.ToString();
        Services.HandoffLog.Note($"WC message type={type}");
        if (type == "live-start") StartLive(session);
        else if (type == "live-end") EndLive();
    }

    void StartLive(WCSession session)
    {
        lock (_liveGate)
        {
            // 上一场没收到 live-end 的先收尾
            _liveAudio?.Writer.TryComplete();
            var audio = Channel.CreateUnbounded<byte[]>();
            // channel 建好前先到的片段按序补进去，不丢
            foreach (var chunk in _pendingLive) audio.Writer.TryWrite(chunk);
            _pendingLive.Clear();
            _liveAudio = audio;
            // 上一场的泵跑完才开始这一场：_liveFinal/_livePartial 只属于一场
            var previous = _livePump ?? Task.CompletedTask;
            _livePump = Task.Run(async () =>
            {
                await previous;
                await PumpLiveAsync(session, audio);
            });
        }
    }

    void EndLive()
    {
        lock (_liveGate)
        {
            _liveAudio?.Writer.TryComplete();
            _liveAudio = null;
        }
    }

    void HandleAudio(WCSession session, NSData data)
    {
        var chunk = data.ToArray();
        lock (_liveGate)
        {
            if (_liveAudio is null) _pendingLive.Add(chunk);
            else _liveAudio.Writer.TryWrite(chunk);
        }
    }

    async Task PumpLiveAsync(WCSession session, Channel<byte[]> audio)
    {
        try
        {
            lock (_liveGate)
            {
                _liveFinal.Clear();
                _livePartial = "";
            }
            var pcm = new MemoryStream();
            await foreach (var chunk in audio.Reader.ReadAllAsync())
            {
                pcm.Write(chunk);
                if (pcm.Length < LiveStepBytes) continue;
                await TranscribeLiveStepAsync(session, pcm.ToArray());
                pcm.SetLength(0);
            }
            if (pcm.Length > 0) await TranscribeLiveStepAsync(session, pcm.ToArray());

            string text;
            lock (_liveGate) text = _liveFinal.ToString().Trim();
            if (text.Length == 0)
            {
                Services.HandoffLog.Note("live transcription: no speech");
                return;
            }
            SendToWatch(session, "transcript", text);
            MeetingTranscriber.Save(TranscriptPath("watch-live"), text);
        }
        catch (Exception ex)
        {
            Services.HandoffLog.Note("live transcription failed: " + ex.Message);
        }
    }

    // 一段音频转写：识别中的文本记在 _livePartial 并作为 draft 推手表，段落结束并入 _liveFinal
    async Task TranscribeLiveStepAsync(WCSession session, byte[] pcm)
    {
        var wav = Path.Combine(Path.GetTempPath(), $"torveto-live-{Guid.NewGuid():N}.wav");
        MeetingTranscriber.WriteWav(wav, pcm);
        try
        {
            var text = await MeetingTranscriber.TranscribeAsync(wav, partial =>
            {
                string draft;
                lock (_liveGate)
                {
                    _livePartial = partial;
                    draft = (_liveFinal + " " + _livePartial).Trim();
                }
                SendToWatch(session, "draft", draft);
            });
            lock (_liveGate)
            {
                if (text.Length > 0) _liveFinal.Append(' ').Append(text);
                _livePartial = "";
            }
        }
        finally
        {
            File.Delete(wav);
        }
    }

    async Task TranscribeAsync(WCSession session, string path)
    {
        // 系统在 DidReceiveFile 返回后就删掉这个文件：第一次 await 之前先复制出来
        var copy = Path.Combine(Path.GetTempPath(), $"torveto-watch-{Guid.NewGuid():N}.wav");
        try
        {
            File.Copy(path, copy);
            NotifyWatch(session, "transcribing");
            var text = await MeetingTranscriber.TranscribeAsync(copy);
            if (text.Length == 0)
            {
                Services.HandoffLog.Note("watch file: no speech");
                return;
            }
            SendToWatch(session, "transcript", text);
            MeetingTranscriber.Save(TranscriptPath("watch"), text);
            NotifyWatch(session, "done");
        }
        catch (Exception ex)
        {
            Services.HandoffLog.Note("watch file transcription failed: " + ex.Message);
            NotifyWatch(session, "failed");
        }
        finally
        {
            File.Delete(copy);
        }
    }

    static string TranscriptPath(string kind)
        => Path.Combine(DesktopPresenterSetup.PresenterHome(), "recordings", $"{kind}-{DateTime.Now:yyyyMMdd-HHmmss-fff}.txt");
}
