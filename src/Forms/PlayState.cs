/*
 * Names three playback states: stopped, started and paused.
 */
namespace RemoteViewingAssistant.Forms {
  public enum PlayState {
    Stopped, Started, Paused
  }
}
