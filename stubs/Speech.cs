// Stand-in for Apple's Speech (stubs/): only the types and members the app calls. Recognition runs
// Debian's pocketsphinx_continuous on the file.
using System.Diagnostics;
using Foundation;
using ObjCRuntime;

namespace Speech;

public class SFSpeechRecognitionRequest : NSObject
{
    public bool ShouldReportPartialResults { get; set; } = true;
    /// <summary>
    /// The stub ignores this flag and always runs its local recognizer, while Apple's Speech uses
    /// it to keep recognition on the device.
    /// </summary>
    public bool RequiresOnDeviceRecognition { get; set; }
}

public sealed class SFSpeechUrlRecognitionRequest(NSUrl url) : SFSpeechRecognitionRequest { public NSUrl Url { get; } = url; }
public sealed class SFTranscription(string text) : NSObject { public string FormattedString { get; } = text; }
public sealed class SFSpeechRecognitionTask : NSObject;

public sealed class SFSpeechRecognitionResult(string text, bool final) : NSObject
{
    public SFTranscription BestTranscription { get; } = new(text);
    public bool Final { get; } = final;
}

public sealed class SFSpeechRecognizer : NSObject
{
    /// <summary>Recognizes a file on a background thread: each utterance as a partial result, then the final text.</summary>
    public SFSpeechRecognitionTask GetRecognitionTask(SFSpeechRecognitionRequest request, Action<SFSpeechRecognitionResult?, NSError?> resultHandler)
    {
        // Only URL requests work here, and any other request fails this cast, whereas Apple's
        // recognizer also takes audio buffer requests.
        var path = ((SFSpeechUrlRecognitionRequest)request).Url.Path!;
        Task.Run(() =>
        {
            try
            {
                var psi = new ProcessStartInfo("pocketsphinx_continuous") { RedirectStandardOutput = true };
                foreach (var a in new[] { "-infile", path, "-logfn", "/dev/null" }) psi.ArgumentList.Add(a);
                using var p = Process.Start(psi)!;
                var text = "";
                while (p.StandardOutput.ReadLine() is { } line)
                {
                    if (line.Trim().Length == 0) continue;
                    text = (text + " " + line.Trim()).Trim();
                    if (request.ShouldReportPartialResults) resultHandler(new SFSpeechRecognitionResult(text, false), null);
                }
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException($"pocketsphinx_continuous exited with {p.ExitCode}");
                Host.Print($"speech recognized \"{text}\"");
                resultHandler(new SFSpeechRecognitionResult(text, true), null);
            }
            catch (Exception e)
            {
                resultHandler(null, new NSError(e.Message));
            }
        });
        return new SFSpeechRecognitionTask();
    }
}
