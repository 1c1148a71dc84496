using System.Speech.Synthesis;

namespace ObriVex {
  /// <summary>
  /// The program's one shared speech synthesizer.
  /// </summary>
  public static class SpeechSynth {
    public static SpeechSynthesizer Default { get; } = new SpeechSynthesizer();

    public static int Rate {
      get => Default.Rate;
      set => Default.Rate = value;
    }

    /// <summary>
    /// Speaks the text asynchronously, first cancelling what is still queued when asked to.
    /// </summary>
    public static void SpeakAsync(string text, bool cancelQueued) {
      if (cancelQueued) {
        Default.SpeakAsyncCancelAll();
      }

      Default.SpeakAsync(text);
    }
  }
}
