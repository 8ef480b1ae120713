using System.Runtime.InteropServices;

namespace PlatformHeads;

/// The clipboard is one object shared by the whole session and the whole Windows Forms head, so it
/// is reached from here rather than through any one window.
public static class FormsClipboard
{
  /// Places `text` on the clipboard, or reports why it could not.
  ///
  /// Another process holding the clipboard open is an ordinary event: the call is declined rather
  /// than made fatal, and the caller finds out through the result. An empty string clears the
  /// clipboard instead.
  public static bool Set(string text, out Exception? failure)
  {
    failure = null;
    try
    {
      // Clear and SetText both throw ExternalException when the clipboard cannot be opened; only
      // that is caught, so other exceptions reach the caller.
      if (text.Length == 0) Clipboard.Clear();
      else Clipboard.SetText(text);
      return true;
    }
    catch (ExternalException thrown) { failure = thrown; return false; }
  }
}
