/*
 * Lists three image sources, told apart only by their member names.
 */
namespace RemoteViewingAssistant {
  public enum ImageSource {
    Interfacelift,
    WallpaperStock,
    JungleBiscuit,
  }
}
