/*
 * Drives the window on the test thread under a Windows Forms synchronization context, so events
 * that the speech stubs post back arrive whenever PumpUntil runs Application.DoEvents. Console
 * output is captured because the synthesizer stub prints each prompt there, and SpeakCompleted
 * records whether the latest prompt was cancelled. Each test seeds the saved settings, opens the
 * window through Open and reads its controls by name. Message boxes are closed and read by a timer
 * in ErrorMessageOf.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows.Forms;
using ObriVex;
using RemoteViewingAssistant;
using RemoteViewingAssistant.Forms;
using Xunit;

/// <summary>
/// Drives the Target ID Reader window as a user would, one job a test.
/// </summary>
public class TargetIdReaderDialogTests : IDisposable {
  private readonly StringWriter spoken = new StringWriter();
  private readonly TextWriter standardOutput = Console.Out;
  private TargetIdReaderDialog dialog;
  /// <summary>
  /// Stays null until a SpeakCompleted event arrives.
  /// </summary>
  private bool? speechCancelled;

  public TargetIdReaderDialogTests() {
    // The context that the window's thread gets when it runs as the program.
    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
    // Synchronized because the synthesizer stub writes from a thread-pool thread while the test
    // reads.
    Console.SetOut(TextWriter.Synchronized(spoken));
    // The synthesizer is static and shared by all tests, so the handler is removed again in
    // Dispose.
    SpeechSynth.Default.SpeakCompleted += OnSpeakCompleted;
  }

  public void Dispose() {
    if (dialog != null && !dialog.IsDisposed) {
      dialog.Close();
    }

    SpeechSynth.Default.SpeakCompleted -= OnSpeakCompleted;
    Console.SetOut(standardOutput);
  }

  /// <summary>
  /// Controls["name"] gives null when no control of that name sits directly on the window, so a
  /// renamed control fails at first use.
  /// </summary>
  private TextBox Target => (TextBox)dialog.Controls["textBoxTarget"];
  private CheckBox UseSoundFiles => (CheckBox)dialog.Controls["checkBoxUseSoundFiles"];
  private CheckBox UseVoiceCommand => (CheckBox)dialog.Controls["checkBoxUseVoiceCommand"];
  private Button Speak => (Button)dialog.Controls["buttonSpeakTargetID"];
  private Button Stop => (Button)dialog.Controls["buttonStopPlayback"];

  private void OnSpeakCompleted(object sender, SpeakCompletedEventArgs e) {
    speechCancelled = e.Cancelled;
  }

  private void Open(string targetId, bool useSoundFiles) {
    // Set before the window is built, since it reads these values when it opens.
    Settings.Default.TargetNumberTargetReader = targetId;
    Settings.Default.UseSoundFilesTargetReader = useSoundFiles;
    dialog = new TargetIdReaderDialog();
    // Show rather than ShowDialog, so the test thread keeps going.
    dialog.Show();
  }

  /// <summary>
  /// Pumps the window's messages until the condition holds, for five seconds at most.
  /// </summary>
  private static bool PumpUntil(Func<bool> condition) {
    var end = DateTime.Now.AddSeconds(5);
    while (!condition() && DateTime.Now < end) {
      Application.DoEvents();
      Thread.Sleep(10);
    }

    // Checked once more so that a condition met just at the deadline still counts.
    return condition();
  }

  /// <summary>
  /// Runs the action, closing the error message that it shows; returns the message's text, or
  /// null when none showed.
  /// </summary>
  private string ErrorMessageOf(Action action) {
    string text = null;
    // A Windows Forms timer ticks on this thread, so it fires inside the message loop of the modal
    // box that action opens.
    using (var timer = new System.Windows.Forms.Timer { Interval = 100 }) {
      timer.Tick += (_, __) => {
        // Any open form other than the window is taken for the message box; ToList copies the list
        // because closing a form changes OpenForms.
        foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f != dialog).ToList()) {
          // Mono's message box draws its text itself rather than in a control.
          text = (string)box.GetType()
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(box);
          box.Close();
        }
      };
      timer.Start();
      action();
    }

    return text;
  }

  [Fact]
  public void OpenShowsSavedValuesAndEnablesSpeakOnlyForText() {
    Open("A7B", true);

    Assert.Equal("A7B", Target.Text);
    Assert.True(UseSoundFiles.Checked);
    // Speak is enabled only while the text holds something other than white space, as the blank "
    // " below shows.
    Assert.True(Speak.Enabled);
    Target.Text = "  ";
    Assert.False(Speak.Enabled);
  }

  [Fact]
  public void SpeakSaysEachCharacterAtRateZeroWhileStopIsShown() {
    // Rate starts at 5 so that the assertion below proves Speak resets it to 0.
    SpeechSynth.Rate = 5;
    Open("A7B", false);

    Speak.PerformClick();

    Assert.Equal(0, SpeechSynth.Default.Rate);
    Assert.True(Stop.Visible);
    Assert.False(Speak.Visible || Target.Enabled || UseSoundFiles.Enabled || UseVoiceCommand.Enabled);
    // The characters are spoken joined by ", "; at a fifth of a second each, "A, 7, B" takes about
    // 1.4 seconds, well inside the five-second pump.
    Assert.True(PumpUntil(() => spoken.ToString().Contains("Speaking: A, 7, B")));
    Assert.True(PumpUntil(() => Speak.Visible && Target.Enabled && UseVoiceCommand.Enabled));
    Assert.False(Stop.Visible);
    Assert.False(speechCancelled);
  }

  [Fact]
  public void SpeakPlaysSoundFilesOnlyWhenNoneIsMissing() {
    var folder = MyPaths.SoundFilesDirectory;
    string madeFolder = null;
    // Walks up to the highest missing folder, so that cleanup deletes only folders this test made.
    for (var d = folder; !Directory.Exists(d); d = Path.GetDirectoryName(d)) {
      madeFolder = d;
    }

    var files = new[] { "A", "7" }.Select(c => Path.Combine(folder, c + ".wav")).ToList();
    Directory.CreateDirectory(folder);
    files.ForEach(f => File.Copy(Path.Combine(AppContext.BaseDirectory, "silence.wav"), f));
    // A sound card that keeps each sound it plays as a file of its own.
    var recordings = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    var recordingSoundCard = Path.Combine(recordings, "asound.conf");
    var soundCard = Environment.GetEnvironmentVariable("ALSA_CONFIG_PATH");
    Directory.CreateDirectory(recordings);
    File.WriteAllText(recordingSoundCard, "pcm.!default { type file slave.pcm { type null } "
      + "file \"" + Path.Combine(recordings, "played") + "\" truncate false }");
    Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", recordingSoundCard);
    try {
      // B and C have no wave files, so the error lists each of them and not A.
      Open("A7BC", true);

      var message = ErrorMessageOf(Speak.PerformClick);
      Assert.Contains("•B.wav", message);
      Assert.Contains("•C.wav", message);
      Assert.DoesNotContain("A.wav", message);
      // After the error the window stays idle and plays nothing.
      Assert.True(Speak.Visible && Target.Enabled);

      // Every character has a file now; A is played twice, so three recordings are expected.
      Target.Text = "7AA";
      Assert.Null(ErrorMessageOf(Speak.PerformClick));
      Assert.True(Stop.Visible);
      Assert.True(PumpUntil(() => Speak.Visible && Target.Enabled));
      Assert.Equal(3, Directory.GetFiles(recordings, "played*").Length);
    } finally {
      Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", soundCard);
      Directory.Delete(recordings, true);
      files.ForEach(File.Delete);
      if (madeFolder != null) {
        Directory.Delete(madeFolder, true);
      }
    }
  }

  [Fact]
  public void StopCancelsSpeechAtOnce() {
    Open("A7B", false);
    Speak.PerformClick();

    // Stop swaps the buttons at once, while the cancelled SpeakCompleted arrives later through the
    // posted event.
    Stop.PerformClick();

    Assert.True(Speak.Visible);
    Assert.False(Stop.Visible);
    Assert.True(PumpUntil(() => speechCancelled == true && Target.Enabled));
  }

  [Fact]
  public void VoiceCommandSpeaksTheIdEachTimeTargetIsHeardUntilUnticked() {
    var input = Path.GetTempFileName();
    // Read when the voice command is ticked, so it must be set first.
    Environment.SetEnvironmentVariable("SPEECH_INPUT", input);
    try {
      Open("7", false);
      UseVoiceCommand.Checked = true;

      for (var heard = 1; heard <= 2; ++heard) {
        File.AppendAllText(input, "Target\n");
        // Each heard "Target" adds one "Speaking: 7" line; after the first, the output splits on
        // '\n' into two parts, hence heard + 1.
        Assert.True(PumpUntil(() => spoken.ToString().Split('\n').Length == heard + 1));
        // Waits for speech to finish before the next utterance.
        Assert.True(PumpUntil(() => Speak.Visible));
      }

      UseVoiceCommand.Checked = false;
      File.AppendAllText(input, "Target\n");
      // Expected to time out: PumpUntil runs its full five seconds and Stop never shows.
      Assert.False(PumpUntil(() => Stop.Visible));
    } finally {
      Environment.SetEnvironmentVariable("SPEECH_INPUT", null);
      File.Delete(input);
    }
  }

  [Fact]
  public void VoiceCommandWithoutRecordingDeviceShowsErrorAndUnticks() {
    // SPEECH_INPUT is unset here, so ticking finds no input device.
    Open("A7B", false);

    Assert.NotNull(ErrorMessageOf(() => UseVoiceCommand.Checked = true));
    Assert.False(UseVoiceCommand.Checked);
  }

  [Fact]
  public void CloseSavesTheIdAndChoiceAndCancelsSpeech() {
    Open("", true);
    Target.Text = "Z9";
    UseSoundFiles.Checked = false;
    Speak.PerformClick();

    dialog.Close();

    Assert.Equal("Z9", Settings.Default.TargetNumberTargetReader);
    Assert.False(Settings.Default.UseSoundFilesTargetReader);
    // Closing while speaking stores the edited values and ends in a cancelled SpeakCompleted.
    Assert.True(PumpUntil(() => speechCancelled == true));
  }
}
