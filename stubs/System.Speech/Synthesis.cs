// Stand-in for System.Speech's synthesizer: it writes each prompt to standard output instead of
// speaking it, taking about a fifth of a second for each character.
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace System.Speech.Synthesis {
  public class SpeakCompletedEventArgs : AsyncCompletedEventArgs {
    internal SpeakCompletedEventArgs(bool cancelled) : base(null, cancelled, null) {
    }
  }

  public class SpeechSynthesizer {
    private readonly object queueLock = new object();
    private Task queue = Task.CompletedTask;
    private CancellationTokenSource cancel = new CancellationTokenSource();

    public int Rate { get; set; }

    public event EventHandler<SpeakCompletedEventArgs> SpeakCompleted;

    /// <summary>
    /// Queues the prompt; SpeakCompleted is raised on the caller's synchronization context.
    /// </summary>
    public void SpeakAsync(string textToSpeak) {
      var context = SynchronizationContext.Current ?? new SynchronizationContext();
      lock (queueLock) {
        var token = cancel.Token;
        queue = queue.ContinueWith(_ => {
          if (!token.IsCancellationRequested) {
            Console.WriteLine("Speaking: " + textToSpeak);
          }

          var cancelled = token.WaitHandle.WaitOne(200 * textToSpeak.Length);
          context.Post(__ => SpeakCompleted?.Invoke(this, new SpeakCompletedEventArgs(cancelled)),
            null);
        }, TaskScheduler.Default);
      }
    }

    public void SpeakAsyncCancelAll() {
      lock (queueLock) {
        cancel.Cancel();
        cancel = new CancellationTokenSource();
      }
    }
  }
}
