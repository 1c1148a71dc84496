// Stand-in for System.Speech's recognizer: the default audio input device is the text file that
// the SPEECH_INPUT environment variable names, and each line added to it is one utterance.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace System.Speech.Recognition {
  public enum RecognizeMode {
    Single, Multiple
  }

  public class GrammarBuilder {
    internal readonly List<string> Phrases = new List<string>();

    public void Append(string phrase) {
      Phrases.Add(phrase);
    }
  }

  public class Grammar {
    internal readonly List<string> Phrases;

    public Grammar(GrammarBuilder builder) {
      Phrases = builder.Phrases;
    }
  }

  /// <summary>
  /// These arguments carry no Result in this stub, unlike System.Speech's, whose Result holds the
  /// recognized text; handlers here learn only that some loaded phrase was heard.
  /// </summary>
  public class SpeechRecognizedEventArgs : EventArgs {
  }

  public class SpeechRecognitionEngine : IDisposable {
    private readonly List<string> phrases = new List<string>();
    private string inputFile;
    private CancellationTokenSource listening;

    public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;

    public void SetInputToDefaultAudioDevice() {
      var file = Environment.GetEnvironmentVariable("SPEECH_INPUT");
      if (file == null || !File.Exists(file)) {
        throw new InvalidOperationException("No audio input device was found.");
      }

      inputFile = file;
    }

    public void LoadGrammar(Grammar grammar) {
      phrases.AddRange(grammar.Phrases);
    }

    /// <summary>
    /// Listens to what is added to the input file from now on; SpeechRecognized is raised on the
    /// caller's synchronization context.
    /// </summary>
    public void RecognizeAsync(RecognizeMode mode) {
      var context = SynchronizationContext.Current ?? new SynchronizationContext();
      var stop = listening = new CancellationTokenSource();
      var position = new FileInfo(inputFile).Length;
      Task.Run(() => {
        var heard = "";
        while (!stop.Token.WaitHandle.WaitOne(100)) {
          using (var stream = new FileStream(inputFile, FileMode.Open, FileAccess.Read,
            FileShare.ReadWrite)) {
            stream.Position = position;
            heard += new StreamReader(stream).ReadToEnd();
            position = stream.Position;
          }

          var lines = heard.Split('\n');
          heard = lines[lines.Length - 1];
          for (var i = 0; i < lines.Length - 1 && !stop.IsCancellationRequested; ++i) {
            if (phrases.Exists(p => string.Equals(p, lines[i].Trim(),
              StringComparison.OrdinalIgnoreCase))) {
              context.Post(_ => SpeechRecognized?.Invoke(this, new SpeechRecognizedEventArgs()),
                null);
              if (mode == RecognizeMode.Single) {
                stop.Cancel();
              }
            }
          }
        }
      });
    }

    public void RecognizeAsyncCancel() {
      listening?.Cancel();
    }

    /// <summary>
    /// Disposing here only stops listening, while System.Speech's engine also releases its
    /// recognizer and audio input.
    /// </summary>
    public void Dispose() {
      RecognizeAsyncCancel();
    }
  }
}
