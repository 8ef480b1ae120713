namespace PlatformHeads;

/// The WinForms application's one-time startup state.
public static class FormsApp
{
  static readonly Lock gate = new();
  static bool configured;

  /// Applies the process-wide Windows Forms settings exactly once, returning whether this call did.
  /// Any caller can trigger it without knowing whether another got there first.
  public static bool Configure(HighDpiMode dpi, SystemColorMode colors)
  {
    using var _ = gate.EnterScope();
    // The flag is set before the calls below, so a throw from one of them still leaves later calls
    // returning false.
    if (configured) return false;
    configured = true;
    // These settings must run before the first window is created; a later caller gets false and
    // its arguments are not applied.
    Application.EnableVisualStyles();
    Application.SetCompatibleTextRenderingDefault(false);
    Application.SetHighDpiMode(dpi);
    Application.SetColorMode(colors);
    return true;
  }
}
