/*
 * Keeps the target ID and the sound-file choice as user-scoped settings, blank and False until
 * set; values written here stay in memory until Save stores them for the next start.
 */
using System.Configuration;

namespace RemoteViewingAssistant {
  /// <summary>
  /// The user's settings, kept between starts.
  /// </summary>
  public sealed class Settings : ApplicationSettingsBase {
    /// <summary>
    /// Synchronized wraps the one shared instance so that reads and writes from different threads
    /// are locked.
    /// </summary>
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string TargetNumberTargetReader {
      get => (string)this[nameof(TargetNumberTargetReader)];
      set => this[nameof(TargetNumberTargetReader)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("False")]
    public bool UseSoundFilesTargetReader {
      get => (bool)this[nameof(UseSoundFilesTargetReader)];
      set => this[nameof(UseSoundFilesTargetReader)] = value;
    }
  }
}
