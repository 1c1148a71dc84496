/*
 * A dialog that reads a typed target ID aloud in one of two ways: speech synthesis of the
 * characters separated by ", ", or one single-character WAV file per character played in turn on a
 * background task. Optionally, a recognized spoken "Target" clicks the speak button.
 * SetUiPlaybackState swaps the speak and stop buttons, which share one spot, and locks the inputs
 * while playing. The stop button and the background loop share the cancelSoundFilePlayback flag.
 * The target text and the sound-file choice are restored from settings on construction and stored
 * again on closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObriVex;
using System.Speech.Recognition;
using System.Speech.Synthesis;
using System.Media;

namespace RemoteViewingAssistant.Forms {
  public class TargetIdReaderDialog : Form {
    /// <summary>
    /// Created on the first check of the voice-command box; stays null until then, and again after
    /// audio input setup fails.
    /// </summary>
    private SpeechRecognitionEngine speechRecog;
    /// <summary>
    /// Set by Stop on the UI thread; the playback loop reads and clears it only between files, so
    /// the current file always finishes.
    /// </summary>
    private bool cancelSoundFilePlayback;
    private IContainer components;
    private TextBox textBoxTarget;
    private Label labelTarget;
    private Button buttonSpeakTargetID;
    private CheckBox checkBoxUseSoundFiles;
    private CheckBox checkBoxUseVoiceCommand;
    private Button buttonStopPlayback;

    /// <summary>
    /// Settings are restored before the enablement update, so the speak button reflects the
    /// restored text.
    /// </summary>
    public TargetIdReaderDialog() {
      InitializeComponent();
      textBoxTarget.Text = Settings.Default.TargetNumberTargetReader;
      checkBoxUseSoundFiles.Checked = Settings.Default.UseSoundFilesTargetReader;
      UpdateSpeakTargetButtonEnabled();
      SpeechSynth.Default.SpeakCompleted += SpeechSynth_SpeakCompleted;
      SpeechSynth.Rate = 0;
    }

    #region Overrides

    /// <summary>
    /// Cancelling queued speech stops synthesized reading from continuing once the dialog is gone.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e) {
      Settings.Default.TargetNumberTargetReader = textBoxTarget.Text;
      Settings.Default.UseSoundFilesTargetReader = checkBoxUseSoundFiles.Checked;
      SpeechSynth.Default.SpeakAsyncCancelAll();
      base.OnClosing(e);
    }

    /// <summary>
    /// Unsubscribing drops the reference that the Default object's event holds to this dialog.
    /// </summary>
    protected override void Dispose(bool disposing) {
      speechRecog?.Dispose();
      SpeechSynth.Default.SpeakCompleted -= SpeechSynth_SpeakCompleted;
      if (disposing && components != null) {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// If the directory doesn't exist, this function returns an empty array. It also returns an
    /// empty array if there are no one-letter files.
    /// </summary>
    private string[] GetSoundFiles() {
      var dir = MyPaths.SoundFilesDirectory;
      if (!Directory.Exists(dir)) {
        return new string[0];
      }

      // These are wave files with names that are just one character.
      var files = Directory.GetFiles(dir, "*.wav");
      var result = new List<string>();
      foreach (var f in files) {
        var n = Path.GetFileNameWithoutExtension(f);
        // For example, A.wav and 7.wav give "A" and "7", while AB.wav is skipped.
        if (n.Length == 1) {
          result.Add(n);
        }
      }

      return result.OrderBy((f) => f).ToArray();
    }

    private void UpdateSpeakTargetButtonEnabled() {
      // Trimming keeps the button disabled for whitespace-only text.
      buttonSpeakTargetID.Enabled = (textBoxTarget.Text.Trim().Length > 0);
    }

    private void SetUiPlaybackState(bool playing) {
      buttonSpeakTargetID.Visible = !playing;
      buttonStopPlayback.Visible = playing;
      textBoxTarget.Enabled = 
      labelTarget.Enabled =
      checkBoxUseVoiceCommand.Enabled =
      checkBoxUseSoundFiles.Enabled = !playing;

      // It disables itself after you click it.
      if (!playing) {
        buttonStopPlayback.Enabled = true;
      }
    }

    /// <summary>
    /// Insertion runs from the end so that lower indices stay valid. For example, "A1B" becomes
    /// "A1, B" at i=2, then "A, 1, B" at i=1. Empty and one-character text is returned as is.
    /// </summary>
    private static string SpaceOutCharacters(string text) {
      if (text.Length <= 1) {
        return text;
      }

      for (var i = text.Length - 1; i > 0; --i) {
        text = text.Insert(i, ", ");
      }

      return text;
    }

    #endregion

    #region UI Event Handlers

    private void textBoxTarget_TextChanged(object sender, EventArgs e) {
      UpdateSpeakTargetButtonEnabled();
    }

    private async void buttonSpeakTargetID_Click(object sender, EventArgs e) {
      if (checkBoxUseSoundFiles.Checked) {
        var dir = MyPaths.SoundFilesDirectory;
        var soundFiles = new List<string>();

        // Generate the list of files to check and play.
        var sb = new System.Text.StringBuilder();
        // Every character is played, repeats included, so "AAB" plays A, A then B; a missing file
        // is listed once.
        foreach (var c in textBoxTarget.Text) {
          // Every character becomes a file name, so a space in the target looks for " .wav".
          var path = dir + "\\" + c.ToString() + ".wav";
          if (!File.Exists(path) && !soundFiles.Contains(path)) {
            sb.AppendLine("    •" + c.ToString() + ".wav");
          }

          soundFiles.Add(path);
        }

        // Any missing file aborts before the UI changes or anything plays.
        if (sb.Length > 0) {
          sb.Insert(0, "Could not find the following files:\n\n");
          MessageBox.Show(sb.ToString(),
            Application.ProductName,
            MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }

        SetUiPlaybackState(true);
        // Clearing here stops a Stop press left over from a run that had already ended from
        // cancelling this run at once.
        cancelSoundFilePlayback = false;
        // PlaySync blocks, so playback runs off the UI thread; the await resumes on the UI thread,
        // where the UI is restored.
        await Task.Run(() => {
          var players = new List<SoundPlayer>();
          var error = false;
          foreach (var f in soundFiles) {
            try {
              // Every player is built before any sound plays, so one bad file means nothing is
              // played.
              players.Add(new SoundPlayer(f));
            } catch (Exception ex) {
              error = true;
              Program.ShowErrorMessage(ex.Message);
              break;
            }
          }

          if (!error) {
            foreach (var p in players) {
              if (cancelSoundFilePlayback) {
                cancelSoundFilePlayback = false;
                break;
              }

              try {
                p.PlaySync();
              } catch (Exception ex) {
                Program.ShowErrorMessage(ex.Message);
                break;
              }
            }
          }

          // Players are disposed even after a construction or playback failure.
          foreach (var sp in players) {
            sp.Dispose();
          }
        });

        // There may be a few seconds after pressing cancel when the PlaySync is still going,
        // or the result isn't in the middle of a character.
        SetUiPlaybackState(false);
      } else {
        SetUiPlaybackState(true);
        // The UI is restored by SpeechSynth_SpeakCompleted, not here.
        SpeechSynth.SpeakAsync(SpaceOutCharacters(textBoxTarget.Text), false);
      }
    }

    private void SpeechSynth_SpeakCompleted(object sender, SpeakCompletedEventArgs e) {
      SetUiPlaybackState(false);
    }

    private void SpeechRecog_SpeechRecognized(
      object sender, SpeechRecognizedEventArgs e
    ) {
      buttonSpeakTargetID.PerformClick();
    }

    /// <summary>
    /// If default input setup fails, unchecking the box re-enters this handler with Checked false
    /// and speechRecog null, so the else branch does nothing.
    /// </summary>
    private void checkBoxUseVoiceCommand_CheckedChanged(object sender, EventArgs e) {
      if (checkBoxUseVoiceCommand.Checked) {
        if (speechRecog == null) {
          speechRecog = new SpeechRecognitionEngine();
          try {
            speechRecog.SetInputToDefaultAudioDevice();
          } catch (Exception ex) {
            speechRecog.Dispose();
            speechRecog = null;
            Program.ShowErrorMessage(ex.Message);
            checkBoxUseVoiceCommand.Checked = false;
            return;
          }

          var gBuilder = new GrammarBuilder();
          // The grammar accepts only the single word "Target".
          gBuilder.Append("Target");
          speechRecog.LoadGrammar(new Grammar(gBuilder));
          speechRecog.SpeechRecognized += SpeechRecog_SpeechRecognized;
        }

        // Multiple mode keeps listening until cancelled; a later re-check reuses the same engine.
        speechRecog.RecognizeAsync(RecognizeMode.Multiple);
      } else {
        if (speechRecog != null) {
          speechRecog.RecognizeAsyncCancel();
        }
      }
    }

    private void buttonStopPlayback_Click(object sender, EventArgs e) {
      // In sound-file mode Stop only raises the flag; the buttons are swapped back once the
      // background task ends.
      if (checkBoxUseSoundFiles.Checked) {
        cancelSoundFilePlayback = true;
        buttonStopPlayback.Enabled = false;
      } else {
        SpeechSynth.Default.SpeakAsyncCancelAll();
        buttonStopPlayback.Hide();
        buttonSpeakTargetID.Show();
      }
    }

    #endregion

    #region Designer

    /// <summary>
    /// The speak and stop buttons overlap, and stop starts hidden. AcceptButton makes Enter trigger
    /// the speak button.
    /// </summary>
    private void InitializeComponent() {
      var resources = new ComponentResourceManager(typeof(TargetIdReaderDialog));
      textBoxTarget = new TextBox();
      labelTarget = new Label();
      buttonSpeakTargetID = new Button();
      checkBoxUseSoundFiles = new CheckBox();
      checkBoxUseVoiceCommand = new CheckBox();
      buttonStopPlayback = new Button();
      SuspendLayout();
      // 
      // textBoxTarget
      // 
      textBoxTarget.Location = new Point(81, 16);
      textBoxTarget.Margin = new Padding(3, 4, 3, 4);
      textBoxTarget.Name = "textBoxTarget";
      textBoxTarget.Size = new Size(235, 25);
      textBoxTarget.TabIndex = 0;
      textBoxTarget.TextChanged += textBoxTarget_TextChanged;
      // 
      // labelTarget
      // 
      labelTarget.AutoSize = true;
      labelTarget.Location = new Point(14, 19);
      labelTarget.Name = "labelTarget";
      labelTarget.Size = new Size(61, 17);
      labelTarget.TabIndex = 1;
      labelTarget.Text = "Target ID";
      // 
      // buttonSpeakTargetID
      // 
      buttonSpeakTargetID.Location = new Point(13, 122);
      buttonSpeakTargetID.Margin = new Padding(3, 4, 3, 4);
      buttonSpeakTargetID.Name = "buttonSpeakTargetID";
      buttonSpeakTargetID.Size = new Size(303, 62);
      buttonSpeakTargetID.TabIndex = 2;
      buttonSpeakTargetID.Text = "Speak Target ID";
      buttonSpeakTargetID.UseVisualStyleBackColor = true;
      buttonSpeakTargetID.Click += buttonSpeakTargetID_Click;
      // 
      // checkBoxUseSoundFiles
      // 
      checkBoxUseSoundFiles.AutoSize = true;
      checkBoxUseSoundFiles.Location = new Point(65, 57);
      checkBoxUseSoundFiles.Name = "checkBoxUseSoundFiles";
      checkBoxUseSoundFiles.Size = new Size(119, 21);
      checkBoxUseSoundFiles.TabIndex = 3;
      checkBoxUseSoundFiles.Text = "Use Sound Files";
      checkBoxUseSoundFiles.UseVisualStyleBackColor = true;
      // 
      // checkBoxUseVoiceCommand
      // 
      checkBoxUseVoiceCommand.AutoSize = true;
      checkBoxUseVoiceCommand.Location = new Point(65, 84);
      checkBoxUseVoiceCommand.Name = "checkBoxUseVoiceCommand";
      checkBoxUseVoiceCommand.Size = new Size(196, 21);
      checkBoxUseVoiceCommand.TabIndex = 4;
      checkBoxUseVoiceCommand.Text = "Use \"Target\" voice command";
      checkBoxUseVoiceCommand.UseVisualStyleBackColor = true;
      checkBoxUseVoiceCommand.CheckedChanged += checkBoxUseVoiceCommand_CheckedChanged;
      // 
      // buttonStopPlayback
      // 
      buttonStopPlayback.Location = new Point(12, 122);
      buttonStopPlayback.Margin = new Padding(3, 4, 3, 4);
      buttonStopPlayback.Name = "buttonStopPlayback";
      buttonStopPlayback.Size = new Size(304, 62);
      buttonStopPlayback.TabIndex = 5;
      buttonStopPlayback.Text = "Stop";
      buttonStopPlayback.UseVisualStyleBackColor = true;
      buttonStopPlayback.Visible = false;
      buttonStopPlayback.Click += buttonStopPlayback_Click;
      // 
      // TargetIdReaderDialog
      // 
      AcceptButton = buttonSpeakTargetID;
      AutoScaleDimensions = new SizeF(7f, 17f);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(328, 196);
      Controls.Add(buttonStopPlayback);
      Controls.Add(checkBoxUseVoiceCommand);
      Controls.Add(checkBoxUseSoundFiles);
      Controls.Add(buttonSpeakTargetID);
      Controls.Add(labelTarget);
      Controls.Add(textBoxTarget);
      Font = new Font("Segoe UI", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
      Icon = (Icon)resources.GetObject("$this.Icon");
      KeyPreview = true;
      Margin = new Padding(3, 4, 3, 4);
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "TargetIdReaderDialog";
      ShowInTaskbar = false;
      Text = "Target ID Reader";
      ResumeLayout(false);
      PerformLayout();
    }

    #endregion
  }
}
