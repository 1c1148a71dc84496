using System;
using System.IO;
using System.Windows.Forms;

namespace RemoteViewingAssistant {
  /// <summary>
  /// Folders that the program reads its files from.
  /// </summary>
  public static class MyPaths {
    /// <summary>
    /// The user's folder of per-character wave files, such as "A.wav" and "7.wav".
    /// </summary>
    public static string SoundFilesDirectory => Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
      Application.ProductName, "Sound Files");
  }
}
