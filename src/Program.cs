using System;
using System.Windows.Forms;
using RemoteViewingAssistant.Forms;

namespace RemoteViewingAssistant {
  /// <summary>
  /// Starts the program with the Target ID Reader as its window.
  /// </summary>
  internal static class Program {
    [STAThread]
    private static void Main() {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new TargetIdReaderDialog());
      // The dialog writes its values to the settings when it closes; they are kept for the next
      // start here.
      Settings.Default.Save();
    }

    public static void ShowErrorMessage(string message) {
      MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
  }
}
